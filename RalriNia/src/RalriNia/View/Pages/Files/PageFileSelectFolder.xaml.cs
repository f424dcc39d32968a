/*
 * Lets the user build the list of folders to scan for duplicate files and then start the scan. The
 * constructor clears old duplicates from the shared group and binds the folder grid and the
 * select-all and start buttons to that group. A folder is added through a folder dialog.
 * ValidateDirectory first turns away missing, unreadable or already listed folders with an error
 * window, and only then does the group add the folder. Clicking a row toggles its folder, and
 * select-all sets every folder the same way. Start opens the scanning page only if some folder is
 * selected, while close and back return to the start page.
 */
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using Shared.Model.Files;
using Shared.Model.Files.Duplicates;
using Shared.Services;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Page = System.Windows.Controls.Page;

namespace RalriNia.View.Pages.Files
{
    /// <summary>
    /// Логика взаимодействия для PageFileSelectFolder.xaml
    /// </summary>
    public partial class PageFileSelectFolder : Page, IDisposable
    {
        /// <summary>
        /// The grid shows this group's SelectedFolders collection directly, and the same group is
        /// handed to the scanning and start pages.
        /// </summary>
        private readonly DuplicateFileGroup _fileGroup;
        private bool _isInitializing;

        public PageFileSelectFolder(DuplicateFileGroup fileGroup)
        {
            _fileGroup = fileGroup;
            // Only the previous scan's duplicates are cleared here, so folders already in the list
            // stay.
            _fileGroup.Duplicates.Clear();
            InitializeComponent();
            Unloaded += PageResultDetails_UnLoaded;
            lstSelectedFolders.ItemsSource = _fileGroup.SelectedFolders;
            btnSelectedAll.DataContext = _fileGroup;
            btnStart.DataContext = _fileGroup;
        }

        private bool ValidateDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    new WindowErrorShow(LocService.GetString("DirectoryNotFound"), title: LocService.GetString("Window_ErrorTitle")).ShowDialog();
                    return false;
                }

                var dir = new DirectoryInfo(path);
                // The file list is thrown away. The call only makes an unreadable folder raise
                // UnauthorizedAccessException or another IO exception, which the catch blocks
                // below handle.
                dir.GetFiles("*", SearchOption.TopDirectoryOnly);

                // Paths are compared ordinally, which is case-sensitive, so C:\Data and C:\data
                // count as two different entries.
                if (_fileGroup.SelectedFolders.Any(d => d.FullName.Equals(dir.FullName, StringComparison.Ordinal)))
                {
                    Dispatcher.Invoke(() =>
                    {
                        // This error window, unlike the others in this method, is given the page's
                        // window as its owner.
                        new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("MessageDirectoryAlreadyAdded")
                            , title: LocService.GetString("Window_ErrorTitle")).ShowDialog();
                    });
                    return false;
                }

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // An access-denied error gets its own message. Any other exception adds its own
                // message to a general error text.
                new WindowErrorShow(LocService.GetString("DirectoryAccessDenied"), title: LocService.GetString("Window_ErrorTitle")).ShowDialog();
                return false;
            }
            catch (Exception ex)
            {
                new WindowErrorShow(LocService.GetString("DirectoryError") + ex.Message, title: LocService.GetString("Window_ErrorTitle")).ShowDialog();
                return false;
            }
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new())
            {
                dialog.Description = LocService.GetString("DialogSelectFolderDescription");
                dialog.ShowNewFolderButton = false;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var selectedFolder = dialog.SelectedPath;

                    // Nothing is added unless validation passes. Validation has already shown its
                    // own error window when it fails.
                    if (ValidateDirectory(selectedFolder))
                    {
                        _fileGroup.AddWithChildren(new DirectoryInfo(selectedFolder));

                    }
                }
            }
        }

        private void PageResultDetails_UnLoaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        public void Dispose()
        {

        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close button and the back button both go through ClosePage and behave the same.
            ClosePage();
        }

        private void btnReturnBack_Click(object sender, RoutedEventArgs e)
        {
            ClosePage();
        }

        /// <summary>
        /// The scanning page receives this page instance along with the same group.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Scanning with no selected folder is refused with a message instead of navigating.
            if (!_fileGroup.SelectedFolders.Any(f => f.IsSelected))
            {
                MessageBox.Show(LocService.GetString("Pages_Files_ErrorMessageFolder")
                          , LocService.GetString("Pages_Files_ErrorText")
                          , MessageBoxButton.OK
                          , MessageBoxImage.Information);
            }
            else NavigationService?.Navigate(new Pages.Base.PageScaning(this, _fileGroup));
        }

        private void ClosePage()
        {
            var window = (MainWindow)Window.GetWindow(this);
            // This opens the start page for this page's own group, not for the window's current
            // group.
            NavigationService?.Navigate(new Pages.Base.PageStart(_fileGroup));
            window.SetMenuEnabled(true);
        }

        private void btnSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            // Any value other than true, including false or null, makes the button select every
            // folder. Only true makes it clear them all.
            bool selectAll = _fileGroup.IsAllFoldersSelected != true;
            foreach (var folder in _fileGroup.SelectedFolders)
            {
                folder.IsSelected = selectAll;
            }
        }

        private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the row's own checkbox is left to that checkbox, so the row does not
            // toggle the value a second time and undo it.
            if (IsClickOnCheckBox(e.OriginalSource as DependencyObject))
                return;


            if (sender is DataGridRow row && row.Item is SelectedFolderModel selectedfolder)
            {
                // A click anywhere else in the row flips that folder's selection.
                selectedfolder.IsSelected = !selectedfolder.IsSelected;
            }
        }
        private static bool IsClickOnCheckBox(DependencyObject source)
        {
            // Walks up the visual tree from the clicked element and stops at the first
            // DataGridRow, so a checkbox above the row is never found. It returns false if it
            // reaches the top of the tree without meeting a checkbox.
            while (source != null && source is not DataGridRow)
            {
                if (source is CheckBox)
                    return true;

                source = VisualTreeHelper.GetParent(source);
            }

            return false;
        }
    }
}
