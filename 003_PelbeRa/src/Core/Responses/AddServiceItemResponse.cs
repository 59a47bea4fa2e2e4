/*
 * Server reply after adding a service item. It carries the item's guid, code, name, description,
 * parent, creation date, status and OtExempt flag.
 */
using Newtonsoft.Json;
using System;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public class AddServiceItemResponse: BaseResponse
    {
        public AddServiceItemResponse()
            : base()
        {
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("serviceItemCode")]
        public int ServiceItemCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a missing or null parent reads as null rather than as an empty Guid.
        /// </summary>
        [JsonProperty("parentGuid")]
        public Guid? ParentGuid { get; set; }

        /// <summary>
        /// Kept as the raw string.
        /// </summary>
        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("otExempt")]
        public bool OtExempt { get; set; }

    }
}
