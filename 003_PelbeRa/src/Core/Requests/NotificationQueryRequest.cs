using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to retrieve notifications
	/// </summary>
	public class NotificationQueryRequest : BaseRequest
	{
		/// <summary>
		/// Number of notifications to fetch
		/// </summary>
		[JsonProperty("count")]
		public Int32 Count { get; set; }

		/// <summary>
		/// Number of notifications to skip
		/// </summary>
		[JsonProperty("offset")]
		public Int32 Offset { get; set; }
	}
}
