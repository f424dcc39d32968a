/*
 * Shows one device's details, refreshes its screenshot and storage information on load and then
 * every 15 seconds, and opens cleaning flows from two menu buttons. UpdateDeviceInfoAsync tracks
 * one pending task per kind of refresh, so a kind is started again only after its previous run has
 * finished. Unloading the page disposes it, which stops the timer and makes every later refresh
 * return at once. A button click picks a cleaner from the bound item's Name and navigates to a
 * scanning page that receives the device and the cleaner.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using RalveRio.View.Pages.Garbage;
using RalveRio.Controller.Cleaners;
using RalveRio.Controller.Cleaners.Base;
using RalriNia.Model.ComponentModel;

namespace JalvoVan.View.Pages
{
    public partial class DeviceInfoPage : Page, IDisposable
    {
        private readonly JDevice jDevice;
        private readonly System.Timers.Timer _timer;
        private Task _currentScreenshotTask;
        private Task _currentStorageDeviceInfoTask;
        private bool _disposed;
        private readonly SemaphoreSlim _imageLoadSemaphore = new SemaphoreSlim(1, 1);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceInfoPage(JDevice device)
        {
            // Both tasks start out completed so the IsCompleted checks in the first refresh pass
            // instead of failing on null.
            _currentScreenshotTask = Task.CompletedTask;
            _currentStorageDeviceInfoTask = Task.CompletedTask;
            InitializeComponent();
            jDevice = device;
            DataContext = device;
            // The Name values set here are the keys that btnScaning_Click switches on, so the two
            // must stay in step.
            btnSmartScan.DataContext = new MainMenuItem()
            {
                Name = "SMARTSCAN",
                TitleName = Shared.Services.LocService.GetString("EmptyReposition.Title"),
                Icon = new MenuIcon
                {
                    Name = "Title_Bottom_Logo",
                    Width = 84,
                    Height = 33
                }
            };


            btnAppsCacheClear.DataContext = new MainMenuItem()
            {
                Name = "APPSCACHE",
                TitleName = Shared.Services.LocService.GetString("AppsCacheCleaningPage.Title"),
                Icon = new MenuIcon
                {
                    Name = "Title_ToPc_Logo",
                    Width = 66,
                    Height = 39
                }
            };

            // Each elapsed event runs on a thread-pool thread rather than the UI thread, and
            // AutoReset keeps it firing every 15000 ms until Dispose stops it.
            _timer = new System.Timers.Timer(15000);
            _timer.Elapsed += TimerElapsed;
            _timer.AutoReset = true;
            _timer.Start();


            // Loaded refreshes at once so the first data does not wait 15 seconds for the first
            // tick.
            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;
        }
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            EnableMainMenu();
            // This call is not awaited; errors from either task are logged inside
            // UpdateDeviceInfoAsync.
            UpdateDeviceInfoAsync();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        private void EnableMainMenu()
        {
            // If the hosting window is missing or of another type, the cast fails and the error is
            // swallowed, leaving the loading state unchanged.
            try
            {
                ((MainWindow2)Window.GetWindow(this)).SetLoadingState(true);
            }
            catch (Exception)
            { }
        }
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Disposal is permanent: if this instance is loaded again, _disposed stays true and
            // refreshes return immediately.
            Dispose();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            await UpdateDeviceInfoAsync();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        private async Task UpdateDeviceInfoAsync()
        {
            // Disposal is only checked here, so a refresh already past this point still runs its
            // tasks to the end.
            if (_disposed)
                return;
            // A screenshot still running from an earlier call is not restarted; for example, a
            // screenshot taking 20 s skips the tick at 15 s and is started again by the tick at 30
            // s.
            if (_currentScreenshotTask.IsCompleted)
            {
                try
                {
                    _currentScreenshotTask = jDevice.ScreenshotTask(jDevice);

                    await _currentScreenshotTask;
                }
                catch (Exception ex)
                {
                    Shared.Services.LoggerService.LogError(ex, "Ошибка получения скриншота устройства");
                }
            }
            // The storage step runs only after the screenshot step in the same call has finished
            // or failed, so within one call the two never overlap.
            if (_currentStorageDeviceInfoTask.IsCompleted)
            {
                try
                {
                    _currentStorageDeviceInfoTask = jDevice.GetStorageInfoTask(jDevice);
                    await _currentStorageDeviceInfoTask;
                }
                catch (Exception ex)
                {
                    Shared.Services.LoggerService.LogError(ex, "Ошибка обновления информации устройства");
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Later calls return here, so Dispose can be called repeatedly.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _timer?.Stop();
            _timer?.Dispose();
            _imageLoadSemaphore?.Dispose();
        }
        private void btnExportToPdf_Click(object sender, RoutedEventArgs e)
        {
            new PdfReportGenerator().SaveReportAs(jDevice);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        private void btnScaning_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button &&
                       button.DataContext is MainMenuItem jMenuItem)
                {

                    BaseCleaner cleaner = null;

                    switch (jMenuItem.Name)
                    {
                        case "SMARTSCAN":
                            cleaner = new SmartCleaner(jDevice);
                            break;
                        case "APPSCACHE":
                            cleaner = new AppCacheCleaner(jDevice);

                            break;

                    }

                    // For any other name cleaner stays null and nothing happens.
                    if (cleaner != null)
                    {
                        // NavigationService is null when the page is not hosted in a navigation
                        // container; then no navigation happens and the loading state is left as
                        // it is.
                        var navigationService = NavigationService;
                        if (navigationService != null)
                        {
                            // Начинаем навигацию
                            navigationService.Navigate(new PageScaning(jDevice, cleaner));

                            ((MainWindow2)Window.GetWindow(this)).SetLoadingState(false);
                        }


                    }
                 
                }
            }
            catch (OperationCanceledException)
            {
                // Операция была отменена

            }
            catch (Exception)
            {

            }
        }
    }
}
