/*
 * Shows the end page of a cleaning run: the constructor formats the total size and shows a note if
 * the group still holds items, the hyperlink opens details for the same group and cleaner, and the
 * back button clears the group before returning to the device page.
 */
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Controller.Utilities;
using RalveRio.Model.Garbage;
using JalvoVan.View.Pages;
using Shared.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace RalveRio.View.Pages.Garbage
{
    /// <summary>
    /// Interaktionslogik für PageFinish.xaml
    /// </summary>
    public partial class PageFinish : Page
    {
        GarbageGroup garbageGroup;
        BaseCleaner cleaner;

        long TotalSize;

        public PageFinish(GarbageGroup garbageGroup,long totalSize,BaseCleaner cleaner)
        {
            this.garbageGroup = garbageGroup;
            TotalSize = totalSize;
            this.cleaner = cleaner;

            InitializeComponent();

            tbTotalSize.Text = SharedFileUtility.FormatFileSize(TotalSize);
            // Collapsed rather than Hidden, so the note takes no layout space when the group has
            // no items.
            tbNextToUnClearItems.Visibility = garbageGroup.CountItems > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new PageResultDetails(garbageGroup, cleaner));
        }

        private void btnBackToStart_Click(object sender, RoutedEventArgs e)
        {
            // The host window must be a MainWindow2, or this cast throws.
            MainWindow2 window = (MainWindow2)Window.GetWindow(this);

            if (NavigationService != null)
            {
                // Clearing runs only when navigation is possible, so without a NavigationService
                // the group keeps its items and the loading state stays unchanged.
                new GarbageUtility().ForceGarbageClear(garbageGroup);

                NavigationService.Navigate(new DeviceInfoPage(cleaner.jDevice));
                window.SetLoadingState(true);
            }
        }
    }
}
