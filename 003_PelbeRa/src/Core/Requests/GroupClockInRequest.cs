using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to clock-in multiple employees at once
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class GroupClockInRequest : BaseClockRequest
	{
        /// <summary>
        /// Private field, but serialized because it carries JsonProperty under opt-in; every group
        /// clock-in sends clockType "api".
        /// </summary>
        [JsonProperty("clockType")]
        string ClockType = "api";
        /// <summary>
        /// Always sent as true; nothing in this class changes it.
        /// </summary>
        [JsonProperty("returnClockRootId")]
        bool ReturnClockRootId = true;

        /// <summary>
        /// The list starts empty so Validate can read Count; the setter still lets a caller assign
        /// null, which would make Validate throw NullReferenceException.
        /// </summary>
        public GroupClockInRequest()
        {
			EmployeeGuids = new List<Guid>();
		}

        /// <summary>
        /// The employee guids to be clocked in
        /// </summary>
        [JsonProperty("employeeGuids")]
		public List<Guid> EmployeeGuids { get; set; }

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
		/// Always serialized, sending false when unset.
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

			// Duplicate Guids are not filtered; only an empty list is rejected.
			if (EmployeeGuids.Count == 0)
			{
				throw new ArgumentException("EmployeeGuids must contain at least one guid");
			}
		}
	}
}
