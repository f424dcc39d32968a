/*
 * Shows the current subscription state on a settings page, reading it from the shared
 * AuthManagment singleton. On load, the page shows a loading overlay and refreshes the key
 * license, promo code and website subscription in parallel. It then fills the text blocks through
 * UpdateView. While the handler is attached, status changes of the key license's task toggle the
 * overlay, and when the task stops the view is redrawn. Each button opens a modal dialog and
 * redraws the view after it closes.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shared.Services;

namespace RalriNia.View.Pages.Setting
{
    /// <summary>
    /// Логика взаимодействия для PageLicense.xaml
    /// </summary>
    public partial class PageLicense : Page
    {
        public PageLicense()
        {
            InitializeComponent();
            Loaded += OnWindowLoaded;
            Unloaded += OnWindowUnloaded;
            
            // Attached once per page instance here, not in Loaded; OnWindowUnloaded detaches it so
            // the singleton stops calling into this page.
            Model.Authentication.AuthManagment.Instance.KeyLicense.TaskStatusChanged += OnTaskStatusChanged;
        }
        
        private void OnTaskStatusChanged(object sender, bool isRunning)
        {
            // Dispatcher.Invoke runs the body on the page's UI thread, where the controls may be
            // touched, and blocks the raising thread until it returns.
            Dispatcher.Invoke(() =>
            {
                SetVisibleLoading(isRunning);
                
                // Only a stopped task has new data to show; while it runs, just the overlay
                // changes.
                if (!isRunning)
                {
                    UpdateView();
                }
            });
        }
        
        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The overlay covers the page until all three refreshes finish and the view has been
            // redrawn.
            SetVisibleLoading(true);
            await CheckLicenseUpdateAsync();
            UpdateView();
            SetVisibleLoading(false);
        }
        
        private void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
            Model.Authentication.AuthManagment.Instance.KeyLicense.TaskStatusChanged -= OnTaskStatusChanged;
        }
        
        private void SetVisibleLoading(bool isVisible)
        {
            OverlayGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            ProgressRingBar.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        
        private void UpdateView()
        {
            // Details start hidden so they appear only in the active key license branch.
            tbLicenseType.Visibility = tbDeviceCount.Visibility = Visibility.Collapsed;
            tbLicenseTypeTitle.Visibility =  tbDeviceCountTitle.Visibility = Visibility.Collapsed;
            
            // An active promo code takes precedence: the key license is consulted only when there
            // is none, so its type and device count never show alongside a promo code.
            if (Model.Authentication.AuthManagment.Instance.PromoCode.HasActivation())
            {
                tbLicenseStatus.Text = LocService.GetString("Subscription_status_active") + ": Cleaner" 
                                    + Model.Authentication.AuthManagment.Instance.PromoCode.GetLastDateTimeToString();
            }
            else
            {
                if (Model.Authentication.AuthManagment.Instance.KeyLicense.HasActivation())
                {
                    tbLicenseType.Visibility = tbDeviceCount.Visibility = Visibility.Visible;
                    tbLicenseTypeTitle.Visibility =  tbDeviceCountTitle.Visibility = Visibility.Visible;
                
                    tbLicenseStatus.Text = LocService.GetString("Subscription_status_active") + ": Cleaner" 
                                                  + Model.Authentication.AuthManagment.Instance.KeyLicense.GetLastDateTimeToString();
                
                    tbLicenseType.Text = Model.Authentication.AuthManagment.Instance.KeyLicense.Type;
                    // Shows how many entries DeviceIDs holds, e.g. three registered IDs display
                    // "3".
                    tbDeviceCount.Text = Model.Authentication.AuthManagment.Instance.KeyLicense.DeviceIDs.Count.ToString();
                }
                else
                {
                    tbLicenseStatus.Text = LocService.GetString("Subscription_status_disabled");
                }
            }
        }
        
      private async Task CheckLicenseUpdateAsync()
        {
            Task checkKeyLicense = Model.Authentication.AuthManagment.Instance.KeyLicense.RunUpdate();
            Task checkPromoCode = Model.Authentication.AuthManagment.Instance.PromoCode.RunUpdate();
            Task checkProfile   = Model.Authentication.AuthManagment.Instance.AuthWebSite.Subscription.RefreshSubscription();

            // The three refreshes run concurrently; WhenAll completes when every one has, and the
            // await rethrows if any of them failed.
            await Task.WhenAll(checkKeyLicense, checkPromoCode, checkProfile);
        }
       

        private void btnOpenPurchaseWindow_Click(object sender, RoutedEventArgs e)
        {
            // The owner cast requires the hosting window to implement IJWindow; ShowDialog blocks
            // until the dialog closes, so UpdateView then reflects any purchase made in it.
            var win = new View.DialogWindow.WinPurchaseSubcription((View.Base.IJWindow)Window.GetWindow(this));
            win.ShowDialog();
            UpdateView();
        }

        private void btnLicenseActivate_Click(object sender, RoutedEventArgs e)
        {
            // Same modal pattern: redraw afterwards to pick up a newly entered license key.
            var win = new View.DialogWindow.JSettings.WinLicenseEnter((View.Base.IJWindow)Window.GetWindow(this));
            win.ShowDialog();
            UpdateView();
        }

        private void btnPromoCodeActivate_Click(object sender, RoutedEventArgs e)
        {
            // Same modal pattern, so a promo code activated in the dialog shows at once.
            var win = new View.DialogWindow.JSettings.WinPromoCodeEnter((View.Base.IJWindow)Window.GetWindow(this));
            win.ShowDialog();
            UpdateView();
        }
    }
}
