// PageSubscriptionPayment.xaml.cs
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.Controls;
using RalriNia.View.DialogWindow;
using Newtonsoft.Json;
using Shared.Model.Enums;
using Shared.Services;
using Shared.Utilities;
using CybeDor.Model.Enums;
using RalriNia.Controller.Utilities;

namespace RalriNia.View.Pages.Subscription {
	public partial class PageSubscriptionPayment : Page {

		/// <summary>
		/// Created in the constructor from the chosen plan; its sub-models become the data contexts
		/// of the product, progress border and progress grid once the page has loaded.
		/// </summary>
		private readonly PurchaseViewModel _vm;
		/// <summary>
		/// May be null, since the constructor defaults it; it is only handed back to the selection
		/// page when the user returns.
		/// </summary>
		private readonly IEnumerable<JTariff> _tariffs;
		private readonly IJWindow _parentWindow;
		/// <summary>
		/// Set to "email" by the email flow or to a sign-in method name by an auth button;
		/// ProcessAuth reports whichever value was set last, or null if neither ran.
		/// </summary>
		private string _paymentMethod;
		/// <summary>
		/// Set only by OnAuthServiceButtonClick, so after email sign-in it stays empty and
		/// ProcessAuth skips the auth-service telemetry.
		/// </summary>
		private string _lastAuthService;

		public PageSubscriptionPayment(JTariff plan, IJWindow parentWindow, IEnumerable<JTariff> tariffs = null) {
			InitializeComponent();
			_parentWindow = parentWindow;
			_vm = new PurchaseViewModel(plan);
			_tariffs = tariffs;

			Loaded += PageSubscriptionPayment_Loaded;
		}

