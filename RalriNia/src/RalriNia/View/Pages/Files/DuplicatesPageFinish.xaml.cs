/*
 * Shows the closing summary of a duplicate-file run. The constructor stores the group, the results
 * page and the total size, shows that size formatted, and decides whether a link back to the
 * results is visible. The link returns to the stored results page. The back-to-start button clears
 * what the group found, opens the start page for the main window's current group and re-enables
 * the menu.
 */
using RalriNia.View.DialogWindow;
using Shared.Model.Enums;
using Shared.Model.Files.Duplicates;
using Shared.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Page = System.Windows.Controls.Page;

namespace RalriNia.View.Pages.Files
{
    /// <summary>
    /// Логика взаимодействия для DuplicatesPageFinish.xaml
    /// </summary>
    public partial class DuplicatesPageFinish : Page
    {
        private DuplicateFileGroup _fileGroup;
        private long TotalSize;
        private DuplicatedFileSearchDetails _page;
        public DuplicatesPageFinish(DuplicateFileGroup filegroup, DuplicatedFileSearchDetails page, long totalSize)
        {
            _fileGroup = filegroup;
            _page = page;
            TotalSize = totalSize;
            InitializeComponent();
            // This has to follow InitializeComponent, because that call creates tbTotalSize.
            tbTotalSize.Text = TotalSize.FormatFileSize();

            switch (filegroup.Tag)
            {
                case EnumCleanerMenu.DuplicateFiles:
                    {
                        // The link back to the results shows only while duplicates remain; for any
                        // other tag it stays collapsed.
                        tbNextToUnClearItems.Visibility = _fileGroup.Duplicates.Count > 0 ? Visibility.Visible: Visibility.Collapsed; 
                        break;
                    }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to the page instance given to the constructor instead of building a new
            // results page.
            NavigationService?.Navigate(_page);
        }

        private void btnBackToStart_Click(object sender, RoutedEventArgs e)
        {
            // The page must be hosted in a MainWindow, because SetMenuEnabled is called on this
            // cast result.
            var window = (MainWindow)Window.GetWindow(this);
            var navigationService = NavigationService;
            // Without a navigation service nothing happens, so the found data is not cleared
            // either.
            if (navigationService != null)
            {
                // Found results are cleared before the start page is created.
                _fileGroup.CleanFound();
                navigationService.Navigate(new Pages.Base.PageStart(window.CurrentGroup));
                window.SetMenuEnabled(true);
            }
        }
    }
}
