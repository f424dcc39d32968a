// Stand-in, not the real thing: the licence server that KeyLicense calls
// (GET subscription/info, POST lic/add-computer). It holds no keys, so it answers every key
// as a licence server answers a key it doesn't know: 404 with a message. Nothing makes it accept.
using System.Net;
using System.Text.RegularExpressions;

namespace StubServers
{
    public class LicenseServerStub : StubServer
    {
        public LicenseServerStub(int port = 0) : base(port) { }

        /// <summary>Number of requests it has refused.</summary>
        public int Refused { get; private set; }

        protected override (int status, object reply) Handle(string method, string path, HttpListenerRequest req, string body)
        {
            // Any prefix before the route is accepted, so LicenseApiURL may be BaseUrl or BaseUrl + "api/".
            if (method == "GET" && path.EndsWith("/subscription/info"))
            {
                if (string.IsNullOrEmpty(req.QueryString["license"]) || !Regex.IsMatch(req.QueryString["code"] ?? "", "^[0-9a-fA-F]{32}$"))
                    return (400, new { message = "license and code (MD5) are required" });
                return Refuse();
            }
            if (method == "POST" && path.EndsWith("/lic/add-computer"))
            {
                var form = Form(body);
                if (string.IsNullOrEmpty(form["lic"]) || string.IsNullOrEmpty(form["comp_id"]) || string.IsNullOrEmpty(form["token"]))
                    return (400, new { message = "lic, comp_id and token are required" });
                return Refuse();
            }
            return NotFound(path);
        }

        private (int, object) Refuse()
        {
            Refused++;
            return (404, new { message = "License not found" });
        }
    }
}
