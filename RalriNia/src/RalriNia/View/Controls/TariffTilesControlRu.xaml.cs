/*
 * A WPF tile picker for subscription tariffs. Assigning Tariffs sorts and groups them by
 * DeviceCount into the device list, marks the first group selected and shows its tariffs as tiles,
 * with the first tile selected. Hovering a tile moves the single highlight, tracked in
 * _currentSelected, and a buy button writes SelectedTariff and raises the bubbling
 * ClickedTariffChanged event. IsLoading shows or hides the progress ring and overlay, and
 * ParseTariffs sets it around a server load. The horizontal scroll bar turns on only when the
 * shown group has more than four tiles.
 */
using RalriNia.Model.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalriNia.View.DialogWindow;
using Shared.Services;

namespace RalriNia.View.Controls
{
    public partial class TariffTilesControlRu : UserControl
    {
        /// <summary>
        /// The callback runs only when a new list is assigned, so adding items to the same list
        /// instance does not regroup the tiles.
        /// </summary>
        public static readonly DependencyProperty TariffsProperty =
            DependencyProperty.Register(nameof(Tariffs), typeof(List<JTariff>), typeof(TariffTilesControlRu),
                new PropertyMetadata(null, OnTariffsChanged));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(TariffTilesControlRu),
                new PropertyMetadata(false, OnIsLoadingChanged));

