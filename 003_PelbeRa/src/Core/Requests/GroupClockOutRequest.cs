using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to clock-out multiple employees at once
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class GroupClockOutRequest : BaseClockRequest
	{
        /// <summary>
        /// Private field sent on every request because of JsonProperty; the value is fixed at
        /// "api".
        /// </summary>
        [JsonProperty("clockType")]
        string ClockType = "api";

        /// <summary>
        /// Settable, so assigning null replaces the empty list built in the constructor and
        /// Validate would then fail on Count.
        /// </summary>
        [JsonProperty("employeeGuids")]
		public List<Guid> EmployeeGuids { get; set; }

        public GroupClockOutRequest()
        {
			EmployeeGuids = new List<Guid>();
        }

        /// <summary>
        /// Validate the request, ensuring required data is present
        /// </summary>
        public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// Only emptiness is checked; duplicates pass through unchanged.
			if (EmployeeGuids.Count == 0)
			{
				throw new ArgumentException("EmployeeGuids must contain at least one guid");
			}
		}
	}
}
