/*
 * JSON model of an employee's clock state. The clock-in time and the root, job and service item
 * guids are nullable, so they stay null when the JSON omits them or sends null.
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class EmployeeStatus
    {

	    [JsonProperty("employeeGuid")]
        public Guid EmployeeGuid { get; set; }

	    [JsonProperty("state")]
        public ClockState ClockState { get; set; }

	    [JsonProperty("clockInTime")]
        public DateTimeOffset? ClockInTime { get; set; }

	    [JsonProperty("rootGuid")]
        public Guid? RootGuid { get; set; }


	    [JsonProperty("jobGuid")]
        public Guid? JobGuid { get; set; }

	    [JsonProperty("serviceItemGuid")]
        public Guid? ServiceItemGuid { get; set; }

    }
}
