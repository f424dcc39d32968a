using System;
using AdvancedSharpAdbClient.Models;

namespace RalveRio.Controller.Connection;

/// <summary>
/// Provides information about changes of the list of connected devices.
/// </summary>
public class DeviceEventArgs : EventArgs
{
    /// <summary>
    /// Set once in the constructor and never reassigned, so every handler of one event reads the
    /// same device.
    /// </summary>
    private readonly DeviceData _device;

    /// <summary>
    /// Gets the device which has changed.
    /// </summary>
    public DeviceData Device => _device;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceEventArgs"/> class.
    /// </summary>
    /// <param name="device">
    /// The device which has changed.
    /// </param>
    public DeviceEventArgs(DeviceData device)
    {
        _device = device;
    }
}
