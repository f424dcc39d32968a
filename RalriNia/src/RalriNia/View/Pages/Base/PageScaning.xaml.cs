/*
 * Shows progress while a scan runs: when loaded, the page picks the scan by the runtime type of
 * the selected group, runs it on a background thread and then navigates to the matching details
 * page. A duplicate-file group opened from PageStart goes to folder selection first, with no
 * search. The garbage, uninstaller and autorun scans each run through a GaldeVexRunner, with
 * AsyncHelper initialised before the run and cleaned up after it. Background code updates the
 * labels through static methods, which reach three TextBlocks through weak references and dispatch
 * each change to the UI thread. The stop button cancels both the AsyncHelper source and the
 * duplicate search's own source.
 */
using RalriNia.View.Pages.Apps.Autorun;
using RalriNia.View.Pages.Apps.Uninstaller;
using RalriNia.View.Pages.Files;
using Shared.Model;
using RalriNia.Model.Base;
using Shared.Model.Enums;
using Shared.Model.Files;
using Shared.Model.Files.Duplicates;
using RalriNia.Model.Uninstaller;
using Shared.Services;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RalriNia.Model;

namespace RalriNia.View.Pages.Base
{
    public partial class PageScaning : System.Windows.Controls.Page
    {
        /// <summary>
        /// The garbage scan sets this, either on the UI thread or in its catch, and the Loaded
        /// handler reads it to navigate.
        /// </summary>
        private PageResultDetails page;

        /// <summary>
        /// True when the group's Tag is SmartScan. It is passed both to PrepareResults and to
        /// PageResultDetails.
        /// </summary>
        private readonly bool IsSmartScan;

        private IGroup selectedGroup;

        /// <summary>
        /// Created anew on each duplicate search. It is null until the first search, so
        /// btnStop_Click uses a null-conditional call.
        /// </summary>
        private CancellationTokenSource _fileCancellationTokenSource;
        

        /// <summary>
        /// The only check made on it is whether it is a PageStart, which decides whether a
        /// duplicate group goes to folder selection or is searched at once.
        /// </summary>
        private object _sender;
        
        /// <summary>
        /// These static references are shared by all instances, and each constructor replaces them,
        /// so only the most recently constructed page gets label updates. A page must be
        /// constructed before any Update method is called. Because the references are weak, a
        /// discarded page can still be collected.
        /// </summary>
        private static WeakReference<TextBlock> _tbNameCategoryScanningWeakRef;

        private static WeakReference<TextBlock> _tbGroupNameWeakRef;

        private static WeakReference<TextBlock> _tbScanningPathWeakRef;
        public PageScaning(object sender, IGroup selectedGroup)
        {

            this.InitializeComponent();

            _sender = sender;

            _tbNameCategoryScanningWeakRef = new WeakReference<TextBlock>(this.tbNameCategoryScanning);
            _tbGroupNameWeakRef = new WeakReference<TextBlock>(this.tbGroupName);
            _tbScanningPathWeakRef = new WeakReference<TextBlock>(this.tbScanningPath);

            this.selectedGroup = selectedGroup;

            IsSmartScan = selectedGroup.Tag == EnumCleanerMenu.SmartScan;

            // The scan starts from Loaded rather than in the constructor, and Unloaded stops the
            // animation if the page leaves.
            this.Loaded += PageGarbageScaning_Loaded;
            this.Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LottieAnimation.StopAnimation();
        }

        /// <summary>
        /// The group types are tested in this order and the first match returns, so a group that
        /// fits several types takes the earliest branch. If no type matches, nothing navigates.
        /// </summary>
        private async void PageGarbageScaning_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            #region Select page

            if (this.selectedGroup is DuplicateFileGroup fileGroup)
            {
                // When the page is reached from PageStart, no search runs: the folder choices are
                // reset and the user picks folders.
                if (_sender is PageStart)
                {
                    fileGroup.ResetFolders();

                    this.NavigationService?.Navigate(new PageFileSelectFolder(fileGroup));

                    return;
                }

                try
                {
                    bool result = await ExecuteFileGroupTaskAsync(fileGroup);

                    // False means no duplicates were recorded in any selected folder. Found items
                    // are then cleared and the user returns to folder selection.
                    if (!result)
                    {
                        fileGroup.CleanFound();

                        this.NavigationService?.Navigate(new PageFileSelectFolder(fileGroup));

                        return;
                    }

                    this.NavigationService?.Navigate(new DuplicatedFileSearchDetails(fileGroup));
                }
                finally
                {
                    // The animation stops whether the search returned normally or threw.
                    LottieAnimation.StopAnimation();
                }

                return;
            }

