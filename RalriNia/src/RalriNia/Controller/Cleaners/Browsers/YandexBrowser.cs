/*
 * Yandex Browser cleaner built on the Chromium base. The constructor resolves the User Data folder
 * under local application data and collects its profile folders once. GetCategories exposes cache,
 * history and cookie categories whose funcClearing delegates call ClearCache, ClearHistory and
 * ClearCookies. Each of these methods creates its own GarbageDirectoryService from the
 * GarbageResult, passes it to the FileUtility calls so results accumulate in one place, and hands
 * it back to BaseCleaner.ConditionalExecutor. Per-path work is gated by the result's IsAnalizeMode
 * and IsClearingMode flags, while the JSON key clearing runs in every mode.
 */
using RalriNia.Controller.Cleaners.Base;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using Shared.Model.Enums;
using RalriNia.Model.ComponentModel;
using Shared.Services;
using RalriNia.Model.Garbage;
using System;
using System.Collections.Generic;

namespace RalriNia.Controller.Cleaners.Browsers
{
    [Cleaner]
    public class YandexBrowser: Chromium
    {
        /// <summary>
        /// Root User Data folder. It is also the AppPath that IsInstalled checks, and the base for
        /// browser-wide files that sit outside the profiles.
        /// </summary>
        private readonly string mainPath;
        private readonly string profile;
        private readonly FileUtility fileUtility;

        /// <summary>
        /// Filled by GetProfiles when the instance is built. Profile folders created later are not
        /// seen by this instance.
        /// </summary>
        private readonly List<string> lstProfiles = new List<string>();

        public YandexBrowser()
        {
            fileUtility = new FileUtility();

            // String.Join with a backslash separator yields, for example,
            // <LocalApplicationData>\Yandex\YandexBrowser\User Data. No existence check is made
            // here.
            mainPath = String.Join(@"\", LocalApplicationData, @"Yandex\YandexBrowser\User Data");
            profile = String.Join(@"\", LocalApplicationData, @"Yandex\YandexBrowser\User Data\Default");

            lstProfiles = GetProfiles(mainPath);
        }

        public override string AppPath => mainPath;

        public override string AppName => "Yandex Browser";

        /// <summary>
        /// IsRunning matches this through Process.GetProcessesByName, so any running process named
        /// browser makes this cleaner report the browser as running.
        /// </summary>
        public override string ProcessName => "browser";

        public override MenuIcon Icon => new MenuIcon
        {
            Name = "YandexIcon",
            Width = 30,
            Height = 30
        };

        public override bool IsVisible => true;

        /// <summary>
        /// Builds new category objects on every call, so ExecutorCategoryFuncs can set Parent and
        /// GarbageDirectory on them without touching an earlier run. The list order (cache,
        /// history, cookies) is the order in which they are scanned. All three share one
        /// Description, which is the text shown while each is scanned, and each funcClearing lambda
        /// captures this instance and its profile list.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new List<GarbageCategory>
            {
                new GarbageCategory
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("BrowserYandexScanning"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageBrowserCache",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = (GarbageResult c) => ClearCache(c)
                },
                new GarbageCategory
                {
                    Name = "history",
                    TitleName = LocService.GetString("BrowserHistory"),
                    Description = LocService.GetString("BrowserYandexScanning"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageBrowserHistory",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = (GarbageResult d) => ClearHistory(d)
                },
                new GarbageCategory
                {
                    Name = "cookies",
                    TitleName = LocService.GetString("CookieFiles"),
                    Description = LocService.GetString("BrowserYandexScanning"),
                    Icon = new MenuIcon
                    {
                        Name = "GarbageBrowserCookie",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = (GarbageResult e) => ClearCookies(e)
                }
            };
            
        }

        /// <summary>
        /// Collects cache entries for every profile first, then browser-wide ones, all into a
        /// single service. On cancellation the partly filled service is returned. Any other
        /// exception is logged and null is returned, which ConditionalExecutor turns into an empty
        /// GarbageDirectory.
        /// </summary>
        public async System.Threading.Tasks.Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                // The loop variable is each entry of lstProfiles and hides the profile field
                // inside the loop.
                foreach (var profile in lstProfiles)
                {
                    // Path entries are passed to FileUtility only in analyze mode. Each entry is
                    // named relative to the profile folder, and its DeleteMode (deleteFile,
                    // clearDirectory, clearFilesInDir or glob) tells FileUtility how to handle it.
                    if (garbageResult.IsAnalizeMode)
                    {
                        fileUtility.DeleteByPath(profile, "Network Persistent State", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "File System", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Pepper Data\Shockwave Flash\CacheWritableAdobeRoot", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Service Worker", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Storage\ext\*\*def\GPUCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"GPUCache", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Default\Application Cache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Cache", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Code Cache", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Media Cache", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    }
                    
                    // These calls sit outside the mode check, so the three Preferences keys are
                    // passed to ClearJsonByKey for every profile in every mode, using the same
                    // service.
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"dns_prefetching\host_referral_list", garbageCategoryDirectoryService);
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"dns_prefetching\startup_list", garbageCategoryDirectoryService);
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"net\http_server_properties\servers", garbageCategoryDirectoryService);
                }
                // These entries are looked up under mainPath rather than a profile, so they are
                // handled once after the profile loop. B*.tmp uses glob mode and matches names
                // that start with B and end in .tmp.
                if (garbageResult.IsAnalizeMode)
                {
                    fileUtility.DeleteByPath(mainPath, "Safe Browsing Channel IDs-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "ShaderCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "B*.tmp", DeleteMode.glob, garbageCategoryDirectoryService);
                }
                
                // Local State is read from mainPath, and both keys are passed for clearing in
                // every mode.
                fileUtility.ClearJsonByKey(mainPath, "Local State", "HostReferralList", garbageCategoryDirectoryService);
                fileUtility.ClearJsonByKey(mainPath, "Local State", "StartupDNSPrefetchList", garbageCategoryDirectoryService);
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cache in Yandex browser");
                return null;
            }
        }

