/*
 * Server reply after adding a job. It maps the job's guid, parent, creation date, name,
 * description, code, status, access control and access lists from JSON onto properties.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public class AddJobFormResponse : BaseResponse
    {
        public AddJobFormResponse()
            : base()
        {
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("parentGuid")]
        public Guid? ParentGuid { get; set; }

        /// <summary>
        /// Kept as the raw string; no date parsing happens here.
        /// </summary>
        [JsonProperty("createDate")]
        public string CreateDate { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("accessControl")]
        public string AccessControl { get; set; }

        /// <summary>
        /// No initializer, so these stay null when the JSON omits them.
        /// </summary>
        [JsonProperty("employeeAccessList")]
        public List<string> EmployeeAccessList { get; set; }

        [JsonProperty("groupAccessList")]
        public List<string> GroupAccessList { get; set; }

        /// <summary>
        /// Reads false when the key is absent.
        /// </summary>
        [JsonProperty("otExempt")]
        public bool OtExempt { get; set; }

    }
}
