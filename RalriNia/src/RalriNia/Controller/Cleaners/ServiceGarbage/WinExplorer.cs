/*
 * Clears Windows Explorer usage traces, mostly per-user registry keys under HKEY_CURRENT_USER plus
 * shortcut and jump-list files under the user's Recent folders. GetCategories exposes four
 * categories, and each one's funcClearing delegate calls a method with the same structure. That
 * method creates a GarbageDirectoryService from the GarbageResult and hands the same object to
 * every WinRegistryDelete or DeleteByPath call. It returns that service on success or
 * cancellation, and null after logging any other exception. Only ClearRecentDocuments touches
 * files, and it does so only in IsAnalizeMode. ClearMRU also sends a shell change notification in
 * IsClearingMode.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;

using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Garbage;
using RalriNia.Model.Annotation;
using RalriNia.Controller.Cleaners.Base;
using Shared.Model.Enums;
using RalriNia.Model.ComponentModel;

namespace RalriNia.Controller.Cleaners.ServiceGarbage
{
    [Cleaner]
    public class WinExplorer : BaseCleaner
    {
        private WindowsUtility windowsUtility;
        private FileUtility fileUtility;

        public WinExplorer()
        {
            windowsUtility = new WindowsUtility();
            fileUtility = new FileUtility();
        }

        /// <summary>
        /// Both AppPath and ProcessName are empty because these categories work on the registry and
        /// the user profile, not on one application's folder or process.
        /// </summary>
        public override string AppPath => "";
        public override string AppName => LocService.GetString("WindowsExplorer");
        public override string ProcessName => "";

        public override MenuIcon Icon => new MenuIcon { Name = "ChromeIcon" };
        public override bool IsVisible => true;

        /// <summary>
        /// The four entries are mru, recentDocs, menuRun and searchHistory, each bound through
        /// funcClearing to the Clear method of the same theme.
        /// </summary>
        public override List<GarbageCategory> GetCategories(GarbageResult garbageResult)
        {
            return [
                new() // reg key
                {
                    Name = "mru",
                    TitleName = LocService.GetString("MRU"),
                    funcClearing = (c) => ClearMRU(c)
                },
                new() // reg key
                {
                    Name = "recentDocs",
                    TitleName = LocService.GetString("RecentDocs"),
                    funcClearing = (d) => ClearRecentDocuments(d)
                },
                new() // reg key
                {
                    Name = "menuRun",
                    TitleName = LocService.GetString("WinMenuRun"),
                    funcClearing = (e) => ClearMenuRun(e)
                },
                new() // reg key
                {
                    Name = "searchHistory",
                    TitleName = LocService.GetString("SearchHistory"),
                    funcClearing = (p) => ClearSearchHistory(p)
                }];
        }

        /// <summary>
        /// Most Recently Used - 
        /// </summary>
        /// <param name="garbageResult"></param>
        /// <returns></returns>
        public async Task<GarbageDirectoryService> ClearMRU(GarbageResult garbageResult)
        {
            // This one service is passed to every registry call below and is the object returned,
            // so all of the method's work is collected in it.
            var garbageDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                // The four UserAssist Count keys are handled first, each with an empty value name.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{5E6AB780-7743-11CF-A12B-00AA004AE837}\Count", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{75048700-EF1F-11D0-9888-006097DEACF9}\Count", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{CEBFF5CD-ACE2-4F4F-9178-9926F41749EA}\Count", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\UserAssist\{F4E57C4B-2036-45F0-A9AB-443BCFE33D9F}\Count", "");

                // The shell notification runs only in IsClearingMode, after the UserAssist keys
                // and before the ComDlg32 and other MRU keys.
                if (garbageResult.IsClearingMode)
                {
                    windowsUtility.ShellChangeNotify();
                }

                // The keys from here on cover file-dialog history (ComDlg32), Find, computer
                // search, mapped network drives and printer ports.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\LastVisitedMRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\LastVisitedPidlMRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSaveMRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\Doc Find Spec MRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\FindComputerMRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\Map Network Drive MRU", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\PrnPortsMRU", "");
                // Reached only if every call returned normally. A throw from any key stops the
                // remaining keys from being processed.
                return garbageDirectoryService;
            }
            catch (OperationCanceledException)
            {
                // A cancellation returns the service holding whatever the earlier calls produced.
                return garbageDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing MRU");
                // Returns null after logging, which callers must tell apart from a service that
                // holds nothing.
                return null;
            }
        }
        /// <summary>
        /// Recently Open Documents
        /// </summary>
        /// <param name="garbageResult"></param>
        /// <returns></returns>
        public async Task<GarbageDirectoryService> ClearRecentDocuments(GarbageResult garbageResult)
        {
            var garbageDirectoryService = new GarbageDirectoryService(garbageResult);

            try
            {
                // File patterns run only in IsAnalizeMode. The RecentDocs registry call below runs
                // in every mode.
                if (garbageResult.IsAnalizeMode)
                {
                    // Two Recent folders are covered: the one directly under UserProfile and the
                    // one under AppData\Microsoft\Windows.
                    fileUtility.DeleteByPath(UserProfile, @"Recent\*.lnk", DeleteMode.glob, garbageDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Microsoft\Windows\Recent\*.lnk", DeleteMode.glob, garbageDirectoryService);
                    // The AutomaticDestinations and CustomDestinations subfolders hold jump-list
                    // files, matched by their file-name endings.
                    fileUtility.DeleteByPath(AppData, @"Microsoft\Windows\Recent\AutomaticDestinations\*.automaticDestinations-ms", DeleteMode.glob, garbageDirectoryService);
                    fileUtility.DeleteByPath(AppData, @"Microsoft\Windows\Recent\CustomDestinations\*customDestinations-ms", DeleteMode.glob, garbageDirectoryService);
                }

                // Runs after the file patterns and regardless of mode.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs", "");
                return garbageDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing MRU");
                return null;
            }
        }

        /// <summary>
        /// Menu "Execute"("Run")
        /// </summary>
        /// <param name="garbageResult"></param>
        /// <returns></returns>
        public async Task<GarbageDirectoryService> ClearMenuRun(GarbageResult garbageResult)
        {
            var garbageDirectoryService = new GarbageDirectoryService(garbageResult);
            try
            {
                // A single key holds the Run dialog history, so one call covers this category.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\RunMRU", "");
                return garbageDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing Run menu");
                return null;
            }
        }

        /// <summary>
        /// Cache search in Explorer, search history
        /// </summary>
        /// <param name="garbageResult"></param>
        /// <returns></returns>
        public async Task<GarbageDirectoryService> ClearSearchHistory(GarbageResult garbageResult)
        {
            var garbageDirectoryService = new GarbageDirectoryService(garbageResult);

            try
            {
                // Clears two keys: ACMru under Search Assistant and WordWheelQuery under Explorer.
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Search Assistant\ACMru", "");
                windowsUtility.winRegistry.WinRegistryDelete(Registry.CurrentUser, garbageDirectoryService,
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\WordWheelQuery", "");
                return garbageDirectoryService;
            }
            catch (OperationCanceledException)
            {
                return garbageDirectoryService;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error clearing search history in explorer");
                return null;
            }
        }
    }
}
