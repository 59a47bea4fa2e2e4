using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
    /// <summary>
    /// Request to get the clocking status of a group of employees
    /// </summary>
    public sealed class GroupStatusRequest : BaseRequest
    {
        /// <summary>
        /// Group Guid
        /// </summary>
        public Guid GroupGuid { get; set; }
    }
}
