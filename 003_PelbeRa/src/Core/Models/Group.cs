/*
 * A named employee group with a Guid and description; each listed Employee is read and written
 * through EmployeeConverter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Group
    {
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("employees")]
        public List<Employee> Employees { get; set; }
    }
}
