// Stand-in, not the real library: AdvancedSharpAdbClient is not served by any registry here.
// The device record, its states, the event data and the shell output receiver the project
// uses. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AdvancedSharpAdbClient.Models
{
    public enum DeviceState { Unknown, Online, Offline, BootLoader, Host, Recovery, Sideload, Unauthorized, Authorizing, Connecting, NoPermissions }

    public class DeviceData
    {
        public string Serial { get; set; }
        public DeviceState State { get; set; }

        // Reads the "serial<TAB>state" lines of host:devices and host:track-devices.
        internal static List<DeviceData> ParseList(string list) =>
            list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim().Split('\t'))
                .Where(parts => parts.Length >= 2)
                .Select(parts => new DeviceData { Serial = parts[0], State = ParseState(parts[1]) })
                .ToList();

        private static DeviceState ParseState(string state) =>
            state == "device" ? DeviceState.Online
            : state.StartsWith("no permissions") ? DeviceState.NoPermissions
            : Enum.TryParse(state, true, out DeviceState parsed) ? parsed : DeviceState.Unknown;
    }

    public class DeviceDataEventArgs(DeviceData device) : EventArgs
    {
        public DeviceData Device { get; } = device;
    }
}

namespace AdvancedSharpAdbClient.Receivers
{
    public interface IShellOutputReceiver
    {
        void AddOutput(string line);
    }

    // Collects the output lines; ToString returns them, one per line.
    public class ConsoleOutputReceiver : IShellOutputReceiver
    {
        private readonly StringBuilder _output = new();

        public void AddOutput(string line) { lock (_output) _output.AppendLine(line); }

        public override string ToString() { lock (_output) return _output.ToString(); }
    }
}

namespace AdvancedSharpAdbClient.DeviceCommands
{
    // Nothing here is called: the type exists so the namespace BaseCleaner imports exists.
    internal static class DeviceCommandsNamespace { }
}
