// Stand-in, not the real thing: the common base of the test stand-ins for the servers the
// PC cleaner calls (licence, billing, e-mail sign-in, telemetry), which can't be had. Each one
// is an HttpListener on 127.0.0.1 at a free port; replies are JSON.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServers
{
    public abstract class StubServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        protected readonly object Sync = new object();

        /// <summary>"http://127.0.0.1:port/", ending in a slash.</summary>
        public string BaseUrl { get; }

        /// <param name="port">0 picks a free port; a fixed one suits a settings file naming it.</param>
        protected StubServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }
                Serve(ctx);
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            // Duplicate slashes are collapsed, the query and a trailing slash dropped.
            string path = Regex.Replace(req.RawUrl.Split('?')[0], "/+", "/").TrimEnd('/');
            int status;
            object reply;
            try
            {
                string body = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8).ReadToEnd();
                lock (Sync) (status, reply) = Handle(req.HttpMethod, path, req, body);
            }
            catch (Exception e) { (status, reply) = (500, new { message = e.Message }); }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>Answers one request with a status and an object serialised as the JSON body.</summary>
        protected abstract (int status, object reply) Handle(string method, string path, HttpListenerRequest req, string body);

        protected static (int, object) NotFound(string path) => (404, new { message = "No route " + path });

        protected static NameValueCollection Form(string body) => HttpUtility.ParseQueryString(body);

        /// <summary>The JSON object of a body, or null when the body is not one.</summary>
        protected static JObject Json(string body)
        {
            try { return JToken.Parse(body) as JObject; } catch (JsonException) { return null; }
        }

        /// <summary>The token of an "Authorization: Bearer ..." header, or "".</summary>
        protected static string Bearer(HttpListenerRequest req)
        {
            string h = req.Headers["Authorization"] ?? "";
            return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : "";
        }

        public void Dispose() => _listener.Close();
    }
}
