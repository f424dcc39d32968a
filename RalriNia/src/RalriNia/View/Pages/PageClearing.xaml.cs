/*
 * Runs the cleanup of the garbage the user checked, then hands off to the finish page. On load it
 * first offers to close running programs whose garbage is checked, and unchecks those still
 * listed. Then, on a worker thread, it clears each checked app category by category while a
 * progress bar and result rows update. Afterwards it prunes the groups to what was left unchecked,
 * resets their check state, recalculates storage and builds the result-details page before
 * navigating to PageFinish.
 */
using Shared.Model;
using RalriNia.View.DialogWindow;
using RalriNia.Model.ComponentModel;
using RalriNia.Model.Garbage;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using RalriNia.View.Pages.Garbage;
using RalriNia.Model;
using RalriNia.Controller.Services;
using RalriNia.Controller.Utilities;
using Shared.Model.Enums;

namespace RalriNia.View.Pages
{
    /// <summary>
    /// Interaction logic for PageClearing.xaml
    /// </summary>
    public partial class PageClearing : Page
    {
        /// <summary>
        /// Groups from the caller; clearing prunes them in place before they are passed to
        /// PageFinish.
        /// </summary>
        private List<GarbageGroup> garbageGroups;
        /// <summary>
        /// Checked size summed in MainClear before anything is deleted, so it reports what was
        /// selected for clearing.
        /// </summary>
        private long TotalSize = 0;
        /// <summary>
        /// Set on the UI thread at the end of GarbageClearing and passed to PageFinish.
        /// </summary>
        private PageResultDetails pageResultDetails;
        private bool IsSmartScan = false;

        public PageClearing(List<GarbageGroup> garbageGroups, bool IsSmartScan)
        {
            InitializeComponent();
            this.garbageGroups = garbageGroups;
            this.IsSmartScan = IsSmartScan;
            CustomProgressBar.Value = 0;

            // Work starts on Loaded because the closing dialog needs Window.GetWindow(this), which
            // requires the page to be hosted in a window.
            Loaded += PageGarbageScaning_Loaded;
            Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, RoutedEventArgs e)
        {
            LottieAnimation.StopAnimation();
        }

        private async void PageGarbageScaning_Loaded(object sender, RoutedEventArgs e)
        {
            AppClosingWindow();
            await GarbageClearing(garbageGroups);
            // The field still holds the original group list, whose groups had their contents
            // pruned in place; TotalSize is the pre-clearing checked size.
            NavigationService?.Navigate(new PageFinish(garbageGroups, pageResultDetails, TotalSize));
        }

