// Stand-in, not the real library: AdvancedSharpAdbClient is not served by any registry here.
// Follows the adb server's device list with host:track-devices and raises an event for each
// device that appears, disappears or changes state. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Threading;
using AdvancedSharpAdbClient.Models;

namespace AdvancedSharpAdbClient;

public class DeviceMonitor(AdbSocket socket) : IDisposable
{
    private Dictionary<string, DeviceData> _devices = new();

    public event EventHandler<DeviceDataEventArgs> DeviceConnected;
    public event EventHandler<DeviceDataEventArgs> DeviceDisconnected;
    public event EventHandler<DeviceDataEventArgs> DeviceChanged;

    // Handles the first list before returning, then the later ones on a background thread.
    public void Start()
    {
        socket.SendRequest("host:track-devices");
        Update(socket.ReadString());
        new Thread(() =>
        {
            try { while (true) Update(socket.ReadString()); }
            catch (Exception) { } // the connection was closed by Dispose or by the server
        }) { IsBackground = true }.Start();
    }

    private void Update(string list)
    {
        var current = new Dictionary<string, DeviceData>();
        foreach (var device in DeviceData.ParseList(list)) current[device.Serial] = device;
        foreach (var device in current.Values)
            if (!_devices.TryGetValue(device.Serial, out var old)) DeviceConnected?.Invoke(this, new DeviceDataEventArgs(device));
            else if (old.State != device.State) DeviceChanged?.Invoke(this, new DeviceDataEventArgs(device));
        foreach (var device in _devices.Values)
            if (!current.ContainsKey(device.Serial)) DeviceDisconnected?.Invoke(this, new DeviceDataEventArgs(device));
        _devices = current;
    }

    public void Dispose() => socket.Dispose();
}
