/*
 * Gathers three kinds of scan results: cleanup analysis for cleaner groups, installed
 * applications, and startup programs. RunGroups picks the groups and hands each one to Run. Run
 * creates every cleaner type of that group and passes it one GarbageResult that is shared across
 * the whole call. All loops poll AsyncHelper.IsCancellationRequested, and progress is reported
 * through PageScaning. Failures are logged through LoggerService and become empty or partial
 * results instead of exceptions.
 */
using RalriNia.Controller.Extensions;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using RalriNia.Model.Base;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using RalriNia.Model.Uninstaller;
using RalriNia.View.Pages.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriNia.Controller.Cleaners
{
    public  class GaldeVexRunner
    {
        /// <summary>
        /// The argument only supplies the tag that chooses which groups to scan. Example: with tag
        /// SmartScan and settings {A: true, B: false}, only group A is scanned. B is skipped, and
        /// so is any group with no key in the settings.
        /// </summary>
        public  async Task<List<GarbageGroup>> RunGroups(GarbageGroup selectedGarbageGroup)
        {
            var garbageGroups = new List<GarbageGroup>();
            try
            {
                // One result object is created per call, so every cleaner of every group receives
                // the same instance.
                var garbageResult = new GarbageResult(GaldeVexMode.Analize);
                var lstGabageGroups = new ConfigCleaner().GetGabageGroups().OfType<GarbageGroup>().ToList();

                if (selectedGarbageGroup.Tag == EnumCleanerMenu.SmartScan)
                {
                    var settingGroup = SettingsUtility.GetSettings().GroupForSmartScan;
                    lstGabageGroups = lstGabageGroups.Where(x => settingGroup.ContainsKey(x.Tag) && settingGroup[x.Tag]).ToList();
                }
                else
                {
                    lstGabageGroups = lstGabageGroups.Where(x => x.Tag == selectedGarbageGroup.Tag).ToList();
                }

                foreach (var garbageGroup in lstGabageGroups)
                {
                    // Cancellation is checked once per group, and groups finished before the
                    // request are still returned.
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    if (selectedGarbageGroup.Tag == EnumCleanerMenu.SmartScan)
                    {
                        // Only a smart scan updates the group name shown on the scanning page.
                        PageScaning.UpdateGroupName(garbageGroup.TitleName);
                    }

                    // Run rethrows cancellation, which lands in the catch below and returns the
                    // groups finished so far; the group being analysed at that moment is not
                    // added.
                    garbageGroup.GarbageApp = await Run(garbageGroup, garbageResult);
                    garbageGroups.Add(garbageGroup);
                }

                return garbageGroups;
            }
            catch (OperationCanceledException)
            {
                return garbageGroups;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error starting function 'Analysis'");
                return new List<GarbageGroup>();
            }
        }
        /// <summary>
        /// Builds one GarbageApp per installed cleaner, in the order of garbageGroup.types. Each
        /// type must derive from BaseCleaner and have a parameterless constructor. Otherwise
        /// creation or the cast throws, the group is logged and it yields an empty list.
        /// </summary>
        private  async Task<List<GarbageApp>> Run(GarbageGroup garbageGroup, GarbageResult garbageResult)
        {
            try
            {
                var garbageApps = new List<GarbageApp>();
                var windowsUtility = new WindowsUtility();

                foreach (var cleanerType in garbageGroup.types)
                {
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    var cleaner = (Cleaners.Base.BaseCleaner)Activator.CreateInstance(cleanerType);

                    // A cleaner whose application is not installed produces no entry at all.
                    if (!cleaner.IsInstalled())
                    {
                        continue;
                    }

                    var garbageApp = new GarbageApp();

                    garbageApp.Parent = garbageGroup;
                    garbageApp.Name = cleaner.AppName;
                    garbageApp.ProcessName = cleaner.ProcessName;
                    garbageApp.TitleName = cleaner.AppName;
                    garbageApp.IsVisible = cleaner.IsVisible;
                    garbageApp.Icon = cleaner.Icon;
                    garbageApp.Parent = garbageGroup;

                    // The cleaner receives both the shared result and its own app entry, which
                    // already carries its Parent group.
                    garbageApp.GarbageCategories = await cleaner.ExecutorCategoryFuncs(garbageResult, garbageApp);
                    garbageApps.Add(garbageApp);
                }

                return garbageApps;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so that RunGroups stops the whole scan instead of
                // treating it as one failed group.
                throw;
            }
            catch (Exception ex)
            {
                // Any other error costs only this group: its app list comes back empty, and
                // RunGroups still adds the group.
                LoggerService.LogError(ex, $"Error running 'Analyze' function for group {string.Join(" ", garbageGroup?.Name)}");
                return new List<GarbageApp>();
            }
        }

        /// <summary>
        /// Combines applications from the registry with those from the package store, with registry
        /// entries first. The scanning page is updated before each source is queried. If either
        /// query throws, the whole result is an empty collection.
        /// </summary>
        public  async Task<System.Collections.ObjectModel.ObservableCollection<InstalledAppEntity>> RunUninstallerApp()
        {
            try
            {
                PageScaning.UpdatePathScanning(LocService.GetString("UninstallerScanRegedit"));
                Uninstaller.Base.IUninstallerApp uninstaller = new Uninstaller.RegeditUninstaller();
                var appUninstallersRegedit = uninstaller.QueryApps();

                PageScaning.UpdatePathScanning(LocService.GetString("UninstallerScanMsStore"));
                Uninstaller.Base.IUninstallerApp uninstallerApp = new PackageUninstaller();
                var appUninstallersAppStore = uninstallerApp.QueryApps();

                appUninstallersRegedit.AddRange(appUninstallersAppStore);
                return appUninstallersRegedit.ToObservableCollection();                
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while collecting information about applications installed in the system");
                return new System.Collections.ObjectModel.ObservableCollection<InstalledAppEntity>();
            }
        }

        /// <summary>
        /// Startup programs from the Run keys (the user's, the machine's and its 32-bit view) and
        /// the user's and all users' Startup folders. The scanners share one set of seen names, so
        /// a program listed in two places appears once; a failure returns an empty collection.
        /// </summary>
        public  async Task<System.Collections.ObjectModel.ObservableCollection<StartupEntry>> RunStartupEntries()
        {
            try
            {
                var entries = new System.Collections.ObjectModel.ObservableCollection<StartupEntry>();
                const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
                const string run32 = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
                const string folder = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\StartupFolder";
                var resolver = new ProgramInfoResolver();
                var reader = new ComFileInfoReader();
                var seen = new HashSet<string>();
                // Each registry scanner gets the key path to open, the hive, and that path
                // prefixed with the hive name. Each folder scanner gets a hive-prefixed
                // StartupApproved path and the folder on disk.
                var scanners = new IStartupEntryScanner[]
                {
                    new RegistryStartupScanner(resolver, run, Microsoft.Win32.Registry.CurrentUser, @"HKCU\" + run),
                    new RegistryStartupScanner(resolver, run, Microsoft.Win32.Registry.LocalMachine, @"HKLM\" + run),
                    new RegistryStartupScanner(resolver, run32, Microsoft.Win32.Registry.LocalMachine, @"HKLM\" + run32),
                    new StartupFolderScanner(@"HKCU\" + folder, Environment.GetFolderPath(Environment.SpecialFolder.Startup), resolver, reader),
                    new StartupFolderScanner(@"HKLM\" + folder, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), resolver, reader)
                };

                // Cancellation is checked only between scanners, so a scanner that has started
                // runs to its end, and entries from finished scanners are returned.
                foreach (var scanner in scanners)
                {
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    foreach (var entry in scanner.EnumerateStartupEntries(seen))
                    {
                        entries.Add(entry);
                    }
                }
                return entries;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error while collecting startup programs");
                return new System.Collections.ObjectModel.ObservableCollection<StartupEntry>();
            }
        }
    }
}
