using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to clock-out an employee
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ClockOutRequest : BaseClockRequest
	{
		/// <summary>
		/// Employee Guid
		/// </summary>
		[JsonProperty("employeeGuid", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? EmployeeGuid { get; set; }

		/// <summary>
		/// Validate the request, ensuring required data is present
		/// </summary>
		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// Same requirement as clock-in: the nullable Guid must be set before sending.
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
