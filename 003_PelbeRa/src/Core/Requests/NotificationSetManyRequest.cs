using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to set the read status of multiple notifications
	/// </summary>
	public class NotificationSetManyRequest : BaseRequest
	{
		/// <summary>
		/// Guids of all notifications to be updated
		/// </summary>
		[JsonProperty("notificationGuids")]
		public List<Guid> NotificationGuids { get; set; }
	}
}
