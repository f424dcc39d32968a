/*
 * Settings page that lists the cleaner's garbage groups flagged for display in settings as
 * checkable items for smart scan. On load, each group's check state comes from GroupForSmartScan,
 * keyed by the group's Tag. On unload, the states are written back to that dictionary and saved.
 */
using RalriNia.Controller.Cleaners;
using RalriNia.Controller.Utilities;
using RalriNia.Model;
using Shared.Model.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.Pages.Setting
{
    /// <summary>
    /// Interaction logic for PageScan.xaml
    /// </summary>
    public partial class PageScan : Page
    {
        private ProgramSettings programSettings;
        public PageScan(ProgramSettings programSettings)
        {
            InitializeComponent();

            this.programSettings = programSettings;

            this.Loaded += MainWindow_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource is a List only after Loaded has run; otherwise no states are written,
            // but settings are still saved.
            if (MenuGroupItems.ItemsSource is List<GarbageGroup> groupForScan)
            {
                var dict = SettingsUtility.GetSettings().GroupForSmartScan;
                foreach (var group in groupForScan)
                {
                    // Indexer assignment adds unseen tags and overwrites known ones; a null or
                    // false IsChecked is stored as false.
                    if (group != null)
                        dict[group.Tag] = group.IsChecked == true;
                }
            }


            SettingsUtility.SaveSettings();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var menuGroups = new ConfigCleaner().GetGabageGroups().OfType<GarbageGroup>()
                .Where(x => x.IsShowInSettings).ToList();

            var settingsSmartScanGroup = SettingsUtility.GetSettings().GroupForSmartScan;
            foreach (var group in menuGroups)
            {
                // When no pair has this tag, FirstOrDefault returns a default pair whose Value is
                // false, so unknown groups start unchecked.
                group.IsChecked = settingsSmartScanGroup.FirstOrDefault(x => x.Key == group.Tag).Value;
            }
            MenuGroupItems.ItemsSource = menuGroups;
        }
    }
}
