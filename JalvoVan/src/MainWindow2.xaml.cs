using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using CybeDor;
using RalveRio.Controller.Connection;

public partial class MainWindow2 : System.Windows.Window
{
    private readonly DeviceManager _deviceManager;
    private bool _hasInitialized = false;

    public MainWindow2()
    {
        InitializeComponent();
        // The shared device service is also the DataContext, so the list binds to its
        // Devices.Values.
        _deviceManager = DeviceManager.Instance;
        this.DataContext = _deviceManager;

        this.Loaded += MainWindow_Loaded;

        // Subscribe to events for auto-navigation
        _deviceManager.DeviceAdded += DeviceManager_DeviceConnected;
        _deviceManager.DeviceRemoved += DeviceManager_DeviceDisconnected;
        _deviceManager.PropertyChanged += DeviceManager_PropertyChanged;

        // Subscribe to device selection changes
        DeviceList.SelectionChanged += DevicesListBox_SelectionChanged;

        // Initialize device navigation if devices already exist
        InitializeDeviceNavigation();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Set the header bar and background color
        new WindowsHelper().SetWinHeaderColor(this, 0x151515);
        RootGrid.Background = new System.Windows.Media.LinearGradientBrush(
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#151515"),
            (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#212B24"),
            new System.Windows.Point(0,1.5),
            new System.Windows.Point(2, 0));
    }

    /// <summary>
    /// Initialize device navigation based on current devices
    /// </summary>
    private void InitializeDeviceNavigation()
    {
        if (_deviceManager.Devices.Count == 0)
        {
            // No devices - show wait connection page
            NavigateToWaitConnectionPage();
        }
        else
        {
            // Devices exist - select first device
            DeviceList.SelectedIndex = 0;
            // A true flag stops DeviceAdded from auto-navigating again. It goes back to false only
            // when the device count drops to zero.
            _hasInitialized = true;
        }
    }

    private void DeviceManager_DeviceConnected(object sender, JDeviceEventArgs e)
    {
        this.Dispatcher.Invoke(() =>
        {
            // Auto-navigate to newly connected device
            if (!_hasInitialized)
            {
                // Auto-navigation fires only when the new device is the first one present; later
                // additions leave the current page alone.
                if (_deviceManager.Devices.Count == 1) // Only if this is the first device
                {
                    NavigateToSpecificDevice(e.JDevice);
                    _hasInitialized = true;
                }
            }
        });
    }

    private void DeviceManager_DeviceDisconnected(object sender, JDeviceEventArgs e)
    {
        this.Dispatcher.Invoke(() =>
        {
            // Check if any devices remain
            if (_deviceManager.Devices.Count == 0)
            {
                NavigateToWaitConnectionPage();
                _hasInitialized = false;
                return;
            }

            // Select the first remaining device if nothing or the removed device was selected
            var selectedItem = DeviceList.SelectedItem;
            // Reselection happens only when nothing is selected or the removed device was the
            // selected one. The first entry in Devices is then matched to the list item by serial.
            // If no item matches, the selection stays unchanged.
            if (selectedItem == null || (selectedItem is JDevice selectedDevice && selectedDevice.Equals(e.JDevice)))
            {
                var firstDevice = _deviceManager.Devices.FirstOrDefault();
                if (firstDevice.Value != null)
                {
                    foreach (var item in DeviceList.Items)
                    {
                        if (item is JDevice device && device.DeviceData.Serial == firstDevice.Key)
                        {
                            DeviceList.SelectedItem = item;
                            return;
                        }
                    }
                }
            }
        });
    }

    private void DeviceManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // This duplicates the empty check in DeviceRemoved for the case where the whole Devices
        // property is replaced.
        if (e.PropertyName == nameof(_deviceManager.Devices))
        {
            this.Dispatcher.Invoke(() =>
            {
                // Show the wait page when no devices remain
                if (_deviceManager.Devices.Count == 0)
                {
                    NavigateToWaitConnectionPage();
                }
            });
        }
    }

    /// <summary>
    /// Handle selection change in device list
    /// </summary>
    private void DevicesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Handle devices list selection changes
        if (DeviceList.SelectedItem is JDevice selectedDevice)
        {
            // Changing SelectedItem in code also comes through here, so NavigateToSpecificDevice
            // can navigate twice.
            NavigateToDevice(selectedDevice);
        }
    }

    /// <summary>
    /// Handle navigation to specific device based on its connection state
    /// </summary>
    private void NavigateToDevice(JDevice device)
    {
        // Check if info fetch is still running
        if (device.InfoFetchTask.IsCompleted)
        {
            // Info fetch completed - show device info page
            PageFrame.Navigate(new JalvoVan.View.Pages.DeviceInfoPage(device));
        }
        else
        {
            // Info fetch still running - show process connection page
            PageFrame.Navigate(new RalveRio.View.Pages.Connection.ProcessConnectionPage(device, PageFrame));
        }
    }

    /// <summary>
    /// Navigate to specific device and select it in the list (called when a device is added)
    /// </summary>
    private void NavigateToSpecificDevice(JDevice device)
    {
        // Navigate to process connection page
        PageFrame.Navigate(new RalveRio.View.Pages.Connection.ProcessConnectionPage(device, PageFrame));

        // Also select device in the list
        DeviceList.SelectedItem = device;
    }

    /// <summary>
    /// Navigate to wait connection page
    /// </summary>
    private void NavigateToWaitConnectionPage()
    {
        PageFrame.Navigate(new RalveRio.View.Pages.Connection.WaitConnectionPage());
    }

    /// <summary>
    /// Handle frame navigation events to clean up back entries
    /// </summary>
    private void CleanerScreenFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        // Clear back navigation entries to prevent going back
        if (PageFrame.CanGoBack)
        {
            // Only one back entry is removed per navigation. Since this runs after every
            // navigation, the journal stays empty.
            PageFrame.RemoveBackEntry();
        }
    }

    /// <summary>
    /// Toggle the loading overlay and the device list
    /// </summary>
    /// <param name="isActive">True to hide the overlay and enable the device list, false to show the overlay and disable the list</param>
    public void SetLoadingState(bool isActive)
    {
        // The meaning is inverted: true hides the overlay and enables the list.
        LoadingOverlay.Visibility = isActive ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        DeviceList.IsEnabled = isActive;
    }

    /// <summary>
    /// Unsubscribing matters because the device service is a singleton that outlives this window
    /// and would otherwise keep it alive.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        // Unsubscribe from events
        _deviceManager.DeviceAdded -= DeviceManager_DeviceConnected;
        _deviceManager.DeviceRemoved -= DeviceManager_DeviceDisconnected;
        _deviceManager.PropertyChanged -= DeviceManager_PropertyChanged;
        DeviceList.SelectionChanged -= DevicesListBox_SelectionChanged;

        base.OnClosed(e);
    }
}
