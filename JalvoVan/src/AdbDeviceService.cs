/*
 * Keeps one shared service that starts a local ADB server, watches Android devices as they connect
 * and disconnect, and holds a view model for each device keyed by serial. StartAsync runs its
 * steps in a fixed order: start the server with retries, probe its TCP port, build the device
 * monitor, start it, and load the devices already attached, reporting progress through
 * StatusChanged. Each monitor callback first runs a handler on the monitor's thread and then posts
 * a private event to the synchronization context captured at construction. Removals raise
 * PropertyChanged and DeviceRemoved. Dispose, also run on process exit and domain unload, unhooks
 * the monitor, cancels pending info fetches, stops the server and kills adb processes.
 */
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Services;

public sealed partial class AdbDeviceService : INotifyPropertyChanged, IDisposable

{
    /// <summary>
    /// Lazy with the default thread-safe mode builds the single instance on the first read of
    /// Instance, even if several threads read it at once.
    /// </summary>
    private static readonly Lazy<AdbDeviceService> _instance =
    new Lazy<AdbDeviceService>(() => new AdbDeviceService());

    public static AdbDeviceService Instance => _instance.Value;

    public event PropertyChangedEventHandler PropertyChanged;

    private event EventHandler<DeviceDataEventArgs2> DeviceConnected;
    private event EventHandler<DeviceDataEventArgs2> DeviceDisconnected;
    private event EventHandler<DeviceDataEventArgs2> DeviceChanged;
    public event EventHandler<DeviceEventArgs> DeviceAdded;
    public event EventHandler<DeviceEventArgs> DeviceStateChanged;
    public event EventHandler<DeviceEventArgs> DeviceRemoved;
    public event EventHandler<ProgressEventArgs> StatusChanged;

    private readonly AdbClient _client;
    private AdbServer _adbServer;
    /// <summary>
    /// Keyed by device serial; a concurrent dictionary because monitor callbacks add and remove
    /// entries from a thread other than the one reading Devices.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeviceViewModel> _devices;
    private readonly SynchronizationContext _synchronizationContext;
    private DeviceMonitor _monitor;
    private bool _initialized;
    private bool _disposed;

