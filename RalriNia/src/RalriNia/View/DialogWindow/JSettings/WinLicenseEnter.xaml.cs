/*
 * Collects a licence type and code, passes them to the licence service and reports the outcome in
 * an error-style dialog. While this window is open it covers its parent with an overlay, which is
 * set in the constructor and cleared when the window is closing. Result becomes true only after a
 * successful entry, so the caller can read it once the window has closed. The second namespace
 * supplies the window's localized texts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Shared.Services;
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.Properties;
using RalriNia.View.Base;


namespace RalriNia.View.DialogWindow.JSettings
{
    /// <summary>
    /// Interación lógica para WinLicenseEnter.xaml
    /// </summary>
    public partial class WinLicenseEnter : Window, IJWindow
    {
        private IJWindow parentWindow;
        /// <summary>
        /// Stays false on cancel, on a failed field check or on any error, and is set to true just
        /// before a successful close.
        /// </summary>
        public bool Result = false;

        public WinLicenseEnter(IJWindow parentWindow)
        {
            try
            {
                InitializeComponent();
                Loaded += WinLicenseEnter_Loaded;
                Closing += WinLicenseEnter_Closing;
                // The parent must be a Window as well as an IJWindow, since it becomes the owner
                // the dialog is centred on.
                Owner = (Window)parentWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.parentWindow = parentWindow;
                parentWindow.SetOverlay(Visibility.Visible);

                Title = AppData.View.DialogWindow.JSettings.WinLicenseEnter.Title;
            }

            catch (Exception ex)
            {
                LoggerService.LogError(ex);
            }
        }

        private void WinLicenseEnter_Loaded(object sender, RoutedEventArgs e)
        {
            // Colours the title bar with a fixed colour value once the window has loaded.
            new WindowsUtility().SetWinHeaderColor(this, 2368548);
        }

        private void WinLicenseEnter_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            parentWindow.SetOverlay(Visibility.Collapsed);
        }

        [SuppressMessage("AsyncUsage", "AsyncFixer02:Long-running or blocking operations inside an async method", Justification = "<Ožidající>")]
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank fields stop the request before any service call, with an error dialog and
                // no progress overlay.
                if (CheckingParameters() is false)
                {
                    _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString(AppData.View.DialogWindow.JSettings.WinLicenseEnter.ErrorNoHaveAllData), LocService.GetString(AppData.View.DialogWindow.JSettings.WinLicenseEnter.ErrorNoHaveAllData_desc)).ShowDialog();
                    return;
                }

                // Covers this window's own content while the licence call runs, and the finally
                // block hides it again on every path.
                OverlayWithProgressRingBar.Visibility = Visibility.Visible;

                // The returned string is an error text. Null or empty means the licence was
                // accepted, and anything else is shown to the user as the reason it failed.
                string licenseFirstType = await AuthManagment.Instance.KeyLicense.RunUpdate(tbLicenseType.GetText(), tbLicenseCode.GetText());
                

                if (string.IsNullOrEmpty(licenseFirstType))
                {
                    _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString(AppData.View.DialogWindow.JSettings.WinLicenseEnter.LicenseEntered), AppData.View.DialogWindow.JSettings.WinLicenseEnter.Title).ShowDialog();
                    // Set before Close so the flag is already in place by the time the window has
                    // closed.
                    Result = true;
                    Close();
                }
                else
                {
                    _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), licenseFirstType, LocService.GetString(AppData.View.DialogWindow.JSettings.WinLicenseEnter.LicenseEnterError)).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged with their own message, no dialog is shown, and
                // Result stays false.
                LoggerService.LogError(ex, AppData.View.DialogWindow.JSettings.WinLicenseEnter.LicenseEnterError_Error);

            }
            finally
            {
                OverlayWithProgressRingBar.Visibility = Visibility.Hidden;
            }
        }
        private bool CheckingParameters()
        {
            // Whitespace-only text counts as missing, so a code of three spaces fails the check.
            return !string.IsNullOrWhiteSpace(tbLicenseType.GetText()) && !string.IsNullOrWhiteSpace(tbLicenseCode.GetText());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        public void SetOverlay(Visibility value)
        {
            MainOverlay.Visibility = value;
        }
    }
}

namespace AppData.View.DialogWindow.JSettings
{
    /// <summary>
    /// The texts of the licence key window.
    /// </summary>
    public static class WinLicenseEnter
    {
        /// <summary>
        /// Each property looks its key up again on every read, and nothing is cached.
        /// </summary>
        public static string Title => LocService.GetString("WinLicenseEnter_Title");
        public static string ErrorNoHaveAllData => LocService.GetString("WinLicenseEnter_ErrorNoHaveAllData");
        public static string ErrorNoHaveAllData_desc => LocService.GetString("WinLicenseEnter_ErrorNoHaveAllData_desc");
        public static string LicenseEntered => LocService.GetString("WinLicenseEnter_LicenseEntered");
        public static string LicenseEnterError => LocService.GetString("WinLicenseEnter_LicenseEnterError");
        public static string LicenseEnterError_Error => LocService.GetString("WinLicenseEnter_LicenseEnterError_Error");
    }
}
