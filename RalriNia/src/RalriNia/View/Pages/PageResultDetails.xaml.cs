/*
 * Shows the result of a garbage scan as a tree of checkable nodes and lets the user choose what to
 * clean, then moves on to the cleaning page or back to the start page. The constructor stores the
 * shared list of garbage groups and decides whether a recommended group exists. It then fills the
 * sort popup and builds the tree; the Loaded handler sets the header, the check-all menu and the
 * group icons. Checkbox clicks and the check-all menu both write into the garbage model through
 * the cleanup service, and the menu label and the clean button's size text are then worked out
 * again from that model. Sorting reorders the same list in place on every level and rebuilds the
 * tree from scratch, so the tree order always follows the list order.
 */
using RalriNia.Model.Authentication;
using RalriNia.View.DialogWindow;
using RalriNia.View.Pages.Base;
using Shared.Model;
using RalriNia.Model.Garbage;
using RalriNia.Model.ComponentModel;
using Shared.Model.Enums;
using Shared.Services;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using RalriNia.View.Base;
using SortingComponent;
using CybeDor.Model.Enums;
using RalriNia.Model;
using RalriNia.View.Themes;
using RalriNia.Controller.Services;
using Shared.Extensions;

namespace RalriNia.View.Pages
{
    /// <summary>
    /// Логика взаимодействия для PageResultDetails.xaml
    /// </summary>
    public partial class PageResultDetails : Page
    {
        /// <summary>
        /// True once the Loaded handler has run; only this page can set it.
        /// </summary>
        public bool PageIsLoaded 
        {
            get { return pageIsLoaded; }
            private set { pageIsLoaded = value; }
        }

        private bool pageIsLoaded = false;
        /// <summary>
        /// The scan result this page works on. It is sorted in place, bound as the tree's
        /// DataContext and handed to PageClearing, so every one of these uses sees the same
        /// objects.
        /// </summary>
        private List<GarbageGroup> garbageGroups;
        /// <summary>
        /// In smart-scan mode the tree gets a group level at the top, group icons are swapped and
        /// the header uses fixed text.
        /// </summary>
        private bool IsSmartScan;
        /// <summary>
        /// One service instance handles all check changes and the recommended-group queries for
        /// this page.
        /// </summary>
        private GarbageCleanupService garbageCleanupService;
        /// <summary>
        /// Computed once in the constructor. It decides between the three-entry popup menu and the
        /// two-state toggle, and how each menu value maps to a check state.
        /// </summary>
        private bool HasRecommendedGroup;
        /// <summary>
        /// The icons the groups had before the smart-scan swap, keyed by group tag. Filled when the
        /// swap runs with isStartWindow true and read back when it runs with false.
        /// </summary>
        private Dictionary<EnumCleanerMenu, MenuIcon> changeGarbageGroupIcons;

        /// <summary>
        /// Everything that does not need the visual tree is built here; the header text, the menu
        /// and the second icon pass wait for Loaded.
        /// </summary>
        public PageResultDetails(List<GarbageGroup> garbageGroups, bool IsSmartScan)
        {
            InitializeComponent();

            // Stored by reference, so the sorting and check changes made by this page also change
            // the caller's list.
            this.garbageGroups = garbageGroups;
            this.garbageCleanupService = new GarbageCleanupService();
            this.IsSmartScan = IsSmartScan;
            // Must come before the tree and menu are built, because the menu layout and every
            // check-all mapping read this flag.
            HasRecommendedGroup = garbageCleanupService.CheckRecommendedGroup(garbageGroups, IsSmartScan);


            // Задаем тотал сайз
            UpdateTotalSize();
            this.Loaded += PageResultDetails_Loaded;
            // CreateSortFilter runs inside this call before TreeViewGarbageRefresh, which reads
            // the sort choice from the popup's DataContext.
            PagePreLoaded();
        }

        /// <summary>
        /// Sums TotalSize over all groups to build the button label. Cleaning is enabled only while
        /// at least one item counts as checked or null. For example, if every item is unchecked the
        /// button is disabled, however large the groups are.
        /// </summary>
        private void UpdateTotalSize()
        {
            string TotalSize = SharedFileUtility.FormatFileSize(garbageGroups.Sum(x => x.TotalSize));

            btnStartClearing.IsEnabled = garbageGroups.Sum(x => x.CountIsCheckedOrNullItems) > 0;
            btnStartClearing.Content = LocService.GetString("StartCleaningTxt") + " : " + TotalSize;
        }

        #region event
        /// <summary>
        /// Runs once the page is in the visual tree, so the menu toggle's template can be searched
        /// at this point.
        /// </summary>
        private void PageResultDetails_Loaded(object sender, RoutedEventArgs e)
        {
            PageIsLoaded = true;

            SetHeaderText();
            SetMenuItemsChecked();
            // Runs the icon swap a second time. With true, it rebuilds the saved-icon dictionary
            // from the icons the groups have at this moment.
            ChengeGarbageGroupIcon(true);
        }

        #endregion

        private void PagePreLoaded()
        {
            ChengeGarbageGroupIcon(true);
            CreateSortFilter();
            TreeViewGarbageRefresh(); // Добавляем данные в treeView
        }

