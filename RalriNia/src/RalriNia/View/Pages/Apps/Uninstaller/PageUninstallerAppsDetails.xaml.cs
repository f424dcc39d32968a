/*
 * Shows one group of installed apps in a grid, lets the user sort it, search it by name, uninstall
 * a selected app or delete only its registry record, and close back to the start page. The group's
 * InstalledAppEntries collection is the single list that every path edits in place; the grid is
 * bound to it directly, or to a filtered copy while a search query is set, so each path that
 * removes entries re-runs the search to refresh that copy. Loaded binds the grid, builds the sort
 * popup model before the first sort, and starts a one-second timer that drops entries whose
 * registry key has vanished. Uninstalls run on the thread pool and report back through
 * UpdateDataGrid, which switches to the UI thread; Unloaded stops the timer and cancels the token
 * those uninstalls were given.
 */
using RalriNia.Controller.Extensions;
using RalriNia.Controller.Uninstaller;
using RalriNia.Controller.Uninstaller.Base;
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.View.Controls;
using RalriNia.View.DialogWindow;
using RalriNia.View.Pages.Base;
using Microsoft.Win32;
using Shared.Extensions;
using Shared.Model.Enums;
using RalriNia.Model.Uninstaller;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SortingComponent;
using RalriNia.View.Base;
using CybeDor.Model.Enums;

namespace RalriNia.View.Pages.Apps.Uninstaller
{
    /// <summary>
    /// Interaction logic for PageUninstallerAppsDetails.xaml
    /// </summary>
    public partial class PageUninstallerAppsDetails : Page, IDisposable
    {
        /// <summary>
        /// The group passed in by the caller; its InstalledAppEntries collection is re-sorted,
        /// filtered and pruned by this page, and the same group is handed on to PageStart when the
        /// page closes.
        /// </summary>
        private UninstallerGroup uninstallerGroup;
        /// <summary>
        /// Created in Loaded to call UpdateUITimer every second, and stopped in Dispose.
        /// </summary>
        private AsyncTimer asyncTimer;
        /// <summary>
        /// Token source whose token is passed to every uninstall started from this page; Dispose
        /// cancels it when the page unloads.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Used by the timer to test whether a registry key still exists, and by
        /// RemoveAppRecordFromRegedit to split RegeditFullPath into a base key and a subkey path.
        /// </summary>
        private WinRegistryUtility winRegistryUtility; 
        /// <summary>
        /// Only wires events and stores the group; the grid is not filled until Loaded.
        /// </summary>
        public PageUninstallerAppsDetails(UninstallerGroup uninstallerGroup)
        {
            InitializeComponent();
            // The search box passes its current query text, which SearchTextBox_OnTextChanged
            // turns into a new grid source.
            tbSearchBox.SearchTextChanged += SearchTextBox_OnTextChanged;
            winRegistryUtility = new WinRegistryUtility();
            this.uninstallerGroup = uninstallerGroup;
            Loaded += PageResultDetails_Loaded;
            Unloaded += PageResultDetails_UnLoaded;
        }

        /// <summary>
        /// CreateSortFilter must run before DataGridUninstallAppRefresh, because the refresh reads
        /// popupSortFilter.DataContext as a SortViewModel and uses its SelectedGroup and
        /// SelectedOption.
        /// </summary>
        private void PageResultDetails_Loaded(object sender, RoutedEventArgs e)
        {
            dgInstalledApps.ItemsSource = uninstallerGroup.InstalledAppEntries;
            SetHeaderText();
            CreateSortFilter();
            DataGridUninstallAppRefresh();

            // Polls registry keys once per second for the page's lifetime; see UpdateUITimer.
            asyncTimer = new AsyncTimer(UpdateUITimer, TimeSpan.FromSeconds(1));
            asyncTimer.Start();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Leaving the page disposes it, so the timer stops and any running uninstall sees its
        /// token cancelled.
        /// </summary>
        private void PageResultDetails_UnLoaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }



