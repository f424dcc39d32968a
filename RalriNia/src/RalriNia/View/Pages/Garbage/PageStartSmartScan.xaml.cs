/*
 * A page that shows the chosen garbage group's description and a start button. The button
 * navigates to the scanning page, passing this page and the group, and then disables the main
 * menu.
 */
using RalriNia.View.Pages.Base;
using Shared.Model.Enums;
using RalriNia.Model.Garbage;
using Shared.Services;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;

namespace RalriNia.View.Pages.Garbage
{
    public partial class PageStartSmartScan : Page
    {
        private RalriNia.Model.GarbageGroup selectedGarbageGroup;
        
        public PageStartSmartScan(RalriNia.Model.GarbageGroup selectedGarbageGroup)
        {
            InitializeComponent();
            this.selectedGarbageGroup = selectedGarbageGroup;
            // The description comes from the group passed in, so the group must not be null.
            tbGroupDescription.Text = selectedGarbageGroup.Description;
            btnStartSmartScan.Content = LocService.GetString("StartScan");
        }

        private void btnStartSmartScan_Click(object sender, RoutedEventArgs e)
        {
            // With no NavigationService the click does nothing, and the menu also stays enabled.
            if (NavigationService != null)
            {
                NavigationService.Navigate(new PageScaning(this, selectedGarbageGroup));
                var mainWindow = (MainWindow)Window.GetWindow(this);
                // The menu is disabled after navigation begins, and the host window must be a
                // MainWindow.
                mainWindow.SetMenuEnabled(false);

            }
        }
    }
}
