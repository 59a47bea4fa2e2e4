using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// ServiceItems based on job for Linked Mode clocking.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class JobAssignment
    {
        /// <summary>
        /// List of jobs guids linked to the service item (Used when JobAccessControl=OnlySpecifiedJobs).
        /// </summary>
        [JsonProperty("jobGuids")]
        public List<Guid> JobGuids { get; set; }
    }
}
