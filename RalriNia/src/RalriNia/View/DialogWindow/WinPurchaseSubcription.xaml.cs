using RalriNia.Model.Authentication;
using RalriNia.View.Base;
using RalriNia.View.Pages.Subscription;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.DialogWindow
{
    /// <summary>
    /// The purchase window: the subscription tariffs in the Russian UI, the licence tariffs elsewhere.
    /// </summary>
    public partial class WinPurchaseSubcription : Window, IJWindow
    {
        public WinPurchaseSubcription(IJWindow parentWindow)
        {
            InitializeComponent();
            Owner = parentWindow as Window;
            Title = "GALDEVEX Cleaner";
            parentWindow?.SetOverlay(Visibility.Visible);
            Closing += (s, e) => parentWindow?.SetOverlay(Visibility.Collapsed);

            MainFrame.Navigate(AuthManagment.Instance.IsRuUICulture()
                ? new PageSubscriptionSelection(this, null)
                : (Page)new PagePayproSubscription(this));
        }

        /// <summary>
        /// Goes on with the tariff chosen before the sign-in that called this.
        /// </summary>
        public void ProcessLastTariff()
        {
            if (MainFrame.Content is PagePayproSubscription page)
                _ = page.ProcessLastTariff();
            else if (MainFrame.Content is PageSubscriptionPayment paymentPage)
                paymentPage.ProcessAuth();
        }

        public void SetOverlay(Visibility value)
        {
            MainOverlay.Visibility = value;
        }
    }
}
