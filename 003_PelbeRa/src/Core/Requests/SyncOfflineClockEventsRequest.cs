using Newtonsoft.Json;
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Requests
{
    /// <summary>
    /// <para>Request to synchronize offline clock events with the server</para>
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class SyncOfflineClockEventsRequest : BaseRequest
    {
        /// <summary>
        /// Opt-in serialization sends only this list; a null list is written as null since no check
        /// exists here.
        /// </summary>
        [JsonProperty("events")]
        public List<OfflineClockEvent> events { get; set; }
    }
}
