/*
 * JSON model wrapping a list of UserNotification, read and written through
 * NotificationQueryPayloadConverter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Helpers;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(NotificationQueryPayloadConverter))]
    public class NotificationQueryPayload
    {
        /// <summary>
        /// An instance built in code starts with an empty, non-null list.
        /// </summary>
        public NotificationQueryPayload()
        {
            Notifications = new List<UserNotification>();
        }

        [JsonProperty("notifications")]
        public List<UserNotification> Notifications { get; set; }
    }
}
