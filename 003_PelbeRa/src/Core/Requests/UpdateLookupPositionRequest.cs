/*
 * Carries a location lookup result for a stored clock event, identified by employee, customer,
 * clock event id and GPS id, together with a GpsStatus value.
 */
using Newtonsoft.Json;
using System;
using PelbeRa.Core.Models;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// The converter decides the JSON shape, so attributes on these members do not.
	/// </summary>
	[JsonConverter(typeof(UpdateLookupPositionRequestConverter))]
	public class UpdateLookupPositionRequest : BaseRequest
	{
        /// <summary>
        /// GPS Status
        /// </summary>
        public enum GpsStatus
		{
			Final,
			Pending,
			Error,
			NotFound,
			LocaidCongestion,
			CarrierUnavailable,
			AccountRemoved,
			DeviceOnline,
			Disabled,
			PermissionDenied
		}

		/// <summary>
		/// Location information related to the clock event
		/// </summary>
		public Location Location
		{
			get;
			set;
		}

		/// <summary>
		/// GPS Status
		/// </summary>
		public GpsStatus Status
		{
			get;
			set;
		}
		public Guid? EmployeeGuid { get; set; }
		public Guid? CustomerGuid { get; set; }
		public Int64 ClockEventId { get; set; }
		public Int64 GpsId { get; set; }

		/// <summary>
		/// base.Validate is not called here; checks run in order and the first failure throws, so a
		/// request with both guids null reports only EmployeeGuid.
		/// </summary>
		public override void Validate()
		{
			if (EmployeeGuid == null)
			{
				throw new ArgumentException("EmployeeGuid is required for this operation");
			}
			if (CustomerGuid == null)
			{
				throw new ArgumentException("CustomerGuid is required for this operation");
			}
			if (ClockEventId == 0)
			{
				throw new ArgumentException("ClockEventId should not be 0");
			}
			if (GpsId == 0)
			{
				throw new ArgumentException("GpsId should not be 0");
			}
		}
	}
}
