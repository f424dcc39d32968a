/*
 * Shows the subscription tariffs, lets the user apply or remove a promo code, sign in to check an
 * existing subscription, and open the policy and terms links. Tariffs come from
 * JTariffControl.ParseTariffs, which is given the current promo code, and are stored on a
 * PromoCodeViewModel that becomes the page's DataContext. The page listens to the shared
 * subscription's StatusChanged event to show a loading overlay, and when a refresh ends it either
 * closes the window (an activation exists) or reports a failure. Around its own
 * RefreshSubscription calls it detaches that handler, so that only its own dialogs appear.
 * Choosing a tariff navigates to the payment page and passes the preloaded tariffs along.
 */
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.Controls;
using RalriNia.View.DialogWindow;
using RalriNia.View.DialogWindow.Authentication;
using RalriNia.View.DialogWindow.JSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Shared.Model.Enums;
using Shared.Services;
using Shared.Utilities;
using CybeDor.Model.Enums;
using RalriNia.Controller.Utilities;

namespace RalriNia.View.Pages.Subscription
{
    public partial class PageSubscriptionSelection : Page
    {
        /// <summary>
        /// Created in the constructor and reused, and recreated in LoadTariffs if null; its
        /// PromoCode is what ParseTariffs receives on every reload.
        /// </summary>
        private PromoCodeViewModel? _model;
        private readonly IJWindow _parentWindow;
        /// <summary>
        /// Used for the first load and handed to the payment page; promo code changes reload with
        /// null instead.
        /// </summary>
        private IEnumerable<JTariff>? _preloadedTariffs;

        private readonly Queue<(string Color1, string Color2, string Color3)> _gradients;

        public PageSubscriptionSelection(IJWindow parentWindow, IEnumerable<JTariff>? preloadedTariffs = null)
        {
            InitializeComponent();

            _parentWindow = parentWindow;
            _preloadedTariffs = preloadedTariffs;

            _gradients = new Queue<(string Color1, string Color2, string Color3)>();

            _model = new PromoCodeViewModel();
            // Only the promo code text block is bound here; the whole page gets the model as
            // DataContext once the tariffs have loaded.
            tblockPromocode.DataContext = _model;

            Loaded += PageSubscriptionSelection_Loaded;
            // The event source is a singleton, so a handler left attached would keep this page
            // alive and keep showing its dialogs after it is gone.
            Unloaded += (s, e) => AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;
        }