		/// <summary>
		/// An existing site login goes straight to linking and skips the open event; otherwise the
		/// page shows the authentication section and reports that it opened.
		/// </summary>
		private async void PageSubscriptionPayment_Loaded(object sender, RoutedEventArgs e) {
			gridProduct.DataContext = _vm.ProductVM;
			borderProgress.DataContext = _vm;
			gridProgress.DataContext = _vm.ProgressVM;

			if (AuthManagment.Instance.AuthWebSite.HasAuthentication()) {
				// Not awaited, so the handler returns while linking continues in the background.
				_vm.StartLinkingAsync();
				return;
			}

			_vm.IsAuthentication = true;

			try {
				await TelemetryService.SendEventAsync("paymentpage_open");
			}
			catch (Exception ex) {
				// A telemetry failure is only logged and leaves the page usable.
				LoggerService.LogError(ex, "Failed to send payment page open telemetry");
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e) {
			// Closes the hosting window; the null check covers a page that is not inside a window.
			var parentWindow = Window.GetWindow(this);
			parentWindow?.Close();
		}

		/// <summary>
		/// Puts the page into its in-progress state, hiding the payment, return and close buttons,
		/// then asks the server to create a payment and opens its form URL.
		/// </summary>
		private async void btnStartPayment_Click(object sender, RoutedEventArgs e) {
			try {
				_vm.ProgressVM.RunProgressBar(true);
				_vm.IsPayment = true;
				_vm.IsPaymentVisible = false;
				_vm.IsReturnBackVisible = false;
				_vm.IsCloseVisible = false;
				_vm.PaymentTitle = LocService.GetString("PaymentSubscribeProcessTitle");
				_vm.PaymentDescription = "";

				ShowProgressBar(Visibility.Visible);

				// Not in its own try, so a telemetry failure here aborts payment creation and ends
				// in PaymentError through the catch below.
				await TelemetryService.SendEventAsync("paymentpage_payment_start");

				// A null or empty promo code is sent as an empty string, so the key is always
				// present.
				var parameters = new Dictionary<string, string> {
				{ "product_id", _vm.ProductId },
				{ "promocode", string.IsNullOrEmpty(PromoCodeViewModel.Promocode) ? "" : PromoCodeViewModel.Promocode }
			};

				// The second tuple element carries an error message; an empty value means the
				// payment was created.
				var (response, responseInfo) = await AuthManagment.Instance.AuthWebSite.Subscription.StartPayment(parameters);

				var startPayResult = response;
				var responseInfoError = responseInfo;

				if (!string.IsNullOrEmpty(responseInfoError)) {
					new WindowErrorShow((IJWindow)Window.GetWindow(this), responseInfoError, "Ошибка при создании платежа.")
						.ShowDialog();

					await PaymentError();
				}

				if (!string.IsNullOrEmpty(startPayResult.formUrl)) {
					await PurchaseByUrl(startPayResult.formUrl, true, _vm.ProductId);
				}
			}
			catch (Exception ex) {
				LoggerService.LogError(ex, "Payment creation failed");
				await PaymentError();
			}
		}

		/// <summary>
		/// Returns the page to a retry state: payment button shown again with the new-method title,
		/// close button shown, return button and ring hidden, and the progress model marked failed.
		/// </summary>
		private async Task PaymentError() {
			_vm.ProgressVM.RunProgressBar(false);
			_vm.ProgressVM.MarkPaymentFailed();
			_vm.IsPayment = false;
			_vm.IsPaymentVisible = true;
			_vm.BtnPaymentTitle = LocService.GetString("TryPaymentuccessNewMethod");
			_vm.IsReturnBackVisible = false;
			_vm.IsCloseVisible = true;
			_vm.PaymentTitle = LocService.GetString("PaymentSubscribeFailTitle");
			_vm.PaymentDescription = LocService.GetString("PaymentSubscribeFailDescription");

			ShowProgressBar(Visibility.Hidden);

			try {
				// Telemetry errors are only logged so the retry state stays in place.
				await TelemetryService.SendEventAsync("paymentpage_payment_error");
			}
			catch (Exception exception) {
				LoggerService.LogError(exception, "ERROR paymentPage");
			}
		}

		/// <summary>
		/// Keeps the progress running in its success state with the ring visible and all buttons
		/// except payment hidden.
		/// </summary>
		private async Task PaymentSuccess() {
			_vm.ProgressVM.RunProgressBar(true);
			_vm.ProgressVM.SetPaymentSuccess();
			_vm.IsPayment = false;
			_vm.IsPaymentVisible = true;
			_vm.IsReturnBackVisible = false;
			_vm.IsCloseVisible = false;
			_vm.PaymentTitle = LocService.GetString("PaymentSubscribeSuccessTitle");

			// Email accounts get a description naming the address; other accounts get one naming
			// the auth service.
			bool isEmailAccount = AuthManagment.Instance.AuthWebSite.AuthCommonType == "email";
			string email = AuthManagment.Instance.AuthWebSite.Email.Trim('"');
			string authService = AuthManagment.Instance.AuthWebSite.AuthService;

			_vm.PaymentDescription = isEmailAccount
				? string.Format(LocService.GetString("PaymentSubscribeSuccessDescriptionEmail"), email)
				: string.Format(LocService.GetString("PaymentSubscribeSuccessDescription"), authService);

			ShowProgressBar(Visibility.Visible);

			try {
				await TelemetryService.SendEventAsync("paymentpage_payment_success");
			}
			catch (Exception exception) {
				LoggerService.LogError(exception, "ERROR paymentPage");
			}
		}

		/// <summary>
		/// Every path that does not end in a confirmed purchase falls through to PaymentError: a
		/// closed or failed purchase window, an error from Activate_ProductFromSite, an empty URL,
		/// or an exception. Only the success branch returns early.
		/// </summary>
		private async Task PurchaseByUrl(string purchaseUrl, bool isShowLoader, string product_id) {
			try {
				if (!string.IsNullOrEmpty(purchaseUrl)) {
					// The return URL comes from the subscription service and is given to the
					// purchase window together with the form URL.
					var result = new WebPurchase(purchaseUrl, ActivationType.ByButton, AuthManagment.Instance.AuthWebSite.Subscription.GetPaymentReturnUrl());

					// Blocks until the purchase window closes; only then is its Result read.
					result.ShowDialog();

					// если есть ошибка то ее выводим
					var responseInfoError = "";

					// Purchase info is refreshed only when the window reports a result, and a
					// payment counts as successful only if the billing server then reports the
					// subscription active.
					if (result.Result) {
						responseInfoError = await AuthManagment.Instance.AuthWebSite.Subscription.Activate_ProductFromSite();

						// если оплата прошла
						if (string.IsNullOrEmpty(responseInfoError)) {
							await PaymentSuccess();

							// Completion telemetry is sent only when the product id parses as an
							// integer, for example "42"; a value like "pro" skips it.
							if (int.TryParse(product_id, out int productIdInt)) {
								try {
									// Errors are ignored so a telemetry failure cannot turn a
									// successful purchase into the error path.
									await TelemetryService.SendPurchaseBuyCompletion(productIdInt);
								}
								catch (Exception) {

								}
							}

							return;
						}

						if (!string.IsNullOrEmpty(responseInfoError)) {
							new WindowErrorShow((IJWindow)Window.GetWindow(this), responseInfoError, LocService.GetString("GenericPaymentticketError"))
								.ShowDialog();
						}
					}

					result = null;
					responseInfoError = null;
				}


			}
			catch (Exception exception) {
				// After logging, control falls through to PaymentError like every other
				// non-success path.
				LoggerService.LogError(exception, "Purchase failed for URL: " + purchaseUrl);
			}

			await PaymentError();
		}

		private void btnReturnBack_Click(object sender, RoutedEventArgs e) {
			// Opens a new selection page with the same parent window and tariff list; nothing
			// happens when the page is not hosted by a navigation service.
			NavigationService?.Navigate(new PageSubscriptionSelection(_parentWindow, _tariffs));
		}

		private void btnCancelLinking_Click(object sender, RoutedEventArgs e) {
			// Drops the site login, clears the typed address and shows the authentication section
			// again.
			AuthManagment.Instance.AuthWebSite.Remove();
			tbEmailEnter.ClearText();
			_vm.IsAuthentication = true;
		}

		private void ShowProgressBar(Visibility visibility) {
			// Any exception from setting visibility is swallowed.
			try {
				ProgressPaymentRingBar.Visibility = visibility;
			}
			catch (Exception) {

			}
		}

		/// <summary>
		/// Keeps the spinner and continue button opposite: Hidden shows the button, while Visible
		/// or Collapsed hides it.
		/// </summary>
		private void ShowEmailProgressBar(Visibility visibility) {
			try {
				EmailProgressBar.Visibility = visibility;
				btnEmailContinue.Visibility = visibility == Visibility.Hidden
					? Visibility.Visible
					: Visibility.Hidden;
			}
			catch (Exception) {

			}
		}

		/// <summary>
		/// Confirms the typed address in a dialog, asks the server to send a code, and on success
		/// switches the page to code entry; the finally block hides the spinner and restores the
		/// button in every case.
		/// </summary>
		private async void btnEmailContinue_Click(object sender, RoutedEventArgs e) {
			try {
				await TelemetryService.SendEventAsync("paymentpage_auth_email_start");
			}
			catch (Exception exception) {
				LoggerService.LogError(exception, "ERROR paymentPage");
			}

			try {
				_paymentMethod = "email";

				// A failure here skips the rest of the flow and is logged by the outer catch.
				await TelemetryService.SendPurchaseMethodLinkAcc(_paymentMethod, false);

				ShowEmailProgressBar(Visibility.Visible);

				var emailAccount = tbEmailEnter.GetText();
				var windowQuestion = new WindowQuestionLeftRight(
					Window.GetWindow(this),
					LocService.GetString("AreYouWantWriteToEmail").Replace("%1", "") + " «" + emailAccount + "»?",
					EnumBtnPriority.Rigth,
					LocService.GetString("InputyesChangeEmail"),
					LocService.GetString("PaymentTitleYes"));

				windowQuestion.ShowDialog();

				// The right button confirms the address; the left one (or closing) goes back to change it.
				if (windowQuestion.Answer == EnumBtnPriority.Rigth) {
					// An empty return value means the code was sent; any other value is shown as
					// an error and the page stays on address entry.
					var responce = await AuthManagment.Instance.AuthSelfMail.AuthSendCode(tbEmailEnter.GetText());

					var responceInfo = responce;

					if (!string.IsNullOrEmpty(responceInfo)) {
						new WindowErrorShow((IJWindow)Window.GetWindow(this), responceInfo, LocService.GetString("GenericPaymentticketError"))
							.ShowDialog();
					}
					else {
						_vm.IsEnterCode = true;
					}
				}

			}
			catch (Exception exception) {
				LoggerService.LogError(exception, "ERROR submit email");
			} finally {
				ShowEmailProgressBar(Visibility.Hidden);
			}
		}

		/// <summary>
		/// The continue button is enabled only while the address passes validation; no change is
		/// made while the button field is null.
		/// </summary>
		private void OnEmailValidationPassed() {
			if (btnEmailContinue != null) {
				btnEmailContinue.IsEnabled = true;
			}
		}

		private void OnEmailValidationFailed() {
			if (btnEmailContinue != null) {
				btnEmailContinue.IsEnabled = false;
			}
		}

		/// <summary>
		/// Pressing Enter runs the same flow as the button, including the confirmation dialog.
		/// </summary>
		private void tbEmailEnter_EnterPressed() => btnEmailContinue_Click(this, new RoutedEventArgs());

		/// <summary>
		/// Maps the button name to a service code and a method name; an unknown name is used for
		/// both.
		/// </summary>
		private async void OnAuthServiceButtonClick(object sender, string buttonName) {
			var (lastAuthService, paymentMethod) = buttonName switch {
				"Yandex" => ("yaau", "SignInWithYandex"),
				"Apple" => ("apau", "SignInWithApple"),
				"Google" => ("gauth", "SignInWithGoogle"),
				"Mail" => ("mlau", "SignInWithMail"),
				_ => (buttonName, buttonName)
			};

			_paymentMethod = paymentMethod;
			_lastAuthService = lastAuthService;

			var psi = new ProcessStartInfo {
				FileName = SettingsUtility.SignInApiUrl,
				UseShellExecute = true
			};

			// Shell execution lets the system open the sign-in URL in the default handler instead
			// of running it as a program.
			Process.Start(psi);

			// Reports the sign-in as started but not completed; the completed event is sent later
			// by ProcessAuth.
			await TelemetryService.SendAuthTelemetry(_lastAuthService, false, "payment");

			await TelemetryService.SendPurchaseMethodLinkAcc(_paymentMethod, false);
		}

		/// <summary>
		/// Linking is awaited first, so both completion events are sent only after
		/// StartLinkingAsync finishes.
		/// </summary>
		internal async void ProcessAuth() {
			await _vm.StartLinkingAsync();

			if (!string.IsNullOrEmpty(_lastAuthService)) {
				await TelemetryService.SendAuthTelemetry(_lastAuthService, true, "payment");
			}

			await TelemetryService.SendPurchaseMethodLinkAcc(_paymentMethod, true);
		}

		/// <summary>
		/// Resending a code repeats the whole continue flow, including address confirmation.
		/// </summary>
		private void link_SendCode_Click(object sender, RoutedEventArgs e) => btnEmailContinue_Click(sender, e);

		/// <summary>
		/// A complete code signs in with the address entered above; on success, saving the token
		/// moves the page on to linking (WinPurchaseSubcription.ProcessLastTariff calls ProcessAuth).
		/// </summary>
		private async void tbReceivedAuthCode_ValidationPassed() {
			// An empty result means the code was accepted, and nothing more happens here; a wrong
			// code only shows an error dialog.
			var error = await AuthManagment.Instance.AuthSelfMail.AuthCheckCode(tbEmailEnter.GetText(), tbReceivedAuthCode.GetText());
			if (!string.IsNullOrEmpty(error))
				new WindowErrorShow((IJWindow)Window.GetWindow(this), error, LocService.GetString("Label_BadAuthCode")).ShowDialog();
		}

		private void tbReceivedAuthCode_ValidationFailed() {

		}

		private void contentSubAgreement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Each click toggles the flag; the preview event fires while tunnelling down, before
			// the inner content handles the click.
			_vm.AreSubConditionsAgreed = !_vm.AreSubConditionsAgreed;
		}

		private void contentUserAgreement_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// Uses the bubbling event, so it fires only if no child element marks the click
			// handled.
			_vm.AreUserConditionsAgreed = !_vm.AreUserConditionsAgreed;
		}

		/// <summary>
		/// This transparent border lies under the start button in the same grid cell, so it gets the
		/// click only while the button is disabled. On mouse-up it only sends telemetry.
		/// </summary>
		private async void DisablePaymentClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			try {
				// Failures are logged and never shown to the user.
				await TelemetryService.SendEventAsync("paymentpage_restart_click");
			}
			catch (Exception exception) {
				LoggerService.LogError(exception, "ERROR paymentPage");
			}
		}
	}
}
