/*
 * Holds one employee's clock event: job and service-item references, edit and overtime data, and
 * separate clock-in and clock-out details. Opt-in serialization means only members marked
 * JsonProperty reach JSON. GetDuration returns the event's length in whole minutes: for manual
 * entries it returns the stored ManualDuration, otherwise the span from start to end.
 * ConstrainParams reshapes manual entries by fixing the start time and clearing the end.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEvent
    {
        /// <summary>
        /// Bits of a clock-out request's flags.
        /// </summary>
        [Flags]
        public enum ClockOutFlags
        {
            GeofenceWarning = 65536
        }

        [JsonProperty("guid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Guid { get; set; }

        /// <summary>
        /// Get-only and created with the object, so it is never null and never replaced; callers
        /// change its members instead.
        /// </summary>
        [JsonProperty("inDetails")]
        public ClockEventDetails ClockInDetails { get; } = new ClockEventDetails();

        [JsonProperty("employeeGuid")]
        public Guid EmployeeGuid { get; set; }

        [JsonProperty("jobGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? JobGuid { get; set; }

        [JsonProperty("jobCode", NullValueHandling = NullValueHandling.Ignore)]
        public long? JobCode { get; set; }

        [JsonProperty("jobName", NullValueHandling = NullValueHandling.Ignore)]
        public string JobName { get; set; }

        [JsonProperty("serviceItemGuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ServiceItemGuid { get; set; }

        [JsonProperty("serviceItemCode", NullValueHandling = NullValueHandling.Ignore)]
        public long? ServiceItemCode { get; set; }

        [JsonProperty("serviceItemName", NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceItemName { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("timeGuarded")]
        public bool TimeGuarded { get; set; }

        [JsonProperty("editReport", NullValueHandling = NullValueHandling.Ignore)]
        public ClockEventReport EditReport { get; set; }

        [JsonProperty("overtime", NullValueHandling = NullValueHandling.Ignore)]
        public ClockEventOvertime OvertimeInfo { get; set; }

        [JsonProperty("start")]
        public DateTimeOffset ClockInTimestamp { get; set; } = DateTimeOffset.UtcNow;

        [JsonProperty("outDetails")]
        public ClockEventDetails ClockOutDetails { get; } = new ClockEventDetails();

        /// <summary>
        /// Null while the event is still open; with no NullValueHandling setting it is written as
        /// null rather than left out.
        /// </summary>
        [JsonProperty("end")]
        public DateTimeOffset? ClockOutTimestamp { get; set; }

        [JsonProperty("manualDuration", NullValueHandling = NullValueHandling.Ignore)]
        public int? ManualDuration { get; set; }

        [JsonProperty("manualUserEventDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ManualUserEventDate { get; set; }

        [JsonProperty("originalTime", NullValueHandling = NullValueHandling.Ignore)]
        public ClockEventOriginalTime OriginalTimeInfo { get; set; }

        public int GetDuration()
        {
            // Manual entries return ManualDuration as given, so it must be set for them; Value on
            // an empty int? throws InvalidOperationException.
            if (ClockInDetails.ClockMethod == ClockMethod.ManualEntry) return ManualDuration.Value;
            // The cast truncates toward zero: a start at 09:00 and an end at 10:30:50 give 90.83
            // minutes, returned as 90.
            if (ClockOutTimestamp != null) return (int)(ClockOutTimestamp.Value - ClockInTimestamp).TotalMinutes;
            return 0;
        }

        public void ConstrainParams()
        {
            // manual entries carry a duration instead of an end time; the start timestamp is pinned to its date at 18:00 (6 PM) UTC
            if (ClockInDetails.ClockMethod == ClockMethod.ManualEntry)
            {
                // Year, Month and Day are read in the timestamp's own offset, so 23:30 at +02:00
                // keeps that local day and becomes 18:00 +00:00 on it.
                ClockInTimestamp = new DateTimeOffset(ClockInTimestamp.Year, ClockInTimestamp.Month, ClockInTimestamp.Day, 18, 0, 0, TimeSpan.Zero);
                ClockOutTimestamp = null;
            }
        }
    }
}
