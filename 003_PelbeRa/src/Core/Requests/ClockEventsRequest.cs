using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using System.Runtime.Serialization;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to get clock events
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ClockEventsRequest : BaseRequest
	{
		/// <summary>
		/// Indicates that the filter should be based on ClockOutTimeStamp instead of ClockInTimeStamp
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum ClockEventSearchType
		{
			/// <summary>
			/// EnumMember values are the exact strings sent on the wire through
			/// StringEnumConverter, so renaming a member is safe but changing a Value string
			/// changes the request.
			/// </summary>
			[EnumMember(Value = "inOutTimeInclusive")]
			InOutTimeInclusive,

			[EnumMember(Value = "inTimeInclusive")]
			InTimeInclusive,

			[EnumMember(Value = "overlaps")]
			Overlaps
		}

		/// <summary>
		/// Indicates whether to return deleted or active clock events
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum ClockEventStatusFilter
		{
			/// <summary>
			/// Wire strings for the status filter; the request defaults to Active, so All or
			/// Deleted must be chosen explicitly.
			/// </summary>
			[EnumMember(Value = "all")]
			All,

			[EnumMember(Value = "active")]
			Active,

			[EnumMember(Value = "deleted")]
			Deleted
		}

		/// <summary>
		/// Serialized as a string through its EnumMember value; ApprovalFilter has no initializer,
		/// so it defaults to the first member, All.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum ClockEventApprovalFilter
		{
			[EnumMember(Value = "all")]
			All,

			[EnumMember(Value = "approved")]
			Approved,

			[EnumMember(Value = "unapproved")]
			Unapproved
		}

		/// <summary>
		/// Specific filters to apply to the search
		/// </summary>
		[JsonProperty("searchPeriod")]
		public ClockEventSearchPeriod SearchPeriod { get; } = new ClockEventSearchPeriod();

		/// <summary>
		/// Whether to fetch only active or deleted clock events
		/// </summary>
		[JsonProperty("activeFilter")]
		public ClockEventStatusFilter StatusFilter { get; set; } = ClockEventStatusFilter.Active;

		/// <summary>
		/// List of employee Guids to search against
		/// </summary>
		[JsonProperty("employeeList")]
		public List<Guid> EmployeeFilter { get; } = new List<Guid>();

		/// <summary>
		/// List of Job Guids to search against
		/// </summary>
		[JsonProperty("jobList")]
		public List<Guid> JobFilter { get; } = new List<Guid>();

		/// <summary>
		/// Sent on every request because the class is opt-in and this property is marked; false is
		/// sent rather than omitted.
		/// </summary>
		[JsonProperty("applyScheduledDeductions")]
		public bool ApplyScheduledDeductions { get; set; }

		[JsonProperty("calculateOvertime")]
		public bool CalculateOvertime { get; set; }

		/// <summary>
		/// Left unset this serializes as "all", the enum's first member.
		/// </summary>
		[JsonProperty("approvedFilter")]
		public ClockEventApprovalFilter ApprovalFilter { get; set; }

		/// <summary>
		/// Validate the request data
		/// </summary>
		public override void Validate()
		{
			// Base checks run before the period check, so a base failure is reported first.
			base.Validate();

			// Start equal to End is rejected as well as Start after End, so a zero-length period
			// never passes.
			if (SearchPeriod.Start.CompareTo(SearchPeriod.End) >= 0)
			{
				throw new ArgumentException("Search period start must be before search period end");
			}
		}

		/// <summary>
		/// Json.NET calls ShouldSerialize methods by naming convention, so an empty list leaves
		/// employeeList out of the JSON entirely instead of sending an empty array.
		/// </summary>
		public bool ShouldSerializeEmployeeFilter()
		{
			return EmployeeFilter.Count > 0;
		}

		/// <summary>
		/// Same convention as above: jobList is omitted when no job Guids were added.
		/// </summary>
		public bool ShouldSerializeJobFilter()
		{
			return JobFilter.Count > 0;
		}

		/// <summary>
		/// SearchPeriod is get-only and created with the request, so callers fill in this instance
		/// rather than replacing it; unset Start and End are both default and fail Validate.
		/// </summary>
		public sealed class ClockEventSearchPeriod
		{
			/// <summary>
			/// Start of the search timespan
			/// </summary>
			[JsonProperty("start")]
			public DateTimeOffset Start { get; set; }

			/// <summary>
			/// End of the search timespan
			/// </summary>
			[JsonProperty("end")]
			public DateTimeOffset End { get; set; }

			/// <summary>
			/// Indicates whether the bounds of the search timespan should be checked against the clock in or clock out with values time.
			/// </summary>
			[JsonProperty("searchType")]
			public ClockEventSearchType SearchType { get; set; }

			/// <summary>
			/// Inclusive - A filter that checks that the start and end are greater than or equal to the given clock in.
			/// When an event is in progress (no clock out event):
			/// If true - return the event.
			/// If false - don't return the event.
			/// </summary>
			[JsonProperty("includeInProgressEvents")]
			public bool IncludeInProgressEvents { get; set; }
		}
	}
}
