/*
 * JSON payload shapes for app telemetry events: a shared event type and date, plus per-event
 * fields and a root GUID. The JsonProperty names fix the camelCase keys that AppTelemetryManager
 * writes into an event's JsonData, so renaming a C# property does not change the stored format.
 */
using System;
using Newtonsoft.Json;

namespace NorriNo.Business
{
    public abstract class AppTelemetryBase
    {
        [JsonProperty("type")]
        public AppTelemetryEventType Type { get; set; }
        [JsonProperty("eventDate")]
        public DateTime EventDate { get; set; }
    }

    public sealed class AppTelemetryAppTerminated : AppTelemetryBase
    {
        [JsonProperty("rootGuid")]
        public Guid RootGuid { get; set; }
    }

    public sealed class AppTelemetryHighPrecisionModeChanged : AppTelemetryBase
    {
        /// <summary>
        /// Before and after hold the old and new values of the change that the event records.
        /// </summary>
        [JsonProperty("before")]
        public OnOff Before { get; set; }
        [JsonProperty("after")]
        public OnOff After { get; set; }
        [JsonProperty("rootGuid")]
        public Guid RootGuid { get; set; }
    }

    public sealed class AppTelemetrLocationAuthorizationChanged : AppTelemetryBase
    {
        [JsonProperty("before")]
        public LocationAuthorization Before { get; set; }
        [JsonProperty("after")]
        public LocationAuthorization After { get; set; }
        [JsonProperty("rootGuid")]
        public Guid RootGuid { get; set; }
    }
}
