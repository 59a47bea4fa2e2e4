using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// An object to hold the response from a process offline clock events response
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ProcessedOfflineEvent
    {
        /// <summary>
        /// Leaves the gpsLocations key out of the output when the list is empty.
        /// </summary>
        public bool ShouldSerializeGpsLocations()
        {
            return GpsLocations.Count > 0;
        }

        /// <summary>
        /// The offline clock event object we sent (Might be null) (Only if a clock in or clock out event was sent)
        /// </summary>
        [JsonProperty("clockInEvent", NullValueHandling = NullValueHandling.Ignore)]
        public OfflineEvent ClockInEvent { get; set; }

        /// <summary>
        /// The offline clock event object we sent (Might be null) (Only if a clock in or clock out event was sent)
        /// </summary>
        [JsonProperty("clockOutEvent", NullValueHandling = NullValueHandling.Ignore)]
        public OfflineEvent ClockOutEvent { get; set; }

        /// <summary>
        /// Mobile device computed id to label the events (used to associate and delete saved events)
        /// </summary>
        [JsonProperty("uniqueId")]
        public long UniqueId { get; set; }

        /// <summary>
        /// The guid we sent up
        /// </summary>
        [JsonProperty("guid")]
        public Guid RequestGuid { get; set; }

        /// <summary>
        /// Offline location events to be processed synchronously
        /// </summary>
        [JsonProperty("gpsLocations")]
        public List<OfflineEvent> GpsLocations { get; set; } = new List<OfflineEvent>();

        /// <summary>
        /// Priority is clock-in, then clock-out, then the first GPS location; null when there are
        /// none.
        /// </summary>
        public OfflineEvent GetPrimaryEvent()
        {
            if (ClockInEvent != null)
            {
                return ClockInEvent;
            }
            if (ClockOutEvent != null)
            {
                return ClockOutEvent;
            }
            if (GpsLocations.Count > 0)
            {
                return GpsLocations[0];
            }

            return null;
        }

        /// <summary>
        /// Collects the ids in the same order the events are checked above, so the matching saved
        /// events can be removed.
        /// </summary>
        public List<long> GetEventUniqueIds()
        {
            List<long> eventIds = new List<long>();

            if (ClockInEvent != null)
            {
                eventIds.Add(ClockInEvent.UniqueId);
            }
            if (ClockOutEvent != null)
            {
                eventIds.Add(ClockOutEvent.UniqueId);
            }

            foreach (var offlineEvent in GpsLocations)
            {
                eventIds.Add(offlineEvent.UniqueId);
            }

            return eventIds;
        }


    }
}
