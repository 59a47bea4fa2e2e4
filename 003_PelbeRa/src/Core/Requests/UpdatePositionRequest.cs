using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// <para>Request to update an employee's location</para>
	/// </summary>
	[JsonConverter(typeof(UpdatePositionRequestConverter))]
	public sealed class UpdatePositionRequest : BaseRequest
	{
		/// <summary>
		/// Employee Guid
		/// </summary>
		public Guid? EmployeeGuid { get; set; }

		/// <summary>
		/// A list of locations in chronological order to be used for calculating a fix.
		/// </summary>
		public List<Location> Locations { get; set; }

		/// <summary>
		/// Locations starts empty; Validate requires at least one entry before sending.
		/// </summary>
		public UpdatePositionRequest()
		{
			Locations = new List<Location>();
		}

		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// EmployeeGuid is checked before Locations, so a request missing both reports the
			// Guid.
			if (EmployeeGuid == null)
			{
				throw new ArgumentException("EmployeeGuid is required for this operation");
			}
			if (Locations.Count == 0)
			{
				throw new ArgumentException("At least one location must be added for this operation");
			}
		}

		/// <summary>
		/// SerializeObject applies the class-level converter, so the offline JSON has the same
		/// shape as the online request.
		/// </summary>
		public string ToOfflineEventJsonString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
