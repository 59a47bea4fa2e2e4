/*
 * A custom field whose value is picked from ListItems.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ListCustomField : BaseCustomField
    {
        public ListCustomField()
        {
            // Starts with an empty list so ListItems is non-null when JSON omits it.
            this.ListItems = new List<ListCustomFieldItem>();
        }

        [JsonProperty("listItems")]
        public List<ListCustomFieldItem> ListItems { get; set; }
    }
}
