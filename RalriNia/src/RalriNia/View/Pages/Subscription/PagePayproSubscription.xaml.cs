/*
 * Shows subscription tariffs in a tile control and lets the user buy one through a web checkout
 * window or restore an existing license, closing the hosting window once a license is in place. On
 * load the page fetches and sorts the tariffs, checks the activator for updates and sends an
 * open-screen telemetry event. A tile click stores the tariff in _lastTariff and hands it to
 * PurchaseByUrl, whose finally clears both _lastTariff and _isProcessingPurchase, so only one
 * purchase runs at a time. The page listens to the shared Subscription.StatusChanged event from
 * the constructor until close, and pauses that subscription while a restore runs.
 */
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.Controls;
using RalriNia.View.DialogWindow;
using RalriNia.View.DialogWindow.JSettings;
using Shared.Services;
using Shared.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static RalriNia.Model.Authentication.AuthManagment;

namespace RalriNia.View.Pages.Subscription
{
    /// <summary>
    /// Логика взаимодействия для PagePayproSubscription.xaml
    /// </summary>
    public partial class PagePayproSubscription : Page
    {
        private IJWindow _parentWindow;

        /// <summary>
        /// Tariff whose purchase is in progress. While it is non-null, further tile clicks are
        /// ignored and OnTaskStatusChanged skips its CANT_UPDATE_LICENSE message. It is cleared in
        /// PurchaseByUrl's finally.
        /// </summary>
        private JTariff _lastTariff = null;

        /// <summary>
        /// Assigned from AuthManagment.Instance.KeyLicense in InitializeTariffsAsync and null until
        /// then, so code that uses it must run after tariff loading.
        /// </summary>
        private IAppActivator activator;

        /// <summary>
        /// Re-entry guard for PurchaseByUrl, so a second call while the checkout window is open
        /// does nothing.
        /// </summary>
        private bool _isProcessingPurchase = false;

        public PagePayproSubscription(IJWindow parentWindow)
        {
            InitializeComponent();
            _parentWindow = parentWindow;

            JTariffControl.ActivationType = ActivationType.IOS;

            Loaded += PagePayproSubscription_Loaded;

            this.Title = "Subscription";

            // The handler is attached to an event on a singleton, so btnClose_Click removes it.
            // Otherwise the shared object would keep calling into this page after its window
            // closes.
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;
        }



        /// <summary>
        /// Shows or hides the progress ring and the overlay together. Exceptions are swallowed so
        /// that calls from finally blocks never throw from here.
        /// </summary>
        private void SetVisibleLoading(bool value)
        {
            try
            {
                ProgressRingBar.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                MainOverlay.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

            }
            catch { }
        }



