using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to get the clock status of an employee
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class EmployeeClockStatusRequest : BaseRequest
	{
		/// <summary>
		/// Employee Guid
		/// </summary>
		[JsonProperty("EmployeeGuid")]
		public Guid? EmployeeGuid { get; set; }

		/// <summary>
		/// Validate the request, ensuring required data is present
		/// </summary>
		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// The JSON key is "EmployeeGuid" with a capital E, unlike the camelCase keys of the
			// other requests.
			if (EmployeeGuid == null)
			{
				throw new ArgumentException("EmployeeGuid is required for this operation");
			}
		}
	}
}
