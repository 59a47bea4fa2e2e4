using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to clock-in an employee
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ClockInRequest : BaseClockRequest
	{
		/// <summary>
		/// Employee Guid
		/// </summary>
		[JsonProperty("employeeGuid", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? EmployeeGuid { get; set; }

		/// <summary>
		/// Job Guid
		/// </summary>
		[JsonProperty("jobGuid", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? JobGuid { get; set; }

		/// <summary>
		/// Service item Guid
		/// </summary>
		[JsonProperty("serviceItemGuid", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? ServiceItemGuid { get; set; }

		/// <summary>
		/// Device push token
		/// <para>Used for push notifications</para>
		/// </summary>
		[JsonProperty("deviceToken", NullValueHandling = NullValueHandling.Ignore)]
		public string DeviceToken { get; set; }

		/// <summary>
		/// Always serialized, so false is sent when the app never sets it.
		/// </summary>
		[JsonProperty("notificationsEnabled")]
		public bool NotificationsEnabled { get; set; }

		/// <summary>
		/// Validate the request, ensuring required data is present
		/// </summary>
		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// EmployeeGuid is nullable so it can be left out of the JSON, but this operation
			// requires it.
			if (EmployeeGuid == null)
			{
				throw new ArgumentException("EmployeeGuid is required for this operation");
			}
		}

		/// <summary>
		/// Returns a Json string containing the necessary data for an offline clock event
		/// </summary>
		public string ToOfflineEventJsonString()
		{
			//Add top-level data to the JObject
			JObject jsonObject = JObject.FromObject(this);
			// FromObject leaves out a null EmployeeGuid; the key is always written.
			jsonObject["employeeGuid"] = EmployeeGuid;

			//Return it as an actual string
			return jsonObject.ToString();
		}
	}
}
