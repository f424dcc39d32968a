/*
 * Holds the details read from one device along with a screenshot, a storage summary and a list of
 * label/value entries. Most string properties are plain fields and raise no PropertyChanged. Only
 * ScreenShot and DeviceInfoStorage notify, so a UI bound to the other properties sees new values
 * only when the whole DeviceInfo object is swapped on the JDevice. The storage getter hides any
 * data that fails DeviceInfoStorage.IsValidData.
 */
using Shared.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace RalveRio.Model;

public class DeviceInfo : INotifyPropertyChanged
{
    private BitmapImage _screenShot;
    private DeviceInfoStorage _deviceInfoStorage;
    private string _model;
    private string _serialNumber;
    private string _manufacturer;
    /// <summary>
    /// Set per instance at construction, so Marketname is non-empty by default. That makes it win
    /// in JDevice.DeviceName until it is replaced.
    /// </summary>
    private string _marketname = LocService.GetString("Device_Unknown" )+ ": ";
    private string _buildNumber;
    private string _imei;
    private string _androidVersion;
    private string _batteryLevel;
    private string _batteryHealth;

    private List<ShowDeviceInfoProperty> _showDeviceInfoProperties;

    public string Model
    {
        get => _model;
        set => _model = value;
    }


    public string SerialNumber
    {
        get => _serialNumber;
        set => _serialNumber = value;
    }

    public string Manufacturer
    {
        get => _manufacturer;
        set => _manufacturer = value;
    }

    public string Marketname
    {
        get => _marketname;
        set => _marketname = value;
    }

    public string BuildNumber
    {
        get => _buildNumber;
        set => _buildNumber = value;
    }

    public string Imei
    {
        get => _imei;
        set => _imei = value;
    }

    public string AndroidVersion
    {
        get => _androidVersion;
        set => _androidVersion = value;
    }

    public string BatteryLevel
    {
        get => _batteryLevel;
        set => _batteryLevel = value;
    }

    public string BatteryHealth
    {
        get => _batteryHealth;
        set => _batteryHealth = value;
    }

    public BitmapImage ScreenShot
    {
        get => _screenShot;
        set => SetField(ref _screenShot, value);
    }


    public List<ShowDeviceInfoProperty> ShowDeviceInfoProperties
    {
        get => _showDeviceInfoProperties;
        set => _showDeviceInfoProperties = value;
    }

    /// <summary>
    /// Returns null both when nothing is stored and when the stored data is invalid (zero Total or
    /// Used, or Used above Total). Callers cannot tell these two cases apart. The setter compares
    /// against the raw field, not this filtered value.
    /// </summary>
    public DeviceInfoStorage? DeviceInfoStorage
    {
        get
        {
            if (_deviceInfoStorage is null || _deviceInfoStorage.IsValidData() == false)
                return null;
            return _deviceInfoStorage;
        }
        set => SetField(ref _deviceInfoStorage, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
