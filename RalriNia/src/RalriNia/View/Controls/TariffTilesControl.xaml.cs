using RalriNia.Model.Authentication;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalriNia.View.Controls
{
    /// <summary>
    /// The tariff tiles of the purchase page: a Buy click sets SelectedTariff and raises
    /// ClickedTariffChanged.
    /// </summary>
    public partial class TariffTilesControl : UserControl
    {
        public static readonly RoutedEvent ClickedTariffChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ClickedTariffChanged), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TariffTilesControl));

        public event RoutedEventHandler ClickedTariffChanged
        {
            add { AddHandler(ClickedTariffChangedEvent, value); }
            remove { RemoveHandler(ClickedTariffChangedEvent, value); }
        }

        public ActivationType ActivationType { get; set; }

        public JTariff SelectedTariff { get; private set; }

        public List<JTariff> Tariffs
        {
            get { return (List<JTariff>)TariffsItemsControl.ItemsSource; }
            set { TariffsItemsControl.ItemsSource = value; }
        }

        public TariffTilesControl()
        {
            InitializeComponent();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is JTariff tariff)
            {
                SelectedTariff = tariff;
                RaiseEvent(new RoutedEventArgs(ClickedTariffChangedEvent));
            }
        }
    }
}
