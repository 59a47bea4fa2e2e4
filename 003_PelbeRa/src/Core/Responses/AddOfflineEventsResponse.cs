/*
 * Reply to an offline events upload, holding the result entries read from the results array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AddOfflineEventsResponse : BaseResponse
    {
        /// <summary>
        /// Get-only but pre-created, so Newtonsoft adds the entries to this existing list.
        /// </summary>
        [JsonProperty("results")]
        public List<AddOfflineEventsResponseItem> Results { get; } = new List<AddOfflineEventsResponseItem>();
    }
}
