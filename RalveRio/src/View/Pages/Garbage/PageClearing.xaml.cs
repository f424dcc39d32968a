/*
 * Clears the checked items of a garbage group when the page loads, then navigates to a finish page
 * with the total size. On load, GarbageClearing runs MainClear on a worker thread. MainClear shows
 * one result row per checked app, sizes a GarbageResult from the count of checked items so the
 * progress bar can advance, and passes each checked file to the cleaner one at a time. The group
 * is then pruned in place to its unchecked items and marked checked again through GarbageUtility.
 */
using AdvancedSharpAdbClient.Models;
using AdvancedSharpAdbClient;
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Controller.Utilities;
using RalveRio.Model.Garbage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shared.Services;
using Shared.Model.Garbage;
using ResultClearingStruct = RalriNia.View.Pages.PageClearing.ResultClearingStruct;
using System.Collections.ObjectModel;

namespace RalveRio.View.Pages.Garbage
{
    /// <summary>
    /// Логика взаимодействия для PageClearing.xaml
    /// </summary>
    public partial class PageClearing : Page
    {
        GarbageGroup garbageGroup { get; set; }
        BaseCleaner cleaner { get; set; }

        /// <summary>
        /// Set at the end of MainClear and read when navigating. It stays 0 if the group is null or
        /// an exception is thrown before the sum.
        /// </summary>
        long TotalSize;

        public PageClearing(GarbageGroup garbageGroup, BaseCleaner cleaner)
        {
            InitializeComponent();
            this.garbageGroup = garbageGroup;
            this.cleaner = cleaner;

            CustomProgressBar.Value = 1;

            this.Loaded += PageGarbageScaning_Loaded;
            Unloaded += PageScanning_Unloaded;
        }

        private void PageScanning_Unloaded(object sender, RoutedEventArgs e)
        {
            LottieAnimation.StopAnimation();
        }

        private async void PageGarbageScaning_Loaded(object sender, RoutedEventArgs e)
        {
            // The same garbageGroup object reaches PageFinish already pruned, because
            // GetUnCheckedItems changes it in place.
            await GarbageClearing(garbageGroup);
            this.NavigationService?.Navigate(new PageFinish(garbageGroup, TotalSize, cleaner));
        }

        async Task GarbageClearing(GarbageGroup garbageGroup)
        {
            // Task.Run keeps the clearing off the UI thread, so UI changes inside it go through
            // the dispatcher. Exceptions escaping MainClear or the pruning are swallowed here, and
            // navigation still happens.
            await Task.Run(async () =>
            {
                try
                {
                    await MainClear(garbageGroup);
                    // Reassigning only rebinds the local parameter. The pruning itself already
                    // changed the shared object.
                    garbageGroup = GetUnCheckedItems(garbageGroup);
                    GarbageUtility garbageUtility = new GarbageUtility();
                    garbageGroup.IsChecked = true;
                    garbageUtility.ChangeChildStatus(garbageGroup, true);
                    garbageUtility.SetItemsToRecommendedValues(garbageGroup);
                }
                catch (Exception e)
                {
                }
            }
            );

        }

        async Task MainClear(GarbageGroup garbageGroup)
        {
            try
            {
                if (garbageGroup != null)
                {
                    List<GarbageBase> garbageItems = garbageGroup.GarbageApps.Where(x => x.IsCheckedOrNull()).Cast<GarbageBase>().ToList();

                    ObservableCollection<ResultClearingStruct> resultRows = new ObservableCollection<ResultClearingStruct>();

                    foreach (var garbageItem in garbageItems)
                    {
                        resultRows.Add(new ResultClearingStruct()
                        {
                            TitleName = garbageItem.TitleName,
                            Icon = garbageItem.Icon,
                            Size = garbageItem.TotalSize
                        });
                    }
                    // This code runs inside Task.Run, so ItemsSource has to be set on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ItemsPanel.ItemsSource = resultRows;
                    });

                    // Sum of checked-or-null items across the selected apps. It drives progress:
                    // with 40 items, each item is worth 100.0 / 40 = 2.5 percent.
                    long count = garbageItems.Sum(x => x.CountIsCheckedOrNullItems);

                    // With zero items, nothing is cleared and no rows are flagged, but TotalSize
                    // is still summed below.
                    if (count > 0)
                    {
                        GarbageResult garbageResult = new GarbageResult(GaldeVexMode.Clearing)
                        {
                            countOnePercent = 100.0 / count,
                            progressBar = CustomProgressBar
                        };

                        foreach (var garbageItem in garbageItems)
                        {
                            // Only GarbageApp entries are cleared. Every selected entry still has
                            // its row flagged as deleted.
                            if (garbageItem is GarbageApp garbageApp)
                            {
                                await ClearApp(garbageApp, garbageResult);
                            }

                            // Rows are matched by TitleName, so when two items share a title only
                            // the first row is flagged.
                            var result = resultRows.Where(x => x.TitleName.Equals(garbageItem.TitleName)).FirstOrDefault();
                            if (result != null)
                            {
                                result.IsDeleted = true;
                            }
                        }
                    }
                    // Sums the sizes of all selected apps, whether or not their clearing ran.
                    TotalSize = garbageItems.Sum(x => x.TotalSize);
                }
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, "Clearing page");
            }


        }

        async Task ClearApp(GarbageApp garbageApp, GarbageResult garbageResult)
        {
            var selectedCategories = garbageApp.GarbageCategories
                .Where(x => x.IsCheckedOrNull());

            foreach (GarbageCategory garbageCategory in selectedCategories)
            {
                foreach (GarbageFile item in garbageCategory.GarbageFiles.Where(x => x.IsCheckedOrNull()))
                {
                    // Files are cleared one after another. Each call gets the device's
                    // InfoFetchCancellation token.
                    await cleaner.Clear(item, garbageResult, cleaner.jDevice.InfoFetchCancellation.Token);
                }
            }
        }

        GarbageGroup GetUnCheckedItems(GarbageGroup garbageGroup)
        {

            foreach (var garbageApp in garbageGroup.GarbageApps)
            {
                // Keeps only categories that are unchecked-or-null and still have children.
                garbageApp.GarbageCategories = garbageApp.GarbageCategories.Where(x => x.IsUnCheckedOrNull() && x.GetChild.Count > 0).ToList();
                foreach (var garbageCategory in garbageApp.GarbageCategories)
                {
                    garbageCategory.GarbageFiles = garbageCategory.GarbageFiles.Where(x => x.IsUnCheckedOrNull()).ToList();
                }
            }
            // Drops apps with no remaining items after the category and file filters.
            garbageGroup.GarbageApps = garbageGroup.GarbageApps.Where(x => x.CountItems > 0).ToList();

            return garbageGroup;
        }
    }

}
