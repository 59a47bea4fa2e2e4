/*
 * JSON model of one notification: its guid, kind and type strings, optional sender guid and name,
 * message, content and subject, and its create, received and read dates. Content, subject and the
 * received and read dates are left out of the serialized JSON when they are null.
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class UserNotification
    {

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fromEmployeeGuid")]
        public Guid? FromGuid { get; set; }

        [JsonProperty("fromName")]
        public string FromName { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public string WebviewContent { get; set; }

        [JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [JsonProperty("createDate")]
        public DateTimeOffset CreateDate { get; set; }

        [JsonProperty("receivedDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? ReceivedDate { get; set; }

        [JsonProperty("readDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? ReadDate { get; set; }

        /// <summary>
        /// Has no JsonProperty, so under OptIn it is never written to or read from JSON and starts
        /// false.
        /// </summary>
        public bool ToBeDeleted { get; set; }
    }
}