        /// <summary>
        /// Every cookie and storage path is gated by IsAnalizeMode, so in any other mode the
        /// returned service gets nothing added. Error handling matches ClearCache: a partial
        /// service on cancellation, otherwise a logged error and null.
        /// </summary>
        public async System.Threading.Tasks.Task<GarbageDirectoryService> ClearCookies(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    foreach (var profile in lstProfiles)
                    {
                        // Cookie files are listed both at the profile root and under Network, each
                        // with its -journal companion.
                        fileUtility.DeleteByPath(profile, "Cookies", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "IndexedDB", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Pepper Data\Shockwave Flash\WritableRoot", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    }
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing cookies in Yandex browser");
                return null;
            }
        }

        /// <summary>
        /// Works per profile in two parts, one for clearing mode and one for analyze mode.
        /// Browser-wide files under mainPath are handled after the loop. Error handling matches
        /// ClearCache.
        /// </summary>
        public async System.Threading.Tasks.Task<GarbageDirectoryService> ClearHistory(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                foreach (var profile in lstProfiles)
                {
                    // ClearChromeHistory and ClearChromeFavicons come from the Chromium base and
                    // receive no service, so whatever they remove is not added to the returned
                    // result.
                    if (garbageResult.IsClearingMode)
                    {
                        ClearChromeHistory(profile, "History");
                        ClearChromeFavicons(profile, "Favicons");
                    }
                    
                    if (garbageResult.IsAnalizeMode)
                    {
                        fileUtility.DeleteByPath(profile, "Archived History", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Archived History-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "DownloadMetadata", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        // In a glob each ? stands for one character. This pattern matches History
                        // Index followed by four characters, a dash and two characters, and the
                        // next line matches the -journal files of the same shape.
                        fileUtility.DeleteByPath(profile, "History Index ????-??", DeleteMode.glob, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Index ????-??-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Provider Cache", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Origin Bound Certs-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        // Thumbnails is listed twice, once with deleteFile and once with
                        // clearFilesInDir, so FileUtility receives it under both modes.
                        fileUtility.DeleteByPath(profile, "Thumbnails", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Visited Links", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "QuotaManager", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "QuotaManager-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Session Storage", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsMostVisited", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsOld", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsRecentClosed", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIcons", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    }

                    // Outside the mode check, the savefile key in Preferences is passed for
                    // clearing for each profile in every mode.
                    fileUtility.ClearJsonByKey(profile, "Preferences", "savefile", garbageCategoryDirectoryService);
                }

                // These two files are looked up under mainPath rather than a profile, once per
                // call and only in analyze mode.
                if (garbageResult.IsAnalizeMode)
                {
                    fileUtility.DeleteByPath(mainPath, "chrome_shutdown_ms.txt", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "Safe Browsing Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                }
                
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing search and download history files in Yandex browser");
                return null;
            }
        }
    }
}