        /// <summary>
        /// Two-way by default, so a binding that gives no Mode still passes the tariff set by
        /// btnBuy_Click back to its source.
        /// </summary>
        public static readonly DependencyProperty SelectedTariffProperty =
            DependencyProperty.Register(nameof(SelectedTariff), typeof(JTariff), typeof(TariffTilesControlRu),
               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTariffChanged));

        /// <summary>
        /// The event bubbles, so ancestors of this control can handle it. It carries no tariff, so
        /// handlers read SelectedTariff, which is set just before the event is raised.
        /// </summary>
        public static readonly RoutedEvent ClickededTariffChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ClickedTariffChanged), RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(TariffTilesControlRu));

        public event RoutedEventHandler ClickedTariffChanged
        {
            add { AddHandler(ClickededTariffChangedEvent, value); }
            remove { RemoveHandler(ClickededTariffChangedEvent, value); }
        }

        /// <summary>
        /// Holds the tile that is highlighted now, so SelectTariff can clear just that one flag
        /// instead of scanning every tile. SetTariffsControlItems and SelectTariff keep it up to
        /// date.
        /// </summary>
        private JTariff _currentSelected = null;

        public List<JTariff> Tariffs
        {
            get { return (List<JTariff>)GetValue(TariffsProperty); }
            set { SetValue(TariffsProperty, value); }
        }
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }
        public JTariff SelectedTariff
        {
            get { return (JTariff)GetValue(SelectedTariffProperty); }
            set { SetValue(SelectedTariffProperty, value); }
        }

        public TariffTilesControlRu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tariffs to show and the promo code line: the preloaded ones when given, else those the
        /// billing server gives for the promo code; a code that brings tariffs shows as the special
        /// offer.
        /// </summary>
        public async Task<(List<JTariff> Tariffs, string PromoCodeTitle)> ParseTariffs(IEnumerable<JTariff> preloaded, string promoCode)
        {
            // Preloaded tariffs skip the server call and the loading overlay, and they always get
            // the plain promo-code title.
            if (preloaded != null)
                return (preloaded.ToList(), LocService.GetString("sub_have_promo_code"));
            // This shows the overlay through OnIsLoadingChanged. The finally block hides it again
            // even when LoadTariffs throws, and that exception still reaches the caller.
            IsLoading = true;
            try
            {
                // A null or empty code sends null parameters, not an empty "promocode" entry.
                var prm = string.IsNullOrEmpty(promoCode) ? null : new Dictionary<string, string> { { "promocode", promoCode } };
                var (tariffs, message) = await AuthManagment.Instance.AuthWebSite.Subscription.LoadTariffs(prm);
                // A null or empty result opens a modal error dialog that blocks until it is
                // closed, then returns an empty list rather than null.
                if (tariffs == null || tariffs.Count == 0)
                {
                    new WindowErrorShow(message ?? "", LocService.GetString("MsgFailedToUpdateTariffPlans")).ShowDialog();
                    return (new List<JTariff>(), LocService.GetString("sub_have_promo_code"));
                }
                // For example, promoCode "ABC" that brings back three tariffs returns those three
                // with the special-offer title, while no code gives the promo-code prompt.
                return (tariffs, string.IsNullOrEmpty(promoCode) ? LocService.GetString("sub_have_promo_code") : LocService.GetString("LblYourSpecialOffer"));
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void UpdateView()
        {
            UpdateScrollVisibility();
        }

        private static void OnIsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TariffTilesControlRu control)
            {
                // The value is read back from the property, which already holds the new value when
                // this callback runs.
                control.SetVisibleLoading(control.IsLoading);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnTariffsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is TariffTilesControlRu control)
                {
                    // For example, DeviceCounts 3, 1, 3, 5 give groups 1, 3 and 5 in that order,
                    // because GroupBy keeps the order set by OrderBy. Group 1 is then preselected.
                    // A null Tariffs gives a null result, which empties the device list.
                    var result = control.Tariffs?.OrderBy(t => t.DeviceCount)
                        .GroupBy(t => t.DeviceCount)
                        .Select(g => new JTariffGroupByCountDevice()
                        {
                            DeviceCount = g.Key,
                            Tariffs = g.ToList(),
                            IsSelected = false
                        }).ToList();
                    control.DevicesItemsControl.ItemsSource = result;
                    // Only the first group is marked and its tariffs fill the tile list, so the
                    // tiles always start on the lowest device count.
                    if (result?.Count > 0)
                    {
                        result[0].IsSelected = true;
                        control.SetTariffsControlItems(control, result[0].Tariffs);
                    }
                    // Recomputes the scroll bar now that the tile list has changed.
                    control.UpdateView();
                }
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetTariffsControlItems(TariffTilesControlRu tariffTilesControl, List<JTariff> jTariffs)
        {
            try
            {
                // Clears selection flags left from earlier hovers on these same objects, so the
                // first tile ends up as the only one marked.
                jTariffs.ForEach(x => x.IsSelected = false);
                tariffTilesControl.TariffsItemsControl.ItemsSource = jTariffs;
                if (jTariffs?.Count > 0)
                {
                    // The first tile becomes the baseline that the next hover will clear.
                    _currentSelected = jTariffs[0];
                    jTariffs[0].IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                Shared.Services.LoggerService.LogError(ex, "Error in SetTariffsControlItems");
            }
        }

        private static void OnSelectedTariffChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateScrollVisibility()
        {
            // When Tariffs is null the scroll bar setting is left as it is.
            if (Tariffs == null) return;

            // Counts the tiles of the shown group only, not all of Tariffs. For example, 5 tiles
            // give Auto and 4 give Disabled.
            MainScrollViewer.HorizontalScrollBarVisibility =
                GetTariffCount() > 4 ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetTariffCount()
        {
            try
            {
                // A failure reading Items falls back to 1, which keeps the scroll bar disabled.
                return TariffsItemsControl.Items.Count;
            }
            catch
            {
                return 1;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateItemsWidth()
        {
            try
            {
                if (Tariffs == null || GetTariffCount() == 0 || this.ActualWidth == 0) return;

                double width;
                if (GetTariffCount() >= 4)
                {
                    width = this.ActualWidth / 4;
                    MainScrollViewer.HorizontalScrollBarVisibility =
                        GetTariffCount() == 4 ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
                }
                else if (GetTariffCount() == 1)
                {
                    width = this.ActualWidth / 3;
                    MainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
                else
                {
                    width = this.ActualWidth / GetTariffCount();
                    MainScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }

                foreach (var item in TariffsItemsControl.Items)
                {
                    if (TariffsItemsControl.ItemContainerGenerator.ContainerFromItem(item) is ContentPresenter container)
                    {
                        container.Width = width;
                    }
                }
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Selection follows the mouse, not a click. Borders whose DataContext is not a JTariff
            // are ignored.
            if (sender is Border border && border.DataContext is JTariff tariff)
            {
                SelectTariff(tariff);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SelectTariff(JTariff tariff)
        {
            try
            {
                // Clearing the previous flag first keeps at most one tile highlighted. Hovering
                // the current tile again clears its flag and sets it back.
                if (_currentSelected != null) _currentSelected.IsSelected = false;

                tariff.IsSelected = true;
                _currentSelected = tariff;
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetVisibleLoading(bool value)
        {
            try
            {
                // Hidden keeps the ring's layout space, while Collapsed removes the overlay from
                // layout completely.
                ProgressRingBar.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                MainOverlay.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
                /*ignore*/
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // The hover highlight and SelectedTariff are separate: only a buy click changes
            // SelectedTariff, and it does so before raising the event so handlers see the new
            // value.
            if (sender is Button button && button.DataContext is JTariff tariff)
            {
                SelectedTariff = tariff;
                RaiseEvent(new RoutedEventArgs(ClickededTariffChangedEvent));
            }
        }
    }
}
