using Newtonsoft.Json;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to create a new service item in the company
	/// </summary>
	public class AddServiceItemRequest : BaseRequest
	{
		/// <summary>
		/// No Validate override; fields are sent as set, with null strings written as null.
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("serviceItemCode")]
		public string ServiceItemCode { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("parentGuid")]
		public string ParentGuid { get; set; }

        /// <summary>
        /// Always sent; false when unset.
        /// </summary>
        [JsonProperty("otExempt")]
        public bool OtExempt { get; set; }
    }
}
