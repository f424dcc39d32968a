using Shared.Services;
using RalriNia.Model.Annotation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace RalriNia.Model.Authentication
{
    /// <summary>
    /// A subscription is the decision to pay in advance for the use of a configuration (software).
    /// This subscription can be monthly or annual.
    /// </summary>
    public class Subscription : IAppActivator
    {
        private AuthWebSite AuthWebSite;

        /// <summary>
        /// Title / Description of the subscription.
        /// </summary>
        [JsonProperty]
        public string Title = "";
        /// <summary>
        /// OrderType could be initial or autorenew.
        /// </summary>
        [JsonProperty]
        public string OrderType = "";
        /// <summary>
        /// The subscription comes with a timestamp. This timestamp is the total duration of the subscription IN SECONDS. Divide by 86400 to get the total amount of days.
        /// </summary>
        [JsonProperty]
        public string Seconds = "";
        [JsonProperty]
        public string ValidThrough = "";

        [JsonIgnore]
        public bool IsDataSyncedWithServer { get; private set; } = false;

        private readonly object _syncLock = new object();

        public Subscription(AuthWebSite auth)
        {
            AuthWebSite = auth;
        }

        /// <summary>
        /// Parses the ValidThrough string to a real DateTime and then return the Expiration date
        /// </summary>
        /// <returns></returns>
        public DateTime GetExpirationDateTime()
        {
            // An unparsable or empty ValidThrough gives DateTime.MinValue here, which callers
            // treat as already expired.
            var expireDateTime = ParseValidThrough( ValidThrough );

            return expireDateTime;
        }

        /// <summary>
        /// Does this user have a valid subscription in order to use the app?
        /// </summary>
        /// <returns></returns>
        public bool HasActivation()
        {
            // To enable an app, first we need to have an account
            if (!AuthWebSite.HasAuthentication()) return false;

            // Title cannot be an empty string, nil or null
            if (Title.ToLower().Equals("nil") || string.IsNullOrWhiteSpace(Title)) return false;

            // Seconds cannot be an empty string, nil, null or negative. It must be a positive number
            if (Seconds.ToLower().Equals("nil") || 
                (int.TryParse(Seconds, out int result) && result <= 0)) return false;

            // Without a sync with the server, the expiration date must still be valid
            if (!IsDataSyncedWithServer && !IsValidThrough) return false;

            // App activation is approved by default
            return true;
        }

        /// <summary>
        /// Builds the localized "time left" text: whole days from one day up, otherwise hours and
        /// minutes; returns an empty string once expired or on any error.
        /// </summary>
        public string GetLastDateTimeToString()
        {
            try
            {
                // If there is no valid expiration date/time then return empty string
                if (GetExpirationDateTime() == DateTime.MaxValue) return "";
                // The expiration is in UTC, so it must be compared with UtcNow and not the local
                // clock.
                var TimeRemaining = GetExpirationDateTime() - DateTime.UtcNow;
                if (TimeRemaining.TotalSeconds > 0)
                {
                    if (TimeRemaining.Days >= 1)
                    {
                        // Days is rounded up by adding one. For example, 2 days 5 hours left shows
                        // as 3 days, and exactly 1 day 0 hours shows as 2.
                        return $"{LocService.GetString("LeftVerb")} {TimeRemaining.Days + 1} {LocService.GetString("Days")}";
                    }
                    else {
                        // Under one day only hours and minutes are shown, and seconds are dropped.
                        // For example, 0:00:40 left shows "0 hours 0 minutes".
                        var hours = TimeRemaining.Hours;
                        var minutes = TimeRemaining.Minutes;
                        return $"{LocService.GetString("LeftVerb")} {hours} {LocService.GetString("Hours")} {minutes} {LocService.GetString("Minutes")}";
                    }
                } else
                {
                    // Also reached when ValidThrough could not be parsed, because MinValue minus
                    // now is negative.
                    return "";
                }
            } 
            catch (Exception e)
            {
                // Log
                LoggerService.LogError(e, "error while calculating the subscription remaining time");
                // Empty
                return "";
            }

        }

        /// <summary>
        /// If the current date and time is less or equal to the ValidThrough date then the subscription is still valid.
        /// </summary>
        private bool IsValidThrough
        {
            get
            {
                try
                {
                    // MinValue means ValidThrough was empty or not in the expected format, so it
                    // counts as not valid.
                    if (GetExpirationDateTime() == DateTime.MinValue) return false;
                    var currentDateTime = DateTime.UtcNow;
                    return GetExpirationDateTime() >= currentDateTime;
                }
                catch (Exception e)
                {
                    LoggerService.LogError(e, "Error parsing field ValidThrough");
                    return false;
                }
            }
        }

        /// <summary>
        /// Auto-continue is offered only while the subscription is active and OrderType,
        /// lowercased, matches one of the listed order kinds.
        /// </summary>
        public bool HasAutoContinue()
        {
            var autoRenewOrders = new List<string>
            {
                "автопродление",
                "первичный заказ"
            };

            // Checked first so a cleared or expired subscription never reports auto-continue.
            if (!HasActivation()) return false;
            // You need to continue your subscription only if you have one ..
            return autoRenewOrders.Contains(OrderType.ToLower());
        }

        /// <summary>
        /// Clears the subscription information
        /// </summary>
        /// <returns></returns>
        public bool ClearInfo()  
        {
            // Important information for determining the ownership of the software and ability to resubscribe
            Title = "";
            OrderType = "";
            Seconds = "";
            ValidThrough = "";
            return true;
        }

        /// <summary>
        /// Clears the subscription information
        /// </summary>
        public void Remove()
        {
            // Important information for determining the ownership of the software and ability to resubscribe
            Title = "";
            OrderType = "";
            Seconds = "";
            ValidThrough = "";
        }

        /// <summary>
        /// Disables the auto-renewal of the subscription on the server
        /// </summary>
        public async Task<string> DeleteSubscriptionAutoContinue()
        {
            // The DELETE request with disable_autorenewal=1 switches off renewal only. The local
            // fields are left as they are.
            var subscription_delete_url = Url.JAUrlIDAPI + "/subscription?disable_autorenewal=1";
            var Token = AuthWebSite.AccessToken;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Delete, subscription_delete_url);

                    // Access Token
                    request.Headers.Add("Authorization", $"Bearer {Token}");
                    // Send request
                    var response = await httpClient.SendAsync(request);

                    // The resource-not-found header is checked before the status code, so it wins
                    // even on a 200 response.
                    if (response.Headers.TryGetValues("resource-not-found", out var authResource) && bool.TryParse(authResource.FirstOrDefault(), out bool result) && result)
                    {
                        // Device Lost is possible ..
                        // Error for logging
                        LoggerService.LogError("Resource Not Found when trying to get subscriptions details about the user. Needs to log in again");
                        IsDataSyncedWithServer = false;
                        return "";
                    }
                    // Device Lost is not possible ..
                    else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The raw response body is passed back to the caller. Every failure path
                        // returns an empty string instead.
                        return await response.Content.ReadAsStringAsync();
                    }
                    else if (response.Headers.Contains("authentication-status"))
                    {
                        // Error for logging
                        LoggerService.LogError($"Error from: {subscription_delete_url},authentication-status: {response.Headers.GetValues("authentication-status").FirstOrDefault()}");
                        IsDataSyncedWithServer = false;
                        return "";
                    }
                }

                // Reached for any other status that carries no authentication-status header.
                // Unlike the other failure paths, this one leaves IsDataSyncedWithServer
                // unchanged.
                LoggerService.LogError($"Error when requesting for new tokens from {subscription_delete_url}.");
                return "";
            }
            catch (TaskCanceledException a) when (a.CancellationToken.IsCancellationRequested)
            {
                // Handle cancellation specifically if needed
                LoggerService.LogError("Request was canceled by the user.");
                IsDataSyncedWithServer = false;
                return "";
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, $"Error when requesting for new tokens from {subscription_delete_url}.");
                IsDataSyncedWithServer = false;
                return "";
            }
        }

        /// <summary>
        /// Runs the subscription update and keeps its task
        /// </summary>
        /// <returns></returns>
        public async Task<string> RunUpdate()
        {
            // The task is kept so that other code can await the same refresh through
            // ActivationUpdateTask instead of starting a second request.
            _updateTask = Update();
            // after the task ended, return its result
            return await _updateTask;
        }
        public event EventHandler<bool> TaskStatusChanged;

        [JsonIgnore]
        public Task ActivationUpdateTask => _updateTask;

        private Task<string> _updateTask;
        private async Task<string> Update()
        {
            var requestUrl = Url.JAUrlIDAPI + "/user/subscription";
            var authenticationToken = AuthWebSite.AccessToken;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);

                    // Access Token
                    request.Headers.Add("Authorization", $"Bearer {authenticationToken}");
                    // Send request
                    var response = await httpClient.SendAsync(request);

                    if (response.Headers.TryGetValues("resource-not-found", out var authResource) && bool.TryParse(authResource.FirstOrDefault(), out bool result) && result)
                    {
                        // The server no longer knows this account or device, so the user is logged
                        // out instead of just marking the data unsynced.
                        await AuthWebSite.LogoutUser();
                        return "";
                    }
                    // Device Lost is not possible ..
                    else if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var subscriptionDataJson = await response.Content.ReadAsStringAsync();
                        var subscriptionData = JSONParser.CreateObjectOfType<Subscription>(subscriptionDataJson);

                        // Once synced, HasActivation skips the local expiry check and trusts the
                        // server's answer.
                        IsDataSyncedWithServer = true;
                        // All four fields are replaced together under the lock, so a reader
                        // holding the lock never sees a mix of old and new values.
                        lock (_syncLock)
                        {
                            //First Parametr
                            Title = subscriptionData.Title;
                            //Second Parametr
                            OrderType = subscriptionData.OrderType;
                            //Third Parametr
                            Seconds = subscriptionData.Seconds;
                            //Fourth Parametr
                            ValidThrough = subscriptionData.ValidThrough;
                        }
                        return subscriptionDataJson;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // Error Message
                        LoggerService.LogError($"Error from: {requestUrl},error_info: {await response.Content.ReadAsStringAsync()}");
                        IsDataSyncedWithServer = false;
                        // Return message from server
                        return "";
                    }
                    else if (response.Headers.Contains("authentication-status"))
                    {
                        // Error Message
                        LoggerService.LogError($"Error from: {requestUrl},authentication-status: {response.Headers.GetValues("authentication-status").FirstOrDefault()}");
                        IsDataSyncedWithServer = false;
                        // Return message from server
                        return "";
                    }
                }

                // Any other status without an authentication-status header ends here, as an
                // unsynced failure.
                IsDataSyncedWithServer = false;
                LoggerService.LogError($"Error when requesting for subscription details {requestUrl}.");
                return "";
            }
            catch (TaskCanceledException a) when (a.CancellationToken.IsCancellationRequested)
            {
                // Handle cancellation specifically if needed
                LoggerService.LogError("Request was canceled by the user.");
                IsDataSyncedWithServer = false;
                return "";
            }
            catch (Exception e)
            {
                IsDataSyncedWithServer = false;
                LoggerService.LogError(e, $"Error when requesting for subscription details {requestUrl}.");
                return "";
            }
        }

        /// <summary>
        /// Expects an RFC 1123 style string such as "Mon, 01 Jan 2024 10:00:00 GMT", read as UTC.
        /// On failure, TryParseExact leaves the result as DateTime.MinValue.
        /// </summary>
        private DateTime ParseValidThrough(string dateString)
        {
            try
            {
                // Define the expected format.
                string format = "ddd, dd MMM yyyy HH:mm:ss 'GMT'";

                // Create a DateTime struct to hold the result.
                DateTime parsedDate;

                // Use TryParseExact to safely parse the string.
                System.Globalization.DateTimeStyles FinalDateTime = System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal;

                // The return value of TryParseExact is ignored. A failed parse yields MinValue,
                // not an exception.
                DateTime.TryParseExact(dateString, format, System.Globalization.CultureInfo.InvariantCulture, FinalDateTime, out parsedDate);

                return parsedDate;
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error parsing field ValidThrough");
                return DateTime.MinValue;
            }
        }
    }
}
