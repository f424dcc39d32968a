/*
 * Settings page that shows the account's sign-in state, subscription status and promo-code
 * activation, and runs sign-in, logout, account deletion and cancellation of subscription
 * auto-renewal. On load it refreshes the subscription behind a loading overlay and then builds the
 * view. After that, the subscription's StatusChanged event drives the overlay and rebuilds the
 * view whenever a refresh finishes. Long operations disable the hosting window and grey its
 * system-menu Close item through user32 calls, then restore both in finally blocks. All displayed
 * state is read from the AuthManagment singleton, so UpdateView is called after each action that
 * can change it.
 */
using RalriNia.Model.Authentication;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using System.Windows.Controls;
using RalriNia.View.DialogWindow;
using RalriNia.View.DialogWindow.Authentication;
using MessageBox = System.Windows.MessageBox;
using RalriNia.View.DialogWindow.JSettings;
using Shared.Services;
using CybeDor.Model.Enums;

namespace RalriNia.View.Pages.Setting
{
    /// <summary>
    /// Логика взаимодействия для PageAuth.xaml
    /// </summary>
    public partial class PageAuth : Page
    {
        #region DLL

        /// <summary>
        /// Returns the handle of the hosting window's system menu; passing false for bRevert
        /// returns the current menu rather than resetting it to the default.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Changes the enabled state of a single system-menu item; here it is applied only to the
        /// Close command, which also governs the title-bar close control.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnableMenuItem(IntPtr hMenu, int uIDEnableItem, uint uEnable);

        /// <summary>
        /// MF_BYCOMMAND makes EnableMenuItem treat the item argument as a command id. MF_BYCOMMAND
        /// and MF_ENABLED are both zero, so the enabling call passes only the command id.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000u;
        private const uint MF_GRAYED = 0x00000001u;
        private const uint MF_ENABLED = 0x00000000u;

        /// <summary>
        /// Command id of the system menu's Close entry.
        /// </summary>
        private const int SC_CLOSE = 0xF060;

        #endregion

        #region Init

        public PageAuth()
        {
            InitializeComponent();
            btnAuth.Click += BtnAuth_Click;
            Loaded += OnWindowLoaded;
            Unloaded += OnWindowUnloaded;
            // Paired with the removal in OnWindowUnloaded so the singleton's event stops calling
            // into this page once it is unloaded.
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;
        }

        /// <summary>
        /// Runs on whichever thread raises StatusChanged, so all UI work is marshalled through
        /// Dispatcher.Invoke. A finished refresh (isRunning false) hides the overlay and rebuilds
        /// the view with atLoad false, so it may show the not-active error dialog.
        /// </summary>
        private void OnTaskStatusChanged(object sender, bool isRunning)
        {
            Dispatcher.Invoke(() =>
            {
                SetVisibleLoading(isRunning);
                if (!isRunning)
                {
                    UpdateView();
                }
            });
        }

        /// <summary>
        /// Keeps the overlay up while the subscription is refreshed, then builds the view with
        /// atLoad true so a missing subscription does not open an error dialog when the page first
        /// opens.
        /// </summary>
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            SetVisibleLoading(true);
            await CheckSubscriptionUpdateAsync();
            UpdateView(true);
            SetVisibleLoading(false);
        }