        private void AppClosingWindow()
        {
            try
            {
                // Only checked or indeterminate groups, and below them apps, are considered,
                // matching what MainClear clears.
                var groupsHaveApps = garbageGroups?.Where(x => x.IsCheckedOrNull()).ToList();
                if (groupsHaveApps?.Count > 0)
                {
                    List<GarbageApp> apps = new List<GarbageApp>();
                    foreach (GarbageGroup item in groupsHaveApps)
                    {
                        apps.AddRange(item.GarbageApp.Where(x => x.IsCheckedOrNull()).ToList());
                    }
                    var processesRunning = Process.GetProcesses().Select(x => x.ProcessName);

                    List<GarbageApp> appItems = apps.Where(x => processesRunning.Any(p => x.ProcessNames.Contains(p))).ToList();
                    if (appItems.Count > 0)
                    {
                        var window = Window.GetWindow(this);
                        var closeAppsDialog = new WindowProgramToClose((MainWindow)window, appItems);
                        // Modal, so clearing waits until the user closes the dialog.
                        closeAppsDialog.ShowDialog();
                        if (appItems?.Count > 0)
                        {
                            var appItemsName = appItems.Select(x => x.Name).ToList();
                            var garbageCleanupService = new GarbageCleanupService();
                            // Matching is by Name, so every checked app sharing a name with a
                            // listed app is unchecked, with parents and children updated, and
                            // MainClear skips it.
                            foreach (var appItem in apps)
                            {
                                if (appItemsName.Contains(appItem.Name))
                                {
                                    appItem.IsChecked = false;
                                    garbageCleanupService.SetIsCheckedAndParent(appItem, false);
                                    garbageCleanupService.UncheckedChilds(appItem);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and clearing proceeds with the current check
                // state.
                LoggerService.LogError(ex, "e625484f-f88b-4233-8568-18e156065d76");
            }


        }

        private async Task GarbageClearing(List<GarbageGroup> garbageGroups)
        {
            // Runs on a thread-pool thread; UI objects are touched only through the Dispatcher.
            await Task.Run(async () =>
            {
                await MainClear(garbageGroups);

                // Видалити старі значення
                garbageGroups = GetUnCheckedItems(garbageGroups);

                // оновити дані
                var garbageCleanupService = new GarbageCleanupService();
                // Whatever survives pruning is unchecked, with parents and children updated, so
                // nothing starts selected afterwards.
                foreach (var item in garbageGroups)
                {
                    item.IsChecked = false;
                    garbageCleanupService.SetIsCheckedAndParent(item, false);
                    garbageCleanupService.UncheckedChilds(item);
                }
                // Totals are recomputed from the pruned tree.
                new GarbageCleanupService().CalculateTotalStorage(garbageGroups, IsSmartScan);

                

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // PageResultDetails is a WPF element, so it is created on the UI thread;
                    // Invoke blocks, so the field is set before GarbageClearing completes.
                    pageResultDetails = new PageResultDetails(garbageGroups, IsSmartScan);
                });
            });
        }

        /// <summary>
        /// Clears every checked app, one row per app, the bar moving by one share per item. The
        /// total is the checked size before clearing.
        /// </summary>
        private async Task MainClear(List<GarbageGroup> garbageGroups)
        {
            try
            {
                // Flattens checked apps from checked groups; resultRows is built in the same
                // order, so index i pairs each app with its row.
                var garbageApps = garbageGroups.Where(x => x.IsCheckedOrNull()).SelectMany(x => x.GarbageApp).Where(x => x.IsCheckedOrNull()).ToList();
                var resultRows = garbageApps.Select(x => new ResultClearingStruct { TitleName = x.TitleName, Icon = x.Icon, Size = x.TotalSize }).ToList();
                Application.Current.Dispatcher.Invoke(() => ItemsPanel.ItemsSource = resultRows);

                TotalSize = garbageApps.Sum(x => x.TotalSize);
                long count = garbageApps.Sum(x => x.CountIsCheckedOrNullItems);
                // One share is 100 divided by the checked item count: 40 items give 2.5 each. With
                // no items the share is 0, avoiding the infinity that 100.0 / 0 gives.
                var garbageResult = new GarbageResult(GaldeVexMode.Clearing)
                {
                    countOnePercent = count > 0 ? 100.0 / count : 0,
                    progressBar = CustomProgressBar
                };

                // Apps are cleared one at a time, and a row is marked only after its app finishes;
                // an exception ends the loop and leaves later rows unmarked.
                for (int i = 0; i < garbageApps.Count; i++)
                {
                    await ClearApp(garbageApps[i], garbageResult);
                    resultRows[i].IsDeleted = true;
                }
            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so GarbageClearing still prunes and builds the result
                // page.
                LoggerService.LogError(ex, "Clearing page");
            }
        }

        /// <summary>
        /// Categories run in sequence and share one GarbageResult, whose garbageItems is
        /// overwritten before each category's funcClearing is awaited.
        /// </summary>
        private async Task ClearApp(GarbageApp garbageApp, GarbageResult garbageResult)
        {
            // Список категорій які треба очистити
            foreach (var garbageCategory in garbageApp.GarbageCategories.Where(x => x.IsCheckedOrNull()))
            {
                // Without a directory, an empty list is passed so that funcClearing and
                // FileUtility never receive null.
                garbageResult.garbageItems = garbageCategory.GarbageDirectory?.Items ?? new List<GarbageFile>();

                await garbageCategory.funcClearing.Invoke(garbageResult);

                // FileUtility runs only when the category's directory still contains checked or
                // indeterminate items after funcClearing.
                if (garbageCategory.GarbageDirectory?.CountIsCheckedOrNullItems > 0)
                {
                    // FileUtility gets the same list funcClearing received and reports progress
                    // through the shared garbageResult.
                    new FileUtility().GarbageClean(garbageResult.garbageItems, garbageResult, new GarbageDirectoryService(garbageResult, false));
                }
            }
        }


        /// <summary>
        /// Prunes the tree in place to what clearing left and returns only the groups that still
        /// have apps.
        /// </summary>
        private List<GarbageGroup> GetUnCheckedItems(List<GarbageGroup> garbageGroups)
        {

            foreach (var garbageGroup in garbageGroups)
            {
                foreach (var garbageApp in garbageGroup.GarbageApp)
                {

                    // Visible apps keep categories that are unchecked or indeterminate and still
                    // have children. For example, if category A was checked and cleared and B is
                    // unchecked with 3 children, only B remains.
                    if (garbageApp.IsVisible)
                    {
                        garbageApp.GarbageCategories = garbageApp.GarbageCategories.Where(x => x.IsUnCheckedOrNull() == true && x.GetChild.Count > 0).ToList();
                    }
                    else
                    {
                        // Other apps are filtered file by file, and a category survives only if
                        // its directory still has unchecked or indeterminate items.
                        List<GarbageCategory> garbageCategories = new List<GarbageCategory>();
                        foreach (var garbageCategory in garbageApp.GarbageCategories)
                        {

                            garbageCategory.GarbageDirectory.Items = GetUnCheckedGarbageFiles(garbageCategory.GarbageDirectory.Items);

                            if (garbageCategory.GarbageDirectory.Items.Count > 0)
                            {
                                garbageCategories.Add(garbageCategory);
                            }
                        }
                        garbageApp.GarbageCategories = garbageCategories;
                    }

                }
                // Apps with no categories left are dropped; groups with no apps are then excluded
                // from the returned list.
                garbageGroup.GarbageApp = garbageGroup.GarbageApp.Where(x => x.GarbageCategories.Count > 0).ToList();
            }

            return garbageGroups.Where(x => x.GarbageApp.Count > 0).ToList();
        }

        private List<GarbageFile> GetUnCheckedGarbageFiles(List<GarbageFile> garbageItems)
        {
            // Recursive: keeps unchecked or indeterminate entries and filters each kept
            // directory's children the same way, so a kept directory may end with empty Items.
            garbageItems = garbageItems.Where(x => x.IsUnCheckedOrNull()).ToList();
            foreach (var item in garbageItems)
            {
                if (item is GarbageDirectory garbageDirectory)
                {
                    garbageDirectory.Items = GetUnCheckedGarbageFiles(garbageDirectory.Items);
                }
            }
            return garbageItems;
        }

        /// <summary>
        /// Row model for the progress list; only IsDeleted notifies, because the other values are
        /// set once at creation.
        /// </summary>
        public class ResultClearingStruct : INotifyPropertyChanged
        {
            public string TitleName { get; set; }
            public MenuIcon Icon { get; set; }
            public long Size { get; set; }

            private bool _isDeleted;
            public bool IsDeleted
            {
                get => _isDeleted; set
                {
                    // Notifies only on a real change, so setting true twice updates the row once.
                    if (_isDeleted != value)
                    {
                        _isDeleted = value;
                        OnPropertyChanged(nameof(IsDeleted));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
