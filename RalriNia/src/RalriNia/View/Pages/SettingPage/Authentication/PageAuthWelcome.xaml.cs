/*
 * Drives an email sign-in page, plus buttons for external sign-in services. The OK button starts
 * disabled, and the email validation handlers switch it on and off. OK or Enter sends telemetry,
 * shows the window overlay and asks the auth manager to send a code. An empty result moves to the
 * code-entry page, carrying the email and scene; any other result shows an error dialog. A service
 * button opens the sign-in URL in the browser, records telemetry and closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using RalriNia.Model.Authentication;
using Shared.Models;
using Shared.Services;
using Shared.Utilities;
using RalriNia.View.Base;
using RalriNia.View.DialogWindow;
using RalriNia.Controller.Utilities;

namespace RalriNia.View.Pages.SettingPage.Authentication
{
    /// <summary>
    /// PageAuthWelcome.xaml
    /// </summary>
    public partial class PageAuthWelcome : Page
    {
        /// <summary>
        /// Sent with every telemetry call and passed on to the code-entry page.
        /// </summary>
        private string _scene;

        public PageAuthWelcome(string scene)
        {
            InitializeComponent();
            btnOK.IsEnabled = false;
            _scene = scene; 
        }
        #region Handlers

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Telemetry is awaited before the overlay appears, so if it throws, the catch runs
                // and no code is sent.
                await TelemetryService.SendAuthTelemetry("email", true, _scene);
                ShowProgressBar(Visibility.Visible);
                // A null or empty string means the code was sent; anything else is the message
                // shown to the user.
                string error = await AuthManagment.Instance.AuthSelfMail.AuthSendCode(tbEmailEnter.GetText());
                if (string.IsNullOrEmpty(error))
                {
                    // Null when the page isn't hosted in a navigation container, and then nothing
                    // happens.
                    NavigationService? navigationService = NavigationService;
                    if (navigationService != null)
                        navigationService.Navigate(new PageAuthCodeEmailEnter(tbEmailEnter.GetText(), _scene));
                } else
                {
                    new WindowErrorShow(Window.GetWindow(this) as IJWindow,
                            error,
                            LocService.GetString(Shared.Properties.NameResources.IncorredEmailHeader)
                            ).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, null);
            } finally
            {
                // Runs after success, error dialog or exception, so the overlay never stays up.
                ShowProgressBar(Visibility.Hidden);
            }
        }

        private void ShowProgressBar(Visibility visibility)
        {
            // Errors are ignored so that overlay problems cannot break the click flow.
            try
            {
                (Window.GetWindow(this) as IJWindow)?.SetOverlay(visibility);
            }
            catch (Exception _) { }
        }

        private void OnEmailValidationPassed()
        {
            if (btnOK != null)
                btnOK.IsEnabled = true;
        }
        private void OnEmailValidationFailed()
        {
            if (btnOK != null)
                btnOK.IsEnabled = false;
        }

        private async void OnAuthServicenButtonClick(object sender, string buttonName)
        {
            // An unmatched name falls back to AuthDefault, and an empty mapped value skips
            // telemetry below.
            string buttonNameSceneService = buttonName switch
            {
                nameof(btnAuthServiceApple) => SettingsUtility.AuthApple,
                nameof(btnAuthServiceGoogle) => SettingsUtility.AuthGoogle,
                nameof(btnAuthServiceYandex) => SettingsUtility.AuthYandex,
                nameof(btnAuthServiceMail) => SettingsUtility.AuthMail,
                _ => SettingsUtility.AuthDefault,
            };
            // UseShellExecute lets the OS open the URL with its default handler.
            Process.Start(new ProcessStartInfo(SettingsUtility.SignInApiUrl)
            {
                UseShellExecute = true,
            });
            if (!String.IsNullOrEmpty(buttonNameSceneService))
                await TelemetryService.SendAuthTelemetry(buttonNameSceneService, true, _scene);
            Window.GetWindow(this).Close();
        }

        private void tbEmailEnter_EnterPressed()
        {
            // The click handler reads neither sender nor args, so nulls are passed.
            btnOK_Click(null, null);
        }
        #endregion
    }
}
