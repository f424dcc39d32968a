/*
 * Cleans Opera browser data in three categories: cache, history and cookies. GetCategories builds
 * one GarbageCategory per category, and each one's funcClearing delegate calls ClearCache,
 * ClearHistory or ClearCookies. Each of these methods creates a fresh GarbageDirectoryService and
 * passes it to a series of FileUtility calls, so whatever those calls record is gathered on the
 * object it returns. The calls use relative patterns under the "Opera Software" folder in AppData,
 * plus older "Opera\Opera*" locations under AppData and LocalApplicationData. The constructor sets
 * the folder roots and the single FileUtility, which all three methods then share.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Annotation;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;

namespace RalriNia.Controller.Cleaners.Browsers
{
    /// <summary>
    /// Class for cleaning Opera garbage files
    /// </summary>
    [Cleaner]
    public class Opera : Chromium
    {
        /// <summary>
        /// Root folder exposed through AppPath; it is set once in the constructor and never
        /// changed.
        /// </summary>
        private readonly string mainPath;
        /// <summary>
        /// Base folder that every "Opera*\Default\..." pattern in this class is resolved against.
        /// </summary>
        private readonly string profileDefault;
        /// <summary>
        /// One FileUtility instance, reused by all three clearing methods and every category
        /// delegate.
        /// </summary>
        private readonly FileUtility fileUtility;

        public Opera()
        {
            fileUtility = new FileUtility();
            // string.Join puts a single backslash between the parts, so an AppData value of "X"
            // gives "X\Opera Software" with no doubled separator.
            mainPath =  string.Join(@"\", AppData, "Opera Software");
            // Same join as above. Patterns relative to this folder start with "Opera*" so that any
            // profile folder whose name begins with "Opera" is matched.
            profileDefault =  string.Join(@"\", AppData, "Opera Software");
        }

        public override string AppPath => mainPath;

        public override string AppName
        {
            get
            {
                return "Opera";
            }
        }
        public override string ProcessName
        {
            get
            {
                return "opera";
            }
        }

        /// <summary>
        /// A new MenuIcon is created on every read, so callers never share or mutate one instance.
        /// </summary>
        public override MenuIcon Icon
        {
            get
            {
                return new MenuIcon
                {
                    Name = "OperaIcon",
                    Width = 30,
                    Height = 30
                };
            }
        }

        public override bool IsVisible => true;

        /// <summary>
        /// Returns three categories in a fixed order: cache, history, cookies. The lambdas capture
        /// this instance, so they use its fields and fileUtility when they are invoked later.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return new List<GarbageCategory>
            {
                new GarbageCategory()
                {
                    // Name is a fixed key that does not change with language, while TitleName and
                    // Description are fetched through LocService. All three categories share the
                    // same Description string.
                    Name = "cache",
                    TitleName = LocService.GetString("CacheFiles"),
                    Description = LocService.GetString("BrowserOperaScanning"),
                    Icon = new MenuIcon()
                    {
                        Name = "GarbageBrowserCache",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = c => ClearCache(c)
                },
                new GarbageCategory()
                {
                    Name = "history",
                    TitleName = LocService.GetString("BrowserHistory"),
                    Description = LocService.GetString("BrowserOperaScanning"),
                    Icon = new MenuIcon()
                    {
                        Name = "GarbageBrowserHistory",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = d => ClearHistory(d)
                },
                new GarbageCategory()
                {
                    Name = "cookies",
                    TitleName = LocService.GetString("CookieFiles"),
                    Description = LocService.GetString("BrowserOperaScanning"),
                    Icon = new MenuIcon()
                    {
                        Name = "GarbageBrowserCookie",
                        Height = 30,
                        Width = 30
                    },
                    funcClearing = e => ClearCookies(e)
                }
            };
        }

        /// <summary>
        /// Gathers Opera cache, journal and cache-folder entries into one GarbageDirectoryService.
        /// It contains no await, so all the work runs synchronously before the returned Task
        /// completes.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCache(GarbageResult garbageResult)
        {
            // Created before the try block so both catch handlers can reach it. Cancellation then
            // returns whatever had been collected up to that point.
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                // Every DeleteByPath call in this method sits inside this check, so none of them
                // runs unless IsAnalizeMode is true.
                if (garbageResult.IsAnalizeMode)
                {
                    // With DeleteMode.glob, "Opera*\Default\History-journal" is matched under
                    // profileDefault. For example, "Opera Software\Opera
                    // Stable\Default\History-journal" would qualify.
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Affiliation Database-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\DIPS-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\History-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Login Data-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\MediaDeviceSalts-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Network Action Predictor-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Shortcuts-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Web Data-journal", DeleteMode.glob, garbageCategoryDirectoryService);

                    // The Jump List folders, like the GPUCache, File System and Service Worker
                    // folders below, use clearDirectory rather than glob.
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Jump List Icons", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Jump List IconsOld", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Network\Cookies-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Network\Trust Tokens-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Safe Browsing Network\Safe Browsing Cookies-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Shared Dictionary\db-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\WebStorage\QuotaManager-journal", DeleteMode.glob, garbageCategoryDirectoryService);

                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\GPUCache", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    // Code Cache is the only entry here that uses clearFilesInDir, unlike the
                    // clearDirectory entries around it.
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Code Cache", DeleteMode.clearFilesInDir, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\File System", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Service Worker", DeleteMode.clearDirectory, garbageCategoryDirectoryService);
                }

                // These three calls sit outside the IsAnalizeMode check, so they run in every
                // mode. Each one names the same Preferences file and passes a backslash-joined key
                // path as its third argument.
                fileUtility.ClearJsonByKey(profileDefault, @"Opera*\Default\Preferences", @"dns_prefetching\host_referral_list", garbageCategoryDirectoryService);
                fileUtility.ClearJsonByKey(profileDefault, @"Opera*\Default\Preferences", @"dns_prefetching\startup_list", garbageCategoryDirectoryService);
                fileUtility.ClearJsonByKey(profileDefault, @"Opera*\Default\Preferences", @"net\http_server_properties\servers", garbageCategoryDirectoryService);

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                // The catch for OperationCanceledException returns the partly filled service
                // instead of null, so results gathered before cancellation are kept.
                return garbageCategoryDirectoryService;
            }
            catch (Exception e)
            {
                // Any other failure is logged and turned into a null result, so callers of
                // funcClearing must handle null.
                LoggerService.LogError(e, "Error clearing cache in Opera browser");
                return null;
            }
        }

        /// <summary>
        /// Gathers cookie databases, their journals and the IndexedDB folder from the
        /// Chromium-style profile, plus cookies4.dat files from the older Opera layout. Each call
        /// is gated by IsAnalizeMode, as in ClearCache.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearCookies(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                if (garbageResult.IsAnalizeMode)
                {
                    // Cookies, Extension Cookies and their journals are matched by glob, while
                    // IndexedDB below is handled with clearDirectory.
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Cookies", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Cookies-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Extension Cookies", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Extension Cookies-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\IndexedDB", DeleteMode.clearDirectory, garbageCategoryDirectoryService);

                    // These two patterns use AppData directly with an "Opera\Opera*" prefix, not
                    // profileDefault. They cover cookies4.dat both at the profile root and inside
                    // a "profile" subfolder.
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\cookies4.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\profile\cookies4.dat", DeleteMode.glob,garbageCategoryDirectoryService);
                }

                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception e)
            {
                // Same handling as ClearCache: the exception is logged and null is returned in
                // place of a service.
                LoggerService.LogError(e, "Error clearing cookies in Opera browser");
                return null;
            }
        }

        /// <summary>
        /// Handles history in two steps: database cleanup through inherited Chromium helpers when
        /// IsClearingMode is true, then file gathering when IsAnalizeMode is true. Each step checks
        /// its flag on its own.
        /// </summary>
        public async Task<GarbageDirectoryService> ClearHistory(GarbageResult garbageResult)
        {
            GarbageDirectoryService garbageCategoryDirectoryService = new GarbageDirectoryService(garbageResult, false);

            try
            {
                // This is the only place in the class that checks IsClearingMode.
                if (garbageResult.IsClearingMode)
                {
                    // The inherited helpers take only the base folder and a pattern, not
                    // garbageCategoryDirectoryService, so nothing they do is recorded on the
                    // returned service.
                    ClearChromeHistory(profileDefault, @"Opera*\Default\History");
                    ClearChromeFavicons(profileDefault, @"Opera*\Default\Favicons");
                }

                if (garbageResult.IsAnalizeMode)
                {
                    // Chromium-profile history artifacts, such as Visited Links, Shortcuts and
                    // QuotaManager with its journal, are all matched by glob.
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\History Provider Cache", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Favicons-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Network Action Predictor", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Origin Bound Certs-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Shortcuts", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\Visited Links", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\QuotaManager", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\QuotaManager-journal", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\JumpListIconsOld", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(profileDefault, @"Opera*\Default\JumpListIcons", DeleteMode.glob, garbageCategoryDirectoryService);

                    // From here on the targets use the older Opera folder layout. Fixed
                    // "Opera\Opera\profile\..." paths use deleteFile, while "Opera*" wildcard
                    // paths use glob.
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\download.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera\profile\download.dat", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\search_field_history.dat", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera\profile\global.dat", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera\profile\typed_history.xml", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera\profile\vlink4.dat", DeleteMode.deleteFile, garbageCategoryDirectoryService);
                    // This pattern and the one at the end of the block use LocalApplicationData
                    // rather than AppData. In the usual glob sense, "????" matches a folder name
                    // of exactly four characters under vps.
                    fileUtility.DeleteByPath(LocalApplicationData, @"Opera\Opera\profile\vps\????\md.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\global_history.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\typed_history.xml", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Opera\Opera*\vlink4.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                    // Cached icon files are matched by extension, with one glob call each for gif,
                    // ico and idx.
                    fileUtility.DeleteByPath(LocalApplicationData, @"Opera\Opera*\icons\*.gif", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(LocalApplicationData, @"Opera\Opera*\icons\*.ico", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(LocalApplicationData, @"Opera\Opera*\icons\*.idx", DeleteMode.glob, garbageCategoryDirectoryService);
                    fileUtility.DeleteByPath(LocalApplicationData, @"Opera\Opera*\vps\????\md.dat", DeleteMode.glob, garbageCategoryDirectoryService);
                }
                return garbageCategoryDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageCategoryDirectoryService;
            }
            catch (Exception e)
            {
                // Same failure handling as the other two methods: the error is logged and the
                // delegate's Task yields null.
                LoggerService.LogError(e, "Error clearing search and download history files in Opera browser");
                return null;
            }
        }
    }
}
