/*
 * Reports app events to a remote telemetry endpoint as JSON over HTTP POST. Each public method
 * builds a request with an event name and, where needed, fields on a dynamic payload. It then
 * passes the request to one of two private senders, which add the time, version, OS, locale and
 * device id, post it with a bearer token and write one log line. Auth and account-link events
 * share static state, so an end event can reuse the values given at its begin event. The
 * first-launch event is gated by a flag file on disk, and every public method catches and logs its
 * own failures instead of rethrowing them.
 */
using System;
using System.Dynamic;
using System.Text;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Shared.Extensions;
using Shared.Models;
using Shared.Utilities;
using RalriNia.Controller.Utilities;

namespace Shared.Services
{
    /// <summary>
    /// State lives in static fields, so every caller in the process shares one begin/end context
    /// for auth and one for account linking.
    /// </summary>
    public class TelemetryService
    {
        /// <summary>
        /// Service named at the last BEGIN_AUTH. It starts empty, is reset to empty after each
        /// END_AUTH, and is exposed read-only through LastAuthService.
        /// </summary>
        private static string _lastAuthService = string.Empty;
        /// <summary>
        /// Scene from the last BEGIN_AUTH, used when END_AUTH gets none. It is null until the first
        /// begin and empty after an end.
        /// </summary>
        private static string _lastScene;
        /// <summary>
        /// Method link from the last PURCHASE_LINK_ACC_BEGIN, used as the fallback for the matching
        /// end event.
        /// </summary>
        private static string _methodLink;
        /// <summary>
        /// Sent as the bearer credential on every request by both senders.
        /// </summary>
        private const string _token = "<TELEMETRY_API_TOKEN>";

