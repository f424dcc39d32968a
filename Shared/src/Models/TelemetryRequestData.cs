namespace Shared.Models
{
    /// <summary>
    /// One event as TelemetryService sends it (a JSON array of these); payload holds the event's own
    /// fields (an ExpandoObject).
    /// </summary>
    public class TelemetryRequestData
    {
        public string event_name { get; set; }
        public string event_time { get; set; }
        public string source_name { get; set; }
        public string source_version { get; set; }
        public string os { get; set; }
        public string os_version { get; set; }
        public string locale { get; set; }
        public dynamic payload { get; set; }
    }
}
