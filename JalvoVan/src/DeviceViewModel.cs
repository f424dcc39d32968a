/*
 * Holds the state of one connected device for data binding: its ADB device data, fetched details,
 * fetch progress and stage, and connection status and time. Every setter goes through SetField,
 * which raises PropertyChanged only when the value really changes. DeviceName is derived from
 * DeviceInfo and DeviceData, so setting either also notifies DeviceName. Collection code reports
 * through ReportProgress and RaiseFetchCompleted, which raise StageChanged and FetchCompleted for
 * listeners. StartInfoFetch builds an unstarted task that the caller must start itself.
 */
using AdvancedSharpAdbClient.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Enhanced device data model with comprehensive information
/// </summary>
public class DeviceViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private AdvancedSharpAdbClient.Models.DeviceData _deviceData;
    private DeviceDetails _deviceInfo;
    private int _infoFetchProgress;
    private string _infoFetchCurrentStage;
    private AdvancedSharpAdbClient.Models.DeviceState _connectionStatus;
    private System.DateTime _connectionTime;


    // Store the AdbClient for this device
    private AdvancedSharpAdbClient.AdbClient _adbClient;

    /// <summary>
    /// Public delegate fields rather than events, so assigning one replaces any earlier handler
    /// instead of adding to it.
    /// </summary>
    public System.Func<DeviceViewModel, System.Threading.Tasks.Task> ConnectCallback;

    public System.Func<DeviceViewModel, System.Threading.Tasks.Task> DisconnectCallback;

    // Task tracking for information collection
    private System.Threading.Tasks.Task _infoFetchTask;
    private System.Threading.CancellationTokenSource _infoFetchCancellation;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public event System.EventHandler<ProgressEventArgs> StageChanged;
    public event System.EventHandler FetchCompleted;
    public event System.EventHandler<string> MessageRaised;

    public DeviceViewModel()
    {
        // Starts with an empty details object so DeviceName can read it before any fetch fills it
        // in.
        DeviceInfo = new DeviceDetails();
    }

    public AdvancedSharpAdbClient.Models.DeviceData DeviceData
    {
        get => _deviceData;
        // A changed DeviceData can change DeviceName, so bindings on the name are told too; an
        // equal value raises nothing.
        set { if (SetField(ref _deviceData, value)) OnPropertyChanged(nameof(DeviceName)); }
    }

    public DeviceDetails DeviceInfo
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

    public AdvancedSharpAdbClient.Models.DeviceState ConnectionStatus
    {
        get => _connectionStatus;
        set => SetField(ref _connectionStatus, value);
    }

    public System.DateTime ConnectionTime
    {
        get => _connectionTime;
        set => SetField(ref _connectionTime, value);
    }

    public string DeviceName
    {
        get
        {
            try
            {
                // Falls back in order: Marketname, then Model, then Serial, then a localized
                // unknown text; with Marketname empty and Model "X" the name is "X".
                if (!string.IsNullOrEmpty(DeviceInfo?.Marketname))
                    return DeviceInfo.Marketname;
                if (!string.IsNullOrEmpty(DeviceInfo?.Model))
                    return DeviceInfo.Model;
                if (!string.IsNullOrEmpty(DeviceData.Serial))
                    return DeviceData.Serial;
                return Shared.Services.LocService.GetString(CybeDor._Strings.Unknown_Device);

            }
            catch (Exception ex)
            {
                // Any exception is logged and a localized error text is returned, so a getter used
                // by a binding does not throw.
                Shared.Services.LoggerService.LogError(ex, "Error getting device name");
                return Shared.Services.LocService.GetString(CybeDor._Strings.SomethingWentWrong);
            }
        }
    }

    /// <summary>
    /// AdbClient instance stored in the model for reuse
    /// </summary>
    public AdvancedSharpAdbClient.AdbClient AdbClient
    {
        get => _adbClient;
        set => _adbClient = value;
    }

    /// <summary>
    /// Task tracking the current information collection process
    /// </summary>
    public System.Threading.Tasks.Task InfoFetchTask
    {
        get => _infoFetchTask;
        private set => _infoFetchTask = value;
    }

    /// <summary>
    /// Cancellation token source for the information collection process
    /// </summary>
    public System.Threading.CancellationTokenSource InfoFetchCancellation
    {
        get => _infoFetchCancellation;
        private set => _infoFetchCancellation = value;
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Compares with the type's default equality and returns false without notifying when equal;
    /// CallerMemberName fills in the calling property's name.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    public void ReportProgress(string stage, int progress)
    {
        // Each property raises its own PropertyChanged if changed, but StageChanged is raised on
        // every call, even with the same stage and progress.
        InfoFetchCurrentStage = stage;
        InfoFetchProgress = progress;
        StageChanged?.Invoke(this, new ProgressEventArgs(stage, progress, false));
    }
    public void RaiseFetchCompleted()
    {
        FetchCompleted?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Creates information collection task for this device
    /// </summary>
    public System.Threading.Tasks.Task StartInfoFetch(System.Func<System.Threading.Tasks.Task> collectionFunction)
    {
        // Create a new cancellation source
        InfoFetchCancellation = new System.Threading.CancellationTokenSource();

        // Create new task
        InfoFetchTask = new System.Threading.Tasks.Task(() => collectionFunction().GetAwaiter().GetResult(), InfoFetchCancellation.Token, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        // The task blocks on the async function with GetResult on a LongRunning thread, and any
        // exception from it faults the task. The token is not passed to the function, so
        // cancelling only stops a task that has not started yet.
        return InfoFetchTask; // Don't auto-start, let the caller start it
    }

}
