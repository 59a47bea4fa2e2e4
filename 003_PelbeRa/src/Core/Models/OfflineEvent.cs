/*
 * A clock-in, clock-out or GPS-update event for an employee, with its details held as a JSON
 * string; OfflineEventConverter handles its JSON form.
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers.Converters;
using PelbeRa.Toolkit.Extensions;

namespace PelbeRa.Core.Models
{
    [JsonConverter(typeof(OfflineEventConverter))]
    public sealed class OfflineEvent
    {
        public enum EventType
        {
            ClockIn,
            ClockOut,
            GpsUpdate
        }
        private string _eventDetailsJsonString;

        public long UniqueId { get; set; }        

        public Guid UniqueGuid { get; set; }

        public EventType Type { get; set; }

        public long RootId { get; set; }        

        public Guid EmployeeGuid { get; set; }        

        public string EventDetailsJsonString
        {
            get { return _eventDetailsJsonString; }
            // Stores null whenever IsValidJSON() rejects the text, so the field holds either
            // accepted text or null.
            set { _eventDetailsJsonString = value.IsValidJSON() ? value : null; }
        }        
        
        public DateTimeOffset CreateDate { get; set; }

        public long GetClockEventId()
        {
            // A RootId of 0 falls back to UniqueId: RootId 0 with UniqueId 17 gives 17, and RootId
            // 5 gives 5.
            return RootId == 0 ? UniqueId : RootId;
        }
    }
}
