/*
 * One choice in a list custom field, with a formatter that renders it from a token format.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ListCustomFieldItem
    {        
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public string GetDisplayValue(string CustomFieldDisplayFormat)
        {
            //CHECK IF FORMAT NULL
            var ActualFormat = "default";
            if (CustomFieldDisplayFormat != null)
                ActualFormat = CustomFieldDisplayFormat;

            // Null or "default" selects "%code - %name": code 3 and name "Large" give "3 - Large",
            // and a null Name removes its token.
            if (ActualFormat == "default")
                ActualFormat = "%code - %name";

            ActualFormat = ActualFormat.Replace("%code", this.Code.ToString());
            ActualFormat = ActualFormat.Replace("%name", this.Name);

            return ActualFormat;
        }
    }
}
