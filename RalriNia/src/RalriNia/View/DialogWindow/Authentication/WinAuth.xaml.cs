/*
 * Hosts an authentication flow in a dialog whose frame starts on a welcome page that receives the
 * scene string. The frame keeps no back history. Closing the window disposes the page shown at
 * that moment if it is disposable, and SetOverlay lets other code dim the dialog with a progress
 * ring.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Shared.Services;
using RalriNia.View.Base;
using RalriNia.View.Pages.SettingPage.Authentication;


namespace RalriNia.View.DialogWindow.Authentication
{
    /// <summary>
    /// Interación lógica para WinAuth.xaml
    /// </summary>
    public partial class WinAuth : Window, IJWindow
    {
        private string _scene;

        /// <summary>
        /// Opened from the purchase window, which names no scene of its own.
        /// </summary>
        public WinAuth() : this("purchase")
        {
        }

        public WinAuth(string scene)
        {
            InitializeComponent();
            _scene = scene;



            Closed += WinAuth_Closed;


            MainFrameContent.Navigate(new PageAuthWelcome(_scene));

        }

        private void WinAuth_Closed(object sender, EventArgs e)
        {
            if (this.MainFrameContent.Content is IDisposable disposableContent)
            {
                disposableContent.Dispose();
            }
        }

        private void MainFrameContent_Navigated(object sender, NavigationEventArgs e)
        {
            if (sender is Frame frame)
            {
                // Drops the entry just navigated away from, so the frame holds no back history and
                // the user cannot step back to an earlier page.
                frame.NavigationService.RemoveBackEntry();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Shows or hides the overlay and its progress ring together, with the same visibility.
        /// </summary>
        public void SetOverlay(Visibility value)
        {
            MainOverlay.Visibility = value;
            ProgressRingBar.Visibility = value;
        }

    }
}
