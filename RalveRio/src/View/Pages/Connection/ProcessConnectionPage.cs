/*
 * Shows a waiting screen while a device's information is fetched, then moves the host frame to
 * DeviceInfoPage once that fetch finishes. The device is the page's binding source. The fetch task
 * and its cancellation source are read from the device, not started here, so whoever creates the
 * page must already have begun InfoFetchTask.
 */
using RalveRio.Controller.Cleaners.Base;
using RalveRio.Model.Garbage;
using RalveRio.Services;
using JalvoVan.View.Pages;
using Shared.Services;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RalveRio.View.Pages.Connection
{
    /// <summary>
    /// Логика взаимодействия для ProcessConnectionPage.xaml
    /// </summary>
    public partial class ProcessConnectionPage : Page
    {
        private readonly JDevice _device;
        private readonly Frame _hostFrame;

        public ProcessConnectionPage(JDevice device, Frame hostFrame)
        {
            InitializeComponent();
            _device = device;
            _hostFrame = hostFrame;
            DataContext = _device; // Привязываем весь объект устройства

            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;
        }

        async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // If the fetch finished before the page loaded, navigation happens at once without
            // awaiting.
            if (_device.InfoFetchTask.IsCompleted)
            {
                _hostFrame.NavigationService.Navigate(new DeviceInfoPage(_device));
                return;
            }

            try
            {
                // Continuing on the UI thread lets the following Navigate call use the frame.
                await _device.InfoFetchTask.ConfigureAwait(true); // Сохраняем контекст синхронизации

                if (_device.InfoFetchTask.IsCompleted &&
                    !_device.InfoFetchCancellation.IsCancellationRequested)
                {
                    _hostFrame.NavigationService.Navigate(new DeviceInfoPage(_device));
                }
            }
            catch (Exception ex)
            {
                // The handler is async void, so a faulted fetch must be caught here, and the page
                // then stays where it is.
                LoggerService.LogError(ex, "Ошибка в ProcessConnectionPage при ожидании задачи инициализации устройства");
            }
        }

        void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Отключаем обработчики событий
            try
            {
                // Once unloaded, the page ignores later Loaded events, so navigating back to this
                // same instance does not run the wait again.
                Loaded -= OnPageLoaded;
                Unloaded -= OnPageUnloaded;
            }
            catch { /* Подавление ошибок */ }
        }
    }
}
