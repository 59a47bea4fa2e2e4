using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Models
{
	/// <summary>
	/// Base class for a custom field, which is custom field data plus business rules to
	/// determine whether the field is applicable to a given employee.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseCustomField
	{
		/// <summary>
		/// The custom field template guid 
		/// </summary>
		[JsonProperty("guid")]
		public Guid Guid { get; set; }

		/// <summary>
		/// The custom field name
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// The custom field type
		/// </summary>
		[JsonProperty("type")]
		public PelbeRa.Core.Models.CustomFieldType Type { get; set; }

		/// <summary>
		/// Whether clock-in is enabled
		/// </summary>
		[JsonProperty("clockInEnabled")]
		public bool ClockInEnabled { get; set; }

		/// <summary>
		/// Whether clock-out is enabled
		/// </summary>
		[JsonProperty("clockOutEnabled")]
		public bool ClockOutEnabled { get; set; }

		/// <summary>
		/// These flags come straight from JSON and are only carried here; the rules combining them
		/// are applied elsewhere.
		/// </summary>
		[JsonProperty("webEnabled")]
		public bool WebEnabled { get; set; }

		[JsonProperty("smsEnabled")]
		public bool SmsEnabled { get; set; }

		[JsonProperty("phoneEnabled")]
		public bool PhoneEnabled { get; set; }

		[JsonProperty("adminOnly")]
		public bool AdminOnly { get; set; }

		[JsonProperty("globalOn")]
		public bool GlobalOn { get; set; }

		[JsonProperty("globalOptional")]
		public bool GlobalOptional { get; set; }

		[JsonProperty("deleted")]
		public bool Deleted { get; set; }

		[JsonProperty("employeeCanView")]
		public bool EmployeeCanView { get; set; }

		/// <summary>
		/// The JSON key "employees" maps to EnabledEmployees, so a rename of the property does not
		/// change the wire name.
		/// </summary>
		[JsonProperty("employees")]
		public List<Guid> EnabledEmployees { get; set; }

		[JsonProperty("groups")]
		public List<Guid> EnabledGroups { get; set; }

		/// <summary>
		/// Job and service item lists allow null entries, unlike the employee and group lists, so
		/// consumers must handle null items.
		/// </summary>
		[JsonProperty("jobs")]
		public List<Guid?> EnabledJobs { get; set; }

		[JsonProperty("serviceItems")]
		public List<Guid?> EnabledServiceItems { get; set; }

		/// <summary>
		/// Nullable, so a missing includeAllItems stays distinct from an explicit false.
		/// </summary>
		[JsonProperty("includeAllItems")]
		public bool? IncludeAllItems { get; set; }

		/// <summary>
		/// Exclusion lists are separate from the enabled lists and may be null when absent from the
		/// JSON.
		/// </summary>
		[JsonProperty("excludeEmployees")]
		public List<Guid> ExcludeEmployees { get; set; }

		[JsonProperty("excludeGroups")]
		public List<Guid> ExcludeGroups { get; set; }

		[JsonProperty("excludeJobs")]
		public List<Guid> ExcludeJobs { get; set; }

		[JsonProperty("excludeServiceItems")]
		public List<Guid> ExcludeServiceItems { get; set; }
	}
}
