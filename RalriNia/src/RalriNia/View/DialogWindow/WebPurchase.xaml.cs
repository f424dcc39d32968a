/*
 * Hosts a purchase page in a WebView2 browser and closes once the page URL contains a success key.
 * On load, it recreates the browser data folder, clears browsing data, hooks the navigation and
 * history events, then opens the initial URL. The first completed navigation hides the loading
 * overlay. Each history change checks the URL; for registration-key purchases, it reads the
 * license type and code from the page before setting Result. Closing the window stops and disposes
 * the browser.
 */
using RalriNia.Controller.Utilities;
using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using Microsoft.Web.WebView2.Core;
using Shared.Extensions;
using Shared.Services;
using Shared.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace RalriNia.View.DialogWindow
{
	public partial class WebPurchase : Window, IJWindow
	{
		/// <summary>
		/// Callers read these after the dialog closes; LicenseType and ActivationCode are filled
		/// only by a successful key parse.
		/// </summary>
		public bool Result = false;
		public string LicenseType = "";
		public string ActivationCode = "";

		private bool _isFirstLoad = true;

		/// <summary>
		/// Compared against the lowercased page URL, so only a lowercase key can match.
		/// </summary>
		private string successUrlKey = null;

		private ActivationType activationType;
		public WebPurchase(string initialUrl, ActivationType activationType, string successUrlKey)
		{
			this.successUrlKey = successUrlKey;
			this.activationType = activationType;

			InitializeComponent();

			Loaded += async (sender, e) =>
			{
				try
				{
					new WindowsUtility().SetWinHeaderColor(this, 0);
					SetVisibleLoading(true);

					// Deleting the folder first means each dialog starts without cookies or cache
					// from an earlier run.
					var userDataFolder = Path.Combine(SettingsUtility.PathToUserSettingsFolder, "WebPurchaseUserData");
					if (Directory.Exists(userDataFolder))
						Directory.Delete(userDataFolder, true);

					var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
					// CoreWebView2 stays null until this finishes, and the clearing and event
					// hooks below depend on it.
					await webView.EnsureCoreWebView2Async(env);
					await ClearWebView2CacheAndCookies();

					webView.CoreWebView2.NavigationCompleted += WebView_NavigationCompleted;
					webView.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;

					if (!string.IsNullOrEmpty(initialUrl))
					{
						webView.Source = new Uri(initialUrl);
					}

					await TelemetryService.SendEventAsync("WebPurchase:Start");
				}
				catch (Exception ex)
				{
					// Setup failures are logged with the URL, and the spinner is hidden so the
					// window is not left covered.
					LoggerService.LogError(ex, ".Setting:Error2" + initialUrl);
					SetVisibleLoading(false);
				}
			};

			this.Closing += WebPurchase_Closing;
		}

		private async Task ClearWebView2CacheAndCookies()
		{
			if (webView.CoreWebView2 != null)
			{
				await webView.CoreWebView2.Profile.ClearBrowsingDataAsync(
					CoreWebView2BrowsingDataKinds.AllProfile
				);
			}
		}

		private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			// Only the first completed navigation hides the overlay; later navigations leave it
			// unchanged.
			if (_isFirstLoad)
			{
				Dispatcher.Invoke(() => SetVisibleLoading(false));
				_isFirstLoad = false;
			}
		}

		private async void CoreWebView2_HistoryChanged(object sender, object e)
		{
			var url = webView.Source?.ToString();
			if (!string.IsNullOrEmpty(url) && url.ToLower().Contains(successUrlKey))
			{
				// A key purchase succeeds only with the key read from the page.
				Result = activationType != ActivationType.RegistrationKey || await ParseKeyLicense();

				// Close runs whether Result is true or false, so a failed key parse still ends the
				// dialog.
				Close();
			}
		}

		private async Task<bool> ParseKeyLicense()
		{
			try
			{
				// The script result comes back JSON-encoded, so the quoted string is deserialized
				// into plain text on the next line.
				var response = await webView.ExecuteScriptAsync("document.getElementsByName('__NEXT_DATA__')[0].attributes[3].value");
				var json = response.Deserialize<string>();

				// For text containing "q_key=ABC-123?x", group 1 is "ABC", ending at the first
				// hyphen, and group 2 is "123", ending at a double quote or question mark.
				var pattern = @"q_key=([^-]+)-([^""?]+)";

				var licenseType = "";
				var activationCode = "";

				Match match = Regex.Match(json, pattern);

				if (match.Success && match.Groups.Count == 3)
				{
					licenseType = match.Groups[1].Value;
					activationCode = match.Groups[2].Value;
				}

				if (!string.IsNullOrEmpty(licenseType) && !string.IsNullOrEmpty(activationCode))
				{
					LicenseType = licenseType;
					ActivationCode = activationCode;
					return true;
				}
				else
				{
					// Runs when either part is empty, including when the pattern does not match.
					new WindowErrorShow((IJWindow)Window.GetWindow(this), LocService.GetString("ERROR_CANT_ACTIVATE_PRODUCT"),
						LocService.GetString("APP_TITLE")).ShowDialog();
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception counts as a failed parse, so a key purchase ends with Result
				// false.
				LoggerService.LogError(ex, "ParseKeyLicense:WebPurchase()");
				return false;
			}
		}

		private void SetVisibleLoading(bool value)
		{
			try
			{
				// Hidden keeps the overlay's layout space, unlike Collapsed; any exception here is
				// swallowed.
				OverlayWithProgressRingBar.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			}
			catch
			{
				/* ignored */
			}
		}

		private async void WebPurchase_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				if (webView?.CoreWebView2 != null)
				{
					// Stop halts pending loads before Dispose releases the browser; the null check
					// skips both when setup never created CoreWebView2.
					webView.CoreWebView2.Stop();
					webView.Dispose();
				}
			}
			catch (Exception ex)
			{
				LoggerService.LogError(ex,"WebPurchase:WebPurchase_Closing");
			}
		}

		public void SetOverlay(Visibility value)
		{
			try
			{
				MainOverlay.Visibility = value;
			}
			catch (Exception)
			{
				// ignored
			}
		}
	}
}
