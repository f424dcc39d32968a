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
        /// Scans either every group enabled for smart scan or just the selected group. All groups
        /// share one analysis result. Stops between groups once cancellation is requested and
        /// returns what was collected; any failure is logged and yields an empty list.
        /// </summary>
        public  async Task<List<GarbageGroup>> RunGroups(GarbageGroup selectedGarbageGroup)
        {
            try
            {
                var garbageResult = new GarbageResult(GaldeVexMode.Analize);
                var lstGabageGroups = new ConfigCleaner().GetGabageGroups().OfType<GarbageGroup>().ToList();
                var garbageGroups = new List<GarbageGroup>();

                if (selectedGarbageGroup.Tag == EnumCleanerMenu.SmartScan)
                {
                    var settingGroup = SettingsUtility.GetSettings().GroupForSmartScan;
                    // A group missing from the smart scan settings is treated as disabled.
                    lstGabageGroups = lstGabageGroups.Where(x => settingGroup.ContainsKey(x.Tag) && settingGroup[x.Tag]).ToList();
                }
                else
                {
                    lstGabageGroups = lstGabageGroups.Where(x => x.Tag == selectedGarbageGroup.Tag).ToList();
                }

                foreach (var garbageGroup in lstGabageGroups)
                {
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    if (selectedGarbageGroup.Tag == EnumCleanerMenu.SmartScan)
                    {
                        // Only in smart scan is the current group name shown, since several groups
                        // run in sequence.
                        PageScaning.UpdateGroupName(garbageGroup.TitleName);
                    }

                    garbageGroup.GarbageApp = await Run(garbageGroup, garbageResult);
                    garbageGroups.Add(garbageGroup);
                }

                return garbageGroups;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Error starting function 'Analysis'");
                return new List<GarbageGroup>();
            }
        }
        /// <summary>
        /// Creates each cleaner, skips those not installed, and collects their categories.
        /// Cancellation is rethrown so it reaches the caller instead of being logged as a failure;
        /// other errors give an empty list for this group only.
        /// </summary>
        private  async Task<List<GarbageApp>> Run(GarbageGroup garbageGroup, GarbageResult garbageResult)
        {
            try
            {
                var garbageApps = new List<GarbageApp>();
                var windowsUtility = new WindowsUtility();

                foreach (var app in garbageGroup.types)
                {
                    if (AsyncHelper.IsCancellationRequested())
                    {
                        break;
                    }

                    // The cast throws if a listed type does not derive from BaseCleaner.
                    var instance = (Cleaners.Base.BaseCleaner)Activator.CreateInstance(app);

                    if (!instance.IsInstalled())
                    {
                        continue;
                    }

                    var garbageApp = new GarbageApp();

                    garbageApp.Parent = garbageGroup;
                    garbageApp.Name = instance.AppName;
                    garbageApp.ProcessName = instance.ProcessName;
                    garbageApp.TitleName = instance.AppName;
                    garbageApp.IsVisible = instance.IsVisible;
                    garbageApp.Icon = instance.Icon;
                    garbageApp.Parent = garbageGroup;

                    garbageApp.GarbageCategories = await instance.ExecutorCategoryFuncs(garbageResult, garbageApp);
                    garbageApps.Add(garbageApp);
                }

                return garbageApps;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error running 'Analyze' function for group {string.Join(" ", garbageGroup?.Name)}");
                return new List<GarbageApp>();
            }
        }

        /// <summary>
        /// Desktop apps from the registry come first, followed by store apps; a failure in either
        /// query returns an empty collection.
        /// </summary>
        public  async Task<System.Collections.ObjectModel.ObservableCollection<InstalledAppEntity>> RunUninstallerApp()
        {
            try
            {
                PageScaning.UpdatePathScanning(LocService.GetString("UninstallerScanRegedit"));
                Uninstaller.Base.IUninstallerApp uninstaller = new Uninstaller.RegeditUninstaller();
                var appUninstallersRegedit = uninstaller.QueryApps();

                PageScaning.UpdatePathScanning(LocService.GetString("UninstallerScanMsStore"));
                Uninstaller.Base.IUninstallerApp uninstallerApp = new Uninstaller.MsStoreUninstaller();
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
    }
}
