using System;


namespace RalveRio.Controller.Connection;

/// <summary>
/// Provides information about changes of the list of connected devices.
/// </summary>
public class JDeviceEventArgs : EventArgs
{
    /// <summary>
    /// Readonly, so the device passed at construction stays fixed for every handler.
    /// </summary>
    private readonly JDevice _jDevice;

    /// <summary>
    /// Gets the device which has changed.
    /// </summary>
    public JDevice JDevice => _jDevice;

    public JDeviceEventArgs(JDevice device)
    {
        _jDevice = device;
    }
}
