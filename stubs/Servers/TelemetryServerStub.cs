// Stand-in, not the real thing: the telemetry server that TelemetryService posts to (.../api/events/store,
// a JSON array of events, Bearer token). It keeps every event it receives and answers success.
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServers
{
    public class TelemetryServerStub : StubServer
    {
        public TelemetryServerStub(int port = 0) : base(port) { }

        /// <summary>The events received, one per array element, in order.</summary>
        public List<JObject> Events { get; } = new List<JObject>();

        protected override (int status, object reply) Handle(string method, string path, HttpListenerRequest req, string body)
        {
            if (method != "POST" || !path.EndsWith("/events/store")) return NotFound(path);
            if (Bearer(req) == "") return (401, new { success = false, message = "Unauthorized" });
            JArray events;
            try { events = JsonConvert.DeserializeObject<JArray>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }
            catch (JsonException) { return (400, new { success = false, message = "Body must be a JSON array of events" }); }
            if (events == null) return (400, new { success = false, message = "Body must be a JSON array of events" });
            foreach (var e in events)
                if (!(e is JObject)) return (400, new { success = false, message = "Each event must be a JSON object" });
            foreach (JObject e in events) Events.Add(e);
            return (200, new { success = true, stored = events.Count });
        }
    }
}
