/*
 * A page that shows one duplicate-file search result, bound to the DuplicateFileGroup passed in.
 * On construction it builds the sort popup's view model and sorts each folder's duplicate groups
 * with DuplicatesComparer. Clicks on sort entries in the popup change the selection and sort
 * again. Return and close ask for confirmation, clear the results, go back to folder selection and
 * re-enable the main menu. Delete checks activation, asks for confirmation and then hands the same
 * group to the clearing page, while clicks on rows toggle their expansion unless they land on a
 * checkbox.
 */
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using Shared.Model.Enums;
using Shared.Model.Files.Duplicates;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SortingComponent;
using CybeDor.Model.Enums;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace RalriNia.View.Pages.Files
{
    public partial class DuplicatedFileSearchDetails : Page
    {
        /// <summary>
        /// The same instance is shared with the next page: returning empties its Duplicates and
        /// deleting passes it on.
        /// </summary>
        private DuplicateFileGroup _fileGroup;

        public DuplicatedFileSearchDetails(DuplicateFileGroup fileGroup)
        {
            _fileGroup = fileGroup;
            
            // InitializeComponent must run first, because CreateSortFilter uses the named
            // popupSortFilter element that it creates.
            InitializeComponent();
            this.DataContext = _fileGroup;

            
            CreateSortFilter();
            

        }

        private void CreateSortFilter()
        {
            // The defaults are the first group (duplicate files, sorted by Name) and the second
            // option (the Descending direction), so the initial order is Name descending.
            var sortViewModel = new SortingComponent.SortViewModel
            {
                SortGroups = new ObservableCollection<SortGroup>
                {
                    new SortGroup { Name = LocService.GetString("js_files_duplicate") , IsSelected = true },
                    new SortGroup { Name = LocService.GetString("js_free_space") }
                },
                SortOptions = new ObservableCollection<SortOption>
                {
                    new SortOption { Name = LocService.GetString("js_sortdialog_up") },
                    new SortOption { Name = LocService.GetString("js_sortdialog_bottom"), IsSelected = true }
                }
            };
            // These indices must point at the entries marked IsSelected above, or the popup's
            // highlight and the applied sort will disagree.
            sortViewModel.SelectedGroup = sortViewModel.SortGroups.ElementAt(0);
            sortViewModel.SelectedOption = sortViewModel.SortOptions.ElementAt(1);
            popupSortFilter.DataContext = sortViewModel;
            SortList(sortViewModel);
            
        }

        private void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the host window to be a MainWindow.
            var mainWindow = (MainWindow)Window.GetWindow(this);
            var yesText = LocService.GetString("js_popup_btn_yes");
            var noText = LocService.GetString("js_popup_btn_No");

            var message = LocService.GetString("js_popup_areyousure");
            var questionWindow = new WindowQuestionLeftRight(mainWindow, message, EnumBtnPriority.Rigth, yesText, noText);
            // The overlay dims the main window only while the modal dialog is open, because
            // ShowDialog blocks until it closes.
            mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
            questionWindow.ShowDialog();
            mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;
            // The left button is "yes"; a dialog closed without a press also answers Left.
            if (questionWindow.Answer == EnumBtnPriority.Left)
            {
                // The results are cleared before leaving, so the group handed back to folder
                // selection holds no old duplicates.
                _fileGroup.Duplicates.Clear();
                NavigationService?.Navigate(new PageFileSelectFolder(_fileGroup));
                mainWindow.SetMenuEnabled(true);

            }
        }

        private void btnSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            // This acts as a toggle: with 2 of 3 checked, AreAllDuplicatesSelected is false, so
            // all 3 become checked, and a second click unchecks all 3.
            var setToState = !_fileGroup.AreAllDuplicatesSelected;

            foreach (var duplicate in _fileGroup.Duplicates)
            {
                duplicate.IsChecked = setToState;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without activation, the purchase window is shown and the method stops before any
            // confirmation is asked.
            if (!AuthManagment.Instance.HasActivation())
            {
                var currentWindow = ((IJWindow)Window.GetWindow(this));
                new WinPurchaseSubcription(currentWindow).ShowDialog();
                return;
            }
            var mainWindow = (MainWindow)Window.GetWindow(this);

            var yesText = LocService.GetString("js_filedelete_yes");
            var noText = LocService.GetString("js_filedelete_no");
            var message = LocService.GetString("js_filedelete_message");

            // The button texts are passed in reverse order: the left button shows the "no" text and
            // the right one the "yes" text. That is why the check below tests Rigth.
            var questionWindow = new WindowQuestionLeftRight(mainWindow, message, EnumBtnPriority.Rigth, noText, yesText);
            mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
            questionWindow.ShowDialog();
            mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;
            if (questionWindow.Answer == EnumBtnPriority.Rigth)
            {
                // Deletion is left to DuplicatesPageClearing, which receives the whole group with
                // its checked flags.
                NavigationService?.Navigate(new DuplicatesPageClearing(_fileGroup));
            }
        }

        private void FilePathPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked TextBlock's DataContext shows whether a sort field (SortGroup) or a
            // direction (SortOption) was picked.
            object dataContext = (sender as TextBlock)?.DataContext;

            if (dataContext != null)
            {


                // This relies on CreateSortFilter having set the popup's DataContext to a
                // SortViewModel.
                SortViewModel sortViewModel = (popupSortFilter.DataContext as SortViewModel);

                if (dataContext is SortGroup group)
                {
                    // Entries are compared by Name, so clicking the already selected entry leaves
                    // the flags as they are.
                    if (sortViewModel.SelectedGroup.Name != group.Name)
                    {
                        // All flags are cleared first so that exactly one group stays marked as
                        // selected.
                        foreach (SortGroup sortGroup in sortViewModel.SortGroups)
                        {
                            sortGroup.IsSelected = false;
                        }
                        group.IsSelected = true;
                        sortViewModel.SelectedGroup = group;
                    }
                }
                else if (dataContext is SortOption option)
                {
                    if (sortViewModel.SelectedOption.Name != option.Name)
                    {

                        foreach (SortOption sortOption in sortViewModel.SortOptions)
                        {
                            sortOption.IsSelected = false;
                        }
                        option.IsSelected = true;
                        sortViewModel.SelectedOption = option;
                    }
                }
                // The list is sorted again on every click with a data context, even when the
                // selection did not change.
                SortList(sortViewModel);
            }
        }

        /// <summary>
        /// Each folder's DuplicateGroups is sorted separately, so groups are never reordered across
        /// folders.
        /// </summary>
        private void SortList(SortViewModel sortViewModel)
        {
            foreach (var folderDuplicate in _fileGroup.Duplicates)
            {
                // The sort is done on a copy, and then the original collection is cleared and
                // refilled in order, so bindings keep the same collection instance.
                var sortedDuplicates = new List<DuplicateFileGroupModel>(folderDuplicate.DuplicateGroups);
                // The field and direction are chosen by matching display text to the localized
                // strings. Names given to SortGroup and SortOption must equal those strings, or
                // the sort falls back to TotalSize and Descending.
                sortedDuplicates.Sort(new DuplicatesComparer(
                        sortViewModel.SelectedGroup.Name == LocService.GetString("js_files_duplicate") ? SortField.Name : SortField.TotalSize,
                        sortViewModel.SelectedOption.Name == LocService.GetString("js_sortdialog_up") ? SortOrder.Ascending : SortOrder.Descending
                    )
                );

                folderDuplicate.DuplicateGroups.Clear();
                foreach (var fileEntry in sortedDuplicates)
                {
                    folderDuplicate.DuplicateGroups.Add(fileEntry);
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Close takes the same confirmation and navigation path as the return button.
            btnReturnBack_Click(sender, e);
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element that was hit, which may lie deep inside a
            // row's template.
            var source = e.OriginalSource as DependencyObject;

            // Clicks on a checkbox are let through, so that checking an item does not also expand
            // or collapse its row.
            if (IsClickOnCheckBox(source)) return;
            // A row bound to a group toggles that group and a row bound to a folder toggles that
            // folder, and marking the event handled stops it from reaching outer rows.
            if (sender is FrameworkElement element && element.DataContext is DuplicateFileGroupModel item)
            {
                item.IsExpanded = !item.IsExpanded;
                e.Handled = true;
            }

            if (sender is FrameworkElement folderElement && folderElement.DataContext is FolderDuplicateModel folder)
            {
                folder.IsExpanded = !folder.IsExpanded;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree from the hit element and stops at the first Border that is not
        /// part of a CheckBox template. For example, a hit on a checkbox's inner border climbs on
        /// to the CheckBox and returns true, while a hit on row text reaches the row's Border and
        /// returns false.
        /// </summary>
        private static bool IsClickOnCheckBox(DependencyObject source)
        {
            // Проверяем, не был ли клик по CheckBox
            while (source != null && (!(source is Border) || ((Border)source).TemplatedParent is CheckBox))
            {
                if (source is CheckBox)
                    return true;

                source = VisualTreeHelper.GetParent(source);
            }

            return false;
        }
    }

    /// <summary>
    /// Orders duplicate groups by one field, and the direction is fixed when the comparer is
    /// constructed.
    /// </summary>
    class DuplicatesComparer : IComparer<DuplicateFileGroupModel>
    {
        private SortField _sortField;
        private SortOrder _sortOrder;

        public DuplicatesComparer(SortField sortField, SortOrder sortOrder)
        {
            _sortField = sortField;
            _sortOrder = sortOrder;
        }

        /// <summary>
        /// Name compares Header by ordinal text, ignoring case. TotalSize compares
        /// FullTotalSize. An unknown field returns 0 for every pair.
        /// </summary>
        public int Compare(DuplicateFileGroupModel x, DuplicateFileGroupModel y)
        {
            int result = 0;

            switch (_sortField)
            {
                case SortField.Name:
                    result = string.Compare(x.Header, y.Header, StringComparison.OrdinalIgnoreCase);
                    break;
                case SortField.TotalSize:
                    result = x.FullTotalSize.CompareTo(y.FullTotalSize);
                    break;
            }

            // Descending negates the result: for sizes 10 and 20, CompareTo is negative, the
            // negated value is positive, and so 20 sorts first.
            return _sortOrder == SortOrder.Ascending ? result : -result;
        }
    }
}
