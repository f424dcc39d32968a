/*
 * A WPF page that shows one group's startup entries in a data grid, sorts and searches them, and
 * switches each entry on or off through StartupApprovalManager once activation is confirmed. On
 * each Loaded the grid is bound straight to the group's Children, the sort popup's view model is
 * built, and a first sort runs. Sorting rewrites Children in place, while a non-empty search swaps
 * ItemsSource for a filtered copy. For that reason, every sort or removal re-runs the search.
 * Unloaded disposes the cancellation source, and closing asks for confirmation before navigating
 * back to PageStart with the same group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RalriNia.Controller.Extensions;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using RalriNia.View.Pages.Base;
using Shared.Extensions;
using Shared.Model.Enums;
using Shared.Services;
using CybeDor.Model.Enums;
using SortOrder = CybeDor.Model.Enums.SortOrder;

namespace RalriNia.View.Pages.Apps.Autorun
{
    public partial class PageAutorunAppsDetails : Page, IDisposable
    {
        #region Fields

        /// <summary>
        /// The group passed in by the caller: its Children collection is the grid's source, is
        /// reordered in place by sorting, and is handed to PageStart when the page closes.
        /// </summary>
        readonly CleanerMenuGroup _autorunGroup;

        /// <summary>
        /// Startup entries sort by name or by on/off state; CybeDor's SortField has no state field.
        /// </summary>
        internal enum SortField { Name, IsEnabled }

        #endregion


        #region Variables

        /// <summary>
        /// Created anew on each Loaded, then cancelled and disposed in Dispose.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// True from construction until the end of Loaded. Loaded raises it again first, so each
        /// reload runs its setup with the flag set.
        /// </summary>
        private bool _isInitializing;

        #endregion


        #region Constructor

        public PageAutorunAppsDetails(CleanerMenuGroup autorunGroup)
        {
            _isInitializing = true;

            InitializeComponent();
            // The search box passes the raw query string, and the handler replaces the grid's
            // ItemsSource.
            tbSearchBox.SearchTextChanged += SearchTextBox_OnTextChanged;

            // The page is registered as dialog owner before any toggle on the grid can reach
            // SaveAutorunRegistry.
            StartupApprovalManager.SetDialogOwner(this);

            _autorunGroup = autorunGroup;

            // Every load rebuilds the binding, the sort state and the token source, and every
            // unload disposes the token source.
            Loaded += PageResultDetails_Loaded;
            Unloaded += PageResultDetails_UnLoaded;
        }

        #endregion


        #region PageDetailAutorun_Loaded

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PageResultDetails_Loaded(object sender, RoutedEventArgs e)
        {
            _isInitializing = true;

            // Binding to the ObservableCollection itself lets in-place sorting and removals reach
            // the grid without reassigning ItemsSource.
            dgAutorunApps.ItemsSource = _autorunGroup.Children;

            SetHeaderText();

            // This must run before the refresh below, because the refresh reads
            // popupSortFilter.DataContext as a SortViewModel and dereferences its selected group
            // and option.
            CreateSortFilter();

            DataGridAutorunAppRefresh();

            _cts = new CancellationTokenSource();

            _isInitializing = false;
        }

        #endregion


        #region PageDetailAutorun_UnLoaded

        private void PageResultDetails_UnLoaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            try
            {
                // Before any Loaded, _cts is null, so the pattern fails and the null-conditional
                // skips Dispose. After an earlier cancel, Cancel is skipped. Any exception from
                // either call is swallowed.
                if (_cts is { IsCancellationRequested: false })
                {
                    _cts.Cancel();
                }

                _cts?.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        #endregion



        #region SetHeaderText

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHeaderText()
        {
            tbGroupName.Text = LocService.GetString("PageAutorunApps_tbGroupName");
            tbGroupDescription.Text = LocService.GetString("PageAutorunApps_tbGroupDescription");
        }

        #endregion


        #region CreateSortingComponent

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateSortFilter()
        {
            // Two groups (name, then on/off state) and two options (ascending, then descending),
            // with the first of each marked selected. The click handler keeps the IsSelected flags
            // in step with SelectedGroup and SelectedOption.
            var sortVm = new SortingComponent.SortViewModel
            {
                SortGroups =
                [
                    new SortingComponent.SortGroup { Name = LocService.GetString("SortingComponent_GroupName"), IsSelected = true },
                    new SortingComponent.SortGroup { Name = LocService.GetString("SortingComponent_Group") }
                ],
                SortOptions =
                [
                    new SortingComponent.SortOption
                    {
                        Name = LocService.GetString("SortingComponent_OptionAsc"), IsSelected = true
                    },
                    new SortingComponent.SortOption
                    {
                        Name = LocService.GetString("SortingComponent_OptionDesc")
                    }
                ]
            };

            // These selections point at the same items that carry IsSelected = true above.
            sortVm.SelectedGroup = sortVm.SortGroups.ElementAt(0);
            sortVm.SelectedOption = sortVm.SortOptions.ElementAt(0);

            popupSortFilter.DataContext = sortVm;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSortOptionClicked(object sender, MouseButtonEventArgs e)
        {
            // Group rows and option rows share this handler, and the TextBlock's DataContext type
            // decides which list was clicked. Any other sender, or a null context, returns without
            // a refresh.
            var dataContext = (sender as TextBlock)?.DataContext;

            if (dataContext is null)
            {
                return;
            }

            var sortVm = popupSortFilter.DataContext as SortingComponent.SortViewModel;

            if (dataContext is SortingComponent.SortGroup sortGroup)
            {
                // Items are matched by display name. Clicking the group that is already selected
                // changes no flags, but the grid is still refreshed below.
                if (sortVm!.SelectedGroup.Name != sortGroup.Name)
                {
                    // Deselect old
                    foreach (var sortVmSortGroup in sortVm.SortGroups)
                    {
                        sortVmSortGroup.IsSelected = false;
                    }

                    // Select new
                    sortGroup.IsSelected = true;
                    sortVm.SelectedGroup = sortGroup;
                }
            }
            else if (dataContext is SortingComponent.SortOption sortOption)
            {
                if (sortVm!.SelectedOption.Name != sortOption.Name)
                {
                    // Clearing every flag first leaves exactly one option marked as selected.
                    foreach (var view in sortVm.SortOptions)
                    {
                        view.IsSelected = false;
                    }

                    // Select new
                    sortOption.IsSelected = true;
                    sortVm.SelectedOption = sortOption;
                }
            }

            // This runs after every group or option click, including clicks that changed nothing.
            DataGridAutorunAppRefresh();
        }

        #endregion


        #region DataGridFilesResultRefresh

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DataGridAutorunAppRefresh()
        {
            var sortViewModel = popupSortFilter.DataContext as SortingComponent.SortViewModel;
            // The order comes from comparing the selected option's display name with the localized
            // descending label. Any other name means ascending, so picking the second option gives
            // Descending.
            var sortOrder = sortViewModel.SelectedOption.Name.Equals(LocService.GetString("SortingComponent_OptionDesc")) ? SortOrder.Descending : SortOrder.Ascending;

            // Name is the default field, and it is replaced only when the state group is selected.
            var sortField = SortField.Name;
            var sortText = LocService.GetString("SortingComponent_Name");
            // Entries are sorted by IsEnabled when the state group (named by this resource, as in
            // CreateSortFilter) is selected; otherwise they are sorted by name.
            if (sortViewModel.SelectedGroup.Name.Equals(LocService.GetString("SortingComponent_Group")))
            {
                sortField = SortField.IsEnabled;
                sortText = LocService.GetString("SortingComponent_Group");
            }

            // The button label is built as "<SortingBy> <field> - <short order>", using the same
            // localized strings that chose the sort.
            SortToggleButton.Content = LocService.GetString("SortingComponent_SortingBy") + " " + sortText + " - " + (sortOrder == SortOrder.Descending ? LocService.GetString("SortingComponent_DescendingShort") : LocService.GetString("SortingComponent_AscendingShort"));

            // Children is reordered in place, so a grid bound to it shows the new order at once.
            SortStartupEntries(_autorunGroup.Children, sortField, sortOrder);

            // With an active query the grid shows a filtered copy, which is rebuilt here so it
            // follows the new order of Children.
            if (string.IsNullOrEmpty(tbSearchBox.GetText()) == false)
            {
                SearchTextBox_OnTextChanged(tbSearchBox.GetText());
            }
        }

        /// <summary>
        ///     Sort ObservableCollection<StartupEntry> by the provided SortType
        /// </summary>
        /// <param name="autorunEntries"></param>
        /// <param name="sortField"></param>
        /// <param name="sortOrder"></param>
        private void SortStartupEntries(ObservableCollection<StartupEntry> autorunEntries, SortField sortField, SortOrder sortOrder)
        {
            // Sort the list
            var sortedList = autorunEntries.OrderBy(x => x, new AutorunComparer(sortField, sortOrder)).ToList();

            // Clear and re-add sorted items to the existing collection
            autorunEntries.Clear();
            // The sorted list is copied out with ToList before Clear empties the source, and each
            // re-add raises its own collection notification. OrderBy is stable, so entries with
            // equal keys, such as two enabled entries under a state sort, keep their previous
            // relative order.
            foreach (var item in sortedList)
            {
                autorunEntries.Add(item);
            }
        }

        /// <summary>
        /// Orders entries by the chosen field, then flips the sign of the result for descending.
        /// </summary>
        internal class AutorunComparer : IComparer<StartupEntry>
        {
            private readonly SortField _sortField;
            private readonly SortOrder _sortOrder;

            public AutorunComparer(SortField sortField, SortOrder sortOrder)
            {
                _sortField = sortField;
                _sortOrder = sortOrder;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public int Compare(StartupEntry x, StartupEntry y)
            {
                // A null on either side counts as equal, so OrderBy leaves such entries where the
                // stable sort puts them.
                if (x == null || y == null)
                {
                    return 0;
                }

                var comparison = 0;

                switch (_sortField)
                {
                    case SortField.Name:
                        // Comparison is ordinal and ignores case, so "alpha" and "Alpha" tie and
                        // "alpha" sorts before "Zeta".
                        comparison = string.Compare(x.Caption, y.Caption, StringComparison.OrdinalIgnoreCase);
                        break;

                    case SortField.IsEnabled:
                        // false sorts before true, so an ascending state sort lists disabled
                        // entries first.
                        comparison = x.IsEnabled.CompareTo(y.IsEnabled);
                        break;
                }

                // Negating the result reverses the order: a name comparison of -1 becomes 1 when
                // the order is descending.
                return _sortOrder == SortOrder.Ascending ? comparison : -comparison;
            }
        }

        #endregion


        #region Click Header Toolbar

        /// <summary>
        /// Both header buttons lead through the same confirmation path.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        private void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClosePage()
        {
            // The page reads OverlayRectangle and SetMenuEnabled from its host, so it expects a
            // MainWindow.
            var parentWindow = (MainWindow)Window.GetWindow(this)!;
            var textYes      = LocService.GetString("MsgBox_ButtonKeepProceeding");
            var textNo       = LocService.GetString("MsgBox_ButtonLetMeCheckAgain");
            var content      = LocService.GetString("PageAutorunAppsDetails_ReturnBackMsg");

            var checkWindow = new WindowQuestionLeftRight(parentWindow, content, EnumBtnPriority.Rigth, textYes, textNo);
            // The question appears only while the group still has entries, so an empty group skips
            // the prompt.
            if (_autorunGroup.Children.Any())
            {
                // The main window stays dimmed for as long as the modal ShowDialog call blocks,
                // and is undimmed once it returns.
                parentWindow.OverlayRectangle.Visibility = Visibility.Visible;
                checkWindow.ShowDialog();
                parentWindow.OverlayRectangle.Visibility = Visibility.Collapsed;
            }

            // On confirmation (the left button, also the answer when the dialog is closed or not
            // shown) the group is handed to PageStart and the main menu is switched back on.
            if (checkWindow.Answer == EnumBtnPriority.Left)
            {
                // When the page has no NavigationService the navigation is skipped, but the menu
                // is still re-enabled.
                NavigationService?.Navigate(new PageStart(_autorunGroup));
                parentWindow.SetMenuEnabled(true);
            }
        }

        #endregion


        #region SearchTextBox_OnTextChanged

        private void SearchTextBox_OnTextChanged(string query)
        {
            // If the search text is empty or contains only whitespace, show all items.
            if (string.IsNullOrWhiteSpace(query))
            {
                // An empty or whitespace-only query binds the grid back to the live collection, so
                // later sorts and removals show directly.
                dgAutorunApps.ItemsSource = _autorunGroup.Children;
            }
            else
            {
                // The result is a snapshot: for example, the query "up" keeps "Updater" and
                // "Backup". Later changes to Children do not reach it, which is why sorting and
                // removal re-run this search.
                var matchingEntries = _autorunGroup.Children.Where(item =>
                                                            item.Caption.Contains(query, StringComparison.OrdinalIgnoreCase))
                                                        .ToObservableCollection();

                dgAutorunApps.ItemsSource = matchingEntries;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void UpdateDataGrid(StartupEntry autorunAppEntry)
        {
            // The removal and re-filter run on the UI thread through the dispatcher. Because the
            // method is async void, its callers cannot await the result.
            await Dispatcher.InvokeAsync
                                (
                                    () =>
                                    {
                                        if (_autorunGroup.Children.Contains(autorunAppEntry))
                                        {
                                            _autorunGroup.Children.Remove(autorunAppEntry);
                                        }

                                        // A filtered copy would still hold the removed entry, so
                                        // it is rebuilt whenever a query is active.
                                        if (String.IsNullOrEmpty(tbSearchBox.GetText()) == false)
                                        {
                                            SearchTextBox_OnTextChanged(tbSearchBox.GetText());
                                        }
                                    }
                                );
        }

        #endregion


        #region dgFilesResult_SelectionChanged

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dgAutorunApps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgAutorunApps.SelectedItem == null || dgAutorunApps.SelectedItem is not StartupEntry file)
            {
                return;
            }
        }

        #endregion


        #region AutorunStatus

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AutorunStatus_Clicked(object sender, RoutedEventArgs e)
        {
            // Only toggle buttons whose DataContext is a StartupEntry are handled.
            if (sender is ToggleButton btn && btn.DataContext is StartupEntry autorunAppEntry)
            {
                // Without activation the purchase dialog is shown modally. The click has already
                // flipped IsChecked, so it is flipped back, and neither the entry nor the stored
                // state changes.
                if (!AuthManagment.Instance.HasActivation())
                {
                    new WinPurchaseSubcription((IJWindow)Window.GetWindow(this)).ShowDialog();
                    ((ToggleButton)sender).IsChecked = !((ToggleButton)sender).IsChecked;
                }
                else
                {
                    // A null IsChecked is read as false, so the entry is saved as disabled.
                    var check = ((ToggleButton)sender).IsChecked.GetValueOrDefault();
                    // Each click creates a new manager, writes the entry's new state, and gets
                    // back whether the save succeeded.
                    var success = new StartupApprovalManager().SaveAutorunRegistry((StartupEntry)((ToggleButton)sender).DataContext, check);
                    // If the save fails, the toggle goes back to its previous state so the grid
                    // matches what is stored; on success the entry follows.
                    if (!success)
                    {
                        ((ToggleButton)sender).IsChecked = check == true ? false : true;
                    }
                    else
                    {
                        // The entry's IsEnabled changes only after a successful save, so a later
                        // state sort follows the stored value.
                        autorunAppEntry.IsEnabled = check;
                    }
                }
            }
        }

        #endregion
    }
}
