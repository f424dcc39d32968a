/*
 * Implements the Microsoft Edge cleaner on the same Chromium base, with its User Data root under
 * Microsoft\Edge and process name msedge. GetCategories exposes cache, history and cookies, and
 * each delegate calls the matching method with the GarbageResult it receives. Profiles are read
 * once in the constructor, and every method walks them while feeding one GarbageDirectoryService
 * per call into FileUtility. No Preferences or Local State keys are cleared here. As a result,
 * cache and cookie work happens only in analyze mode, while history also runs the base history and
 * favicon clearing in clearing mode.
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
    /// Edge-specific cleaner; LocalApplicationData, GetProfiles and the history and favicon helpers
    /// come from the Chromium base class.
    /// </summary>
    [Cleaner]
    public class MicrosoftEdge : Chromium
    {
        /// <summary>
        /// Root of Edge's User Data folder. The cache and history methods also clean files directly
        /// under it.
        /// </summary>
        private readonly string mainPath;
        private readonly string profileDefault;
        /// <summary>
        /// One FileUtility instance is shared by all clearing methods.
        /// </summary>
        private readonly FileUtility fileUtility;
        /// <summary>
        /// Replaced in the constructor by the GetProfiles result and never refreshed, so a profile
        /// added later needs a new instance.
        /// </summary>
        private readonly List<string> lstProfiles = new List<string>();

        public MicrosoftEdge()
        {
            fileUtility = new FileUtility();
            // For LocalApplicationData X this gives X\Microsoft\Edge\User Data.
            mainPath = string.Join("\\", LocalApplicationData, @"Microsoft\Edge\User Data");
            profileDefault = string.Join("\\", LocalApplicationData, @"Microsoft\Edge\User Data\Default");
            // Must run after mainPath is set, since GetProfiles receives it.
            lstProfiles = base.GetProfiles(mainPath);
        }

        public override string AppPath => mainPath;

        public override string AppName => "Microsoft Edge";

        public override string ProcessName => "msedge";

        /// <summary>
        /// A fresh MenuIcon is created on each read.
        /// </summary>
        public override MenuIcon Icon => new MenuIcon
        {
            Name = "EdgeIcon",
            Width = 30,
            Height = 30
        };

        public override bool IsVisible => true;

        #region === [   categories   ] ===

        /// <summary>
        /// Build UI elements for cleaning or analyze
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            // The garbageResult parameter is unused; each delegate forwards the GarbageResult it
            // is later invoked with. All three categories share the BrowserEdgeScanning
            // description.
            return new List<GarbageCategory>
            {
                new GarbageCategory
                {
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("BrowserEdgeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserCache", Height = 30, Width = 30 },
                    funcClearing = (c) => ClearCache(c)
                },
                new GarbageCategory
                {
                    Name = "history",
                    TitleName = LocService.GetString("BrowserHistory"),
                    Description = LocService.GetString("BrowserEdgeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserHistory", Height = 30, Width = 30 },
                    funcClearing = (d) => ClearHistory(d)
                },
                new GarbageCategory
                {
                    Name = "cookies",
                    TitleName = LocService.GetString("CookieFiles"),
                    Description = LocService.GetString("BrowserEdgeScanning"),
                    Icon = new MenuIcon { Name = "GarbageBrowserCookie", Height = 30, Width = 30 },
                    funcClearing = ( e ) => ClearCookies(e)
                }
            };
        }

        #endregion

        #region === [   cache   ] ===
        /// <summary>
        /// All work is inside the IsAnalizeMode check. For example, three profiles give 27 profile
        /// calls and then two root calls, and clearing mode makes none. With no await, the body
        /// runs synchronously.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            // Every call reports into this single service, which is also returned on cancellation.
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    foreach (var profile in lstProfiles)
                    {
                        // Paths are relative to each profile folder; directories use
                        // clearDirectory or clearFilesInDir, and standalone files use deleteFile.
                        fileUtility.DeleteByPath(profile, "Network Persistent State", DeleteMode.deleteFile,      garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "File System",              DeleteMode.clearDirectory,  garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Service Worker",           DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Storage\ext\*\*def\GPUCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);

                        fileUtility.DeleteByPath(profile, "GPUCache",                 DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Default\Application Cache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        // Here Cache is cleared as a whole directory with clearDirectory, not file
                        // by file.
                        fileUtility.DeleteByPath(profile, "Cache",                    DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Code Cache",               DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Media Cache",              DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    }
                    // These root-level calls run once after the profile loop. In glob mode the
                    // pattern matches root files such as B7.tmp.
                    fileUtility.DeleteByPath(mainPath,    @"B*.tmp",                      DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath,    "ShaderCache",                  DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException) { return garbageCategoryDirectoryService; }
            catch (Exception ex)
            {
                // Non-cancellation failures are logged and turned into null, so callers must check
                // for null.
                LoggerService.LogError(ex, "Error clearing cache in Microsoft Edge browser");
                return null;
            }
        }
        #endregion

        #region === [   cookies   ] ===

        /// <summary>
        /// Only analyze mode makes any file calls. In clearing mode the returned service has
        /// received nothing.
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
                        // Cookie files are listed at profile level and under Network, each with
                        // its -journal companion.
                        fileUtility.DeleteByPath(profile, "Cookies",                                DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Cookies-journal",                        DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies",                      DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Extension Cookies-journal",              DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies",                       DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Network\Cookies-journal",               DeleteMode.deleteFile, garbageCategoryDirectoryService);

                        // These two entries are folders, so they use clearDirectory.
                        fileUtility.DeleteByPath(profile, "IndexedDB",                              DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, @"Pepper Data\Shockwave Flash\WritableRoot", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    }
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException) { return garbageCategoryDirectoryService; }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error Clearing Cookies in Microsoft Edge Browser");
                // Returning null drops any items gathered before the failure.
                return null;
            }
        }

        #endregion

        #region === [   history   ] ===
        /// <summary>
        /// Clearing mode runs the base ClearChromeHistory and ClearChromeFavicons on the History
        /// and Favicons files. These are not given the service, so they add nothing to the result.
        /// Analyze mode sends the list below through DeleteByPath, and with both flags set the base
        /// calls come first for each profile.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearHistory(GarbageResult garbageResult)
        {
            var garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                foreach (var profile in lstProfiles)
                {
                    // Delete Mode
                    if (garbageResult.IsClearingMode)
                    {
                        ClearChromeHistory(profile, "History");
                        ClearChromeFavicons(profile, "Favicons");
                    }
                    // Analize mode
                    if (garbageResult.IsAnalizeMode)
                    {
                        // Names are relative to the profile folder; most files are followed by
                        // their -journal companion.
                        fileUtility.DeleteByPath(profile, "Archived History",                           DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Archived History-journal",                   DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "DownloadMetadata",                           DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History-journal",                            DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        // In glob mode each ? matches one character, so History Index abcd-ef
                        // matches.
                        fileUtility.DeleteByPath(profile, "History Index ????-??",                      DeleteMode.glob,       garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Index ????-??-journal",              DeleteMode.glob,       garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "History Provider Cache",                     DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor",                   DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Network Action Predictor-journal",           DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Origin Bound Certs-journal",                 DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts",                                  DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Shortcuts-journal",                          DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        // Thumbnails appears twice, once as a file and once as a directory whose
                        // files are cleared.
                        fileUtility.DeleteByPath(profile, "Thumbnails",                                 DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails",                                 DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Thumbnails-journal",                         DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites",                                  DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Top Sites-journal",                          DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Visited Links",                              DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        // QuotaManager files are deleted, and Session Storage has its files
                        // cleared while the folder stays.
                        fileUtility.DeleteByPath(profile, "QuotaManager",                               DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "QuotaManager-journal",                       DeleteMode.deleteFile, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "Session Storage",                            DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);

                        // The four JumpList icon folders are emptied rather than deleted.
                        fileUtility.DeleteByPath(profile, "JumpListIconsMostVisited",                   DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsOld",                           DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIconsRecentClosed",                  DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                        fileUtility.DeleteByPath(profile, "JumpListIcons",                              DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    }
                }
                // These two root-level files are handled once per call, after every profile, and
                // only in analyze mode.
                if (garbageResult.IsAnalizeMode)
                {
                    fileUtility.DeleteByPath(mainPath, "chrome_shutdown_ms.txt",      DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(mainPath, "Safe Browsing Cookies-journal", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException) { return garbageCategoryDirectoryService; }
            catch (Exception ex)
            {
                // Logged and mapped to null, like the cache and cookie methods.
                LoggerService.LogError(ex, "Error clearing search and download history files in Microsoft Edge browser");
                return null;
            }
        }
        #endregion
    }
}