        /// <summary>
        /// Works only in smart-scan mode. With isStartWindow true it gives each known group a fixed
        /// icon; with false it restores the icon saved earlier. In other modes icons are left
        /// untouched.
        /// </summary>
        private void ChengeGarbageGroupIcon(bool isStartWindow)
        {

            if (IsSmartScan)
            {
                // A call with true starts a fresh dictionary and discards whatever an earlier call
                // saved.
                if (isStartWindow)
                    changeGarbageGroupIcons = new Dictionary<EnumCleanerMenu, MenuIcon>();

                foreach (var garbageGroup in garbageGroups)
                {
                    // Dictionary.Add throws if two groups share a Tag, so tags must be unique
                    // within the list.
                    if (isStartWindow)
                        changeGarbageGroupIcons.Add(garbageGroup.Tag, garbageGroup.Icon);

                    // Tags other than these seven keep their current icon. With false, a listed
                    // tag that is missing from the dictionary makes the indexer throw.
                    switch (garbageGroup.Tag)
                    {
                        case EnumCleanerMenu.SystemCache:
                            // Each replacement pairs an icon name with its own Height and Width.
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "Safe",
                                    Height = 24,
                                    Width = 24,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.SystemCache];
                            break;
                        case EnumCleanerMenu.SafeToDelete:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "MessageCube",
                                    Height = 32,
                                    Width = 16,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.SafeToDelete];
                            break;
                        case EnumCleanerMenu.UnwantedPrograms:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "GeometricalShapes",
                                    Height = 22,
                                    Width = 22,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.UnwantedPrograms];
                            break;
                        case EnumCleanerMenu.LargeOldFiles:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "Translucent",
                                    Height = 32,
                                    Width = 24,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.LargeOldFiles];
                            break;
                        case EnumCleanerMenu.DuplicateFiles:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "Copies",
                                    Height = 32,
                                    Width = 32,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.DuplicateFiles];
                            break;
                        case EnumCleanerMenu.AllFiles:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "File",
                                    Height = 24,
                                    Width = 32,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.AllFiles];
                            break;
                        case EnumCleanerMenu.Registry:
                            garbageGroup.Icon = isStartWindow
                                ? new MenuIcon
                                {
                                    Name = "Database",
                                    Height = 24,
                                    Width = 24,
                                }
                                : changeGarbageGroupIcons[EnumCleanerMenu.Registry];
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #region Выставление чекбоксов меню в рекомендуемой очистке
        /// <summary>
        /// With a recommended group, the menu offers three presets in a popup and starts on
        /// "unselect all". Without one, only two presets exist and the toggle acts directly. In
        /// that case the labels shift by one: the Recommended item reads "select all" and the
        /// AllIsChecked item reads "unselect all".
        /// </summary>
        private void SetMenuItemsChecked()
        {
            // Устанавливаем видимость кастомного RoundedButton меню
            popupCheckedItems.Visibility = HasRecommendedGroup ? Visibility.Visible : Visibility.Collapsed;

            List<MenuCheckItem> checkItems = new List<MenuCheckItem>();
            // Shows or hides the text element inside the toggle's template, to match whether the
            // popup menu is in use.
            ToggleArrowVisibility(AllCheckedToggleButton, HasRecommendedGroup);

            MenuCheckItem itemRecomended = new MenuCheckItem()
            {
                enumGarbageChecked = EnumMenuCheck.Recommended,
                Name = HasRecommendedGroup 
                ? LocService.GetString("groupRecomendedDeletion") 
                : LocService.GetString("selectedAll")
            };

            MenuCheckItem itemSelectedAll = new MenuCheckItem()
            {
                enumGarbageChecked = EnumMenuCheck.AllIsChecked,
                Name = HasRecommendedGroup 
                ? LocService.GetString("selectedAll") 
                : LocService.GetString("UnselectedAll"),
            };

            MenuCheckItem itemUnSelectedAll = new MenuCheckItem()
            {
                enumGarbageChecked = EnumMenuCheck.AllIsNotChecked,
                Name = LocService.GetString("UnselectedAll"),
            };

            // Recommended and AllIsChecked are always offered; AllIsNotChecked is added only when
            // there is a recommended group.
            checkItems.Add(itemRecomended);
            checkItems.Add(itemSelectedAll);

            // The toggle starts on AllIsChecked, whose action in this mode unchecks everything.
            // ChangeStatusBtnCheckAll later switches it to Recommended, whose action checks
            // everything, so repeated clicks flip between the two.
            if (!HasRecommendedGroup)
            {
                itemSelectedAll.IsSelected = true;
            }
            else
            {
                // With a recommended group, the entry selected at the start is AllIsNotChecked.
                // Its action checks everything and then applies the service's default recommended
                // selection.
                itemUnSelectedAll.IsSelected = true;
                checkItems.Add(itemUnSelectedAll);
                // Привязываем видимость Popup к IsOpen кнопки AllCheckedToggleButton
                Binding binding = new Binding
                {
                    ElementName = "AllCheckedToggleButton",
                    Path = new PropertyPath("IsChecked"),
                    Mode = BindingMode.TwoWay
                };
                // TwoWay keeps the toggle and the popup in step in both directions;
                // TextBlock_MouseLeftButtonDown closes the popup by unchecking the toggle.
                popupCheckedItems.SetBinding(Popup.IsOpenProperty, binding);
            }

            ItemsControlChecked.ItemsSource = checkItems;
            // The toggle shows the selected entry. Its DataContext is also the item that
            // btnSelectedAll_Click executes.
            AllCheckedToggleButton.DataContext = checkItems.FirstOrDefault(x => x.IsSelected == true);
        }
        #endregion

        /// <summary>
        /// In smart-scan mode the title is fixed text and the description is localized. Otherwise
        /// both come from the first group, with "N / A" for an empty list or a null value.
        /// </summary>
        private void SetHeaderText()
        {
            tbGroupName.Text = IsSmartScan
                ? "Системный мусор"
                : garbageGroups.FirstOrDefault()?.TitleName ?? "N / A";

            tbGroupDescription.Text = IsSmartScan
                ? LocService.GetString("SmartScanDesclaimerDetailTxt")
                : garbageGroups.FirstOrDefault()?.Description ?? "N / A";
        }

        /// <summary>
        /// Offers two grouping choices and two orders. The defaults, garbage type and descending,
        /// are marked both by IsSelected and by the Selected properties.
        /// </summary>
        private void CreateSortFilter()
        {
            var sortViewModel = new SortViewModel
            {
                SortGroups = new ObservableCollection<SortGroup>
                {
                    new SortGroup { Name = LocService.GetString("group_garbageType"), IsSelected = true },
                    new SortGroup { Name = LocService.GetString("group_AppName") }
                },
                SortOptions = new ObservableCollection<SortOption>
                {
                    new SortOption { Name = LocService.GetString("sortOption_AcsName") },
                    new SortOption { Name = LocService.GetString("sortOption_DescName"), IsSelected = true  }
                }
            };

            // Index 0 is the garbage-type group and index 1 the descending option, which agrees
            // with the IsSelected flags set above.
            sortViewModel.SelectedGroup = sortViewModel.SortGroups.ElementAt(0);
            sortViewModel.SelectedOption = sortViewModel.SortOptions.ElementAt(1);
            popupSortFilter.DataContext = sortViewModel;
        }

        /// <summary>
        /// Rows in the sort popup are TextBlocks whose DataContext is either a SortGroup or a
        /// SortOption; the type decides which selection changes.
        /// </summary>
        private void OnSortOptionClicked(object sender, MouseButtonEventArgs e)
        {
            var clickedItem = (sender as TextBlock)?.DataContext;
            if (clickedItem != null)
            {
                var sortVM = popupSortFilter.DataContext as SortViewModel;
                if (clickedItem is SortGroup group)
                {
                    // Choices are compared by Name, so clicking the current choice changes no
                    // flags; the tree is still rebuilt below.
                    if (sortVM.SelectedGroup.Name != group.Name)
                    {
                        // Selection is exclusive: every flag in the collection is cleared before
                        // the clicked choice is set.
                        foreach (var sortItem in sortVM.SortGroups)
                        {
                            sortItem.IsSelected = false;
                        }
                        group.IsSelected = true;
                        sortVM.SelectedGroup = group;
                    }
                }
                else if (clickedItem is SortOption option)
                {
                    if (sortVM.SelectedOption.Name != option.Name)
                    {
                        foreach (var sortItem in sortVM.SortOptions)
                        {
                            sortItem.IsSelected = false;
                        }
                        option.IsSelected = true;
                        sortVM.SelectedOption = option;
                    }
                }
                TreeViewGarbageRefresh();
            }
        }

        /// <summary>
        /// Turns the selected names back into a field and an order, writes them into the button
        /// label, sorts the list and rebuilds the tree.
        /// </summary>
        private void TreeViewGarbageRefresh()
        {
            var sortVM = popupSortFilter.DataContext as SortViewModel;

            // The mapping works by localized text. Only an option whose Name equals the localized
            // descending text gives Descending, and any other gives Ascending. Likewise, only the
            // garbage-type group gives Name and any other gives TotalSize. With the defaults this
            // yields Name and Descending.
            SortOrder sortOrder = (sortVM.SelectedOption.Name.Equals(LocService.GetString("sortOption_DescName")))
                ? SortOrder.Descending
                : SortOrder.Ascending;

            SortField sortField = (sortVM.SelectedGroup.Name.Equals(LocService.GetString("group_garbageType")))
                ? SortField.Name
                : SortField.TotalSize;

            // The label uses a separate size text for the TotalSize field. For the defaults it
            // joins the sort label, the garbage-type text and the descending text, using " : " and
            // " , ".
            SortToggleButton.Content = LocService.GetString("sortFilter_Label")
                                    + " : " 
                                    + (sortField == SortField.Name 
                                    ? LocService.GetString("group_garbageType") 
                                    : LocService.GetString("sortGroup_sizeName"))
                                    + " , " 
                                    + (sortOrder == SortOrder.Descending
                                    ? LocService.GetString("sortOption_DescName")
                                    : LocService.GetString("sortOption_AcsName"));

            // Сортируем TreeView
            SortGarbageGroup(garbageGroups, sortField, sortOrder);


            // Заполняем TreeView данными
            PopulateDataAnalize(garbageGroups);
        }

        /// <summary>
        /// Sorts in place at every level: the groups, each group's apps, each app's categories and
        /// each category's directory tree. List.Sort is not stable, so items with equal keys may
        /// swap places between refreshes.
        /// </summary>
        private void SortGarbageGroup(List<GarbageGroup> garbageGroups, SortField sortField, SortOrder sortOrder)
        {
            garbageGroups.Sort((x, y) => CompareBySortFiled(x, y, sortField, sortOrder));

            foreach (var garbageGroup in garbageGroups)
            {
                garbageGroup.GarbageApp.Sort((x, y) => CompareBySortFiled(x, y, sortField, sortOrder));

                foreach (var garbageApp in garbageGroup.GarbageApp)
                {
                    garbageApp.GarbageCategories.Sort((x, y) => CompareBySortFiled(x, y, sortField, sortOrder));

                    foreach (var garbageCategory in garbageApp.GarbageCategories)
                    {
                        SortDirectory(garbageCategory.GarbageDirectory, sortField, sortOrder);
                    }
                }
            }
        }

        #region Core Sorting Logic

        /// <summary>
        /// Null elements go first in ascending order and last in descending order; otherwise the
        /// field decides. A field other than Name or TotalSize makes every pair compare as equal.
        /// </summary>
        private int CompareBySortFiled(GarbageBase garbageBaseFirst, GarbageBase garbageBaseSecond, SortField sortField, SortOrder sortOrder)
        {
            if (garbageBaseFirst == null && garbageBaseSecond == null)
                return 0;

            if (garbageBaseFirst == null)
                return sortOrder == SortOrder.Ascending ? -1 : 1;

            if (garbageBaseSecond == null)
                return sortOrder == SortOrder.Ascending ? 1 : -1;

            switch (sortField)
            {
                case SortField.Name:
                    return CompareStringPair(garbageBaseFirst.Name, garbageBaseSecond.Name, sortOrder);
                case SortField.TotalSize:
                    return CompareLongPair(garbageBaseFirst.TotalSize, garbageBaseSecond.TotalSize, sortOrder);
            }
            return 0;
        }

        /// <summary>
        /// Sorts one directory's items, then recurses into each item that is itself a directory, so
        /// every level follows the same rule. A null directory or item list is skipped.
        /// </summary>
        private void SortDirectory(GarbageDirectory garbageDirectory, SortField sortField, SortOrder sortOrder)
        {
            if (garbageDirectory?.Items == null) return;

            switch (sortField)
            {
                case SortField.Name:
                    // A null item becomes a null key, which the pair comparers place first when
                    // ascending.
                    garbageDirectory.Items.Sort((x, y) => CompareStringPair(x?.Name, y?.Name, sortOrder));
                    break;
                case SortField.TotalSize:
                    // Directory entries are ordered by Size, while the upper levels use TotalSize.
                    garbageDirectory.Items.Sort((x, y) => CompareLongPair(x?.Size, y?.Size, sortOrder));
                    break;
            }

            foreach (var subdirectory in garbageDirectory.Items)
            {
                if (subdirectory is GarbageDirectory directory)
                {
                    SortDirectory(directory, sortField, sortOrder);
                }
            }
        }
        #endregion

        #region Compare Val
        /// <summary>
        /// Uses an ordinal, case-insensitive comparison, and descending swaps the arguments. For
        /// "apple" and "Banana", ascending gives a negative result, so apple comes first;
        /// descending puts Banana first.
        /// </summary>
        private int CompareStringPair(string valueFirst, string valueSecond, SortOrder sortOrder)
        {
            if (valueFirst == null && valueSecond == null)
                return 0;

            if (valueFirst == null)
                return sortOrder == SortOrder.Ascending ? -1 : 1;

            if (valueSecond == null)
                return sortOrder == SortOrder.Ascending ? 1 : -1;

            return sortOrder == SortOrder.Ascending
                ? string.Compare(valueFirst, valueSecond, StringComparison.OrdinalIgnoreCase)
                : string.Compare(valueSecond, valueFirst, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uses the same null rule as for strings. For 10 and 20 in descending order, the result is
        /// 20.CompareTo(10), which is positive, so 20 is placed before 10.
        /// </summary>
        private int CompareLongPair(long? valueFirst, long? valueSecond, SortOrder sortOrder)
        {
            if (valueFirst == null && valueSecond == null)
                return 0;

            if (valueFirst == null)
                return sortOrder == SortOrder.Ascending ? -1 : 1;

            if (valueSecond == null)
                return sortOrder == SortOrder.Ascending ? 1 : -1;

            return sortOrder == SortOrder.Ascending
                ? valueFirst.Value.CompareTo(valueSecond.Value)
                : valueSecond.Value.CompareTo(valueFirst.Value);
        }
        #endregion

        #region GarbageItemChecked
        /// <summary>
        /// Handles a click on any node's checkbox. The node's data is found through the
        /// TreeViewItem around the checkbox and updated through the service; then the menu label
        /// and the clean button are updated.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            if (checkBox != null)
            {
                // The checkbox sits inside the node's header, so walking up the visual tree
                // reaches its own TreeViewItem first.
                TreeViewItem treeViewItem = GetTreeViewItem(checkBox);     // Получаем родительский элемент TreeViewItem

                if (treeViewItem is TreeViewItem item)
                {
                    // A node whose data is not a GarbageBase is ignored, but the size text is
                    // still refreshed.
                    GarbageBase garbageBase = item.DataContext as GarbageBase;

                    if (garbageBase != null)
                    {
                        // Click fires after the toggle, so IsChecked already holds the new state.
                        // Setting it first lets ReviewParentStatus see the changed value.
                        garbageCleanupService.SetIsChecked(garbageBase, checkBox.IsChecked.Value);

                        garbageCleanupService.ReviewParentStatus(garbageBase);

                        // A manual change no longer matches any preset, so all popup entries are
                        // unselected; ChangeStatusBtnCheckAll then picks the toggle's label.
                        if (HasRecommendedGroup && ItemsControlChecked.ItemsSource is List<MenuCheckItem> items)
                        {
                            items.ForEach(x => x.IsSelected = false);
                        }

                        ChangeStatusBtnCheckAll(treeViewTrash);
                    }
                }
                // После изменения состояния чекбокса пересчитываем общий размер и обновляем кнопку
                UpdateTotalSize();
            }
        }

        /// <summary>
        /// Returns the nearest TreeViewItem ancestor of obj, obj itself if it already is one, or
        /// null when the walk reaches the root.
        /// </summary>
        private TreeViewItem GetTreeViewItem(DependencyObject obj)
        {
            while (obj != null && !(obj is TreeViewItem))
                obj = VisualTreeHelper.GetParent(obj);

            return obj as TreeViewItem;
        }
        #endregion

        #region Populate method
        /// <summary>
        /// Rebuilds the tree from scratch each time. In smart-scan mode every group becomes a root
        /// node. Visible apps hang under their group or at the root, and visible categories hang
        /// under their app, their group or the root. Files are added only where both the app and
        /// the category are hidden.
        /// </summary>
        private void PopulateDataAnalize(List<GarbageGroup> garbageGroups)
        {
            treeViewTrash.Items.Clear();
            VirtualizingPanel.SetIsVirtualizing(treeViewTrash, true); // Включаем виртуализацию
            VirtualizingPanel.SetVirtualizationMode(treeViewTrash, VirtualizationMode.Recycling); // Опимизируем работу с памятью
            // Virtualization is switched on before any items are added.
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(treeViewTrash, true);

            foreach (var garbageGroup in garbageGroups)
            {
                TreeViewItem parentItem = null;
                TreeViewItem itemGroup = null;

                if (IsSmartScan)
                {
                    // Group nodes always get the expand toggle.
                    itemGroup = CreateTreeViewItem(nameof(GarbageGroup.TitleName), nameof(GarbageGroup.CommonSizeFormatted), garbageGroup, true);
                    treeViewTrash.Items.Add(itemGroup);
                    parentItem = itemGroup;
                }

                TreeViewItem itemApp = null;

                foreach (var garbageApp in garbageGroup.GarbageApp)
                {
                    // Reset for each app, so an app never nests under the previous app's node.
                    parentItem = IsSmartScan ? itemGroup : null;             // Указываем на отдельный родительский блок

                    if (garbageApp.IsVisible)
                    {
                        // The app gets an expand toggle only when all its categories are visible.
                        // An app with no categories still gets one, because All is true for an
                        // empty list.
                        itemApp = CreateTreeViewItem(nameof(GarbageApp.Name), nameof(GarbageApp.CommonSizeFormatted), garbageApp, garbageApp.GarbageCategories.All(x => x.IsVisible));

                        if (parentItem == null)
                        {
                            treeViewTrash.Items.Add(itemApp);
                        }
                        else
                        {
                            parentItem.Items.Add(itemApp);
                        }

                        parentItem = itemApp;
                    }
                    TreeViewItem itemGarbageCategory = null;

                    foreach (var garbageCategory in garbageApp.GarbageCategories)
                    {
                        if (IsSmartScan)
                        {
                            // Reset for each category, so each category hangs under its app, or
                            // under the group or the root when the app is hidden.
                            parentItem = garbageApp.IsVisible ? itemApp : itemGroup;
                        }
                        else
                        {
                            parentItem = garbageApp.IsVisible ? itemApp : null;
                        }

                        if (garbageCategory.IsVisible)
                        {
                            // Category nodes get no toggle and no child nodes here.
                            itemGarbageCategory = CreateTreeViewItem(nameof(GarbageCategory.Name), nameof(GarbageCategory.SizeFormatted), garbageCategory, false);
                            if (parentItem == null)
                            {
                                treeViewTrash.Items.Add(itemGarbageCategory);
                            }
                            else
                            {
                                parentItem.Items.Add(itemGarbageCategory);
                            }
                            parentItem = itemGarbageCategory;
                        }
                        else if (!garbageApp.IsVisible && !garbageCategory.IsVisible)
                        {
                            // For example, in a non-smart scan with a hidden app and a hidden
                            // category, parentItem is null and the category's files become root
                            // nodes. A hidden category under a visible app adds nothing.
                            CreateFileNode(parentItem, garbageCategory.GarbageDirectory);
                        }
                    }
                }
            }
            // SetItemChecked works only once this DataContext is a List<GarbageGroup>, so it must
            // stay the list itself.
            treeViewTrash.DataContext = garbageGroups;
        }

        /// <summary>
        /// Every node uses the same header layout. The checkbox with icon and name goes in the
        /// first column, the expand toggle goes in the second for parent nodes, and the size text
        /// goes in the third.
        /// </summary>
        public TreeViewItem CreateTreeViewItem<T>(string bindFieldName, string bindFieldSize, T bindingData, bool isParent)
        {
            var treeNode = new CustomTreeViewItem { DataContext = bindingData };
            // Expansion is left to the toggle, whose IsChecked is bound to the node's
            // ChevronStatus.
            treeNode.PreviewMouseDoubleClick += (sender, e) => e.Handled = true;        // Запрет развертывания по двойному щелчку

            // Создание Grid для размещения CheckBox и текста
            Grid grid = new Grid
            {
                Name = "NameContainer",
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The first column is the only Star column, so it takes the remaining width whatever
            // its weight. The second sizes to its content, since the number is ignored for Auto,
            // and the third is fixed at 15 pixels.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });            // Колонка для кнопки расширения
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(23, GridUnitType.Auto) });            // Колонка для текста
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Pixel) });             // Колонка для текста


            
            var customeCheckBox = CreateCustomCheckBox(bindFieldName);                              // Создание кастомного CheckBox
            // The toggle is built for every node but added to the grid only when isParent is true.
            ToggleButton customeToggle = CreateCustomeExpandedBtn(treeNode);                        // Создание кастомного Toggle кнопки

            TextBlock textBlock = new TextBlock
            {
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Monteserrat Medium"),
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0275CE"))
            };
            // The size text goes through ByteConverter from the property named by bindFieldSize,
            // which is resolved against the node's data through the inherited DataContext.
            textBlock.SetBinding(TextBlock.TextProperty, new Binding(bindFieldSize) { Converter = new ByteConverter() });

            Grid.SetColumn(customeCheckBox, 0);
            grid.Children.Add(customeCheckBox);

            if (isParent)
            {
                Grid.SetColumn(customeToggle, 1);
                grid.Children.Add(customeToggle);
            }
            // The size text always takes the third column, whether or not a toggle is present.
            Grid.SetColumn(textBlock, 2);
            grid.Children.Add(textBlock);


            // Установка содержимого TreeViewItem
            treeNode.Header = grid;

            return treeNode;
        }

        /// <summary>
        /// Hangs the category's files (folders with their contents) on the parent node, or on the
        /// root when there is none.
        /// </summary>
        private void CreateFileNode(TreeViewItem parentItem, GarbageDirectory garbageDirectory)
        {
            // A null directory yields an empty list, so nothing is added.
            foreach (var garbageFile in garbageDirectory?.Items ?? new List<GarbageFile>())
            {
                // Only directories get an expand toggle, and only they recurse, so files stay
                // leaves.
                var item = CreateTreeViewItem(nameof(GarbageFile.Name), nameof(GarbageFile.Size), garbageFile, garbageFile is GarbageDirectory);
                if (parentItem == null)
                    treeViewTrash.Items.Add(item);
                else
                    parentItem.Items.Add(item);

                if (garbageFile is GarbageDirectory directory)
                    CreateFileNode(item, directory);
            }
        }

        /// <summary>
        /// Создание кастомного CheckBox
        /// </summary>
        private CheckBox CreateCustomCheckBox(string bindFieldName)
        {
            // Replaces the standard checkbox look with a template that holds a state image, the
            // item's own icon and its name.
            CheckBox customeCheckBox = new CheckBox
            {
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };

            // Создаем ControlTemplate для CheckBox
            ControlTemplate checkBoxTemplate = new ControlTemplate(typeof(CheckBox));

            // Создаем FrameworkElementFactory для Grid
            FrameworkElementFactory gridFactory = new FrameworkElementFactory(typeof(Grid));

            FrameworkElementFactory colDefGridFirst = new FrameworkElementFactory(typeof(ColumnDefinition));        // Первая колонка
            colDefGridFirst.SetValue(ColumnDefinition.WidthProperty, new GridLength(23, GridUnitType.Auto));

            FrameworkElementFactory colDefGridSecond = new FrameworkElementFactory(typeof(ColumnDefinition));       // Вторая колонка
            colDefGridSecond.SetValue(ColumnDefinition.WidthProperty, new GridLength(15, GridUnitType.Auto));

            FrameworkElementFactory colDefText = new FrameworkElementFactory(typeof(ColumnDefinition));             // Колонка для текста
            colDefText.SetValue(ColumnDefinition.WidthProperty, new GridLength(15, GridUnitType.Star));

            gridFactory.AppendChild(colDefGridFirst);
            gridFactory.AppendChild(colDefGridSecond);
            gridFactory.AppendChild(colDefText);

            FrameworkElementFactory imageUnChecked = new FrameworkElementFactory(typeof(Image));
            imageUnChecked.SetValue(Image.WidthProperty, 20.0);
            imageUnChecked.SetValue(Image.HeightProperty, 20.0);
            // The name lets the three triggers below target this image.
            imageUnChecked.Name = "UnCheckedImage";
            imageUnChecked.SetValue(Grid.ColumnProperty, 0);
            gridFactory.AppendChild(imageUnChecked);

            // Создаем FrameworkElementFactory для Image
            FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(Image));
            // This image and the name binding below resolve against the checkbox's inherited
            // DataContext, which is the node's data object. Its IconType goes through the
            // converter, and its own Width and Height size the image.
            imageFactory.SetBinding(Image.SourceProperty, new Binding("IconType") { Converter = new IconNameToResourceConverter() });
            imageFactory.SetBinding(FrameworkElement.WidthProperty, new Binding("Width")); // Привязка ширины
            imageFactory.SetBinding(FrameworkElement.HeightProperty, new Binding("Height")); // Привязка высоты
            imageFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(1, 5, 5, 5));
            imageFactory.SetValue(Grid.ColumnProperty, 1);
            gridFactory.AppendChild(imageFactory);

            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock)); // Создаем FrameworkElementFactory для TextBlock
            textBlockFactory.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Monteserrat Medium"));
            textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5));
            textBlockFactory.SetValue(TextBlock.FontSizeProperty, 14.0);
            textBlockFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Medium);
            textBlockFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            textBlockFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#222229")));
            textBlockFactory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            textBlockFactory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.NoWrap);
            // bindFieldName picks the property to show, for example Name for apps or TitleName for
            // smart-scan groups.
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(bindFieldName)); // Привязка

            textBlockFactory.SetValue(Grid.ColumnProperty, 2);
            gridFactory.AppendChild(textBlockFactory);

            checkBoxTemplate.VisualTree = gridFactory;                                                          // Устанавливаем содержимое ControlTemplate
            // There is one trigger for each IsChecked value (true, false and null), and each swaps
            // the state image.
            Trigger triggerIsChecked = new Trigger                                                              // Создаем Trigger для IsChecked
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = true
            };

            Trigger triggerUnChecked = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = false
            };

            Trigger triggerNull = new Trigger
            {
                Property = ToggleButton.IsCheckedProperty,
                Value = null
            };

            // Привязка результата IconNameToResourceConverter
            var bindingImageCheckedSource = new Binding
            {
                Source = "CheckedButton",
                Converter = new IconNameToResourceConverter()
            };

            // Each of these bindings has a fixed string Source, so the converter turns that icon
            // name into an image instead of reading data.
            var bindingImageUnCheckedSource = new Binding
            {
                Source = "unChecked",
                Converter = new IconNameToResourceConverter()
            };

            var bindingImageNullSource = new Binding
            {
                Source = "IsIntermadiate",
                Converter = new IconNameToResourceConverter()
            };

            // Установка Image.Source в зависимости от IsChecked
            triggerIsChecked.Setters.Add(new Setter(Image.SourceProperty, bindingImageCheckedSource, "UnCheckedImage"));
            triggerUnChecked.Setters.Add(new Setter(Image.SourceProperty, bindingImageUnCheckedSource, "UnCheckedImage"));
            // All three states set the box image, the only named element of this template (a
            // setter naming an element the template lacks fails when the template is sealed).
            triggerNull.Setters.Add(new Setter(Image.SourceProperty, bindingImageNullSource, "UnCheckedImage"));

            // Устанавливаем триггер в контрол
            checkBoxTemplate.Triggers.Add(triggerIsChecked);
            checkBoxTemplate.Triggers.Add(triggerUnChecked);
            checkBoxTemplate.Triggers.Add(triggerNull);
            // Assigned only after all triggers are added, because a template is sealed once it is
            // applied.
            customeCheckBox.Template = checkBoxTemplate;

            // Устанавливаем ioc привязку
            var isCheckedBinding = new Binding(nameof(GarbageBase.IsChecked));

            // IsChecked binds two-way by default, so the box both shows and writes the node's
            // IsChecked; CheckBox_Click then runs the service logic on top of that.
            customeCheckBox.SetBinding(ToggleButton.IsCheckedProperty, isCheckedBinding);
            customeCheckBox.Click += CheckBox_Click;                                // Устанавливаем обработчик события

            return customeCheckBox;
        }

        /// <summary>
        /// Создание кастомной кнопки Toggle
        /// </summary>
        private ToggleButton CreateCustomeExpandedBtn(CustomTreeViewItem treeNode)
        {
            // Builds the chevron toggle: a hover text element plus an arrow path, with no
            // background, border or focus visual.
            Style toggleButtonStyle = new Style(typeof(ToggleButton));                                  // Создаем стиль для ToggleButton
            toggleButtonStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            toggleButtonStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
            toggleButtonStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            toggleButtonStyle.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));
            // OverridesDefaultStyle keeps the theme style out, so only the setters here apply.
            toggleButtonStyle.Setters.Add(new Setter(FrameworkElement.OverridesDefaultStyleProperty, true));

            ControlTemplate toggleTemplate = new ControlTemplate(typeof(ToggleButton)); // Создаем ControlTemplate для ToggleButton

            FrameworkElementFactory stackFactory = new FrameworkElementFactory(typeof(StackPanel));                     // Создаем FrameworkElementFactory для StackPanel
            stackFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            stackFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            stackFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            stackFactory.SetValue(Panel.BackgroundProperty, Brushes.Transparent); // Устанавливаем прозрачный фон StackPanel

            FrameworkElementFactory toolTipTxtFactory = new FrameworkElementFactory(typeof(TextBlock));                 // Создаем FrameworkElementFactory для TextBlock
            // This is the template's only TextBlock, which is how FindVisualChild finds it after
            // loading.
            toolTipTxtFactory.SetValue(FrameworkElement.NameProperty, "ToolTipTxt");
            toolTipTxtFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(30, -2, 2, 5));
            toolTipTxtFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            toolTipTxtFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            toolTipTxtFactory.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Monteserrat Medium"));    // Настраиваем свойства TextBlock
            toolTipTxtFactory.SetValue(TextBlock.FontSizeProperty, 14.0);
            toolTipTxtFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Medium);
            toolTipTxtFactory.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70707F")));
            toolTipTxtFactory.SetValue(TextBlock.BackgroundProperty, Brushes.Transparent);

            stackFactory.AppendChild(toolTipTxtFactory); // Добавляем TextBlock и Path в StackPanel

            FrameworkElementFactory pathFactory = new FrameworkElementFactory(typeof(Path));                            // Создаем FrameworkElementFactory для Path
            // A right-pointing chevron that rotates around its center as the bound angle changes.
            pathFactory.SetValue(Path.DataProperty, Geometry.Parse("M10,17 L18,10 L10,3"));
            pathFactory.SetValue(Shape.FillProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70707F")));
            pathFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            pathFactory.SetValue(UIElement.RenderTransformOriginProperty, new Point(0.5, 0.5));
            pathFactory.SetValue(Shape.StretchProperty, Stretch.Uniform);
            pathFactory.SetValue(FrameworkElement.WidthProperty, 12.71);
            pathFactory.SetValue(FrameworkElement.HeightProperty, 14.1);
            var rotateTransform = new RotateTransform();
            // The angle follows the node's ArrowStatus through BooleanToAngleConverter, with the
            // node itself as the source.
            BindingOperations.SetBinding(rotateTransform, RotateTransform.AngleProperty, new Binding("ArrowStatus")
            {
                Source = treeNode,
                Converter = new BooleanToAngleConverter()
            });
            pathFactory.SetValue(UIElement.RenderTransformProperty, rotateTransform);

            stackFactory.AppendChild(pathFactory);

            toggleTemplate.VisualTree = stackFactory;                                                                   // Устанавливаем содержимое ControlTemplate
            toggleButtonStyle.Setters.Add(new Setter(Control.TemplateProperty, toggleTemplate));

            ToggleButton toggleButton = new ToggleButton
            {
                Width = 18.83,
                Height = 20.5,
                Margin = new Thickness(-8, -20, 20, -21),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Style = toggleButtonStyle
            };
            // TwoWay ties the button state to the node's ChevronStatus in both directions.
            toggleButton.SetBinding(ToggleButton.IsCheckedProperty, binding: new Binding("ChevronStatus") // Устанавливаем привязку данных для IsChecked
            {
                Source = treeNode,
                Mode = BindingMode.TwoWay
            });

            toggleButton.Background = Brushes.Transparent;
            // The template's TextBlock exists only after the button is loaded, so the hover and
            // expand handlers are attached here.
            toggleButton.Loaded += (sender, e) => // Обработчик загрузки ToggleButton
            {
                var toolTipTxt = FindVisualChild<TextBlock>(toggleButton);

                if (toolTipTxt != null)
                {
                    // Обработчики событий для изменения цвета фона TreeViewItem
                    treeNode.MouseEnter += (s, args) =>
                    {
                        // The hover text changes only while it holds the marker string that
                        // MouseLeave writes, and it then shows the localized hide or expand prompt
                        // depending on IsExpanded. The text starts empty, so the first hover after
                        // loading leaves it unchanged.
                        if (toolTipTxt.Text != "ExtactChildElementsMsg")
                            return;

                        toolTipTxt.Text = treeNode.IsExpanded ? LocService.GetString("HideMsg") : LocService.GetString("ExtractMsg");
                    };

                    // Leaving the node resets the text to the marker string that MouseEnter checks
                    // for.
                    treeNode.MouseLeave += (s, args) => 
                    {
                        toolTipTxt.Text = "ExtactChildElementsMsg";
                    };
                    // Обработчики событий для обновления текста при расширении или сворачивании
                    treeNode.Expanded += (s, args) =>
                    {
                        // Expanding while the expand prompt is shown switches it to the hide
                        // prompt; any other text is left unchanged.
                        if (toolTipTxt.Text != LocService.GetString("ExtractMsg"))
                            return;
                        toolTipTxt.Text = LocService.GetString("HideMsg");
                    };

                    treeNode.Collapsed += (s, args) =>
                    {
                        if (toolTipTxt.Text != "ExtractMsg" 
                        && treeNode.IsExpanded == false)
                        {
                            toolTipTxt.Text = LocService.GetString("ExtactChildElementsMsg");
                        }
                    };
                }
            };

            return toggleButton;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T. It checks each child
        /// before that child's subtree and returns null when there is no match.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                    return typedChild;

                T result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }
        #endregion

        #region menu CheckItem
        /// <summary>
        /// Метод устанавливает обработчик события для кнопки выделения всего
        /// </summary>
        private void btnSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            // With a recommended group the toggle only opens the popup, so the click does nothing
            // here. Otherwise it runs the item in its DataContext, which ChangeStatusBtnCheckAll
            // keeps up to date.
            if (sender != null && sender is ToggleButton toggleButton
             && toggleButton.DataContext is MenuCheckItem menuCheckItem)
            {
                if (HasRecommendedGroup == true)
                    return;

                ExecuteMenuCheckItem(menuCheckItem);
            }
        }

        /// <summary>
        /// Each step reads the result of the one before it. The check state changes first, the menu
        /// label is derived from it, and then the size text and button state follow.
        /// </summary>
        private void ExecuteMenuCheckItem(MenuCheckItem menuCheckItem)
        {
            SetItemChecked(treeViewTrash, menuCheckItem);                   // Устанавливаем состояние
            ChangeStatusBtnCheckAll(treeViewTrash);                         // Устанавливаем отображение состояния меню
            UpdateTotalSize();                                              // Устанавливаем состояние кнопки очистки и размера
        }

        /// <summary>
        /// Метод устанавливает обработчик события для текста для выбора меню проверки чекбоксов
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Entries in the popup are TextBlocks bound to MenuCheckItems. Picking one makes it
            // the only selected entry and closes the popup through the toggle's binding before the
            // action is applied.
            if (sender is TextBlock textBlock
            && textBlock.DataContext is MenuCheckItem menuCheckItem
            && ItemsControlChecked.ItemsSource is List<MenuCheckItem> items)
            {
                items.ForEach(x => x.IsSelected = false);
                menuCheckItem.IsSelected = true;
                AllCheckedToggleButton.IsChecked = false;
                ExecuteMenuCheckItem(menuCheckItem);
            }
        }

        /// <summary>
        /// Does nothing until the tree's DataContext holds the group list. With a recommended
        /// group, Recommended unchecks everything, AllIsChecked checks everything, and
        /// AllIsNotChecked checks everything and then lets the service apply its default selection.
        /// Without one, Recommended checks everything and AllIsChecked unchecks everything.
        /// </summary>
        private void SetItemChecked(TreeView treeView, MenuCheckItem menuCheckItem)
        {
            if (treeView != null && treeView.Items != null && treeView.DataContext is List<GarbageGroup> garbageGroups)
            {
                switch (menuCheckItem.enumGarbageChecked)
                {
                    case EnumMenuCheck.Recommended:
                        SetAllItemsChecked(treeView, HasRecommendedGroup ? false : true);
                        break;
                    case EnumMenuCheck.AllIsChecked:
                        SetAllItemsChecked(treeView, HasRecommendedGroup ? true : false);
                        break;
                    case EnumMenuCheck.AllIsNotChecked:
                        SetAllItemsChecked(treeView, true);
                        garbageCleanupService.SetsDefaultRecommendedGroup(garbageGroups, IsSmartScan);
                        break;
                }
            }
        }


        /// <summary>
        /// Sets every node of the tree, and the groups above the top nodes.
        /// </summary>
        private void SetAllItemsChecked(TreeView treeView, bool value)
        {
            // Only the tree's top-level nodes are visited, and the service receives the data
            // object of each.
            foreach (var garbageBase in treeView.Items.Cast<TreeViewItem>().Select(x => x.DataContext).OfType<GarbageBase>())
            {
                garbageCleanupService.SetIsChecked(garbageBase, value);
                garbageCleanupService.ReviewParentStatus(garbageBase);
            }
        }

        /// <summary>
        /// Works out which menu item the toggle shows from the current check state of the top-level
        /// nodes.
        /// </summary>
        private void ChangeStatusBtnCheckAll(TreeView treeView)
        {
            if (treeView != null && treeView.Items != null
            && ItemsControlChecked.ItemsSource is List<MenuCheckItem> items)
            {
                var noneChecked = true;

                if (HasRecommendedGroup)
                {
                    MenuCheckItem Item = null;

                    // Все выделенные
                    var resultIsChecked = GetTreeViewItemsCheckedStatus(treeView);

                    // With a recommended group, all top-level nodes checked shows AllIsChecked and
                    // all unchecked shows Recommended.
                    if (resultIsChecked == true)
                    {
                        Item = items.FirstOrDefault(x => x.enumGarbageChecked == EnumMenuCheck.AllIsChecked);
                        Item.IsSelected = true;
                    }
                    else if (resultIsChecked == false)
                    {
                        Item = items.FirstOrDefault(x => x.enumGarbageChecked == EnumMenuCheck.Recommended);
                        Item.IsSelected = true;
                    }

                    AllCheckedToggleButton.DataContext = Item;

                    // Item stays null for a mixed state, and the toggle then shows a new
                    // UserChoice entry with the unselect-all label.
                    if (Item == null)
                    {
                        MenuCheckItem menuCheckItem = new MenuCheckItem()
                        {
                            Name = LocService.GetString("UnselectedAll"),
                            enumGarbageChecked = EnumMenuCheck.UserChoice,
                        };

                        AllCheckedToggleButton.DataContext = menuCheckItem;
                    }
                }
                else
                {
                    // Without a recommended group, one top-level node that is checked or null is
                    // enough to show AllIsChecked, whose action here unchecks everything. If there
                    // is none, Recommended is shown, whose action checks everything.
                    foreach (TreeViewItem item in treeView.Items.Cast<TreeViewItem>().ToList())
                    {
                        if (item.DataContext is GarbageBase garbageBase)
                        {
                            if (garbageBase.IsCheckedOrNull())
                            {
                                noneChecked = false;
                                break;
                            }
                        }
                    }

                    AllCheckedToggleButton.DataContext = noneChecked 
                        ? items.FirstOrDefault(x => x.enumGarbageChecked == EnumMenuCheck.Recommended) 
                        : items.FirstOrDefault(x => x.enumGarbageChecked == EnumMenuCheck.AllIsChecked);
                }
            }
        }
        #endregion
        /// <summary>
        /// Looks only at the top-level nodes: true when all are checked, false when all are
        /// unchecked, and null for a mix. An empty tree returns true, because All holds for an
        /// empty sequence.
        /// </summary>
        private bool? GetTreeViewItemsCheckedStatus(TreeView treeView)
        {
            List<TreeViewItem> items = treeView.Items.Cast<TreeViewItem>().ToList();

            if (items.Select(x => x.DataContext as GarbageBase).All(x => x.IsChecked == true))
                return true;
            else if (items.Select(x => x.DataContext as GarbageBase).All(x => x.IsChecked == false))
                return false;

            return null;
        }

        /// <summary>
        /// Looks up the element named ToolTipTxt in the button's applied template and shows or
        /// collapses it. Nothing happens when the template or the element is missing.
        /// </summary>
        public void ToggleArrowVisibility (ToggleButton toggleButton, bool isVisible)
        {
            if (toggleButton.Template != null)
            {
                TextBlock textBlock = (TextBlock)toggleButton.Template.FindName("ToolTipTxt", toggleButton);
                if (textBlock != null)
                {
                    textBlock.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        #region Click Handler button
        private void btnStartClearing_Click(object sender, RoutedEventArgs e)
        {
            // Without activation, the purchase dialog is shown instead and nothing else happens.
            if (!AuthManagment.Instance.HasActivation())
            {
                var winPurchaseSubcription = new WinPurchaseSubcription(Window.GetWindow(this) as IJWindow);
                winPurchaseSubcription.ShowDialog();

                return;
            }

            // Создаем окно с вопросом
            WindowQuestionLeftRight windowQuestionLeftRight = new WindowQuestionLeftRight(Window.GetWindow(this) as MainWindow,
                LocService.GetString("msgTxtConfirmCleaningBox"),
                EnumBtnPriority.Rigth,
                LocService.GetString("NoTxt"),
                LocService.GetString("YesTxt"));

            // Отображаем диалоговое окно
            (Window.GetWindow(this) as MainWindow).OverlayRectangle.Visibility = Visibility.Visible;
            // The overlay stays visible only while the modal dialog is open, because ShowDialog
            // blocks until it closes.
            windowQuestionLeftRight.ShowDialog();
            (Window.GetWindow(this) as MainWindow).OverlayRectangle.Visibility = Visibility.Collapsed;


            // Проверяем ответ пользователя: "Yes" is the right button, so a dialog closed without
            // a press (Left) cleans nothing.
            if (windowQuestionLeftRight.Answer == EnumBtnPriority.Rigth)
            {
                // The cleaning page receives the same list, with the user's checks and the current
                // order.
                NavigationService?.Navigate(new PageClearing(garbageGroups, IsSmartScan));
            }
        }

        /// <summary>
        /// When nothing is checked, the results are dropped without asking. Otherwise the dialog is
        /// shown first, and the right-hand "Rescan" answer (Rigth) drops them. Any other
        /// answer keeps the page.
        /// </summary>
        private void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is always created, but its Answer is read only when the dialog was shown.
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            WindowQuestionLeftRight windowQuestionLeftRight = new WindowQuestionLeftRight(mainWindow,
                LocService.GetString("msgTxtRescanningDisclaimer"),
                EnumBtnPriority.Left,
                LocService.GetString("CancelTxt"),
                LocService.GetString("RescanTxt")
                );

            // btnStartClearing.IsEnabled stands for "something is checked", as set by
            // UpdateTotalSize.
            if(btnStartClearing.IsEnabled)
            {
                mainWindow.OverlayRectangle.Visibility = Visibility.Visible;
                windowQuestionLeftRight.ShowDialog();
                mainWindow.OverlayRectangle.Visibility = Visibility.Collapsed;
            }

            // When nothing is checked, the first operand is already true, so the answer of the
            // dialog that was never shown is not consulted.
            if (!btnStartClearing.IsEnabled || windowQuestionLeftRight.Answer == EnumBtnPriority.Rigth)
            {
                // A separate service instance passes the results to ClearGarbageGroups before the
                // page is left.
                new GarbageCleanupService().ClearGarbageGroups(garbageGroups);
                var navigationService = NavigationService;
                if (navigationService != null)
                {
                    // The start page gets the main window's current group, and the main menu is
                    // enabled again.
                    navigationService.Navigate(new PageStart(mainWindow.CurrentGroup));
                    mainWindow.SetMenuEnabled(true);
                }
            }
        }
        #endregion
    }
}
