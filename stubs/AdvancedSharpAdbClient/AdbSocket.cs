// Stand-in, not the real library: AdvancedSharpAdbClient is not served by any registry here.
// One TCP connection to the adb server speaking the ADB host protocol (hex-length requests,
// OKAY/FAIL replies), written from the callers and the public protocol. See README, "Stand-ins".
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AdvancedSharpAdbClient.Exceptions;

namespace AdvancedSharpAdbClient
{
    public class AdbSocket : IDisposable
    {
        internal readonly NetworkStream Stream;

        public AdbSocket(EndPoint endPoint)
        {
            var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(endPoint);
            Stream = new NetworkStream(socket, true);
        }

        // Sends a request such as "000Chost:version" and reads OKAY, or FAIL and its message.
        internal void SendRequest(string request)
        {
            var payload = Encoding.UTF8.GetBytes(request);
            Write(Encoding.ASCII.GetBytes(payload.Length.ToString("X4")));
            Write(payload);
            var status = Encoding.ASCII.GetString(Read(4));
            if (status == "FAIL") throw new AdbException(ReadString());
            if (status != "OKAY") throw new AdbException("Unexpected reply from the adb server: " + status);
        }

        // Reads a 4-hex-digit length and that many bytes of text.
        internal string ReadString() => Encoding.UTF8.GetString(Read(Convert.ToInt32(Encoding.ASCII.GetString(Read(4)), 16)));

        internal void Write(byte[] data) => Stream.Write(data, 0, data.Length);

        internal byte[] Read(int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
                if ((n = Stream.Read(buffer, done, count - done)) == 0)
                    throw new AdbException("The adb server closed the connection.");
            return buffer;
        }

        public void Dispose() => Stream.Dispose();
    }
}

namespace AdvancedSharpAdbClient.Exceptions
{
    public class AdbException(string message) : Exception(message);
}
