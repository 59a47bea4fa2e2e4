/*
 * Company-wide settings: the first day of the week, parsed by DayOfWeekConverter, the default
 * clock method for new events, and preferences under "_prefs".
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class CompanySettings
    {        
        [JsonProperty("weekStartDay")]
        [JsonConverter(typeof(DayOfWeekConverter))]
        public DayOfWeek WeekStartDay { get; set; }

        [JsonProperty("defaultCreateEventMode")]
        public ClockMethod DefaultCreateEventMode { get; set; }        
       
        [JsonProperty("_prefs")]
        public CompanyPreferences Prefs { get; set; }
    }
}