            if (this.selectedGroup is GarbageGroup selectedGarbageGroup)
            {
                await ExecuteGarbageGroupTaskAsync(selectedGarbageGroup);

                // page is assigned inside the garbage task; if that task throws before the
                // assignment, its catch supplies an empty results page instead.
                this.NavigationService?.Navigate(page);

                return;
            }

            if (this.selectedGroup is UninstallerGroup uninstallerGroup)
            {
                // Failures are logged inside the task and replaced by an empty list, so this
                // branch always navigates to the details page.
                await ExecuteUninstallerAppTaskAsync(uninstallerGroup);

                this.NavigationService?.Navigate(new PageUninstallerAppsDetails(uninstallerGroup));

                return;
            }

            if (this.selectedGroup is CleanerMenuGroup autorunGroup)
            {
                await ExecuteAutorunAppTaskAsync(autorunGroup);

                this.NavigationService?.Navigate(new PageAutorunAppsDetails(autorunGroup));

                return;
            }

            #endregion
        }

        /// <summary>
        /// Runs the whole folder loop on a thread-pool thread. It returns true once at least one
        /// duplicate group has been recorded across all folders.
        /// </summary>
        private async Task<bool> ExecuteFileGroupTaskAsync(DuplicateFileGroup fileGroup)
        {
            return await Task.Run(async () =>
            {
                _fileCancellationTokenSource = new CancellationTokenSource();

                var fileSearcher = new DuplicateScanController();
                int fileCount = 0;

                // Each group of identical files goes into fileGroup.Duplicates on the UI thread,
                // since the result pages bind to it.
                fileSearcher.DuplicatesFound += (folder, files) =>
                {
                    Application.Current.Dispatcher.Invoke(() => fileGroup.AddDuplicates(folder, files));
                    // Sums the sizes of the reported groups: groups of 3 and 2 files give 5, which
                    // is then shown as the group name.
                    fileCount += files.Count();
                    UpdateGroupName($"{EngStringResource.RemovingSearchObjects.FirstWordUpperInLocale()}: {fileCount}");
                };

                // The duplicate search reports the folder it starts as a warning.
                fileSearcher.WarningReported += UpdatePathScanning;

                // Folders are searched one after another, each with its subfolders, so the found
                // count and the duplicates build up across all selected folders.
                foreach (var folder in fileGroup.SelectedFolders.Where(x => x.IsSelected))
                {
                    // Every folder sets the same title, the group's TitleName.
                    UpdateCategoryName(fileGroup.TitleName);

                    try
                    {
                        await fileSearcher.FindDuplicatesAsync(folder, true, _fileCancellationTokenSource.Token);
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        // A folder removed since it was chosen is skipped.
                        LoggerService.LogError(ex, "Duplicate search folder missing");
                    }
                }

                // Checked only after every selected folder has been searched or skipped.
                return fileGroup.Duplicates.Count > 0;
            });
        }

        /// <summary>
        /// On any failure, Children is set to an empty collection, so the details page still gets a
        /// list.
        /// </summary>
        private async Task ExecuteAutorunAppTaskAsync(CleanerMenuGroup selectedGroup)
        {
            try
            {

                await Task.Run(async () =>
                {
                    // btnStop_Click cancels this source through AsyncHelper, and the finally
                    // releases it with CleanUp.
                    Controller.Utilities.AsyncHelper.Init(new CancellationTokenSource());
                    var autorunsService = new Controller.Cleaners.GaldeVexRunner();

                    selectedGroup.Children = await autorunsService.RunStartupEntries();
                });
            }
            catch (Exception ex) 
            {
                Shared.Services.LoggerService.LogError(ex, "Error task");

                selectedGroup.Children = new System.Collections.ObjectModel.ObservableCollection<StartupEntry>();
            }
            finally
            {
                Controller.Utilities.AsyncHelper.CleanUp();
            }
        }

