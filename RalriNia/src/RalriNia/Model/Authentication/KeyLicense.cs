/*
 * Holds a license record (type, code, dates, days left, device limit and registered device ids)
 * that is serialized with Newtonsoft.Json and refreshed from a license server. Update is the main
 * path. It fetches the license by type and the MD5 of its code, then checks the days left and the
 * expiry date. If a slot is free, it registers this device. On success it calls Commit, on any
 * failure RollBack, and it returns "" for success or an error text. RunUpdate keeps the running
 * task so other code can await it, and TaskStatusChanged reports its start and end. HasActivation
 * combines the date check with whether this device's id is already listed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Media;
using RalriNia.Controller.Utilities;
using Shared.Services;

namespace RalriNia.Model.Authentication
{
    /// <summary>
    /// The public fields marked JsonProperty are the persisted license state. The private helpers,
    /// the lock and the update task carry no such attribute.
    /// </summary>
    public class KeyLicense : IAppActivator
    {
        #region Json properties
        [JsonProperty]
        public string Type = "";
        [JsonProperty]
        public string Code = "";
        [JsonProperty]
        public string DateCreated = "";
        [JsonProperty]
        public string DateExpired = "";
        [JsonProperty]
        public int DaysLeft;
        [JsonProperty]
        public int MaxDevices;
        [JsonProperty]
        public List<string> DeviceIDs = new List<string>();
        #endregion
        // Encryption utils
        private EncryptionUtils encryptionUtils;

        public KeyLicense()
        {
            // Init encryption utils
            encryptionUtils = new EncryptionUtils("ENCRYPTION_KEY_PLACEHOLDER");
        }

        public string GetURLKeySuccessfulPayment()
        {
            // Returns a fixed address that does not depend on the license state.
            return "https://shop.example/product-key-generator";
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Type) || string.IsNullOrEmpty(Code);
        }

        public DateTime GetExpirationDateTime()
        {
            // DateExpired is parsed again on every call, with nothing cached, so each failed parse
            // is logged again.
            return ParseValidThrough(DateExpired);
        }

        private DateTime ParseValidThrough(string dateString)
        {
            try
            {
                DateTime dateTime = DateTime.MinValue;
                // The result has an unspecified Kind and is compared by ticks against
                // DateTime.UtcNow in IsValidThrough, so the stored time acts as UTC there. A value
                // with a "T" separator or without seconds fails here.
                if (!DateTime.TryParseExact(dateString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                {
                    // Log failed parsing
                    LoggerService.LogError(new Exception("Failed to parse date"), $"Error parsing field ValidThrough: {dateString}");
                    // MinValue is the failure value that IsValidThrough and
                    // GetLastDateTimeToString test for.
                    return DateTime.MinValue;
                }

                return dateTime;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error parsing field ValidThrough: {dateString}");
                return DateTime.MinValue;
            }
        }

        private bool IsValidThrough
        {
            get
            {
                try
                {
                    // The parse-failure value is rejected first, so an unparsable date never
                    // counts as a past date that merely happens to compare.
                    if (GetExpirationDateTime() == DateTime.MinValue)
                    {
                        // Not valid
                        return false;
                    }

                    DateTime utcNow = DateTime.UtcNow;
                    // An expiry exactly equal to the current time still counts as valid. The date
                    // is parsed a second time here.
                    return GetExpirationDateTime() >= utcNow;
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, $"Error parsing field ValidThrough");
                    return false;
                }
            }
        }

        public string GetLastDateTimeToString()
        {
            // Get the subs info
            try
            {
                // An expiry stored as DateTime.MaxValue gives no countdown text.
                if (GetExpirationDateTime() == DateTime.MaxValue)
                {
                    return "";
                }

                // Calculate remaining time
                TimeSpan remaining = GetExpirationDateTime() - DateTime.UtcNow;
                // An expired license, or one expiring at this instant, yields an empty string
                // instead of a negative count.
                if (remaining.TotalSeconds > 0)
                {
                    if (remaining.Days >= 1)
                    {
                        // Adding 1 rounds a partial day up. For example, 1 day and 3 hours left
                        // shows 2, and 2 days and 0 minutes left shows 3.
                        return string.Format("{0} {1} {2}", LocService.GetString("LeftVerb"), remaining.Days + 1, LocService.GetString("Days"));
                    }
                    else
                    {
                        // Under one day only hours and minutes are shown and seconds are dropped.
                        // For example, 0 h 45 min 30 s gives the localized "left 0 hours 45
                        // minutes".
                        int hours = remaining.Hours;
                        int minutes = remaining.Minutes;
                        return string.Format("{0} {1} {2} {3} {4}", LocService.GetString("LeftVerb"), hours, LocService.GetString("Hours"), minutes, LocService.GetString("Minutes"));
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "error while calculating the subscription remaining time");
                return "";
            }
        }

        public bool HasActivation()
        {
            // Both checks must pass. The device check looks up SettingsUtility.UUIDDevice in the
            // stored DeviceIDs without contacting the server.
            return HasActivationByDate() && HasActivationByMaxDevice();
        }

        private bool HasActivationByDate()
        {
            // Days left less then or equal to 0
            if (DaysLeft <= 0)
            {
                // DaysLeft is checked before the date string, so a server count of 0 rejects the
                // license even when DateExpired lies in the future.
                return false;
            }

            // Date expired
            if (IsValidThrough == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// List.Contains uses plain string equality, so the device id must match exactly, including
        /// case.
        /// </summary>
        private bool HasActivationByMaxDevice()
        {
            // hardware ID founded
            return DeviceIDs.Contains(SettingsUtility.UUIDDevice);
        }

        private bool CanActivationByMaxDevice()
        {
            // True only for a device that is not yet listed when a slot is free. For example,
            // MaxDevices 3 with 2 ids gives true. MaxDevices 0, as after ClearInfo or a missing
            // "pc" field, never allows a new device.
            return !HasActivationByMaxDevice() && DeviceIDs.Count < MaxDevices;
        }

        // Lock object for thread synchronization
        private readonly object _syncLock = new object();

        /// <summary>
        /// Exposes the same task as IsHasUpdates, typed as a plain Task. JsonIgnore keeps it out of
        /// the serialized record.
        /// </summary>
        [JsonIgnore]
        public Task ActivationUpdateTask { get { return _updateTask; } }

        /// <summary>
        /// The most recent Update task, replaced by every RunUpdate call. It stays null until the
        /// first call.
        /// </summary>
        private Task<string> _updateTask = null;
        /// <summary>
        /// Raised with a null sender: true when Update starts and false in its finally block, so
        /// each start is matched by an end even when an exception occurs.
        /// </summary>
        public event EventHandler<bool> TaskStatusChanged;

        public async Task<string> RunUpdate(string licenseType = "", string licenseCode = "")
        {
            // The task is stored before it is awaited, so other code can observe it while the
            // request is still in flight. Empty arguments refresh the stored license.
            _updateTask = Update(licenseType, licenseCode);
            return await _updateTask;
        }

        public async Task<string> RunUpdate()
        {
            // The same as the other overload, but it always refreshes the license already held in
            // Type and Code.
            _updateTask = Update();
            return await _updateTask;
        }

        /// <summary>
        /// The last update started on this object (null when none), whose text is "" on success.
        /// </summary>
        public Task<string> IsHasUpdates()
        {
            return _updateTask;
        }

        public async Task<string> Update(string licenseType = "", string licenseCode = "")
        {
            try
            {
                // Raised before any network work, so listeners see the busy state for the whole
                // update.
                TaskStatusChanged?.Invoke(null, true);

                // Update license info
                var result = await UpdateLicenseInfo(licenseType, licenseCode);

                // Check updating error
                if (!string.IsNullOrEmpty(result))
                {
                    // Roll back
                    RollBack();

                    // A non-empty result covers network failures, a key not found on the server,
                    // and an already-activated key. Each of these rolls back.
                    return result;
                }

                // Check date activate error
                if (HasActivationByDate() == false)
                {
                    // Roll back
                    RollBack();

                    // Return error
                    return result = LocService.GetString("LicenseHasExpired");
                }

                // Check maximum device on license key error
                if (HasActivationByMaxDevice() == false)
                {
                    // Check maximum device overflow
                    if (CanActivationByMaxDevice() == false)
                    {
                        // Roll back
                        RollBack();

                        // Return error
                        return result = LocService.GetString("ActivationNotAvailableNumberDevicesExceeded");
                    }

                    // Add device to server
                    result = await AddDeviceToServer();

                    // Error accurred
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Roll back
                        RollBack();

                        // Return
                        return result;
                    }
                }

                // Success
                Commit();

                // return ok
                return result;
            }
            catch (Exception ex)
            {
                // Any unexpected exception rolls back and returns a fixed English message rather
                // than a localized one.
                RollBack();

                LoggerService.LogError(ex, "Error while updating license info");

                return "Error while updating license info";
            }
            finally
            {
                // Runs after every return path above, including the early error returns.
                TaskStatusChanged?.Invoke(null, false);
            }
        }

        /// <summary>
        /// Builds a fixed list of three tariffs and wraps it in an already completed task, with a
        /// null ErrorMessage.
        /// </summary>
        public Task<(List<JTariff> Tariffs, string ErrorMessage)> GetTariffs(Dictionary<string, string> prm = null)
        {
            List<JTariff> _TariffTypes = new List<JTariff>()
            {
                new JTariff()
                {
                    // ProductName is decrypted on every call through encryptionUtils. The first
                    // two entries share the same ciphertext.
                    Icon="day1",
                    DeviceCount="1 Device",
                    Price=6.95m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("hekZMBfgzU2b2h5k9zfCHg=="),
                    BuyUrl="https://shop.example/buy-activation/1-device-7-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FFcd9c10"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#f5c407"),
                    IsBestOffer=false,
                    product_id="19148173"
                },
                new JTariff()
                {
                    Icon="week_1_devices",
                    DeviceCount="1 Device",
                    Price=4.95m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("hekZMBfgzU2b2h5k9zfCHg=="),
                    BuyUrl="https://shop.example/buy-activation/1-device-30-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FF6a11cb"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#2575fc"),
                    IsBestOffer=false,
                    product_id="19148171"
                },
                new JTariff()
                {
                    Icon="week_2_devices",
                    DeviceCount="2 Device",
                    Price=9.45m,
                    ProductName=encryptionUtils.DecryptCamelliaBase64("az4RSs+ph/z9nt530jgMDQ=="),
                    BuyUrl="https://shop.example/buy-activation/2-devices-30-day-activation?promoCode=",
                    GradientStartColor = (Color)ColorConverter.ConvertFromString("#FFfb7ba2"),
                    GradientEndColor = (Color)ColorConverter.ConvertFromString("#622bb7"),
                    IsBestOffer=false,
                    product_id="19148170"
                }
            };

            // No awaiting happens here, so callers get the list synchronously inside a finished
            // task.
            return Task.FromResult<(List<JTariff> Tariffs, string ErrorMessage)>((_TariffTypes, null));
        }

        private void Commit()
        {
            // A successful key activation clears the stored website subscription and promo-code
            // info, then saves the shared authentication data. A save failure is only logged, so
            // Update still reports success.
            try
            {
                // Subscription Auth
                AuthManagment.Instance.AuthWebSite.Subscription.ClearSubscriptionInfo();
                // Promo code Auth
                AuthManagment.Instance.PromoCode.ClearInfo();

                // Save authentication data
                AuthManagment.Instance.SaveData();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while saving license date");
            }
        }

        private void RollBack()
        {
            // Reloads the shared authentication data through AuthManagment. A failure is logged
            // and swallowed, and the caller still returns its own error text.
            try
            {
                // Load user data
                AuthManagment.Instance.LoadData();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while rollback license date");
            }
        }

        /// <summary>
        /// Set to false when a fetch begins and to true only after a successful response has been
        /// parsed, so it stays false after any failed attempt.
        /// </summary>
        [JsonIgnore]
        public bool IsDataSyncedWithServer { get; private set; } = false;

        private async Task<string> UpdateLicenseInfo(string _licenseType = "", string _licenseCode = "")
        {
            try
            {
                // Defaults to the stored license. The arguments replace it only when both are
                // non-whitespace, so a type given without a code is ignored and the stored license
                // is refreshed instead.
                string LicenseType = Type;
                string LicenseCode = Code;

                // null or empty not allowed
                if (!string.IsNullOrWhiteSpace(_licenseType) && !string.IsNullOrWhiteSpace(_licenseCode))
                {
                    LicenseType = _licenseType;
                    LicenseCode = _licenseCode;

                    // The same pair as stored returns the already-activated message before any
                    // request is made. Update then treats it as an error and rolls back. The
                    // comparison is case-sensitive.
                    if (_licenseType.Equals(Type) && _licenseCode.Equals(Code))
                    {
                        // License Key Already Activated
                        // Cancel uploading, due to license info  is already updated
                        return LocService.GetString("LicenseAlreadyActivated");
                    }
                }

                // Set to false
                IsDataSyncedWithServer = false;

                // Check if license type and code exist
                if (string.IsNullOrWhiteSpace(LicenseType) || string.IsNullOrEmpty(LicenseCode))
                {
                    // Activation is empty
                    return LocService.GetString("LicenseValidNoFound");
                }

                // Build request param
                string params_ = SettingsUtility.LicenseApiURL + "subscription/info?license=" + LicenseType + "&code=" + encryptionUtils.CalculateMD5(LicenseCode);

                // Send request
                using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The query carries the license type as plain text and the code only as its
                    // MD5 hash.
                    var reqq = new HttpRequestMessage(HttpMethod.Get, params_);
                    reqq.Headers.Add("accept", "application/json");

                    HttpResponseMessage response;
                    try
                    {
                        // The 10-second client timeout surfaces as a TaskCanceledException. The
                        // filter below separates "no network" from "timed out". Other send errors
                        // reach the outer catch and return "Unknown error".
                        response = await client.SendAsync(reqq);
                    }
                    catch (TaskCanceledException ex) when (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        // No interent connection
                        LoggerService.LogError(ex, "No Internet connection");
                        return LocService.GetString("NoInternetConnection");
                    }
                    catch (TaskCanceledException ex)
                    {
                        LoggerService.LogError(ex, "Request timeout");
                        return LocService.GetString("ServerTimedOut");
                    }

                    // Any non-success status, whether 404 or 500, is reported as the key not being
                    // found on the server.
                    if (response.IsSuccessStatusCode)
                    {
                        // Read string from response json
                        var rootResult = await response.Content.ReadAsStringAsync();
                        // Parse the result
                        JObject jLicense = JObject.Parse(rootResult);
                        // All seven fields are written together under _syncLock. This is the only
                        // place in the class that takes the lock.
                        lock (_syncLock)
                        {
                            // Missing keys fall back to "", 0 or an empty list. A non-numeric
                            // "days_left" or "pc", or a body that is not a JSON object, throws
                            // into the outer catch.
                            Type = jLicense?["license"]?.ToString() ?? "";
                            Code = jLicense?["code"]?.ToString() ?? "";
                            DateCreated = jLicense?["created"]?.ToString() ?? "";
                            DateExpired = jLicense?["expired"]?.ToString() ?? "";
                            // A missing "days_left" becomes 0, so Update then rejects the license
                            // as expired.
                            DaysLeft = jLicense?["days_left"]?.ToObject<int>() ?? 0;
                            MaxDevices = jLicense?["pc"]?.ToObject<int>() ?? 0;
                            DeviceIDs = jLicense?["computers"]?.ToObject<List<string>>() ?? new List<string>();
                        }
                        // Updated sync variable
                        IsDataSyncedWithServer = true;

                        // Success
                        return "";
                    }
                    // License key not found
                    else
                    {
                        // The local fields keep their previous values here, and Update reloads the
                        // saved data through RollBack.
                        return LocService.GetString("LicenseKeyNotFoundOnServer");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error during subscription update data request");
                // A fixed English text, returned for parse errors and any other unexpected
                // failure.
                return "Unknown error";
            }
        }

        /// <summary>
        /// Registers SettingsUtility.UUIDDevice under the current Type, which UpdateLicenseInfo has
        /// just refreshed from the server.
        /// </summary>
        private async Task<string> AddDeviceToServer()
        {
            try
            {
                // Get the hardware info
                string ComputerId = SettingsUtility.UUIDDevice;

                // Check ID not empty
                if (string.IsNullOrEmpty(ComputerId))
                {
                    // No device ID
                    return "Error getting UUID";
                }

                // Token of secret key of the server
                var time = DateTime.Now.ToString("yyyyMMddHHmmss");
                // The timestamp uses local time in the format yyyyMMddHHmmss. The same string is
                // sent as "time", so the token and the sent time come from one value.
                var str = time + "SERVER_SECRET_PLACEHOLDER" + Type;

                // token = MD5(time + secret + license type)
                var md5token = encryptionUtils.CalculateMD5(str);

                // Build request param
                var parameters = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("time", time),
                    new KeyValuePair<string, string>("prg_id", "GALDEVEX Cleaner Windows"),
                    new KeyValuePair<string, string>("prg_ver", SettingsUtility.Version()),
                    new KeyValuePair<string, string>("comp_id", ComputerId),
                    new KeyValuePair<string, string>("token", md5token),
                    new KeyValuePair<string, string>("lic", Type)
                });

                // Send request
                using (HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                {
                    // The fields are posted as a URL-encoded form, with an accept header asking
                    // for JSON.
                    var processRequest = new HttpRequestMessage(HttpMethod.Post, SettingsUtility.LicenseApiURL + "lic/add-computer")
                    {
                        Content = parameters
                    };
                    processRequest.Headers.Add("accept", "application/json");

                    HttpResponseMessage response;
                    try
                    {
                        // Timeouts and offline failures are mapped to the same localized messages
                        // as in UpdateLicenseInfo.
                        response = await client.SendAsync(processRequest);
                    }
                    catch (TaskCanceledException ex) when (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        // No interent connection
                        LoggerService.LogError(ex, "No Internet connection");
                        return LocService.GetString("NoInternetConnection");
                    }
                    catch (TaskCanceledException ex)
                    {
                        LoggerService.LogError(ex, "Request timeout");
                        return LocService.GetString("ServerTimedOut");
                    }


                    // Make sure there is no error
                    if (response.IsSuccessStatusCode)
                    {
                        // Read the response content
                        var responseStr = await response.Content.ReadAsStringAsync();
                        // Device added to server
                        DeviceIDs.Add(SettingsUtility.UUIDDevice);
                        // Valid
                        return "";
                    }
                    else
                    {
                        // Any non-success status gives this localized text and logs the status
                        // code.
                        string result = LocService.GetString("LicenseErrorAddingDeviceToServer");
                        // Set the error status
                        LoggerService.LogError($"Server returned {response.StatusCode}: {result}");
                        // If the localization lookup yields an empty string, a fixed English text
                        // is returned, so a failure never comes back as "", which would count as
                        // success.
                        return string.IsNullOrEmpty(result) ? "Unknown error from server" : result;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error during subscription update data request");
                return "Unknown error";
            }
        }

        public bool ClearInfo()
        {
            // Resets all seven persisted fields to their initial values, so IsEmpty and
            // HasActivation report no license afterwards. It always returns true.
            Type = "";
            Code = "";
            DateCreated = "";
            DateExpired = "";
            DaysLeft = 0;
            MaxDevices = 0;
            DeviceIDs = new List<string>();

            return true;
        }

        /// <summary>
        /// Clears the record and saves the shared authentication data so the cleared state
        /// persists. No server request is made, so the device is not unregistered there.
        /// </summary>
        public void Remove()
        {
            // Clear data
            ClearInfo();

            // Success
            AuthManagment.Instance.SaveData();
        }
    }
}
