/*
 * Two promo-code dialogs that dim their parent's overlay while open, center on the parent and set
 * the culture on load. WinPromoCodeEnterRu only checks that the text is not blank, passes it to
 * PromoCodeEntered subscribers and closes. WinPromoCodeEnter also refuses when an activation
 * already exists, then submits the code through RunUpdate. It treats a null or empty reply as
 * success, setting Result and closing. The caller reads Result after the dialog closes.
 */
using RalriNia.Core.Loc;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using Shared.Services;
using System;
using System.ComponentModel;
using System.Windows;

namespace RalriNia.View.DialogWindow.JSettings
{
    public partial class WinPromoCodeEnterRu : Window
    {
        /// <summary>
        /// Raised only for non-blank text; handlers run before Close, so they finish while the
        /// window is still open.
        /// </summary>
        public event EventHandler<string> PromoCodeEntered;

        private IJWindow parentWindow;

        public WinPromoCodeEnterRu(IJWindow parentWindow)
        {
            InitializeComponent();
            Loaded += WinPromoCodeEnter_Loaded;
            Closing += WinPromoCodeEnter_Closing;
            // Throws InvalidCastException if the parent passed in is not a Window.
            Owner = (Window)parentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.parentWindow = parentWindow;
            parentWindow.SetOverlay(Visibility.Visible);

            Title = "GALDEVEX Cleaner";
        }

        private void WinPromoCodeEnter_Loaded(object sender, RoutedEventArgs e)
        {
            LocUtilities.SetCulture(this);
        }

        private void WinPromoCodeEnter_Closing(object sender, CancelEventArgs e)
        {
            parentWindow.SetOverlay(Visibility.Collapsed);
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckingParameters() == false)
                {
                    // ShowDialog blocks until the error box is dismissed; the return then leaves
                    // this dialog open for another try.
                    new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("PROMO_CODE_ENTER_ERROR_ENTER"), LocService.GetString("PromoCodeEnter_ErrorService_Title")).ShowDialog();
                    return;
                }

                PromoCodeEntered?.Invoke(this, tbPromoCode.GetText());

                Close();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Window_Loaded");
            }
            finally
            {
                OverlayWithProgressRingBar.Visibility = Visibility.Collapsed;
            }
        }

        private bool CheckingParameters()
        {
            return string.IsNullOrEmpty(tbPromoCode.GetText()) || string.IsNullOrWhiteSpace(tbPromoCode.GetText()) ? false : true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pressing Enter goes through the same validation and raise-then-close path as the OK
        /// button.
        /// </summary>
        private void tbPromoCode_EnterPressed()
        {
            btnOK_Click(this, new RoutedEventArgs());
        }
    }

    public partial class WinPromoCodeEnter : Window, IJWindow
    {
        private IJWindow parentWindow;

        /// <summary>
        /// Stays false on cancel, validation failure, error reply or exception; it becomes true
        /// only when RunUpdate returns an empty reply.
        /// </summary>
        public bool Result { get; private set; } = false;

        public WinPromoCodeEnter(IJWindow parentWindow)
        {
            InitializeComponent();
            Loaded += WinPromoCodeEnter_Loaded;
            Closing += WinPromoCodeEnter_Closing;
            Owner = (Window)parentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this.parentWindow = parentWindow;
            parentWindow.SetOverlay(Visibility.Visible);

            Title = "GALDEVEX Cleaner";
        }

        private void WinPromoCodeEnter_Loaded(object sender, RoutedEventArgs e)
        {
            LocUtilities.SetCulture(this);
        }

        private void WinPromoCodeEnter_Closing(object sender, CancelEventArgs e)
        {
            parentWindow.SetOverlay(Visibility.Collapsed);
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckingParameters() == false)
                {
                    new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("PROMO_CODE_ENTER_ERROR_ENTER"), LocService.GetString("PromoCodeEnter_ErrorService_Title")).ShowDialog();
                    return;
                }

                // Checked before any request is made, so an existing activation is never replaced
                // from here.
                if (AuthManagment.Instance.HasActivation() == true)
                {
                    new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("PROMO_CODE_ENTER_ERROR_ACTIVATED_KEY_EXIST"), LocService.GetString("PromoCodeEnter_PromoCodeService_Title")).ShowDialog();
                    return;
                }

                // The finally block hides this overlay in every outcome, including exceptions and
                // error replies.
                OverlayWithProgressRingBar.Visibility = Visibility.Visible;

                // A null or empty reply means success; any other text is shown to the user as the
                // error message, and the window stays open.
                var responceMessage = await AuthManagment.Instance.PromoCode.RunUpdate(tbPromoCode.GetText());

                if (String.IsNullOrEmpty(responceMessage))
                {
                    Result = true;

                    Close();
                }
                else
                {
                    new WindowErrorShow((IJWindow)Window.GetWindow(this), responceMessage, LocService.GetString("PROMO_CODE_ENTER_ERROR")).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here; in an async void handler an escaping
                // exception would otherwise not reach the caller.
                LoggerService.LogError(ex, "Window_Loaded");
            }
            finally
            {
                OverlayWithProgressRingBar.Visibility = Visibility.Collapsed;
            }
        }

        private bool CheckingParameters()
        {
            // IsNullOrWhiteSpace covers null, "" and text such as "   ", so all three count as no
            // code entered.
            if (string.IsNullOrWhiteSpace(tbPromoCode.GetText()))
            {
                return false;
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the error dialogs shown from this window dim it while they are open.
        /// </summary>
        public void SetOverlay(Visibility value)
        {
            MainOverlay.Visibility = value;
        }
    }
}