        /// <summary>
        /// The Loaded handler ignores the returned list and navigates through the page field
        /// instead.
        /// </summary>
        public async Task<List<GarbageGroup>> ExecuteGarbageGroupTaskAsync(GarbageGroup selectedGarbageGroup)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    Controller.Utilities.AsyncHelper.Init(new CancellationTokenSource());

                    var runner = new Controller.Cleaners.GaldeVexRunner();

                    List<GarbageGroup> garbageGroups = await runner.RunGroups(selectedGarbageGroup);

                    // The results are prepared before the details page reads them.
                    var cleanerService = new Controller.Services.GarbageCleanupService();

                    cleanerService.PrepareResults(garbageGroups, this.IsSmartScan);

                    // The page is created through the dispatcher because WPF objects belong to the
                    // thread that creates them, and the navigation happens on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.page = new PageResultDetails(garbageGroups, this.IsSmartScan);
                    });

                    return garbageGroups;
                });
            }
            catch (Exception ex) 
            {
                // Any failure, including cancellation, yields an empty list and, if none was built,
                // an empty results page.
                Shared.Services.LoggerService.LogError(ex, "Error task");

                // A page that was already built is kept. Otherwise an empty one is made so that
                // the later Navigate has a target.
                if (this.page == null)
                {
                    this.page = new PageResultDetails(new List<GarbageGroup>(), this.IsSmartScan);
                }

                return new List<GarbageGroup>();
            }
            finally
            {
                Controller.Utilities.AsyncHelper.CleanUp();
            }

        }

        /// <summary>
        /// Same pattern as the autorun scan: a failure is logged and leaves InstalledAppEntries as
        /// an empty collection.
        /// </summary>
        public async Task ExecuteUninstallerAppTaskAsync(UninstallerGroup uninstallerGroup)
        {
            try
            {
                await Task.Run(async () =>
                {
                    Controller.Utilities.AsyncHelper.Init(new CancellationTokenSource());
                    var uninstallerService = new Controller.Cleaners.GaldeVexRunner();

                    uninstallerGroup.InstalledAppEntries = await uninstallerService.RunUninstallerApp();
                });
            }
            catch (Exception ex)
            {
                Shared.Services.LoggerService.LogError(ex, "Error task");

                uninstallerGroup.InstalledAppEntries = new System.Collections.ObjectModel.ObservableCollection<InstalledAppEntity>();
            }
            finally
            {
                Controller.Utilities.AsyncHelper.CleanUp();
            }
        }

        /// <summary>
        /// Either source may be idle, and cancelling it then has no effect on the running scan.
        /// </summary>
        private void btnStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both sources are cancelled because the duplicate search uses its own token, while
            // the other scans use the shared AsyncHelper source.
            Controller.Utilities.AsyncHelper.CancelToken();
            _fileCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// If the TextBlock has been collected, the update is silently dropped. Invoke is
        /// synchronous, so the calling background thread waits until the UI thread has applied the
        /// text.
        /// </summary>
        public static void UpdateCategoryName(string categoryName)
        {
            if (_tbNameCategoryScanningWeakRef.TryGetTarget(out var tbNameCategoryScanning))
            {
                Application.Current.Dispatcher.Invoke(() =>
                    tbNameCategoryScanning.Text = categoryName
                );
            }
        }

        /// <summary>
        /// Works like UpdateCategoryName. The duplicate search uses it to show the running found
        /// count.
        /// </summary>
        public static void UpdateGroupName(string groupName)
        {
            if (_tbGroupNameWeakRef.TryGetTarget(out var tbGroupName))
            {
                Application.Current.Dispatcher.Invoke(() =>
                    tbGroupName.Text = groupName
                );
            }
        }

        /// <summary>
        /// Works like UpdateCategoryName. The duplicate search wires it to WarningReported, so
        /// folder names arrive here.
        /// </summary>
        public static void UpdatePathScanning(string pathScanning)
        {
            if (_tbScanningPathWeakRef.TryGetTarget(out var tbScanningPath))
            {
                Application.Current.Dispatcher.Invoke(() =>
                    tbScanningPath.Text = pathScanning
                );
            }
        }
    }
}
