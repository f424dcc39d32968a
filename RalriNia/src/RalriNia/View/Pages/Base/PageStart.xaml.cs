using RalriNia.Model.Base;
using Shared.Services;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.Pages.Base
{
    /// <summary>
    /// Start page of every menu group but Smart Scan (PageStartSmartScan): its button opens the scan.
    /// </summary>
    public partial class PageStart : Page
    {
        private IGroup group;

        public PageStart(IGroup group)
        {
            InitializeComponent();
            this.group = group;
            tbGroupName.Text = group.TitleName;
            tbGroupDescription.Text = group.Description;
            btnStart.Content = LocService.GetString("StartScan");
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                // PageScaning tells this page apart as its sender: a duplicates group goes to folder selection.
                NavigationService.Navigate(new PageScaning(this, group));
                // The result pages enable the menu again when they return to this page.
                ((MainWindow)Window.GetWindow(this)).SetMenuEnabled(false);
            }
        }
    }
}
