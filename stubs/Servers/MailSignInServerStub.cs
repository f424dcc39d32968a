// Stand-in, not the real thing: the e-mail sign-in server that AuthSelfMail calls (POST .../sendmail,
// POST .../login). It issues a six-digit code per e-mail (a real server would mail it; a test reads it
// with LastCodeFor), accepts only that code once, and then returns the user's id and a token.
using System;
using System.Collections.Generic;
using System.Net;

namespace StubServers
{
    public class MailSignInServerStub : StubServer
    {
        public MailSignInServerStub(int port = 0) : base(port) { }

        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Random _random = new Random();

        /// <summary>The last code issued for this e-mail and not yet used, or null.</summary>
        public string LastCodeFor(string email)
        {
            lock (Sync) return _codes.TryGetValue(email, out var code) ? code : null;
        }

        protected override (int status, object reply) Handle(string method, string path, HttpListenerRequest req, string body)
        {
            var json = Json(body);
            string email = (string)json?["email"] ?? "";
            if (method == "POST" && path.EndsWith("/sendmail"))
            {
                if (!email.Contains("@")) return (400, new { success = false, message = "Invalid email" });
                _codes[email] = _random.Next(0, 1000000).ToString("D6");
                return (200, new { success = true, message = "verification code sent" });
            }
            if (method == "POST" && path.EndsWith("/login"))
            {
                string code = (string)json?["verificationCode"];
                if (string.IsNullOrEmpty(code) || !_codes.TryGetValue(email, out var issued) || issued != code)
                    return (401, new { message = "Invalid verification code" });
                _codes.Remove(email);
                if (!_ids.TryGetValue(email, out int id)) _ids[email] = id = _ids.Count + 1;
                return (200, new { id, email, token = Guid.NewGuid().ToString("N") });
            }
            return NotFound(path);
        }
    }
}
