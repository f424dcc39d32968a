// Stand-in, not the real thing: the billing/subscription server that SubscriptionService calls
// (subscriptions/tariffs/get, subscriptions/start, subscriptions/trials/start, DELETE subscriptions/me).
// Tariffs come from the embedded tariffs.json. Every account is unpaid unless a test calls MarkPaid;
// no HTTP route marks an account paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StubServers
{
    public class BillingServerStub : StubServer
    {
        private readonly JArray _tariffs;
        private readonly Dictionary<string, DateTime> _paidUntil = new Dictionary<string, DateTime>();

        public BillingServerStub(int port = 0) : base(port)
        {
            using var stream = typeof(BillingServerStub).Assembly.GetManifestResourceStream("tariffs.json");
            _tariffs = JArray.Parse(new StreamReader(stream).ReadToEnd());
        }

        /// <summary>Marks the account of this user token paid until the given UTC time (30 days by default).</summary>
        public void MarkPaid(string userToken, DateTime? untilUtc = null)
        {
            lock (Sync) _paidUntil[userToken] = untilUtc ?? DateTime.UtcNow.AddDays(30);
        }

        protected override (int status, object reply) Handle(string method, string path, HttpListenerRequest req, string body)
        {
            string token = Bearer(req);
            var form = Form(body);
            if (method == "POST" && path.EndsWith("/subscriptions/tariffs/get"))
            {
                if (string.IsNullOrEmpty(form["platform"]) || string.IsNullOrEmpty(form["trademark"]))
                    return (400, new { status = 400, message = "platform and trademark are required", products = new JArray() });
                return (200, new { status = 200, message = "", products = _tariffs });
            }
            if (method == "POST" && path.EndsWith("/subscriptions/start"))
            {
                if (token == "") return (401, new { message = "Unauthorized" });
                string product = form["product_id"];
                if (!_tariffs.Any(t => (string)t["product_id"] == product))
                    return (400, new { message = "Unknown product_id" });
                string orderId = Guid.NewGuid().ToString("N");
                return (200, new { orderId, formUrl = BaseUrl + "pay/" + orderId });
            }
            if (method == "POST" && path.EndsWith("/subscriptions/trials/start"))
            {
                if (token == "") return (401, new { message = "Unauthorized" });
                if (string.IsNullOrEmpty(form["platform"]) || string.IsNullOrEmpty(form["trademark"]))
                    return (400, new { message = "platform and trademark are required" });
                if (_paidUntil.TryGetValue(token, out var until) && until > DateTime.UtcNow)
                    return (200, new { status = "active", plan = "paid", level = "paid", expires_at = until.ToString("yyyy-MM-dd HH:mm:ss") });
                return (200, new { status = "inactive", plan = "", level = "free", expires_at = "" });
            }
            if (method == "DELETE" && path.EndsWith("/subscriptions/me"))
            {
                if (token == "") return (401, new { message = "Unauthorized" });
                var json = Json(body);
                if (string.IsNullOrEmpty((string)json?["platform"]) || string.IsNullOrEmpty((string)json?["trademark"]))
                    return (400, new { message = "platform and trademark are required" });
                return _paidUntil.Remove(token)
                    ? (200, new { message = "Subscription deleted" })
                    : (404, new { message = "No subscription" });
            }
            return NotFound(path);
        }
    }
}
