/*
 * Empty reply to a telemetry upload; only the inherited response fields apply.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class LogAppTelemetryResponse : BaseResponse
    {
        public LogAppTelemetryResponse()
        {
        }
    }
}
