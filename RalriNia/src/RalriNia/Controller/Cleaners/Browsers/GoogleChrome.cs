/*
 * Implements the Google Chrome cleaner on the Chromium base, offering three garbage categories:
 * cache, history and cookies. Each category's delegate calls ClearCache, ClearHistory or
 * ClearCookies. The constructor fixes the User Data root under LocalApplicationData and asks the
 * base GetProfiles for the profile folders once, so every clearing method walks that same list.
 * Each clearing method creates one GarbageDirectoryService from the GarbageResult, passes it into
 * every FileUtility call, and returns it. Which calls run depends on IsAnalizeMode and
 * IsClearingMode. Cancellation returns whatever was gathered, while any other exception is logged
 * and yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using Newtonsoft.Json;
using NLog;

namespace RalriNia.Controller.Cleaners.Browsers
{
    /// <summary>
    /// Chrome-specific cleaner; LocalApplicationData, GetProfiles, ClearChromeHistory and
    /// ClearChromeFavicons all come from the Chromium base class.
    /// </summary>
    [Cleaner]
    public class GoogleChrome : Chromium
    {
        /// <summary>
        /// Root of Chrome's User Data folder. Cache and history cleaning also touch files directly
        /// under it, and AppPath exposes it.
        /// </summary>
        private readonly string mainPath;
        private readonly string profileDefault;
        /// <summary>
        /// A single FileUtility instance is reused by every clearing method of this cleaner.
        /// </summary>
        private readonly FileUtility fileUtility;
        /// <summary>
        /// The empty initializer list is replaced in the constructor by the result of GetProfiles.
        /// That result is never refreshed, so a profile created after construction is only seen by
        /// a new instance.
        /// </summary>
        private readonly List<string> lstProfiles = new List<string>();

        public GoogleChrome()
        {
            fileUtility = new FileUtility();
            // Joining with a backslash separator gives, for LocalApplicationData X, the path
            // X\Google\Chrome\User Data.
            mainPath = string.Join("\\", LocalApplicationData, @"Google\Chrome\User Data");
            profileDefault = string.Join("\\", LocalApplicationData, @"Google\Chrome\User Data\Default");
            // This must come after mainPath is assigned, because GetProfiles is given that root;
            // profiles are read only this once.
            lstProfiles = base.GetProfiles(mainPath);
        }

        public override string AppPath => mainPath;

        public override string AppName => "Google Chrome";

        public override string ProcessName => "chrome";

        /// <summary>
        /// A new MenuIcon object is built on every read of this property.
        /// </summary>
        public override MenuIcon Icon => new MenuIcon
        {
            Name = "ChromeIcon",
            Width = 30,
            Height = 30
        };

        public override bool IsVisible => true;

        #region === [   categories   ] ===

        /// <summary>
        /// The garbageResult argument is not read here. Each category's funcClearing delegate
        /// receives a GarbageResult when it is invoked and forwards it unchanged. All three
        /// categories share the BrowserChromeScanning description.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new List<GarbageCategory>
            {
                new GarbageCategory
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("BrowserChromeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserCache", Height = 30, Width = 30 },
                    funcClearing = (d) => ClearCache(d)
                },
                new GarbageCategory
                {
                    Name = "history",
                    TitleName = LocService.GetString("BrowserHistory"),
                    Description = LocService.GetString("BrowserChromeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserHistory", Height = 30, Width = 30 },
                    funcClearing= ( e ) => ClearHistory(e)
                },
                new GarbageCategory
                {
                    Name = "cookies",
                    TitleName = LocService.GetString("CookieFiles"),
                    Description = LocService.GetString("BrowserChromeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserCookie", Height = 30, Width = 30 },
                    funcClearing = (p) => ClearCookies(p)
                },
            };
        }

        #endregion

        #region === [   cache   ] ===

        /// <summary>
        /// Per profile it makes ten DeleteByPath calls (analyze mode only) and three Preferences
        /// key clears (any mode), then handles the root. For example, two profiles in analyze mode
        /// give 20 profile deletions, 6 key clears, 3 root deletions and 2 Local State key clears.
        /// The body has no await, so it runs to completion synchronously before the Task is
        /// returned.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            // Every FileUtility call below reports into this one service, which is the method's
            // result even after cancellation.
            var garbageDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                foreach (var profile in lstProfiles)
                {
                    // Analize mode
                    if (garbageResult.IsAnalizeMode)
                    {
                        // Names are given relative to the profile folder. Directories such as File
                        // System and Service Worker use clearDirectory, while GPUCache, Cache,
                        // Code Cache and Media Cache use clearFilesInDir.
                        fileUtility.DeleteByPath(profile,    "Network Persistent State",             DeleteMode.deleteFile, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    "File System",                          DeleteMode.clearDirectory, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    @"Pepper Data\Shockwave Flash\CacheWritableAdobeRoot", DeleteMode.clearDirectory, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    "Service Worker",                       DeleteMode.clearDirectory, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    @"Storage\ext\*\*def\GPUCache",         DeleteMode.clearDirectory, garbageDirectoryService);

                        fileUtility.DeleteByPath(profile,    "GPUCache",                             DeleteMode.clearFilesInDir, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    @"Default\Application Cache",          DeleteMode.clearDirectory, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    "Cache",                                DeleteMode.clearFilesInDir, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    "Code Cache",                           DeleteMode.clearFilesInDir, garbageDirectoryService);
                        fileUtility.DeleteByPath(profile,    "Media Cache",                          DeleteMode.clearFilesInDir, garbageDirectoryService);
                    }
                    // clear Json Keys
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"dns_prefetching\host_referral_list", garbageDirectoryService);
                    // These Preferences key clears sit outside the IsAnalizeMode check, so they
                    // run for every profile in clearing mode as well. Key paths are written with
                    // backslashes, as in net\http_server_properties\servers.
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"dns_prefetching\startup_list",       garbageDirectoryService);
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"net\http_server_properties\servers", garbageDirectoryService);
                }
                // Root-level items are handled only after all profiles are done, and only in
                // analyze mode.
                if (garbageResult.IsAnalizeMode)
                {
                    fileUtility.DeleteByPath(mainPath, "Safe Browsing Channel IDs-journal",     DeleteMode.deleteFile, garbageDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "ShaderCache",                           DeleteMode.clearDirectory, garbageDirectoryService);
                    // Glob mode lets the pattern match many files: any root file starting with B
                    // and ending in .tmp, for example B12.tmp or Babc.tmp.
                    fileUtility.DeleteByPath(mainPath, @"B*.tmp",                               DeleteMode.glob, garbageDirectoryService);
                }
                // Local State sits in the User Data root rather than in a profile, so its two keys
                // are cleared once per call, in either mode.
                fileUtility.ClearJsonByKey(mainPath, "Local State", @"HostReferralList",        garbageDirectoryService);
                fileUtility.ClearJsonByKey(mainPath, "Local State", @"StartupDNSPrefetchList",  garbageDirectoryService);
                return garbageDirectoryService;
            }
            catch (OperationCanceledException) { return garbageDirectoryService; }
            catch (Exception ex)
            {
                // Cancellation, caught just above, returns the partly filled service. Any other
                // failure is logged and null is returned, so callers must handle null and lose the
                // items gathered before the error.
                LoggerService.LogError(ex, "Error clearing cache in Google Chrome browser");
                return null;
            }
        }

        #endregion

        #region === [   cookies   ] ===
        /// <summary>
        /// Every file call is inside the IsAnalizeMode check. In clearing mode the method returns
        /// the new service without making any FileUtility call.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCookies(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    foreach (var profile in lstProfiles)
                    {
                        // Cookie databases are listed both at profile level and under Network,
                        // each paired with its -journal file.
                        fileUtility.DeleteByPath(profile, "Cookies",                                DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Cookies-journal",                        DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies",                      DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies-journal",              DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies",                       DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies-journal",               DeleteMode.deleteFile, garbageCategoryDirectoryService);

                        // IndexedDB and the Flash WritableRoot are folders, so clearDirectory is
                        // used instead of deleteFile.
                        fileUtility.DeleteByPath(profile, "IndexedDB",                              DeleteMode.clearDirectory,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Pepper Data\Shockwave Flash\WritableRoot", DeleteMode.clearDirectory,   garbageCategoryDirectoryService);
                    }
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException) { return garbageCategoryDirectoryService; }
            catch (Exception ex)
            {
                // Logged and mapped to null, as in the other clearing methods.
                LoggerService.LogError(ex, "Error clearing cookies in Google Chrome browser");
                return null;
            }
        }
        #endregion

        #region === [   history   ] ===
        /// <summary>
        /// Clearing mode calls the base ClearChromeHistory and ClearChromeFavicons on the History
        /// and Favicons files. Those calls take no GarbageDirectoryService, so nothing they do is
        /// recorded in the returned service. Analyze mode passes a file list through DeleteByPath.
        /// With both flags set, each profile gets the base calls first and then the file list.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearHistory(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                foreach (var profile in lstProfiles)
                {
                    // Delete Mode
                    if( garbageResult.IsClearingMode )
                    {
                        ClearChromeHistory(profile, "History");
                        ClearChromeFavicons(profile, "Favicons");
                    }
                    // Analize mode
                    if (garbageResult.IsAnalizeMode)
                    {
                        // Names are relative to the profile folder; most are single files followed
                        // by their -journal companion.
                        fileUtility.DeleteByPath(profile, "Archived History",                           DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Archived History-journal",                   DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "DownloadMetadata",                           DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History-journal",                            DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        // In glob mode each ? matches exactly one character, so a name like
                        // History Index abcd-ef matches while History Index abc-ef does not.
                        fileUtility.DeleteByPath(profile, "History Index ????-??",                      DeleteMode.glob,            garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Index ????-??-journal",              DeleteMode.glob,            garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Provider Cache",                     DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor",                   DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor-journal",           DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Origin Bound Certs-journal",                 DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts",                                 DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts-journal",                          DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        // Thumbnails is passed twice, first as a single file and then as a
                        // directory whose files are cleared.
                        fileUtility.DeleteByPath(profile, "Thumbnails",                                 DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails",                                 DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails-journal",                         DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites",                                  DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites-journal",                          DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Visited Links",                              DeleteMode.deleteFile,      garbageCategoryDirectoryService);

                        fileUtility.DeleteByPath(profile, "QuotaManager",                               DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "QuotaManager-journal",                       DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        // Session Storage is a folder, so its files are cleared while the folder
                        // itself is kept.
                        fileUtility.DeleteByPath(profile, "Session Storage",                            DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);

                        // The four JumpList icon folders are emptied file by file rather than
                        // removed.
                        fileUtility.DeleteByPath(profile, "JumpListIconsMostVisited",                   DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsOld",                           DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsRecentClosed",                  DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIcons",                              DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    }
                    // clear Json Keys
                    fileUtility.ClearJsonByKey(profile, "Preferences", @"savefile", garbageCategoryDirectoryService);
                }
                // After the loop, which also clears the Preferences savefile key for every profile
                // in any mode, two root-level files are handled in analyze mode only.
                if (garbageResult.IsAnalizeMode)
                {
                    fileUtility.DeleteByPath(mainPath, "chrome_shutdown_ms.txt", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "Safe Browsing Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException) { return garbageCategoryDirectoryService; }
            catch (Exception ex)
            {
                // Any non-cancellation failure is logged and null is returned, discarding what was
                // gathered before it.
                LoggerService.LogError(ex, "Error clearing search and download history files in Google Chrome browser");
                return null;
            }
        }
        #endregion
    }
}
