/*
 * Records a clock event's start, optional end and durations in minutes, before and after
 * adjustments; End is written as null when absent.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEventOriginalTime
    {
        [JsonProperty("start")]
        public DateTimeOffset Start { get; set; }

        [JsonProperty("end")]
        public DateTimeOffset? End { get; set; }

        [JsonProperty("durationMinutes")]
        public int Duration { get; set; }

        [JsonProperty("durationBeforeAdjustments")]
        public int DurationBeforeAdjustments { get; set; }
    }
}
