/*
 * JSON model of five menu flags, with a ToString that embeds the serialized JSON and a Clone that
 * copies the object.
 */
using Newtonsoft.Json;
using System;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
	[JsonObject(MemberSerialization.OptIn)]
    public sealed class HideMenu
    {
		[JsonProperty("events")]
		public bool events { get; set; }

		[JsonProperty("group")]
		public bool group { get; set; }

		[JsonProperty("notifications")]
		public bool notifications { get; set; }

		[JsonProperty("jobServiceItemInfo")]
		public bool jobServiceItemInfo { get; set; }

		[JsonProperty("syncEvents")]
		public bool syncEvents { get; set; }

		public override string ToString()
		{
            // Each brace is doubled, so when the text is used as a format string for
            // string.Format, the braces print as literal braces.
            return  "HideMenu=" + JsonConvert.SerializeObject(this).Replace("{", "{{").Replace("}", "}}");
		}

		public HideMenu Clone()
		{
			// MemberwiseClone copies all five bool values, so changing the clone leaves the
			// original unchanged.
			return (HideMenu) MemberwiseClone();
		}
    }
}