        /// <summary>
        /// isRunning true shows the overlay; false hides it and reacts to the refresh result.
        /// </summary>
        private void OnTaskStatusChanged(object? sender, bool isRunning)
        {
            // UI elements and dialogs are touched, so the work runs on the page's dispatcher
            // whatever thread raises the event.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    SetVisibleLoading(isRunning);

                    if (isRunning == false)
                    {
                        if (AuthManagment.Instance.AuthWebSite.HasActivation())
                        {
                            var win = new WindowErrorShow(LocService.GetString("MsgUserHasActiveSubscriptionLogoutRequired1"),"");
                            win.ShowDialog();

                            // Detaches the handler and closes the hosting window; the null args
                            // are not read.
                            btnClose_Click(this, null);
                        }
                        // IsActive is set only by a refresh that got the server's answer, so the
                        // failure is shown only when the refresh failed.
                        else if (!AuthManagment.Instance.AuthWebSite.Subscription.IsActive)
                        {
                            var win = new WindowErrorShow(LocService.GetString("MsgFailedToUpdateTariffPlans"), LocService.GetString("MsgTryUpdatingStatus"));
                            win.ShowDialog();
                        }
                    }
                }
                catch (Exception e) { LoggerService.LogError(e, $"Невозможно скрыть анимацию загрузки."); }
            });
        }

        private void SetVisibleLoading(bool value)
        {
            try
            {
                // The ring is Hidden, which keeps its layout space, while the overlay is Collapsed
                // and takes none.
                ProgressRingBar.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                MainOverlay.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            catch { }
        }

        private async void PageSubscriptionSelection_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove-then-add keeps exactly one subscription even though the constructor already
            // subscribed and Loaded can fire again after navigating back.
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;
            try
            {
                await LoadTariffs(_preloadedTariffs);
                // Set only after a successful load, so the bindings first see filled-in tariffs.
                if (_model != null) DataContext = _model;
            }
            catch (Exception ex) { LoggerService.LogError(ex, $"Не удалось подгрузить и отобразить тарифы"); }
        }

        public async Task LoadTariffs(IEnumerable<JTariff>? preloadedTarifs)
        {
            // On the first load this is the fresh model's promo code; after entering or removing a
            // code it is the new value.
            var parseResult = await JTariffControl.ParseTariffs(preloadedTarifs, _model?.PromoCode);
            if (_model == null)
                _model = new PromoCodeViewModel();
            _model.Tariffs = parseResult.Tariffs;
            _model.PromoCodeTitle = parseResult.PromoCodeTitle;
        }

        /// <summary>
        /// Orders by ascending price, e.g. prices 300, 100, 200 become 100, 200, 300; null or empty
        /// input gives a new empty list, and a failed sort returns a copy in the original order.
        /// </summary>
        private List<JTariff> SortTariffs(List<JTariff>? jTariffs)
        {
            if (jTariffs == null || jTariffs.Count == 0)
                return new List<JTariff>();

            try
            {
                return jTariffs.OrderBy(tariff => tariff.Price).ToList();
            }
            catch (Exception e)
            {
                LoggerService.LogError(e, $"Не удалось отсортировать тарифы.");
                return jTariffs.ToList();
            }
        }

        private void JTariffControl_ClickedTariffChanged(object sender, RoutedEventArgs e)
        {
            // Only tile controls of this type carry a selected tariff; other senders are ignored.
            if (sender is TariffTilesControlRu control)
            {
                var selectedTariff = control.SelectedTariff;

                NavigationService?.Navigate(new PageSubscriptionPayment(selectedTariff, _parentWindow, _preloadedTariffs));
                // Detached because this page is being left; otherwise it would still react to
                // refreshes behind the payment page.
                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
            }
        }

        private void PrivatePolicy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute makes the URL open in the default browser instead of being
                // started as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SettingsUtility.PrivacyPolicyUrl) { UseShellExecute = true });
            }
            catch (Exception ex) { LoggerService.LogError(ex, $"Не удалось открыть политику конфиденциальности."); }
        }

        private void SubscriptionTerms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(SettingsUtility.ForeignTermsUrl) { UseShellExecute = true });
            }
            catch (Exception ex) { LoggerService.LogError(ex, $"Не удалось открыть условия подписки."); }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
            // GetWindow gives null when the page is not hosted in a window, and then nothing is
            // closed.
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        /// The finally block runs even if the sign-in window throws, but the activation check runs
        /// only when the user is now authenticated.
        /// </summary>
        private async void AlreadyHaveSubscription_Click(object sender, RoutedEventArgs e)
        {
            try { await ShowWinAuth(true, false); }
            catch (Exception ex) { LoggerService.LogError(ex, $"В обработчике клика AlreadyHaveSubscription_Click"); }
            finally
            {
                if (AuthManagment.Instance.AuthWebSite.HasAuthentication()) await UpdateActivation();
            }
        }

        /// <summary>
        /// isShowLoader controls the overlay around the whole flow; isShowSubscriptionStatus
        /// decides whether the refresh result is shown in a dialog.
        /// </summary>
        private async Task ShowWinAuth(bool isShowLoader, bool isShowSubscriptionStatus)
        {
            try
            {
                if (isShowLoader) SetVisibleLoading(true);

                var winAuth = new WinAuth();
                winAuth.ShowDialog();

                if (AuthManagment.Instance.AuthWebSite.HasAuthentication())
                {
                    // The handler is detached during this refresh so OnTaskStatusChanged does not
                    // show its own dialogs on top of the ones below, and it is reattached
                    // afterwards.
                    AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
                    var error = await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                    AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;

                    if (isShowSubscriptionStatus)
                    {
                        // A non-empty error string means the refresh failed; an empty one is
                        // treated as a verified subscription.
                        if (!string.IsNullOrEmpty(error))
                        {
                            var win = new WindowErrorShow((IJWindow)Window.GetWindow(this), error, LocService.GetString("MsgNoActiveSubscriptionCheckStatus"));
                            win.ShowDialog();
                        }
                        else
                        {
                            var win = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("MsgUserHasActiveSubscriptionLogoutRequired1"), LocService.GetString("MsgSubscriptionStatusVerified"));
                            win.ShowDialog();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on success, on error and on a swallowed exception, so the overlay never
                // stays up because of this method.
                if (isShowLoader) SetVisibleLoading(false);
            }
        }

        private async Task UpdateActivation()
        {
            try
            {
                // The overlay is hidden again on both the normal path and the exception path
                // below.
                SetVisibleLoading(true);

                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;
                // Same detach and reattach as in ShowWinAuth, for the same reason.
                var error = await AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();
                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;

                // A null, empty or whitespace-only error counts as success.
                if (string.IsNullOrWhiteSpace(error))
                {
                    if (AuthManagment.Instance.HasActivation())
                    {
                        var win = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("MsgActiveSubscriptionFoundTitle"), LocService.GetString("MsgUserHasActiveSubscriptionLogoutRequired1"));
                        win.ShowDialog();

                        // Detaches the handler and closes the window, since the user already holds
                        // an active subscription.
                        btnClose_Click(this, new RoutedEventArgs());
                    }
                }
                else
                {
                    var win = new WindowErrorShow((IJWindow)Window.GetWindow(this), error, LocService.GetString("MsgSubscriptionRenewalRequired"));
                    win.ShowDialog();
                }

                SetVisibleLoading(false);
            }
            catch (Exception ex) 
            {
                LoggerService.LogError(ex, $"UpdateActivation");
                SetVisibleLoading(false);
            } 
        }

        private async void AlreadyHavePromocode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A special offer is recognised by its title matching the localized label; because
                // it cannot be combined with another code, the user is offered removal instead of
                // entry.
                if (_model.PromoCodeTitle == LocService.GetString("LblYourSpecialOffer"))
                {
                    var title = LocService.GetString("PromoCode_AlreadyApplied");
                    var message = $"{LocService.GetString("PromoCode_SpecialOffer")}{LocService.GetString("PromoCode_CannotBeCombined")}";
                    var win = new WindowQuestionLeftRight(Window.GetWindow(this), $"{title}{message}", EnumBtnPriority.Left, LocService.GetString("UI_Cancel"), LocService.GetString("PromoCode_Remove"));
                    win.ShowDialog();

                    // The right button removes the code; the left one (or closing) cancels.
                    if (win.Answer == EnumBtnPriority.Rigth)
                    {
                        // Clearing the code and reloading makes ParseTariffs run without a promo
                        // code, which restores the regular tariffs and title.
                        _model.PromoCode = string.Empty;
                        await LoadTariffs(null);
                    }
                }
                else
                {
                    var win = new WinPromoCodeEnterRu((IJWindow)Window.GetWindow(this));
                    // Subscribed before ShowDialog because the code is entered while the modal
                    // window is open.
                    win.PromoCodeEntered += WinPromoCodeEnter_PromoCodeEntered;
                    win.ShowDialog();
                }
            }
            catch (Exception ex) { LoggerService.LogError(ex, $"Не удалось вывести окно ввода промокода."); }
        }

        /// <summary>
        /// Unsubscribes from the entry window first so that window keeps no reference to this page;
        /// sender is expected to be the WinPromoCodeEnterRu that raised the event.
        /// </summary>
        private void WinPromoCodeEnter_PromoCodeEntered(object? sender, string obj)
        {
            ((WinPromoCodeEnterRu)sender!).PromoCodeEntered -= WinPromoCodeEnter_PromoCodeEntered;

            _model!.PromoCode = obj;

            // The tariffs and title on _model change once parsing with the new code completes.
            LoadTariffs(null);
        }

        private void tbxPromocode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
