/*
 * Sends a batch of offline clock events under the JSON key clockEvents. Validation runs the base
 * domain and token checks first, then rejects an empty batch.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Requests
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class AddOfflineEventsRequest : BaseRequest
    {
        [JsonProperty("clockEvents")]
        public List<ProcessedOfflineEvent> OfflineEvents { get; } = new List<ProcessedOfflineEvent>();

        public override void Validate()
        {
            base.Validate();

            // An empty list throws even when the credentials are valid; a single event is enough.
            if (this.OfflineEvents.Count == 0)
            {
                throw new ArgumentException("At least one offline event is required for this operation");
            }
        }
    }
}
