/*
 * Holds the program's settings state in static members: service addresses that App.config
 * appSettings can override, the per-user settings.json path under local application data, and a
 * cached ProgramSettings object. LoadSettings fills the cache from the per-user file. When that
 * file is missing, it writes a default file first. It always overrides IsAutoRun with the current
 * Run-key state. SaveSettings serializes back to the same file, writing enums as names.
 * GetSettings only returns the cache, so it is null, and the parameterless SaveSettings has
 * nothing to write, until LoadSettings has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Configuration;
using System.Linq;
using RalriNia.Controller.Cleaners;
using Shared.Model.Enums;
using Shared.Model.Settings;
using Shared.Services;
using Microsoft.Win32;

namespace RalriNia.Controller.Utilities
{
    public static class SettingsUtility
    {        
        public static readonly string PurchaseUrl = "https://vendor-site.example/purchase/";
        public static readonly string ForeignPurchaseUrl = "https://vendor-intl.example/purchase/";
        public static readonly string PrivacyPolicyUrl = "https://vendor-site.example/privacy-policy/";
        public static readonly string ForeignPrivacyPolicyUrl = "https://vendor-intl.example/privacy-policy/";
        public static readonly string TermsUrl = "https://vendor-site.example/terms/";
        public static readonly string ForeignTermsUrl = "https://vendor-site.example/terms/";
        /// <summary>
        /// Each of these four addresses can be replaced by an appSettings entry whose key is the
        /// field's own name; without that entry the built-in address is kept.
        /// </summary>
        public static readonly string SignInApiUrl = FromAppSettings(nameof(SignInApiUrl), "https://vendor-site.example/web-oauth-in-app/");
        public static readonly string SignInMailApiUrl = FromAppSettings(nameof(SignInMailApiUrl), "https://vendor-site.example/auth/mailer/");
        public static readonly string SubscriptionApiUrl = FromAppSettings(nameof(SubscriptionApiUrl), "https://billing.example/api/");
        public static readonly string LicenseApiURL = FromAppSettings(nameof(LicenseApiURL), "https://licensing.example/api/");
        /// <summary>
        /// The sign-in services' codes the sign-in buttons report (as on the payment page); none for
        /// an unknown button.
        /// </summary>
        public const string AuthYandex = "yaau", AuthApple = "apau", AuthGoogle = "gauth", AuthMail = "mlau", AuthDefault = "";

        /// <summary>
        /// Cache shared by GetSettings, both SaveSettings overloads and GetValueInBool;
        /// LoadSettings is the only code here that assigns it.
        /// </summary>
        private static ProgramSettings _ProgramSettings;
        /// <summary>
        /// Settings file shipped beside the executable; InitSettingsUserFolder uses it as the
        /// template for the per-user copy.
        /// </summary>
        private static string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
        public static string PathToUserSettingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GALDEVEX Cleaner");
        /// <summary>
        /// Static initializers run in textual order, so this must stay below
        /// PathToUserSettingsFolder; above it, Path.Combine would get null and the type initializer
        /// would throw.
        /// </summary>
        private static string SettingsFileUser = Path.Combine(PathToUserSettingsFolder, "settings.json");
        public static string PathToProgramFolder = AppDomain.CurrentDomain.BaseDirectory;

        public static string UUIDDevice;


        public static List<string> StartUpKeys = [];

        /// <summary>
        /// Runs once, before the first access to any member, so even reading a URL field triggers
        /// the registry lookup; GetDeviceUUID catches its own failures.
        /// </summary>
        static SettingsUtility()
        {
            UUIDDevice = new WindowsUtility().GetDeviceUUID();
        }

        /// <summary>
        /// Copies the shipped file only when no user copy exists, so existing user settings are
        /// never overwritten; any I/O failure, such as a missing template, is logged and swallowed.
        /// </summary>
        private static void InitSettingsUserFolder()
        {
            try
            {
                if (!Directory.Exists(PathToUserSettingsFolder))
                {
                    Directory.CreateDirectory(PathToUserSettingsFolder);
                }

                if (!File.Exists(SettingsFileUser))
                {
                    File.Copy(SettingsFile, SettingsFileUser);
                }
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Error while creating user GALDEVEX folder");
            }
        }

        /// <summary>
        /// The program's own setting (App.config appSettings) under that name, else the given address.
        /// </summary>
        private static string FromAppSettings(string name, string fallback)
        {
            return ConfigurationManager.AppSettings[name] ?? fallback;
        }

        /// <summary>
        /// Builds a new ConfigCleaner on every read, so callers in a loop should keep the result.
        /// </summary>
        public static Dictionary<string, string> DictAvailableUILangs => new ConfigCleaner().dictAvailableUILangs;

        /// <summary>
        /// The bool setting of that name in ProgramSettings; false when there is none.
        /// </summary>
        public static bool GetValueInBool(string name)
        {
            // An unknown name leaves property null and gives false; a property whose type is not
            // exactly bool, bool? included, also gives false without the cast being tried. Nothing
            // cached yet means the settings are loaded from disk first.
            var property = typeof(ProgramSettings).GetProperty(name);
            var settings = GetSettings() ?? LoadSettings();
            return property?.PropertyType == typeof(bool) && (bool)property.GetValue(settings);
        }

        public static string GetUserAgent()
        {
            return $"{Assembly.GetEntryAssembly()?.GetName().Name ?? "RalriNia"}/{Version()} ({Environment.OSVersion})";
        }

        public static string Version()
        {
            // Version of the assembly that contains this class, which can differ from the entry
            // assembly named in GetUserAgent; no version gives an empty string.
            return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
        }

        public static ProgramSettings GetSettings()
        {
            return _ProgramSettings;
        }

        public static void SaveSettings(ProgramSettings settings)
        {
            // LoadSettings registers the same enum converter, so the file round-trips with enums
            // as names.
            var options = new JsonSerializerOptions
            {
                WriteIndented = true,
                Converters = { new JsonStringEnumConverter() }
            };
            var jSettings = JsonSerializer.Serialize(settings, options);

            Directory.CreateDirectory(PathToUserSettingsFolder);

            File.WriteAllText(SettingsFileUser, jSettings);
        }

        public static void SaveSettings()
        {
            // Writes the cache, so LoadSettings must have run before this is called.
            SaveSettings(GetSettings());
        }

        public static ProgramSettings LoadSettings()
        {
            Directory.CreateDirectory(PathToUserSettingsFolder);

            // First run: build defaults and write them, then fall through so the returned object
            // is read back from the file exactly as on later runs.
            if (!File.Exists(SettingsFileUser))
            {
                _ProgramSettings = new ProgramSettings();

                // Five cleaner groups start enabled for smart scan; groups not listed are simply
                // absent from the dictionary.
                _ProgramSettings.GroupForSmartScan = new()
                {
                    { EnumCleanerMenu.WindowsTrash, true },
                    { EnumCleanerMenu.Mails, true },
                    { EnumCleanerMenu.Downloads, true },
                    { EnumCleanerMenu.Recycle, true },
                    { EnumCleanerMenu.Browsers, true },
                    
                };

                _ProgramSettings.IsAutoRun = CheckAutorun();

                SaveSettings(_ProgramSettings);
            }
            
            var content = File.ReadAllText(SettingsFileUser);
            var options = new JsonSerializerOptions

            {
                Converters = { new JsonStringEnumConverter() }
            };

            // Replaces the cached object, so a reference taken earlier from GetSettings is no
            // longer the one SaveSettings() writes.
            _ProgramSettings = JsonSerializer.Deserialize<ProgramSettings>(content, options);

            // The registry decides autorun: whatever IsAutoRun the file holds is replaced on each
            // load.
            _ProgramSettings.IsAutoRun = CheckAutorun();

            return _ProgramSettings;
        }

        /// <summary>
        /// True only when the current user's Run key holds a value named "RalriNia"; a missing key
        /// or any exception reads as false.
        /// </summary>
        private static bool CheckAutorun()
        {
            try
            {
                // Opened with write access although only read; if that access is refused, the
                // exception takes the catch path and reads as false, like a missing value.
                using var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                
                if (registryKey == null)
                {
                    LoggerService.LogError("Failed to open registry key.");
                    return false;
                }

                return registryKey.GetValue("RalriNia") != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
