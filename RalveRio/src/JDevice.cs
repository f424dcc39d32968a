/*
 * Wraps one ADB-connected device for data binding by holding its connection data, its fetched
 * DeviceInfo, its connection state and the progress of an info fetch. Property setters go through
 * SetField, which raises PropertyChanged only when the value actually changes. Replacing
 * DeviceData or DeviceInfo also raises a change for DeviceName, because that name is derived from
 * both. Fetch code reports stages through OnProgressChanged and signals completion through
 * OnDeviceInfoReceived. CreateFetchTask builds the fetch task but does not start it.
 */
using AdvancedSharpAdbClient;
using AdvancedSharpAdbClient.Models;
using RalveRio.Model;
using RalveRio.Model.Helper;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public class JDevice : INotifyPropertyChanged
{
    private DeviceData _deviceData;
    private DeviceInfo _deviceInfo;
    private int _infoFetchProgress;
    private string _infoFetchCurrentStage;
    private DeviceState _connectionStatus;
    private DateTime _connectionTime;
    private AdbClient _adbClient;
    public Func<JDevice, Task> ScreenshotTask;
    public Func<JDevice, Task> GetStorageInfoTask;
    private Task _infoFetchTask;
    private CancellationTokenSource _infoFetchCancellation;
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<ProgressEventArgs> ProgressChanged;
    public event EventHandler DeviceInfoReceived;
    public event EventHandler<string> ErrorOccurred;
    /// <summary>
    /// Starts with an empty DeviceInfo so that DeviceName and bindings never see a null info object
    /// on a fresh instance.
    /// </summary>
    public JDevice()
    {
        DeviceInfo = new DeviceInfo();
    }
    public DeviceData DeviceData
    {
        get => _deviceData;
        set { if (SetField(ref _deviceData, value)) OnPropertyChanged(nameof(DeviceName)); }
    }

    public DeviceInfo DeviceInfo
    {
        get => _deviceInfo;
        set { if (SetField(ref _deviceInfo, value)) OnPropertyChanged(nameof(DeviceName)); }
    }

    public int InfoFetchProgress
    {
        get => _infoFetchProgress;
        set => SetField(ref _infoFetchProgress, value);
    }
    public string InfoFetchCurrentStage
    {
        get => _infoFetchCurrentStage;
        set => SetField(ref _infoFetchCurrentStage, value);
    }
    public DeviceState ConnectionStatus
    {
        get => _connectionStatus;
        set => SetField(ref _connectionStatus, value);
    }
    public DateTime ConnectionTime
    {
        get => _connectionTime;
        set => SetField(ref _connectionTime, value);
    }

    /// <summary>
    /// Picks the first non-empty value in this order: market name, model, serial, then the
    /// localized unknown label. A fresh DeviceInfo already has a non-empty Marketname (the unknown
    /// label plus ": "), so Model is reached only after Marketname has been set to null or empty.
    /// </summary>
    public string DeviceName
    {
        get
        {
            try
            {
                if (!string.IsNullOrEmpty(DeviceInfo?.Marketname))
                    return DeviceInfo.Marketname;

                if (!string.IsNullOrEmpty(DeviceInfo?.Model))
                    return DeviceInfo.Model;

                if (!string.IsNullOrEmpty(DeviceData.Serial))
                    return DeviceData.Serial;

                return LocService.GetString("Device_Unknown");
            }
            catch (Exception ex)
            {
                LoggerService.LogError(ex, "Fehler beim Abrufen des Gerätenamens");
                return LocService.GetString("Device_Unknown");
            }
        }
    }
    /// <summary>
    /// Unlike the notifying properties above, AdbClient, InfoFetchTask and InfoFetchCancellation
    /// raise no PropertyChanged.
    /// </summary>
    public AdbClient AdbClient
    {
        get => _adbClient;
        set => _adbClient = value;
    }

    public Task InfoFetchTask
    {
        get => _infoFetchTask;
        private set => _infoFetchTask = value;
    }

    public CancellationTokenSource InfoFetchCancellation
    {
        get => _infoFetchCancellation;
        private set => _infoFetchCancellation = value;
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Uses EqualityComparer&lt;T&gt;.Default. For reference types without their own Equals, only a
    /// different instance counts as a change, so editing fields inside the current DeviceInfo
    /// raises nothing here.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Setting the stage and percentage first means bound properties are already current when
    /// ProgressChanged handlers run. IsCompleted is true for 100 or above, so 100 completes and 99
    /// does not.
    /// </summary>
    public void OnProgressChanged(string message, int percentage)
    {
        InfoFetchCurrentStage = message;
        InfoFetchProgress = percentage;
        ProgressChanged?.Invoke(this, new ProgressEventArgs(message, percentage, percentage >= 100));
    }
    public void OnDeviceInfoReceived()
    {
        DeviceInfoReceived?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns a cold task that the caller must Start. The token is checked only by the Task
    /// constructor, so it can stop the task from starting but is never passed to asyncFunc.
    /// Blocking on GetResult makes exceptions from asyncFunc fault this task. Each call replaces
    /// the stored source and task.
    /// </summary>
    public Task CreateFetchTask(Func<Task> asyncFunc)
    {
        InfoFetchCancellation = new CancellationTokenSource();
        InfoFetchTask = new Task(() => asyncFunc().GetAwaiter().GetResult(), InfoFetchCancellation.Token, TaskCreationOptions.LongRunning);
        return InfoFetchTask;
    }
}