        /// <summary>
        /// Stops the timer, cancels the token source if not already cancelled, then disposes it;
        /// any exception in these steps is caught and ignored. The fields keep their references,
        /// and a later Loaded creates new ones.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (asyncTimer != null)
                {
                    asyncTimer.Stop();
                }
                if (_cts != null && _cts.IsCancellationRequested == false)
                {
                    _cts.Cancel();
                }
                _cts?.Dispose();
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Compares two entries on one field and flips the sign for descending order. Example:
        /// sizes 10 and 20 give a negative result, so ascending puts 10 first, while descending
        /// returns the negated, positive value and puts 20 first.
        /// </summary>
        internal class CustomComparer : IComparer<InstalledAppEntity>
        {
            private readonly SortField _sortField;
            private readonly SortOrder _sortOrder;

            public CustomComparer(SortField sortField, SortOrder sortOrder)
            {
                _sortField = sortField;
                _sortOrder = sortOrder;
            }

            public int Compare(InstalledAppEntity x, InstalledAppEntity y)
            {
                // A null on either side counts as equal, so its position is left to the stable
                // sort.
                if (x == null || y == null) return 0;
                int result = 0;
                switch (_sortField)
                {
                    case SortField.Name:
                        // Ordinal and case-insensitive, so "app" and "App" are equal and keep
                        // their existing relative order.
                        result = string.Compare(x.DisplayName, y.DisplayName, StringComparison.OrdinalIgnoreCase);
                        break;

                    case SortField.TotalSize:
                        result = x.Size.CompareTo(y.Size);
                        break;

                    case SortField.Date:
                        result = x.InstallationDate.CompareTo(y.InstallationDate);
                        break;
                }

                // A field not matched by any case leaves result at 0, so every pair ties and the
                // sort keeps the current order.
                return _sortOrder == SortOrder.Ascending ? result : -result;
            }
        }

        /// <summary>
        /// This runs every second from the AsyncTimer. Only entries with their own (not MSI)
        /// uninstaller are checked, and the check is whether their registry key still exists. This
        /// lets entries that were removed outside this page, or by a running uninstaller, drop off
        /// the list.
        /// </summary>
        private async Task UpdateUITimer()
        {
            // Runs on the UI thread because the collection changed here is bound to the grid.
            await Dispatcher.InvokeAsync(() =>
            {
                // Missing entries are gathered first and removed in a second loop, since removing
                // from the collection while the Where query enumerates it would throw.
                List<InstalledAppEntity> removedItemsAppEntites = new List<InstalledAppEntity>();
                foreach (var item in uninstallerGroup.InstalledAppEntries.Where(x => x.UninstallerKind == UninstallerType.SimpleDelete))
                {
                    if (winRegistryUtility.DoesRegistryKeyExist(item.RegeditFullPath) == false && removedItemsAppEntites.Contains(item) == false)
                    {
                        removedItemsAppEntites.Add(item);
                    }
                }


                // Contains is checked again because the collection may have changed since the
                // first loop, such as through an uninstall callback.
                foreach (InstalledAppEntity removeItem in removedItemsAppEntites)
                {
                    if (uninstallerGroup.InstalledAppEntries.Contains(removeItem))
                    {
                        uninstallerGroup.InstalledAppEntries.Remove(removeItem);
                    }
                }

                // With no query the grid is bound to the collection itself and already reflects
                // the removal; with a query the filtered copy must be rebuilt.
                if (removedItemsAppEntites.Any() && !string.IsNullOrEmpty(tbSearchBox.GetText()))
                {
                    SearchTextBox_OnTextChanged(tbSearchBox.GetText());
                }

            });
        }
        /// <summary>
        /// The description is a fixed localized text, the same for every group.
        /// </summary>
        private void SetHeaderText()
        {
            tbGroupName.Text = uninstallerGroup.TitleName;
            tbGroupDescription.Text = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_DefaultDescription);
        }

