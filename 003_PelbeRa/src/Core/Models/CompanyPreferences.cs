/*
 * JSON model of two company preferences: whether custom field service item assignments are
 * enabled, and the maximum clock report size.
 */
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class CompanyPreferences
    {
        [JsonProperty("customFieldServiceItemAssignmentsEnabled")]
        public bool CustomFieldServiceItemAssignmentsEnabled { get; set; }
        [JsonProperty("clockReportMaxSize")]
        public int ClockReportMaxSize { get; set; }
    }
}
