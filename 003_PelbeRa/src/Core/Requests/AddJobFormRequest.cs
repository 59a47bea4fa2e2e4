/*
 * Holds the form fields for a new job, each mapped by a JsonProperty attribute to a camelCase key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to create a new job in the company
	/// </summary>
	public class AddJobFormRequest : BaseRequest
	{
		[JsonProperty("name")]
		public String Name { get; set; }

		[JsonProperty("description")]
		public String Description { get; set; }

		/// <summary>
		/// Code is nullable, so an unset code stays null rather than zero.
		/// </summary>
		[JsonProperty("code")]
		public Int32? Code { get; set; }

        [JsonProperty("status")]
		public String Status { get; set; }

        [JsonProperty("accessControl")]
		public String AccessControl { get; set; }

		/// <summary>
		/// Parent and access-list ids are strings, not Guid values, so this type does not check
		/// their format.
		/// </summary>
		[JsonProperty("parentGuid")]
		public String ParentGuid { get; set; }

		[JsonProperty("employeeAccessList")]
		public List<String> EmployeeAccessList { get; set; }

		[JsonProperty("groupAccessList")]
		public List<String> GroupAccessList { get; set; }

		/// <summary>
		/// Not nullable, so it serializes as false when never set.
		/// </summary>
		[JsonProperty("otExempt")]
		public bool OtExempt { get; set; }
	}
}
