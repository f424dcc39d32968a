// Stand-in, not the real library: AdvancedSharpAdbClient is not served by any registry here.
// The client, server control and file pull over the ADB host and sync protocols, with only
// the members the project calls. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AdvancedSharpAdbClient.Exceptions;
using AdvancedSharpAdbClient.Models;
using AdvancedSharpAdbClient.Receivers;

namespace AdvancedSharpAdbClient
{
    public class AdbClient
    {
        public static int AdbServerPort = 5037;

        public EndPoint EndPoint { get; } = new IPEndPoint(IPAddress.Loopback, AdbServerPort);

        public IEnumerable<DeviceData> GetDevices()
        {
            using var socket = new AdbSocket(EndPoint);
            socket.SendRequest("host:devices");
            return DeviceData.ParseList(socket.ReadString());
        }

        // Runs "shell:<command>" on the device and hands each output line to the receiver.
        // Cancelling closes the connection.
        public Task ExecuteRemoteCommandAsync(string command, DeviceData device, IShellOutputReceiver receiver, CancellationToken cancellationToken) =>
            Task.Run(() =>
            {
                using var socket = new AdbSocket(EndPoint);
                using var registration = cancellationToken.Register(socket.Dispose);
                try
                {
                    socket.SendRequest("host:transport:" + device.Serial);
                    socket.SendRequest("shell:" + command);
                    using var reader = new StreamReader(socket.Stream, Encoding.UTF8);
                    for (string line; (line = reader.ReadLine()) != null;)
                        receiver.AddOutput(line);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }, cancellationToken);

        public Task ExecuteShellCommandAsync(DeviceData device, string command, IShellOutputReceiver receiver, CancellationToken cancellationToken) =>
            ExecuteRemoteCommandAsync(command, device, receiver, cancellationToken);
    }

    public enum StartServerResult { AlreadyRunning, Started, RestartedOutdatedDaemon }

    public class AdbServer
    {
        // Starts the server with the adb program at adbPath when none answers; a running server
        // is kept (the program passes restartServerIfNewer false).
        public async Task<StartServerResult> StartServerAsync(string adbPath, bool restartServerIfNewer, CancellationToken cancellationToken = default)
        {
            try
            {
                using var socket = new AdbSocket(new AdbClient().EndPoint);
                socket.SendRequest("host:version");
                return StartServerResult.AlreadyRunning;
            }
            catch (SocketException) { }
            await Task.Run(() =>
            {
                using var process = Process.Start(new ProcessStartInfo(adbPath, "start-server") { UseShellExecute = false, CreateNoWindow = true });
                process.WaitForExit();
                if (process.ExitCode != 0) throw new AdbException($"\"{adbPath} start-server\" exited with code {process.ExitCode}");
            }, cancellationToken);
            return StartServerResult.Started;
        }

        public void StopServer()
        {
            using var socket = new AdbSocket(new AdbClient().EndPoint);
            socket.SendRequest("host:kill");
        }
    }

    public class SyncService : IDisposable
    {
        private readonly AdbSocket _socket;

        public SyncService(AdbClient client, DeviceData device) : this(client.EndPoint, device) { }

        public SyncService(EndPoint endPoint, DeviceData device)
        {
            _socket = new AdbSocket(endPoint);
            _socket.SendRequest("host:transport:" + device.Serial);
            _socket.SendRequest("sync:");
        }

        // Copies the device file into stream (sync RECV, then DATA chunks until DONE). progress
        // gets the bytes copied so far; isCancelled is read before each chunk.
        public void Pull(string remotePath, Stream stream, IProgress<long> progress = null, in bool isCancelled = false)
        {
            var path = Encoding.UTF8.GetBytes(remotePath);
            _socket.Write(Encoding.ASCII.GetBytes("RECV").Concat(BitConverter.GetBytes(path.Length)).Concat(path).ToArray());
            for (long total = 0; ;)
            {
                if (isCancelled) throw new OperationCanceledException();
                var header = _socket.Read(8);
                var id = Encoding.ASCII.GetString(header, 0, 4);
                if (id == "DONE") return;
                if (id != "DATA" && id != "FAIL") throw new AdbException("Unexpected sync reply: " + id);
                var data = _socket.Read(BitConverter.ToInt32(header, 4));
                if (id == "FAIL") throw new AdbException(Encoding.UTF8.GetString(data));
                stream.Write(data, 0, data.Length);
                progress?.Report(total += data.Length);
            }
        }

        public void Dispose() => _socket.Dispose();
    }
}
