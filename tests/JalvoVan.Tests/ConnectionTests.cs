using AdvancedSharpAdbClient;
using RalveRio.Controller.Connection;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace JalvoVan.Tests
{
    public class ConnectionTests
    {
        // A running adb server on this machine's port 5037 that answers OKAY and an empty device
        // list to every request, and keeps each request it got.
        private static TcpListener ServeAdb(ConcurrentQueue<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, AdbClient.AdbServerPort);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() =>
                    {
                        var stream = client.GetStream();
                        var header = new byte[4];
                        if (stream.Read(header, 0, 4) < 4) return;
                        var request = new byte[Convert.ToInt32(Encoding.ASCII.GetString(header), 16)];
                        for (int done = 0; done < request.Length;) done += stream.Read(request, done, request.Length - done);
                        requests.Enqueue(Encoding.ASCII.GetString(request));
                        stream.Write(Encoding.ASCII.GetBytes("OKAY0000"), 0, 8);
                    });
                }
            });
            return listener;
        }

        [Fact]
        public async Task AdbStartsOnceWhenTheServerAlreadyRuns()
        {
            var adbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb", "adb.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(adbPath));
            File.WriteAllText(adbPath, "");
            var requests = new ConcurrentQueue<string>();
            var listener = ServeAdb(requests);
            try
            {
                Assert.True(await DeviceManager.Instance.InitAdbServerAsync(CancellationToken.None));
                Assert.Equal(["host:version", "host:track-devices", "host:devices"], requests);
            }
            finally
            {
                DeviceManager.Instance.Dispose();
                listener.Stop();
            }
        }
    }
}