        /// <summary>
        /// Work is marshalled to the UI thread with Dispatcher.Invoke before it touches controls.
        /// When the task stops, an activation on the website closes the page after an info dialog.
        /// With no activation, an error is shown only if no tile purchase is in progress
        /// (_lastTariff is null).
        /// </summary>
        private void OnTaskStatusChanged(object sender, bool isRunning)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    SetVisibleLoading(isRunning);
                    if (isRunning == false)
                    {
                        if (AuthManagment.Instance.AuthWebSite.HasActivation())
                        {
                            _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("ERROR_ACTIVATION"), "Info").ShowDialog();

                            btnClose_Click(this, new RoutedEventArgs());
                        }
                        else
                        {
                            if (_lastTariff == null)
                            {
                                _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("CANT_UPDATE_LICENSE"), LocService.GetString("ERROR")).ShowDialog();
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.LogError(ex, "OnTaskStatusChanged");
                }
            });
        }



        /// <summary>
        /// Order matters. InitializeTariffsAsync assigns activator, which is then passed to
        /// CheckActivationUpdateStatus. Reversed, the check would receive null and only log the
        /// resulting exception.
        /// </summary>
        private async void PagePayproSubscription_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibleLoading(true);



            await InitializeTariffsAsync();

            await CheckActivationUpdateStatus(activator);


            await TelemetryService.SendEventAsync("PurchaseOpenScreen");

            SetVisibleLoading(false);
        }

        private async Task InitializeTariffsAsync()
        {
            try
            {
                SetVisibleLoading(true);

                tbAlreadyHaveSubscription.Text = LocService.GetString("AlreadyHaveSubscription");

                this.activator = AuthManagment.Instance.KeyLicense;

                tbTariffHeader.Text = LocService.GetString("TitleSubscriptionType");

                // An error text and a tariff list can both come back. The error is shown modally,
                // and the list is still applied if it is non-null.
                var (jTariffs, erorr) = await this.activator.GetTariffs();

                if (string.IsNullOrEmpty(erorr) == false)
                {
                    _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), erorr, LocService.GetString("UpdateSubscription")).ShowDialog();
                }



                if (jTariffs != null)
                    this.JTariffControl.Tariffs = SortTariffs(jTariffs);

            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "IMPORTANT_InitializeAsync");
            }
            finally
            {
                SetVisibleLoading(false);

            }
        }

        /// <summary>
        /// Returns a new list ordered by ascending Price. OrderBy is stable, so tariffs with equal
        /// prices keep their incoming order. Example: prices 9.99, 4.99, 9.99 become 4.99, 9.99,
        /// 9.99, with the two 9.99 entries in their original order. Null or empty input gives an
        /// empty list, and a failing comparison returns an unsorted copy.
        /// </summary>
        private List<JTariff> SortTariffs(List<JTariff> jTariffs)
        {
            if (jTariffs == null || jTariffs.Count == 0)
                return new List<JTariff>();

            try
            {
                // Сортируем по стоимости (по возрастанию)
                return jTariffs.OrderBy(tariff => tariff.Price).ToList();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Ошибка сортировки тарифов");
                return jTariffs.ToList(); // Возвращаем копию без изменений в случае ошибки
            }
        }



        /// <summary>
        /// Task.WhenAny waits for the update check to finish without rethrowing its failure. The
        /// later await then yields the string or rethrows into the catch, which only logs.
        /// </summary>
        private async Task CheckActivationUpdateStatus(IAppActivator appActivator)
        {
            try
            {
                var task = appActivator.IsHasUpdates();

                await Task.WhenAny(task);

                if (task == null || task.IsCompleted == false)
                    return;

                string _isHasActivation = await task;

                // A blank result means the activation must be edited. The message stacks
                // EDIT_ACTIVATION, the blank result and EmptyActivationError, separated by blank
                // lines. A non-blank result shows nothing.
                if (string.IsNullOrWhiteSpace(_isHasActivation))
                {
                    string error = Shared.Services.LocService.GetString("EDIT_ACTIVATION")
                               + Environment.NewLine
                               + Environment.NewLine
                               + _isHasActivation
                               + Environment.NewLine
                               + Environment.NewLine
                               + LocService.GetString("EmptyActivationError");


                    new WindowErrorShow((IJWindow)Window.GetWindow(this), error, LocService.GetString("UpdateSubscription")).ShowDialog();

                    return;
                }
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, MethodInfo.GetCurrentMethod().Name);
            }
        }



        /// <summary>
        /// Tile click handler. It proceeds only for a TariffTilesControl sender that has a selected
        /// tariff, and only while no other purchase holds _lastTariff.
        /// </summary>
        private async void JTariffControl_ClickedTariffChanged(object sender, RoutedEventArgs e)
        {
            var tariffTilesControl = sender as TariffTilesControl;
            if (tariffTilesControl == null)
                return;

            var selectedTariff = tariffTilesControl.SelectedTariff;

            if (selectedTariff == null)
                return;

            try
            {
                if (this._lastTariff != null)
                {
                    // уже идет процесс покупки по другой тарифной карте
                    return;
                }


                SetVisibleLoading(true);


                this._lastTariff = selectedTariff;

                // отправить телеметрию
                if (int.TryParse(selectedTariff.product_id, out int number))
                {
                    await TelemetryService.SendPurchaseTapBuy(number);
                }

                // ProcessLastTariff reads the tariff back from _lastTariff, so _lastTariff must be
                // assigned before this call.
                await ProcessLastTariff();



            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "IMPORTANT_TileTariff_BuyClick");
            }
            finally
            {
                SetVisibleLoading(false);
            }
        }






        /// <summary>
        /// Passes false for isShowLoader because this method already shows and hides the overlay
        /// around the purchase. A tariff with an empty BuyUrl does nothing here.
        /// </summary>
        public async Task ProcessLastTariff()
        {
            try
            {
                var jTariff = this._lastTariff;

                if (jTariff == null)
                    return;

                SetVisibleLoading(true);

                if (string.IsNullOrEmpty(jTariff.BuyUrl) == false)
                {
                    await PurchaseByUrl(jTariff.BuyUrl, false, jTariff.product_id);
                }


            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"ProcessLastTariff");
            }
            finally
            {
                SetVisibleLoading(false);
            }
        }


        /// <summary>
        /// Opens the checkout modally. If the checkout reports success, the returned license type
        /// and activation code are applied through KeyLicense.RunUpdate, where an empty error
        /// string means the update succeeded.
        /// </summary>
        private async Task PurchaseByUrl(string purchaseUrl, bool isShowLoader, string product_id)
        {
            try
            {
                if (isShowLoader)
                    SetVisibleLoading(true);

                if (string.IsNullOrEmpty(purchaseUrl) == false && (this._isProcessingPurchase == false))
                {
                    this._isProcessingPurchase = true;

                    // The checkout is opened as a key purchase, whatever ActivationType the tile
                    // control was given, so the window reads the key from the page the shop
                    // redirects to; the third argument lets the window tell when payment has
                    // succeeded.
                    WebPurchase wp = new WebPurchase(purchaseUrl, ActivationType.RegistrationKey, this.activator.GetURLKeySuccessfulPayment());

                    wp.ShowDialog();

                    // ShowDialog blocks until the checkout window closes. When Result is false,
                    // the purchase ends with no message.
                    if (wp.Result)
                    {
                        var error = await AuthManagment.Instance.KeyLicense.RunUpdate(wp.LicenseType, wp.ActivationCode);

                        if (string.IsNullOrEmpty(error))
                        {
                            // Success path: confirm the purchase, send completion telemetry when
                            // product_id parses as an int, then close the hosting window.
                            var gg = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("BuyingPrem"), "ERR_OK").ShowDialog();
 
                            if (int.TryParse(product_id, out int number))
                            {
                                await TelemetryService.SendPurchaseBuyCompletion(number);
                            }



                            btnClose_Click(this, new RoutedEventArgs());
                        }
                        else
                        {
                            _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), error, LocService.GetString("ERROR")).ShowDialog();
                        }

                    }

                }


            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"Error from: {purchaseUrl}");
            }
            finally
            {
                // This block runs on every outcome, including exceptions, so the next tile click
                // is accepted again.
                if (isShowLoader)
                    SetVisibleLoading(false);

                this._lastTariff = null;
                this._isProcessingPurchase = false;
            }
        }



        private async void AlreadyHaveSubscription_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await AlreadyHaveLicenseAsync();
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "ATTEMPT_OPEN_ALREADY_HAVE_SUBSCRIPTION");
            }
        }

        /// <summary>
        /// With an existing activation, the update is re-run to restore it. Without one,
        /// WinLicenseEnter asks for a license, and the page closes if that window reports success.
        /// The finally hides the overlay whichever path was taken.
        /// </summary>
        private async Task AlreadyHaveLicenseAsync()
        {
            try
            {
                if (AuthManagment.Instance.KeyLicense.HasActivation())
                {
                    await this.UpdateActivation(AuthManagment.Instance.KeyLicense);
                }
                else
                {
                    var winLic = new WinLicenseEnter((IJWindow)Window.GetWindow(this));

                    var show_dialog = winLic.ShowDialog();

                    if (winLic.Result)
                    {
                        btnClose_Click(this, new RoutedEventArgs()); // выйти из страницы
                    }
                }

            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"");
            }
            finally
            {
                this.SetVisibleLoading(false);
            }
        }




        /// <summary>
        /// The handler is detached around RunUpdate so that any StatusChanged raised during it does
        /// not toggle the overlay or open OnTaskStatusChanged's dialogs. This method reports the
        /// outcome itself.
        /// </summary>
        private async Task UpdateActivation(IAppActivator appActivator)
        {
            try
            {
                this.SetVisibleLoading(true);

                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= this.OnTaskStatusChanged;

                string isUpdated = await appActivator.RunUpdate();

                AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged += OnTaskStatusChanged;


                // Success needs both a blank result and AuthManagment reporting an activation. Any
                // other combination falls through to the failure dialog below.
                if (string.IsNullOrWhiteSpace(isUpdated))
                {
                    if (AuthManagment.Instance.HasActivation())
                    {
                        _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("WIN_RESTORE_SUB_FOUND"), "Info").ShowDialog();

                        btnClose_Click(this, new RoutedEventArgs());
                        return;
                    }
                }

                {
                    // Reached for a non-blank error text and for a blank result without an
                    // activation. The error text sits between the failure line and the email hint.
                    _ = new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("WIN_RESTORE_SUB_FAIL") + Environment.NewLine + isUpdated + Environment.NewLine + Environment.NewLine + LocService.GetString("WIN_RESTORE_CORRECT_EMAIL"), LocService.GetString("ERROR")).ShowDialog();
                }

                this.SetVisibleLoading(false);
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, $"");
                this.SetVisibleLoading(false);
            }
        }


        /// <summary>
        /// Detaches from the shared event before closing so the singleton stops calling into this
        /// page. It is the exit path after every successful purchase or restore.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            AuthManagment.Instance.AuthWebSite.Subscription.StatusChanged -= OnTaskStatusChanged;

            Window.GetWindow(this).Close();
        }

        private void PrivatePolicy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the policy URL in the default browser. If the start fails, the error is
                // logged and the page stays open.
                var ps = new ProcessStartInfo(SettingsUtility.ForeignPrivacyPolicyUrl)
                {
                    UseShellExecute = true // Use the operating system to open the URL with the default browser
                };

                Process.Start(ps);
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "PRIVATEPOLICY_ERROR");
            }
        }


        private void SubscriptionTerms_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works like PrivatePolicy_Click, for the terms URL.
                var ps = new ProcessStartInfo(SettingsUtility.ForeignTermsUrl)
                {
                    UseShellExecute = true // Use the operating system to open the URL with the default browser
                };

                Process.Start(ps);
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "SUBSCRIPTION_TERMS_ERR");
            }
        }
    }
}
