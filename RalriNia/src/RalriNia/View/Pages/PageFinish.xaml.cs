using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalriNia.Controller.Services;
using RalriNia.Model;
using Shared.Extensions;

namespace RalriNia.View.Pages
{
    /// <summary>
    /// End of a cleaning: the freed size, and a link to what was left (unchecked or not deleted).
    /// </summary>
    public partial class PageFinish : Page
    {
        private readonly List<GarbageGroup> garbageGroups;
        private readonly PageResultDetails pageResultDetails;

        public PageFinish(List<GarbageGroup> garbageGroups, PageResultDetails pageResultDetails, long totalSize)
        {
            this.garbageGroups = garbageGroups;
            this.pageResultDetails = pageResultDetails;
            InitializeComponent();

            tbTotalSize.Text = totalSize.FormatFileSize();
            tbNextToUnClearItems.Visibility = pageResultDetails != null && garbageGroups.Any(x => x.GarbageApp.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(pageResultDetails);
        }

        private void btnBackToStart_Click(object sender, RoutedEventArgs e)
        {
            var window = (MainWindow)Window.GetWindow(this);
            var navigationService = NavigationService;
            if (navigationService != null)
            {
                new GarbageCleanupService().ClearGarbageGroups(garbageGroups);
                navigationService.Navigate(new Base.PageStart(window.CurrentGroup));
                window.SetMenuEnabled(true);
            }
        }
    }
}
