/*
 * Reply to an offline clock event sync: a request ID, an optional code and message, and a payload
 * holding an optional error and a list of employee statuses.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class SyncOfflineClockEventsPayload
    {
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error;

        /// <summary>
        /// Get-only but pre-created, so deserialization adds the entries to this existing list.
        /// </summary>
        [JsonProperty("employeeStatusList")]
        public List<EmployeeStatus> EmployeeStatusList { get; } = new List<EmployeeStatus>();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public sealed class SyncOfflineClockEventsResponse : BaseResponse
    {
        [JsonProperty("requestID")]
        public Guid RequestID;

        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code;

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message;

        /// <summary>
        /// Code, message and payload are left out when null on serialization, as is the payload's
        /// error.
        /// </summary>
        [JsonProperty("payload", NullValueHandling = NullValueHandling.Ignore)]
        public SyncOfflineClockEventsPayload Payload;
    }
}
