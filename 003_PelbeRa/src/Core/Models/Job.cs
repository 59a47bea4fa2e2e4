/*
 * A job with code, name, status, optional parent and description, plus a formatter that renders it
 * from a token format.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Job
    {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public JobStatus Status { get; set; }

        [JsonProperty("parentGuid")]
        public Guid? ParentGuid { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public string GetDisplayValue(string JobDisplayFormat)
        {
            //CHECK IF FORMAT NULL
            var ActualFormat = "default";
            if (JobDisplayFormat != null)
                ActualFormat = JobDisplayFormat;

            // Null or "default" selects "%code - %name", so code 7 and name "Paving" give "7 -
            // Paving".
            if (ActualFormat == "default")
                ActualFormat = "%code - %name";

            ActualFormat = ActualFormat.Replace("%code", this.Code.ToString());
            // A null Name removes its token, leaving "7 - ".
            ActualFormat = ActualFormat.Replace("%name", this.Name);

            return ActualFormat;
        }
    }
}