    /// <summary>
    /// Builds a new snapshot on every read: entries with a null key or value are dropped, the rest
    /// are ordered by ConnectionTime and copied into a dictionary whose keys compare
    /// case-insensitively.
    /// </summary>
    public IReadOnlyDictionary<string, DeviceViewModel> Devices =>
        _devices.Where(kvp => kvp.Key != null && kvp.Value != null)
               .OrderBy(kvp => kvp.Value.ConnectionTime)
               .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Capacity one, so device info fetches run one at a time.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1);
    /// <summary>
    /// adb.exe is expected under TOOLS\ADB next to the application's base directory.
    /// </summary>
    private readonly string _adbPath = Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory,
        "TOOLS", "ADB", "adb.exe"
    );

    private AdbDeviceService()
    {
        // Captured on whichever thread first reads Instance; if that thread has no context this is
        // null and events are raised on the calling thread instead.
        _synchronizationContext = SynchronizationContext.Current;
        _client = new AdbClient();
        _devices = new ConcurrentDictionary<string, DeviceViewModel>();

        // Both hooks call Dispose so the ADB server and adb processes are stopped when the
        // application shuts down.
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
    }

    public async Task<bool> StartAsync()
    {
        // _initialized is set only after every step succeeds, so a call made after a failed start
        // runs all the steps again.
        if (_initialized)
            return await Task.FromResult(true);

        try
        {
            // Progress climbs 0, 30, 50, 70, 90, 100, one value per step; only the first and last
            // reports set isLoading.
            OnStatusChanged(LocService.GetString("Tool.ADBStarted"), 0, true);
            await _initializeAdbServerWithRetry(3, TimeSpan.FromSeconds(1));

            OnStatusChanged(LocService.GetString("Tool.ADBConnecting"), 30);
            // A refused connection faults the returned task, so the awaited probe throws here and
            // startup stops before the monitor is built.
            await _pingAdbSocket();

            OnStatusChanged(LocService.GetString("Tool.ADBAccess"), 50);
            _initializeDeviceMonitor();

            OnStatusChanged(LocService.GetString("Tool.ADBRunning"), 70);
            // Task.Run moves the monitor's Start call off the calling thread.
            await Task.Run(() => _startDeviceMonitoring());

            OnStatusChanged(LocService.GetString("Tool.ADBLoading"), 90);
            _refreshInitialDevices();

            _initialized = true;
            OnStatusChanged(LocService.GetString("Tool.ADBReady"), 100, true);

            return true;
        }
        catch (Exception ex)
        {
            // The exception is rethrown after logging, so callers see the failure and _initialized
            // stays false.
            LoggerService.LogError(ex, "Error initializing DeviceManager");
            throw;
        }
    }

    private async Task _initializeAdbServerWithRetry(int maxRetries, TimeSpan delay)
    {
        _adbServer = new AdbServer();
        // Checked before any attempt, so a missing executable fails at once with no retries or
        // delays.
        if (!File.Exists(_adbPath))
            throw new Exception("ADB executable not found.");

        // Each pass starts the server and then either returns or waits before the next pass. A
        // server that started, was already running or was restarted ends the loop at once.
        for (int currentRetry = 0; currentRetry < maxRetries; currentRetry++)
        {
            try
            {
                var result = await _adbServer.StartServerAsync(_adbPath, false);
                // If every pass returns a result outside these three, the loop ends after
                // maxRetries delays and the method returns without an error.
                if (result is StartServerResult.Started or StartServerResult.AlreadyRunning or StartServerResult.RestartedOutdatedDaemon)
                    return;
                await Task.Delay(delay);
            }
            catch (Exception ex)
            {
                // With maxRetries 3, exceptions on passes 0 and 1 are each followed by a delay,
                // and an exception on pass 2 is wrapped and thrown.
                if (currentRetry == maxRetries - 1)
                    throw new Exception(string.Format("Failed to start the ADB server after {0} attempts.", maxRetries), ex);
                await Task.Delay(delay);
            }
        }
    }

    private Task _pingAdbSocket()
    {
        // A plain IPv4 TCP socket to the loopback address, used only to check that the server's
        // port accepts a connection.
        var adbSocket = new System.Net.Sockets.Socket(
            System.Net.Sockets.AddressFamily.InterNetwork,
            System.Net.Sockets.SocketType.Stream,
            System.Net.Sockets.ProtocolType.Tcp
        );

        try
        {
            // FromAsync turns the Begin/End pair into a task; EndConnect throws on a refused
            // connection, which faults the task, and the finally closes the socket whether it
            // connected or not.
            return Task.Factory.FromAsync<bool>(
                adbSocket.BeginConnect("127.0.0.1", AdbClient.AdbServerPort, null, null),
                (result) =>
                {
                    try
                    {
                        adbSocket.EndConnect(result);
                        return true;
                    }
                    finally
                    {
                        adbSocket.Close();
                    }
                });
        }
        catch (Exception ex)
        {
            // This catch only sees errors thrown synchronously by BeginConnect; a failed
            // connection arrives later as a faulted task.
            adbSocket.Close();
            throw new Exception("Failed to connect to the ADB daemon", ex);
        }
    }

    private void _initializeDeviceMonitor()
    {
        try
        {
            // A second call keeps the existing monitor, so the handlers are not attached twice.
            if (_monitor != null)
                return;

            // The monitor talks to the server over its own socket at the client's endpoint.
            _monitor = new DeviceMonitor(
                new AdbSocket(_client.EndPoint)
            );

            _monitor.DeviceConnected += _onDeviceConnected;
            _monitor.DeviceDisconnected += _onDeviceDisconnected;
            _monitor.DeviceChanged += _onDeviceChanged;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to initialize DeviceMonitor", ex);
        }
    }

    private void _refreshInitialDevices()
    {
        try
        {
            var devices = _client.GetDevices();
            foreach (var deviceData in devices)
            {
                AddDeviceWithInfo(deviceData);
            }
        }
        catch (Exception ex)
        {
            throw new Exception("Failed to refresh initial devices", ex);
        }
    }

    private void _onDeviceChanged(object sender, DeviceDataEventArgs e)
    {
        // The three wrappers differ only in the action run and the event raised afterwards; change
        // and connect both pass the device to AddDeviceWithInfo.
        _invokeOnSynchronizationContext(e.Device, DeviceChanged, new Action<DeviceData>(_onDeviceChanged));
    }

    private void _onDeviceDisconnected(object sender, DeviceDataEventArgs e)
    {
        _invokeOnSynchronizationContext(e.Device, DeviceDisconnected, new Action<DeviceData>(_deviceDisconnected));
    }

    private void _onDeviceConnected(object sender, DeviceDataEventArgs e)
    {
        _invokeOnSynchronizationContext(e.Device, DeviceConnected, new Action<DeviceData>(_onDeviceConnected));
    }

    private void _startDeviceMonitoring()
    {
        _monitor.Start();
    }

    /// <summary>
    /// The action runs synchronously on the caller's thread and only the event is posted; errors
    /// thrown by the action or by an inline handler are logged, while errors from a posted handler
    /// are not caught here.
    /// </summary>
    private void _invokeOnSynchronizationContext(DeviceData deviceData, EventHandler<DeviceDataEventArgs2> handler, Action<DeviceData> action)
    {
        try
        {
            action(deviceData);
            var args = new DeviceDataEventArgs2(deviceData);
            if (_synchronizationContext != null)
            {
                _synchronizationContext.Post(_ => handler?.Invoke(this, args), null);
            }
            else
            {
                handler?.Invoke(this, args);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Error handling device event");
        }
    }

    private void OnStatusChanged(string status, int progress, bool isLoading = false)
    {
        StatusChanged?.Invoke(this, new ProgressEventArgs(status, progress, isLoading));
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void OnDeviceInfoFetchCompleted(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(Devices));
    }

    private void _onDeviceConnected(DeviceData deviceData)
    {
        AddDeviceWithInfo(deviceData);
    }

    private void _deviceDisconnected(DeviceData deviceData)
    {
        _removeDevice(deviceData.Serial);
    }

    private void _onDeviceChanged(DeviceData deviceData)
    {
        AddDeviceWithInfo(deviceData);
    }


    /// <summary>
    /// Posts only when called from a thread other than the captured context; on the UI thread, or
    /// with no context, the handler runs inline.
    /// </summary>
    private void UpdateEvent(DeviceEventArgs args, EventHandler<DeviceEventArgs> eventHandler)
    {
        try
        {
            if (eventHandler == null)
                return;

            // Invoke event on the SynchronizationContext (UI thread) when called from another thread
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(_ => eventHandler(this, args), null);
            }
            else
            {
                eventHandler(this, args);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, $"Error handling device event");
        }
    }

    private async Task FetchDeviceInfoAsync(DeviceViewModel deviceInfo)
    {
        // Awaited before the try, so the release in finally only runs once the lock is actually
        // held.
        await _refreshLock.WaitAsync();
        // Each fetch uses a new AdbClient rather than the shared _client.
        var adbClient = new AdbClient();
        try
        {
            var provider = new DeviceInfoProvider(adbClient);
            // When a fetch completes, PropertyChanged is raised for Devices, so views reread the
            // snapshot.
            deviceInfo.FetchCompleted += OnDeviceInfoFetchCompleted;
            await provider.LoadDeviceInfoAsync(deviceInfo);
        }
        catch (OperationCanceledException)
        {
            // Cancellation, such as from _removeDevice when a device disconnects, is logged as
            // information rather than as an error.
            LoggerService.LogInfo("Model fetch canceled for device: " + deviceInfo?.DeviceData.Serial);
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Error fetching device model for device: " + deviceInfo?.DeviceData.Serial);
            OnPropertyChanged("Error fetching model.");
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private void _removeDevice(string serialNumber)
    {
        try
        {
            // TryRemove is atomic, so a serial that is unknown or already removed does nothing,
            // and duplicate disconnects raise DeviceRemoved only once.
            if (_devices.TryRemove(serialNumber, out var existingDevice))
            {
                // Cancels any info fetch still running for the removed device.
                existingDevice.InfoFetchCancellation?.Cancel();
                OnPropertyChanged(nameof(Devices));
                UpdateEvent(new DeviceEventArgs(existingDevice), DeviceRemoved);
            }
        }
        catch (Exception ex)
        {
            LoggerService.LogError(ex, "Error removing device: " + serialNumber);
        }
    }

    public void Dispose()
    {
        // Process exit and domain unload both call Dispose, so a second call returns here.
        if (_disposed) return;

        try
        {
            // Stop device monitoring
            if (_monitor != null)
            {
                // Handlers are detached before the monitor is disposed so no callback reaches the
                // service during teardown.
                _monitor.DeviceConnected -= _onDeviceConnected;
                _monitor.DeviceDisconnected -= _onDeviceDisconnected;
                _monitor.DeviceChanged -= _onDeviceChanged;
                _monitor.Dispose();
                _monitor = null;
            }

            // Dispose all device info instances
            foreach (var device in _devices.Values)
            {
                try
                {
                    // Each device's token source is cancelled and then disposed; a failure for one
                    // device is ignored, so the others are still handled.
                    if (device.InfoFetchCancellation != null)
                    {
                        device.InfoFetchCancellation.Cancel();
                        device.InfoFetchCancellation.Dispose();
                    }
                }
                catch (Exception)
                {
                    // Ignore disposal errors
                }
            }

            // Dispose the semaphore
            try
            {
                if (_refreshLock != null)
                {
                    _refreshLock.Dispose();
                }
            }
            catch (Exception)
            {
                // Ignore disposal errors
            }

            // Stop ADB server
            KillServer();

            // Clear devices
            _devices.Clear();
        }
        finally
        {
            // Set in finally, so Dispose is marked done even if a step above threw.
            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }

    private void OnProcessExit(object sender, EventArgs e)
    {
        Dispose();
    }

    private void OnDomainUnload(object sender, EventArgs e)
    {
        Dispose();
    }

    #region ADB Server Management

    /// <summary>
    /// Two stages, each swallowing its own errors: stop the server through AdbServer if one was
    /// created, then kill every process named adb, including ones this service did not start.
    /// </summary>
    public void KillServer()
    {
        try
        {
            _adbServer?.StopServer();
        }
        catch { }

        try
        {
            foreach (Process process in Process.GetProcessesByName("adb"))
                process.Kill();
        }
        catch { }
    }

    #endregion
}
