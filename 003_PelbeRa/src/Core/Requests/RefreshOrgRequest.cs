/*
 * Asks for organization data for one employee and fails validation without an employee guid.
 */
using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to refresh org data
	/// </summary>
    sealed public class RefreshOrgRequest : BaseRequest
    {
        [JsonProperty("employeeGuid")]
        public Guid? EmployeeGuid { get; set; }

        /// <summary>
        /// Version has no JsonProperty, so Json.NET writes it under its own name, Version.
        /// </summary>
        public Int32 Version { get; set; }

        public override void Validate()
        {
            //Do nested validations
            base.Validate();

            if (EmployeeGuid == null)
            {
                throw new ArgumentException("EmployeeGuid is required for this operation");
            }
        }
    }
}