        private void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
        }

        /// <summary>
        /// The overlay and the progress ring always share one visibility, so callers toggle both
        /// with a single flag.
        /// </summary>
        private void SetVisibleLoading(bool isVisible)
        {
            OverlayGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            ProgressRingBar.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }


        /// <summary>
        /// Resets every field to the not-subscribed state and then overwrites it in order:
        /// promo-code activation, then sign-in, then an active subscription. Because the
        /// subscription branch runs last, its status and remaining time replace the promo-code
        /// text. Example: with a promo code active and a signed-in user who has no subscription,
        /// the promo-code status and its UTC end time stay on screen.
        /// </summary>
        private void UpdateView(bool atLoad = false)
        {
            gridSubscriptionManagment.Visibility = Visibility.Visible;
            gridHasAuth.Visibility = AuthManagment.Instance.AuthWebSite.HasAuthentication() ? Visibility.Visible : Visibility.Collapsed;
            gridHasNotAuth.Visibility = !AuthManagment.Instance.AuthWebSite.HasAuthentication() ? Visibility.Visible : Visibility.Hidden;

            gridUserToken.Visibility = AuthManagment.Instance.AuthWebSite.HasAuthentication() ? Visibility.Visible : Visibility.Collapsed;
            btnDeleteSubAutoContinue.Visibility = Visibility.Collapsed;

            tbSubscriptionStatus.Text = LocService.GetString("SubscriptionStatusNotActive");
            tbRemainingTime.Text = $"-";
            btnOpenPurchaseWindow.Content = LocService.GetString("Buy");

            if (AuthManagment.Instance.PromoCode.HasActivation())
            {
                tbSubscriptionStatus.Text = LocService.GetString("SubscriptionPromocodeActivation");
                tbRemainingTime.Text = $"{AuthManagment.Instance.PromoCode.GetLastDateTimeToString()} (UTC)";
            }

            if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
            {
                // Trim strips any double quotes from both ends of AuthType before it is displayed.
                tbLoggedUsing.Text = $"{LocService.GetString("LoggedWith")} {AuthManagment.Instance.AuthWebSite.AuthType.Trim('"')}";
                tbUserToken.Text = AuthManagment.Instance.AuthWebSite.GetEncryptUserToken();

                if (AuthManagment.Instance.AuthWebSite.Subscription.IsSubscriptionService())
                {
                    tbSubscriptionStatus.Text = LocService.GetString("SubscriptionStatusActive");
                    tbRemainingTime.Text = AuthManagment.Instance.AuthWebSite.Subscription.GetRemainingTimeText();

                    btnOpenPurchaseWindow.Content = LocService.GetString("PurchaseManagment");
                    // The auto-renewal cancel button appears only while the subscription is set to
                    // renew automatically.
                    btnDeleteSubAutoContinue.Visibility = AuthManagment.Instance.AuthWebSite.Subscription.IsSubscriptionAutoContinuing() ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    // If a purchase window is already open, the method returns here and skips the
                    // error dialog. The empty catch discards any exception raised by the type
                    // check.
                    foreach (Window item in Application.Current.Windows)
                    {
                        try { if (item is WinPurchaseSubcription) return; }
                        catch { }
                    }
                    // The not-active error is suppressed during the initial load and shown on
                    // later rebuilds.
                    if (!atLoad) new WindowErrorShow($"{LocService.GetString("WinAuthSubscriptionNotActive")}", "WinAuthSubscriptionNotFound").ShowDialog();
                }
            }
        }

        private async Task CheckSubscriptionUpdateAsync()
        {
            await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
        }


        /// <summary>
        /// Finds the native handle of the window hosting this page and greys its Close command.
        /// </summary>
        private void DisableCloseButton()
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;
            IntPtr hMenu = GetSystemMenu(hWnd, false);
            EnableMenuItem(hMenu, SC_CLOSE, MF_BYCOMMAND | MF_GRAYED);
        }

        private void EnableCloseButton()
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this)).Handle;
            IntPtr hMenu = GetSystemMenu(hWnd, false);
            EnableMenuItem(hMenu, SC_CLOSE, MF_BYCOMMAND | MF_ENABLED);
        }

        #endregion

        #region Button Method

        /// <summary>
        /// Blocks the host window while the sign-in dialog runs. After a successful sign-in the
        /// subscription is refreshed. A non-empty result is an error message: it is shown and ends
        /// the handler before UpdateView, while the finally block still re-enables the window.
        /// </summary>
        private async void BtnAuth_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetEnableParentWindow(false);

                new WinAuth("https://auth.example/").ShowDialog();
                if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
                {
                    string result = await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                    if (!string.IsNullOrEmpty(result))
                    {
                        new WindowErrorShow((View.Base.IJWindow)Window.GetWindow(this), result, LocService.GetString("ErrorAuthWithSubscription")).ShowDialog();
                        return;
                    }
                    UpdateView();
                }
            }catch (Exception ex)
            {
                LoggerService.LogError(ex, "Ошибка при аутентификации");
            }
            finally
            {
                SetEnableParentWindow(true);
            }
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            AccountDelete("WinAccountLogout", "BtnLogout");
        }

        private void btnAccountDelete_Click(object sender, RoutedEventArgs e)
        {
            AccountDelete("WinAccountDelete", "BtnAccoountDelete");
        }

        /// <summary>
        /// Shared confirmation flow for logout and deletion, where message and btnYes are
        /// localisation keys. The left button means yes, and only then is the stored authentication
        /// removed. The view is rebuilt only when Remove returns true.
        /// </summary>
        private void AccountDelete(string message, string btnYes)
        {
            WindowSettings owner = (WindowSettings)Window.GetWindow(this);
            string btnYesText = LocService.GetString(btnYes);
            string btnNo = LocService.GetString("BtnDontMove");
            string messageBoxText = LocService.GetString(message);

            WindowQuestionLeftRight win = new WindowQuestionLeftRight(owner, messageBoxText, EnumBtnPriority.Left, btnYesText, btnNo);

            // The overlay dims the page while the modal question is open and is hidden again once
            // it closes.
            SetVisibleLoading(true);

            win.ShowDialog();
            SetVisibleLoading(false);
            if (win.Answer == EnumBtnPriority.Left)
            {
                if (AuthManagment.Instance.AuthWebSite.Remove())
                {
                    UpdateView(false);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then requests cancellation of auto-renewal. An empty result from
        /// DeleteSubscription means success and triggers a refresh and a view rebuild. Whatever the
        /// outcome, the finally block sends the seconds remaining and any collected error text to
        /// telemetry, then re-enables the window.
        /// </summary>
        private async void btnDeleteSubAutoContinue_Click(object sender, RoutedEventArgs e)
        {
            // secondsLeft stays 0 when there is no subscription. reason collects error text and
            // stays empty on success or when the user declines.
            long secondsLeft = 0;
            string reason = "";

            try
            {
                AuthManagment authManagment = AuthManagment.Instance;
                if (authManagment.KeyLicense != null && authManagment.AuthWebSite != null && authManagment.AuthWebSite.Subscription != null)
                {
                    // Seconds until expiry, clamped at zero, with the fraction dropped by the
                    // cast: an expiry 90 minutes ahead gives 5400, and one already past gives 0.
                    secondsLeft = Math.Max(0, (long)(authManagment.AuthWebSite.Subscription.GetExpiryDate() - DateTime.UtcNow).TotalSeconds);
                }

                WindowSettings owner = (WindowSettings)Window.GetWindow(this);
                string leftButton = LocService.GetString("BtnWriteMe");
                string rightButton = LocService.GetString("BtnDontMove");
                string message = LocService.GetString("WinSubcriptionCancelQuestionAutoExtended");

                WindowQuestionLeftRight win = new WindowQuestionLeftRight(owner, message, EnumBtnPriority.Left, leftButton, rightButton);

                win.Owner = owner;
                // Only the overlay is shown here, without the progress ring, while the question is
                // open.
                OverlayGrid.Visibility = Visibility.Visible;

                win.ShowDialog();
                OverlayGrid.Visibility = Visibility.Collapsed;
                if (win.Answer == EnumBtnPriority.Left)
                {
                    SetEnableParentWindow(false);
                    string result = await AuthManagment.Instance.AuthWebSite.Subscription.DeleteSubscription();
                    if (string.IsNullOrEmpty(result))
                    {
                        await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                        UpdateView(false);
                    }
                    else
                    {
                        // The server's error text is kept for the telemetry report in the finally
                        // block.
                        reason += $"{result}\r\n";
                        new WindowErrorShow((View.Base.IJWindow)Window.GetWindow(this), $"{LocService.GetString("WinSubcriptionCancelAutoErrorSance")}{Environment.NewLine}{result}", LocService.GetString("ErrorRecordingRejectionAutoRenewal")).ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, goes into the telemetry
                // reason.
                reason += string.Format("Error: {0}\r\n", ex);
                LoggerService.LogError(ex, "Ошибка при списании за подписку.");
                new WindowErrorShow((View.Base.IJWindow)Window.GetWindow(this), string.Format("WinSubcriptionCancelErrorGeneral{1}", LocService.GetString("ErrorSpecifier"), ex), LocService.GetString("BtnSomethingWentWrong")).ShowDialog();
            }
            finally
            {
                await TelemetryService.SendCancelSubscription(secondsLeft, reason);

                SetEnableParentWindow(true);
            }
        }

        /// <summary>
        /// False shows the overlay, disables the host window and greys Close; true reverses all
        /// three. Any exception, such as when the page has no host window, is discarded, so callers
        /// in finally blocks cannot fail here.
        /// </summary>
        private void SetEnableParentWindow(bool value)
        {
            try
            {
                SetVisibleLoading(!value);
                Window.GetWindow(this).IsEnabled = value;
                if (value)
                    EnableCloseButton();
                else
                    DisableCloseButton();
            }
            catch (Exception)
            {
            }
        }

        private void btnOpenPurchaseWindow_Click(object sender, RoutedEventArgs e)
        {
            new WinPurchaseSubcription((View.Base.IJWindow)Window.GetWindow(this)).ShowDialog();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the token exactly as displayed, which is the value from GetEncryptUserToken.
            Clipboard.SetText(tbUserToken.Text);
        }

        /// <summary>
        /// The view is rebuilt after the promo-code dialog closes, whether or not a code was
        /// activated.
        /// </summary>
        private void btnPromoCodeActivate_Click(object sender, RoutedEventArgs e)
        {
            WinPromoCodeEnter win = new WinPromoCodeEnter((View.Base.IJWindow)Window.GetWindow(this));
            win.ShowDialog();
            UpdateView();
        }
        #endregion
    }
}
