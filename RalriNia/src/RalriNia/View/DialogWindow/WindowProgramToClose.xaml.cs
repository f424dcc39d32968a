/*
 * Lists apps whose processes can be closed and dims the parent window with its overlay while this
 * dialog is open. Closing an app passes each of its process names to WindowsUtility.KillProcess,
 * removes the app from the list given by the caller and rebinds the list. Once the list is empty,
 * the dialog closes itself, and CloseWindow hides the overlay again.
 */
using RalriNia.View.Base;
using Shared.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalriNia.Model;
using RalriNia.Controller.Utilities;

namespace RalriNia.View.DialogWindow
{
    public partial class WindowProgramToClose : Window
    {
        WindowsUtility windowsUtility;
        List<GarbageApp> garbageApps;
        /// <summary>
        /// The constructor casts this to Window to set Owner, so the object passed in must also be
        /// a Window or the cast throws.
        /// </summary>
        IJWindow parentWindow;

        public WindowProgramToClose(IJWindow parentWindow, List<GarbageApp> garbageApps)
        {
            InitializeComponent();

            this.windowsUtility = new WindowsUtility();

            this.garbageApps = garbageApps;
            this.parentWindow = parentWindow;
            this.Owner = (Window)parentWindow;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only CloseWindow collapses the overlay again, so every way out of the dialog must go
            // through CloseWindow.
            parentWindow.SetOverlay(Visibility.Visible);

            UpdateData();
        }

        void UpdateData()
        {
            this.CloseProgramItems.ItemsSource = garbageApps;
            // A List raises no change events, and ItemsSource gets the same instance again, so
            // Refresh is what redraws the rows after a Remove.
            this.CloseProgramItems.Items.Refresh();

            // An empty list closes the dialog; before the window is loaded, the close waits for Loaded.
            if (garbageApps.Count == 0)
            {
                if (IsLoaded) CloseWindow();
                else Loaded += (s, args) => CloseWindow();
            }
        }

        private void btnSkipAll_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        void CloseWindow()
        {
            Close();
            parentWindow.SetOverlay(Visibility.Collapsed);
        }

        private void btnCloseAll_Click(object sender, RoutedEventArgs e)
        {
            // Runs backwards because each CloseApp removes its item; with three apps, indices 2, 1
            // and 0 stay valid as the list shrinks.
            for(int i = this.garbageApps.Count -1;  i >= 0; i--)
            {
                CloseApp(garbageApps.ElementAt(i));
            }
        }

        //================================================================================================
        // CloseApp
        //================================================================================================

        private void btnCloseCurrentApp(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is GarbageApp garbageApp)
            {
                CloseApp(garbageApp);
            }
        }

        /// <summary>
        /// Returns false if any process name fails to be killed, but the app is removed from the
        /// list either way.
        /// </summary>
        bool CloseApp(GarbageApp garbageApp)
        {
            bool allClosed = true;

            foreach(string processName in garbageApp.ProcessNames)
            {
                if(!windowsUtility.KillProcess(processName)) allClosed = false;
            }

            garbageApps.Remove(garbageApp);
            UpdateData();
            return allClosed;
        }
    }
}
