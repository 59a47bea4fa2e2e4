using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to set the read status of a single notification
	/// </summary>
	public class NotificationSetSingleRequest : BaseRequest
	{
		/// <summary>
		/// Guid of the notification to be updated
		/// </summary>
		[JsonProperty("notificationGuid")]
		public Guid NotificationGuid { get; set; }
	}
}
