/*
 * Shows a time-limited subscription discount and handles its purchase. The constructor copies the
 * remaining time, the tariff and localized texts from AuthManagment.Instance.SubscriptionOffer
 * into the controls. It also subscribes to the subscription's StatusChanged event, whose handler
 * toggles the loading overlay and reports activation or offer-loading failures. Clicking Buy
 * stores the button's tariff in _lastOffer, and ProcessLastOffer then asks for sign-in if needed,
 * starts a payment and, given a form URL, hands it to PurchaseByUrl, which activates the product
 * and closes the window on success. Both activation calls run with the StatusChanged handler
 * detached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using CybeDor.Model.Enums;
using Shared.Services;

namespace RalriNia.View.DialogWindow.Authentication;

/// <summary>
/// Логика взаимодействия для WinSubscriptionOffer.xaml
/// </summary>
public partial class WinSubscriptionOffer : Window, IJWindow
{
    /// <summary>
    /// Tariff shown by this window, read once in the constructor; its DiscountPercentTitle also
    /// fills the confirmation text in btnClose_Click.
    /// </summary>
    private JTariff Offer;

    /// <summary>
    /// Localized option texts, built once per window instance and bound to OptionsControl in the
    /// constructor.
    /// </summary>
    private ObservableCollection<string> Options { get; } =
    [
        LocService.GetString("Txt_SubscriptionOffer_Option1"),
        LocService.GetString("Txt_SubscriptionOffer_Option2"),
        LocService.GetString("Txt_SubscriptionOffer_Option3"),
        LocService.GetString("Txt_SubscriptionOffer_Option4"),
        LocService.GetString("Txt_SubscriptionOffer_Option5"),
        LocService.GetString("Txt_SubscriptionOffer_Option6"),
    ];

    /// <summary>
    /// Tariff picked with the Buy button and not yet processed. ProcessLastOffer and PurchaseByUrl
    /// reset it to null, and while it is set OnTaskStatusChanged skips its offer-loading error.
    /// </summary>
    public JTariff? _lastOffer = null;

    public WinSubscriptionOffer()
    {
        InitializeComponent();
        // The remaining time is read only once; its hours, minutes and seconds are taken by those
        // keys and handed to the countdown control.
        var countdownTimer = AuthManagment.Instance.SubscriptionOffer.GetRemainingTime();
        CountdownTimer.Hours = countdownTimer["Hours"];
        CountdownTimer.Minutes = countdownTimer["Minutes"];
        CountdownTimer.Seconds = countdownTimer["Seconds"];
        Offer = AuthManagment.Instance.SubscriptionOffer.Tariff;

        OptionsControl.ItemsSource = Options;

        tbYouDiscount.Text = string.Format(LocService.GetString("Txt_SubscriptionOffer_YouGet_Percent"), Offer.DiscountPercentTitle);
        tbOfferDesc.Text = string.Format(LocService.GetString("Txt_SubscriptionOffer_AllForOnly_Percent"), Offer.DiscountPercentTitle);

        OfferInfoComponent.DataContext = Offer;

        tbSubscriptionPrice.Text = string.Format(LocService.GetString("Txt_SubscriptionOffer_PriceOld_Period"),
            Offer.PriceOldTitle, Offer.PeriodValueFormattedTitle);

        // From here on each status change of the subscription task reaches OnTaskStatusChanged;
        // the handler is detached only while the activation calls below run.
        AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged +=
            OnTaskStatusChanged;

        Loaded += WinSubscriptionOffer_Loaded;
    }

    private async void WinSubscriptionOffer_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Detaching first means this handler sends the telemetry event at most once, even if
            // Loaded fires again.
            Loaded -= WinSubscriptionOffer_Loaded;
            await TelemetryService.SendEventAsync("");
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "WinSubscriptionOffer.WinSubscriptionOffer_Loaded");
        }
    }

    private void OnTaskStatusChanged(object? sender, bool isRunning)
    {
        // StatusChanged may be raised off the UI thread, so the work is marshalled to the
        // dispatcher; Invoke is synchronous, so the raising thread waits until any dialog shown
        // here is dismissed.
        Dispatcher.Invoke(() =>
        {
            try
            {
                SetVisibleLoading(isRunning);

                // Dialogs are considered only once the task has stopped; while it runs, only the
                // loading overlay changes.
                if (isRunning == false)
                {
                    if (AuthManagment.Instance.AuthWebSite.HasActivation() == true)
                    {
                        new WindowErrorShow(
                                (IJWindow)Window.GetWindow(this)!,
                                LocService.GetString("Txt_SubscriptionOffer_Error_ItIsNotPossibleToBuySubscription"),
                                "Txt_SubscriptionOffer_Error_ProductIsActiveAndIsNotExpired")
                            .ShowDialog();
                        // With an activation already present the offer cannot be bought, so the
                        // window closes after the message.
                        Close();
                    }
                    // IsActive is set only by a refresh that got the server's answer, so the
                    // error is shown only when the refresh failed.
                    else if (!AuthManagment.Instance.AuthWebSite.Subscription.IsActive)
                    {
                        // A stored, unprocessed offer means a purchase is under way, so the error
                        // is not shown.
                        if (_lastOffer != null)
                            return;

                        new WindowErrorShow(
                                (IJWindow)Window.GetWindow(this)!,
                                LocService.GetString("Txt_SubscriptionOffer_Error_Subscription"),
                                LocService.GetString("Txt_SubscriptionOffer_Error_CouldNotGetAListOfOfferings"))
                            .ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "WinSubscriptionOffer.OnTaskStatusChanged");
            }
        });
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        // Once the offer has expired the window closes without asking.
        if (AuthManagment.Instance.SubscriptionOffer.IsOfferExpired == true)
        {
            DialogResult = true;
        }
        else
        {
            var btnCancel = LocService.GetString("Txt_SubscriptionOffer_ColseTheWindow");
            var btnYes = LocService.GetString("Txt_SubscriptionOffer_Continue");
            string desc = string.Format(LocService.GetString("Txt_SubscriptionOffer_LimitedTimeOfferDiscountEnds"),
                Offer.DiscountPercentTitle);

            var winQuestion = new WindowQuestionLeftRight(this,
                desc,
                EnumBtnPriority.Left, btnCancel, btnYes);

            // The overlay dims this window only while the question is open.
            MainOverlay.Visibility = Visibility.Visible;
            winQuestion.ShowDialog();
            MainOverlay.Visibility = Visibility.Collapsed;

            // The left button closes the window (so does closing the question); the right one,
            // "continue", leaves the offer open.
            if (winQuestion.Answer == EnumBtnPriority.Left)
            {
                DialogResult = true;
            }
        }
    }

    private void CountdownTimerControl_CountdownFinished(object? sender, EventArgs e)
    {
        // When the countdown ends the offer can no longer be bought, so the Buy button is
        // disabled.
        btnBuy.IsEnabled = false;
    }

    private async void btnBuy_Click(object sender, RoutedEventArgs e)
    {
        // Only a button whose DataContext is a JTariff starts a purchase; any other sender is
        // ignored.
        if (sender is Button btn && btn.DataContext is JTariff JTariff)
        {
            _lastOffer = JTariff;
            await TelemetryService.SendEventAsync("");
            // Consumes the tariff stored just above.
            await this.ProcessLastOffer();
        }
    }

    public async Task ProcessLastOffer()
    {
        try
        {
            if (_lastOffer != null)
            {
                // The product id is copied and the field cleared at once, so a repeated call does
                // nothing and OnTaskStatusChanged stops suppressing its error.
                string lastProductId = _lastOffer.product_id;
                _lastOffer = null;

                // Not signed in yet, so the sign-in dialog comes first.
                if (AuthManagment.Instance.AuthWebSite.HasAuthentication() == false)
                {
                    await this.ShowWinAuth(false);
                }

                // Checked again because the user may have closed the sign-in dialog without
                // signing in; in that case nothing is bought.
                if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
                {
                    this.SetVisibleLoading(true);

                    // The payment request carries the chosen product and the email stored with the
                    // offer.
                    var query = new Dictionary<string, string>()
                    {
                        { "product_id", lastProductId },
                        { "email", AuthManagment.Instance.SubscriptionOffer.Email },
                    };

                    var (payment, url) = await AuthManagment.Instance.AuthWebSite.Subscription.StartPayment(
                        query);
                    // The browser opens only when no url came back and the payment holds a form
                    // URL; for example, a non-empty url or a null payment ends the purchase here.
                    if (string.IsNullOrEmpty(url) && payment != null && string.IsNullOrEmpty(payment.formUrl) == false)
                    {
                        await this.PurchaseByUrl(payment!.formUrl!);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Runs after success, failure or an early exit alike, so the loading overlay is hidden
            // in each case.
            this.SetVisibleLoading(false);
        }
    }

    /// <summary>
    /// Shows the sign-in dialog and, after a successful sign-in, activates any product bought on
    /// the site; with isShowSubscriptionStatus true it also reports the activation result.
    /// </summary>
    private async Task ShowWinAuth(bool isShowSubscriptionStatus)
    {
        try
        {
            this.SetVisibleLoading(true);
            new WinAuth("singin").ShowDialog();

            if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
            {
                // Detached so status changes raised by the activation do not trigger the dialogs
                // or the Close call in OnTaskStatusChanged; it is attached again right after.
                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -=
                    OnTaskStatusChanged;

                var result = await AuthManagment.Instance.AuthWebSite.Subscription.Activate_ProductFromSite();

                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged +=
                    OnTaskStatusChanged;

                if (isShowSubscriptionStatus)
                {
                    // A non-empty result is shown as an activation error; an empty one gives the
                    // purchase-not-completed message.
                    if (string.IsNullOrEmpty(result) == false)
                    {
                        new WindowErrorShow(
                            (IJWindow)Window.GetWindow(this)!,
                            result,
                            LocService.GetString("Txt_SubscriptionOffer_ErrorActivation")
                        ).ShowDialog();
                    }
                    else
                    {
                        new WindowErrorShow(
                            (IJWindow)Window.GetWindow(this)!,
                            LocService.GetString("Txt_SubscriptionOffer_Error_PurchaseWasNotCompleted"),
                            "Txt_SubscriptionOffer_Error_Restore"
                        ).ShowDialog();
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            SetVisibleLoading(false);
        }
    }

    /// <summary>
    /// Opens the payment form in WebPurchase with the subscription's return URL and, when the
    /// browser reports success, activates the product.
    /// </summary>
    private async Task PurchaseByUrl(string purchaseUrl)
    {
        try
        {
            if (string.IsNullOrEmpty(purchaseUrl) == false)
            {
                var browser = new WebPurchase(
                    purchaseUrl,
                    ActivationType.Subscription,
                    AuthManagment.Instance.AuthWebSite.Subscription.GetPaymentReturnUrl());
                browser.ShowDialog();

                if (browser.Result == true)
                {
                    AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -=
                        OnTaskStatusChanged;

                    // Activation runs with the handler detached, for the same reason as in
                    // ShowWinAuth.
                    var result = await AuthManagment.Instance.AuthWebSite.Subscription.Activate_ProductFromSite();

                    AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged +=
                        OnTaskStatusChanged;

                    // An empty result means activation succeeded; any text is shown as the
                    // activation error.
                    if (string.IsNullOrEmpty(result))
                    {
                        new WindowErrorShow(
                            (IJWindow)Window.GetWindow(this)!,
                            LocService.GetString("Txt_Site_Activation_Subscription_Success"),
                            "Txt_Site_Activation_OK"
                        ).ShowDialog();

                        // Closes the window with false, whereas the close button closes it with
                        // true.
                        DialogResult = false;

                        await TelemetryService.SendEventAsync("");
                    }
                    else
                    {
                        new WindowErrorShow(
                                (IJWindow)Window.GetWindow(this)!,
                                result,
                                LocService.GetString("Txt_SubscriptionOffer_ErrorActivation"))
                            .ShowDialog();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"SubscriptionControl.PurchaseByUrl::{purchaseUrl}");
        }
        finally
        {
            // Cleared on every exit, so a finished or failed purchase leaves no pending offer.
            this._lastOffer = null;
        }
    }

    /// <summary>
    /// Shows or hides the progress ring and the overlay together; failures while changing them are
    /// ignored.
    /// </summary>
    private void SetVisibleLoading(bool value)
    {
        try
        {
            ProgressRingBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            MainOverlay.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Changes only the overlay and leaves the progress ring as it is; being public, it lets code
    /// holding this window dim it.
    /// </summary>
    public void SetOverlay(Visibility value)
    {
        MainOverlay.Visibility = value;
    }
}