        /// <summary>
        /// Builds the popup model with three sort groups (name, size, date) and two orders
        /// (ascending, descending), the first of each selected. DataGridUninstallAppRefresh
        /// identifies the chosen group and order by these localized names, not by position.
        /// </summary>
        private void CreateSortFilter()
        {
            SortViewModel viewModel = new SortViewModel
            {
                SortGroups = new ObservableCollection<SortGroup>
            {
                new SortGroup { Name = LocService.GetString(ResourcesKeys.General.ProgramName), IsSelected = true },
                new SortGroup { Name = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Size) },
                new SortGroup { Name = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Date) }
            },
                SortOptions = new ObservableCollection<SortOption>
            {
                new SortOption { Name = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_AscendingOrder), IsSelected = true },
                new SortOption { Name = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_DescendingOrder) }
            }
            };

            // SelectedGroup and SelectedOption are what the refresh reads; IsSelected only marks
            // the item in the popup.
            viewModel.SelectedGroup = viewModel.SortGroups.ElementAt(0);
            viewModel.SelectedOption = viewModel.SortOptions.ElementAt(0);
            popupSortFilter.DataContext = viewModel;
        }

        /// <summary>
        /// Handles a click on a popup entry: its DataContext says whether it is a sort group or a
        /// sort order. A different choice clears IsSelected on its siblings and marks the clicked
        /// one; the grid is re-sorted on every click that has a DataContext, even when the choice
        /// is unchanged.
        /// </summary>
        private void OnSortOptionClicked(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock?.DataContext != null)
            {
                var sortViewModel = popupSortFilter.DataContext as SortViewModel;

                if (textBlock.DataContext is SortGroup sortGroup)
                {
                    // Choices are compared by their localized Name, the same key the refresh uses.
                    if (sortViewModel.SelectedGroup.Name != sortGroup.Name)
                    {
                        foreach (var item in sortViewModel.SortGroups)
                        {
                            item.IsSelected = false;
                        }

                        sortGroup.IsSelected = true;
                        sortViewModel.SelectedGroup = sortGroup;
                    }
                }
                else if (textBlock.DataContext is SortOption sortOption)
                {
                    if (sortViewModel.SelectedOption.Name != sortOption.Name)
                    {
                        foreach (var item in sortViewModel.SortOptions)
                        {
                            item.IsSelected = false;
                        }

                        sortOption.IsSelected = true;
                        sortViewModel.SelectedOption = sortOption;
                    }
                }
                DataGridUninstallAppRefresh();
            }
        }


        /// <summary>
        /// Turns the selected names into a SortField and SortOrder, writes the toggle button label,
        /// re-sorts the collection in place and re-applies any search. Example: choosing the size
        /// group and descending order gives TotalSize, Descending and the label "&lt;SortedBy&gt;
        /// &lt;size&gt;, &lt;descending&gt;".
        /// </summary>
        private void DataGridUninstallAppRefresh()
        {
            SortViewModel viewModel = popupSortFilter.DataContext as SortViewModel;

            // Any option name other than the descending text gives ascending.
            SortOrder sortOrder = viewModel.SelectedOption.Name.Equals(LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_DescendingOrder)) ? SortOrder.Descending : SortOrder.Ascending;
            // Name is the fallback, taken when the group name matches neither size nor date, which
            // is the case for the first group built by CreateSortFilter.
            SortField sortField = SortField.Name;
            string sortViewDescription = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Name);

            // The field is also matched by localized display name, as CreateSortFilter names the
            // groups.
            if (viewModel.SelectedGroup.Name.Equals(LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Size)))
            {
                sortField = SortField.TotalSize;
                sortViewDescription = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Size);
            }
            else if (viewModel.SelectedGroup.Name.Equals(LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Date)))
            {
                sortField = SortField.Date;
                sortViewDescription = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_Sort_Date);
            }

            SortToggleButton.Content = LocService.GetString(ResourcesKeys.General.SortedBy) + " "
                                     + sortViewDescription + ", "
                                     + (sortOrder == SortOrder.Descending ? LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_DescendingOrder) : LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsGroupPage_AscendingOrder));

            // Sorting changes the collection the grid is bound to when no search is active.
            SortInstalledApps(uninstallerGroup.InstalledAppEntries, sortField, sortOrder);
            // The filtered copy is rebuilt from the freshly sorted collection; Where keeps that
            // order.
            if (String.IsNullOrEmpty(tbSearchBox.GetText()) == false)
            {
                SearchTextBox_OnTextChanged(tbSearchBox.GetText());
            }
        }


        /// <summary>
        /// OrderBy with the comparer is a stable sort; the result is copied to a list before Clear
        /// so the same collection instance stays bound, and each Add raises a change notification.
        /// </summary>
        private void SortInstalledApps(ObservableCollection<InstalledAppEntity> installedAppEntities, SortField sortField, SortOrder sortOrder)
        {
            List<InstalledAppEntity> sortedApps = installedAppEntities.OrderBy(x => x, new CustomComparer(sortField, sortOrder)).ToList();
            installedAppEntities.Clear();
            foreach (var item in sortedApps)
            {
                installedAppEntities.Add(item);
            }
        }

        /// <summary>
        /// The close and back buttons both go through the same confirmation in ClosePage.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
           ClosePage();
        }

        private void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// The confirmation dialog is shown only when the list still has entries. With an empty
        /// list, Answer stays at its default, Left (Continue), so the page closes. The overlay is
        /// shown only while the modal dialog is open.
        /// </summary>
        private void ClosePage()
        {
            // The page is assumed to be hosted in MainWindow, whose overlay and menu are used
            // below.
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            string mainText = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsInfoPage_Cancel_Info_Text);
            string left = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_AppsInfoPage_Cancel_Info_Continue_Text);
            string right = LocService.GetString(ResourcesKeys.General.Cancel);
            WindowQuestionLeftRight winShowMessageWindow = new WindowQuestionLeftRight(mainWindow, mainText,
                EnumBtnPriority.Left, left, right);

            if (uninstallerGroup.InstalledAppEntries.Any())
            {
                mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
                winShowMessageWindow.ShowDialog();
                mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;
            }

            if (winShowMessageWindow.Answer == EnumBtnPriority.Left)
            {
                // With no NavigationService the navigation is skipped, but the menu is still
                // re-enabled.
                NavigationService?.Navigate(new PageStart(uninstallerGroup));
                mainWindow.SetMenuEnabled(true);
            }
        }


        /// <summary>
        /// An empty or whitespace query binds the grid to the group's own collection; otherwise the
        /// grid gets a new collection of entries whose DisplayName contains the query, ignoring
        /// case. Example: "edit" matches "My Editor". The copy is a snapshot, so callers re-run
        /// this method after removals.
        /// </summary>
        private void SearchTextBox_OnTextChanged(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                dgInstalledApps.ItemsSource = uninstallerGroup.InstalledAppEntries;
            }
            else
            {
                var foundedItemsGroups = uninstallerGroup.InstalledAppEntries.Where(item => item.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)).ToObservableCollection();
                dgInstalledApps.ItemsSource = foundedItemsGroups;
            }
        }


        /// <summary>
        /// Requires activation first; without it the purchase dialog is shown and nothing else
        /// happens. A selected entry is then either passed to RemoveAppRecordFromRegedit or, after
        /// confirmation, uninstalled on the thread pool.
        /// </summary>
        private void btnUninstall_Click(object sender, RoutedEventArgs e)
        {
            if (AuthManagment.Instance.HasActivation() == false)
            {
                new WinPurchaseSubcription((IJWindow)Window.GetWindow(this)).ShowDialog();
                return;
            }

            object selectedItem = dgInstalledApps.SelectedItem;
            if (selectedItem is InstalledAppEntity installedAppEntity)
            {
                // Store packages are removed through the package store, everything else through
                // its registry uninstall command.
                IUninstallerApp uninstallerApp = installedAppEntity.UninstallerKind == UninstallerType.Windows
                    ? new PackageUninstaller()
                    : new RegeditUninstaller();


                // These entries skip the uninstaller; RemoveAppRecordFromRegedit reads the
                // selection again and asks its own question.
                if (installedAppEntity.IsPossibleOnlyRemoveAppRecordFromRegedit)
                {
                    RemoveAppRecordFromRegedit();
                    return;
                }


                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                string mainText = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_DeleteApp_QuestionText);
                string left = LocService.GetString(ResourcesKeys.General.Cancel);
                string right = LocService.GetString(ResourcesKeys.General.Continue);
                WindowQuestionLeftRight winShowMessageWindow = new WindowQuestionLeftRight(mainWindow, mainText,
                    EnumBtnPriority.Left, left, right);

                mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
                winShowMessageWindow.ShowDialog();
                mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;

                // Here the left button is Cancel (also the answer when the dialog is closed). In
                // ClosePage the left button is Continue, so Left means the opposite in the two dialogs.
                if (winShowMessageWindow.Answer == EnumBtnPriority.Left)
                {
                    return;
                }

                // UpdateDataGrid is passed as the callback that removes the entry from the list,
                // and the page's token lets Dispose cancel the work. The continuation runs off the
                // UI thread, so the error dialog is shown through Dispatcher.Invoke, and only when
                // the task holds an exception.
                Task.Run(() => uninstallerApp.UninstallApp(installedAppEntity, UpdateDataGrid, this._cts.Token))

                .ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            new WindowErrorShow(mainWindow,
                                LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_TryUninstallApp_DefaultError)
                                , $"{nameof(PageUninstallerAppsDetails)} ].{nameof(btnUninstall_Click)}()").ShowDialog();
                        });
                    }
                });
            }
        }


        /// <summary>
        /// Callback from the uninstaller, which may come from a background thread; the removal and
        /// search refresh are moved onto the UI thread.
        /// </summary>
        private async void UpdateDataGrid(InstalledAppEntity installedAppEntity)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                // The Contains check skips an entry that the timer already removed.
                if (uninstallerGroup.InstalledAppEntries.Contains(installedAppEntity))
                {
                    uninstallerGroup.InstalledAppEntries.Remove(installedAppEntity);
                }
                if (String.IsNullOrEmpty(tbSearchBox.GetText()) == false)
                {
                    SearchTextBox_OnTextChanged(tbSearchBox.GetText());
                }

            });

        }

        /// <summary>
        /// Deletes the selected entry's registry key tree without running any uninstaller. An empty
        /// RegeditFullPath or a Cancel answer ends it early; a failed delete shows an error dialog,
        /// and any other exception is caught and ignored.
        /// </summary>
        private void RemoveAppRecordFromRegedit()
        {
            try
            {
                var dgSelectedItem = dgInstalledApps.SelectedItem;

                if (dgSelectedItem is InstalledAppEntity installedAppEntity)
                {
                    if (String.IsNullOrEmpty(installedAppEntity.RegeditFullPath))
                    {
                        return;
                    }

                    MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                    string mainText = LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_RemoveApp_QuestionText);
                    string left = LocService.GetString(ResourcesKeys.General.Cancel);
                    string right = LocService.GetString(ResourcesKeys.General.Continue);
                    WindowQuestionLeftRight winShowMessageWindow = new WindowQuestionLeftRight(mainWindow, mainText,
                        EnumBtnPriority.Left, left, right);

                    mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
                    winShowMessageWindow.ShowDialog();
                    mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;

                    if (winShowMessageWindow.Answer == EnumBtnPriority.Left)
                    {
                        return;
                    }
                    // The stored full path is split by winRegistryUtility into a subkey path and a
                    // root key object, which then serves for both the lookup and the delete.
                    string registryPath = winRegistryUtility.GetSubKey(installedAppEntity.RegeditFullPath);
                    RegistryKey rootKey = winRegistryUtility.GetBaseKeyFromString(winRegistryUtility.GetBaseKey(installedAppEntity.RegeditFullPath));

                    // The subkey is opened only to test that it exists and is disposed by the
                    // using; the delete goes through rootKey with the same relative path. When the
                    // key is absent nothing happens and the entry stays listed.
                    using (RegistryKey subKey = rootKey.OpenSubKey(registryPath))
                    {
                        if (subKey != null)
                        {
                            try
                            {
                                // DeleteSubKeyTree removes the key and all keys below it; the list
                                // is changed only after it succeeds.
                                rootKey.DeleteSubKeyTree(registryPath);
                                if (uninstallerGroup.InstalledAppEntries.Contains(installedAppEntity))
                                {
                                    uninstallerGroup.InstalledAppEntries.Remove(installedAppEntity);
                                }

                                if (String.IsNullOrEmpty(tbSearchBox.GetText()) == false)
                                {
                                    SearchTextBox_OnTextChanged(tbSearchBox.GetText());
                                }
                            }
                            catch (Exception ex)
                            {
                                new WindowErrorShow(mainWindow, LocService.GetString(ResourcesKeys.ControlModules.Uninstaller.UninstallerAppsPage_TryRemoveAppFromRegedit_DefaultError),
                                    $"{nameof(PageUninstallerAppsDetails)} ].{nameof(btnUninstall_Click)}()").ShowDialog();

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The uninstall button is disabled first and re-enabled only when the selection is an
        /// InstalledAppEntity, so no selection, or any other item type, leaves it disabled.
        /// </summary>
        private void dgInstalledApps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnUninstall.IsEnabled = false;
            var dgSelectedItem = dgInstalledApps.SelectedItem;

            if (dgInstalledApps.SelectedItem == null)
            {
                return;
            }

            if (dgSelectedItem is InstalledAppEntity installedAppEntity)
            {
                btnUninstall.IsEnabled = true;
            }
        }
    }
}