        /// <summary>
        /// Send telemetry on first launch of the app.
        /// </summary>
        public static async Task SendFirstLaunchTelemetry()
        {
            // IsFirstLaunch marks the flag file while it checks, so this event is attempted at
            // most once per flag file, even when the send below fails.
            if (!IsFirstLaunch()) return;

            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = "FIRST_START"
                };
                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending first launch telemetry: {e.Message}");
            }
        }

        /// <summary>
        /// Reports a download, storing the given URL under installed_name in the payload.
        /// </summary>
        public static async Task SendUpdateDownloadTelemetry(string downloadUrl)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = "DOWNLOAD",
                };
                // The payload is created only when it is still null; the same guard appears before
                // every payload write in this class.
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.installed_name = downloadUrl;
                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending update download telemetry: {e.Message}");
            }
        }

        /// <summary>
        /// Read-only view of the service remembered from the last begin; it is empty outside a
        /// begin/end pair.
        /// </summary>
        public static string LastAuthService => _lastAuthService;

        /// <summary>
        /// A begin stores both arguments, and an end with an empty argument falls back to the
        /// stored one. Example: begin with ("mail", "settings"), then end with ("", null), sends
        /// END_AUTH with mail and settings, then clears both.
        /// </summary>
        public static async Task SendAuthTelemetry(string authService, bool isBegin, string scene)
        {
            try
            {
                // A begin overwrites the stored pair even with empty values, so an empty begin
                // leaves nothing for the end event to reuse.
                if (isBegin)
                {
                    _lastAuthService = authService;
                    _lastScene = scene;
                }

                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = isBegin ? "BEGIN_AUTH" : "END_AUTH",
                };
                // On a begin these fallbacks change nothing, because the stored values were just
                // set from the same arguments.
                authService = !string.IsNullOrEmpty(authService) ? authService : _lastAuthService;
                scene = !string.IsNullOrEmpty(scene) ? scene : _lastScene;
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.auth_service = authService;
                data.payload.scene = scene;

                // The event is dropped when either value is still empty after the fallback, for
                // example an end with no earlier begin.
                if (!string.IsNullOrEmpty(authService) && !string.IsNullOrEmpty(scene))
                    await InnerSendTelemetryAsync(data);

                // Clearing runs after the send attempt, whether the event was sent or dropped. A
                // second end without a new begin is therefore dropped.
                if (!isBegin)
                {
                    _lastAuthService = string.Empty;
                    _lastScene = string.Empty;
                }
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }
        /// <summary>
        /// Same begin/end pattern as auth, but with one stored value. Unlike auth, this event is
        /// sent even when the method link is empty.
        /// </summary>
        public static async Task SendPurchaseMethodLinkAcc(string methodLink, bool isBegin)
        {
            try
            {
                if (isBegin)
                {
                    _methodLink = methodLink;
                }

                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = isBegin ? "PURCHASE_LINK_ACC_BEGIN" :  "PURCHASE_LINK_ACC_END",
                };
                methodLink = !string.IsNullOrEmpty(methodLink) ? methodLink : _methodLink;
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.method_link = methodLink;

                await InnerSendTelemetryAsync(data);

                if (!isBegin)
                {
                    // Reset after the end, so a later end without a begin sends an empty link.
                    _methodLink = string.Empty;
                }
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }
        /// <summary>
        /// The events address: the program's setting TelemetryApiUrl (App.config appSettings) first.
        /// </summary>
        private static string EventsUrl(string country)
        {
            // A configured setting is used whole when present, and "events/store" is appended
            // directly, so the setting needs a trailing slash. Otherwise the host is built from
            // the country code passed in.
            return (ConfigurationManager.AppSettings["TelemetryApiUrl"] ?? $"https://{country}.telemetry.example/api/") + "events/store";
        }

        /// <summary>
        /// Fills the common fields, posts the event and logs one info line. That line holds any OS
        /// lookup error, the request body, and either the response text or the exception.
        /// Exceptions inside the try stop here, so callers see failures only in the log.
        /// </summary>
        private static async Task InnerSendTelemetryAsync(TelemetryRequestData data)
        {
            string locale = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Only the exact UI culture "ru-RU" selects "ru"; every other culture, including
            // "ru-BY", selects "com".
            string country = locale == "ru-RU" ? "ru" : "com";

            string url = EventsUrl(country);
            string version = Shared.Utilities.AssemblyUtility.AssemblyVersion;
            StringBuilder logText = new StringBuilder();
            try
            {
                // An OS lookup error is only logged, and the send goes on.
                var os = GALDEVEX_CustomActions.WMIUtility.GetOS(out string osError);
                if (!string.IsNullOrEmpty(osError))
                {
                    logText.Append($" InnerTelemetry error {osError}");
                }
                // UTC with millisecond precision and a literal Z suffix.
                data.event_time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                data.source_name = $"GALDEVEX Cleaner";
                data.source_version = version;
                data.os = "Windows";
                data.os_version = os.Version;
                // For example, "en-US" becomes "en_US"; the country choice above uses the original
                // hyphenated name.
                data.locale = locale.Replace("-", "_");
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.device_uuid = new WindowsUtility().GetDeviceUUID();
                // A one-element list, so the body is a JSON array holding this single event.
                var body = new List<TelemetryRequestData>() { data }.Serialize();
                logText.Append($" TELEMETRY started {body.Serialize()}");
                // The ten-second timeout surfaces as an exception, which the catch below logs.
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                using (StringContent content = new StringContent(body, Encoding.UTF8, "application/json"))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                    using (HttpResponseMessage response = await client.PostAsync(url, content))
                    {
                        // The response body is logged whatever the status code, and no status is
                        // checked, so non-success responses do not reach the catch.
                        string responseText = await response.Content.ReadAsStringAsync();
                        logText.Append($" response: {responseText}");
                    }
                }
            }
            catch (Exception e)
            {
                logText.Append($" Telemetry request to {url} failed - {e} {data}");
            }
            // Runs on both success and failure, so each call writes exactly one log entry.
            LoggerService.LogInfo($"{logText}");
        }

        /// <summary>
        /// Blocking twin of InnerSendTelemetryAsync with the same fields, timeout and logging. It
        /// waits on .Result for both the post and the response body, so the caller can be held for
        /// up to the timeout; SendEvent uses it.
        /// </summary>
        private static void InnerSendTelemetry(TelemetryRequestData data)
        {
            string locale = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string country = locale == "ru-RU" ? "ru" : "com";

            string url = EventsUrl(country);
            string version = Shared.Utilities.AssemblyUtility.AssemblyVersion;
            StringBuilder logText = new StringBuilder();
            try
            {
                var os = GALDEVEX_CustomActions.WMIUtility.GetOS(out string osError);
                if (!string.IsNullOrEmpty(osError))
                {
                    logText.Append($" InnerTelemetry error {osError}");
                }
                data.event_time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                data.source_name = $"GALDEVEX Cleaner";
                data.source_version = version;
                data.os = "Windows";
                data.os_version = os.Version;
                data.locale = locale.Replace("-", "_");
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.device_uuid = new WindowsUtility().GetDeviceUUID();
                var body = new List<TelemetryRequestData>() { data }.Serialize();
                logText.Append($" TELEMETRY started {body.Serialize()}");

                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                {
                    using (StringContent content = new StringContent(body, Encoding.UTF8, "application/json"))
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                        // .Result wraps failures in AggregateException, and the catch below logs
                        // it like any other exception.
                        using (HttpResponseMessage response = client.PostAsync(url, content).Result)
                        {
                            string responseText = response.Content.ReadAsStringAsync().Result;
                            logText.Append($" response: {responseText}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logText.Append($" Telemetry request to {url} failed - {e} {data}");
            }
            LoggerService.LogInfo($"{logText}");
        }

        /// <summary>
        /// Safety check of first launch 
        /// </summary>
        private static bool IsFirstLaunch()
        {
            try
            {
                // CommonApplicationData is machine-wide, so all users of the machine share the
                // flag.
                string appdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dir = Path.Combine(appdata, "{A6FDB00F-7B82-4DE1-BC9C-BF16AB9584CA}");
                string filePath = Path.Combine(dir, "install_flag.json");
                // Creates the folder when needed; a folder that already exists is not an error.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                InstallFlag flag = null;
                // A missing or unparseable file falls through to the fresh flag below, so a
                // corrupt file counts as a first launch.
                if (File.Exists(filePath) && File.ReadAllText(filePath).TryDeserialize(out flag))
                {
                    // A flag that is present but false is set to true and reports a first launch
                    // this one time.
                    if (!flag.FirstLaunched)
                    {
                        flag.FirstLaunched = true;
                        File.WriteAllText(filePath, flag.Serialize());
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                flag = new InstallFlag
                {
                    FirstLaunched = true
                };
                File.WriteAllText(filePath, flag.Serialize());
                return true;
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while checking first launch: {e.Message}");
            }

            // Any exception, such as missing write access, reports not-first-launch, so the event
            // is skipped rather than repeated.
            return false;
        }

        /// <summary>
        /// Reports a cancellation with seconds_left. The error is added only when non-empty, so
        /// otherwise the field is absent from the payload.
        /// </summary>
        public static async Task SendCancelSubscription(long secondsLeft, string error)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = "CANCEL_SUBSCRIPTION",
                };
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.seconds_left = secondsLeft;
                if(!string.IsNullOrEmpty(error))
                    data.payload.error = error;

                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }

        /// <summary>
        /// Sends an event carrying only its name and the common fields, blocking until the request
        /// ends or times out.
        /// </summary>
        public static void SendEvent(string eventName)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = eventName
                };

                InnerSendTelemetry(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }

        /// <summary>
        /// Async counterpart of SendEvent with the same request content.
        /// </summary>
        public static async Task SendEventAsync(string eventName)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = eventName
                };

                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }
        /// <summary>
        /// Sends PURCHASE_TAP_BUY with the product id under product_id.
        /// </summary>
        public static async Task SendPurchaseTapBuy(int productId)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = "PURCHASE_TAP_BUY",
                };
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.product_id = productId;
                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }
        /// <summary>
        /// Carries product_id in the same payload field as PURCHASE_TAP_BUY.
        /// </summary>
        public static async Task SendPurchaseBuyCompletion(int product_id)
        {
            try
            {
                TelemetryRequestData data = new TelemetryRequestData
                {
                    event_name = "PURCHASE_BUY_COMPLETION",
                };
                if (data.payload == null)
                    data.payload = new ExpandoObject();
                data.payload.product_id = product_id;

                await InnerSendTelemetryAsync(data);
            }
            catch (Exception e)
            {
                LoggerService.LogWarning(e, $"TelemetryService Error while sending end auth telemetry: {e.Message}");
            }
        }

        /// <summary>
        /// Shape of the flag file; its only property records whether the first-launch event has
        /// already been claimed.
        /// </summary>
        private class InstallFlag
        {
            public bool FirstLaunched { get; set; }
        }
    }
}
