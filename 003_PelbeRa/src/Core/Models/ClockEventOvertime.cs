/*
 * Splits a clock event's time into regular, first-overtime and second-overtime minutes plus custom
 * overtime types, written as null when unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEventOvertime
    {
        [JsonProperty("regularMinutes")]
        public int RegularMinutes { get; set; }

        [JsonProperty("ot1Minutes")]
        public int OT1Minutes { get; set; }

        [JsonProperty("ot2Minutes")]
        public int OT2Minutes { get; set; }

        [JsonProperty("customOtTypes")]
        public List<ClockEventCustomOtTypes> CustomOtTypes { get; set; }
    }
}
