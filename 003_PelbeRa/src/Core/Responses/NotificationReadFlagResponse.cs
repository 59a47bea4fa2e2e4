/*
 * Reads the unread notification count from the nested payload.unreadCount value after a read-flag
 * change; Payload stays null when the key is absent.
 */
using Newtonsoft.Json;

namespace PelbeRa.Core.Responses
{
    [JsonObject(MemberSerialization.OptIn)]
    public class NotificationReadFlagResponse : BaseResponse
    {
        [JsonObject(MemberSerialization.OptIn)]
        public class NotificationReadFlagResponsePayload
        {
            [JsonProperty("unreadCount")]
            public int UnreadCount { get; set; }
        }

        [JsonProperty("payload")]
        public NotificationReadFlagResponsePayload Payload { get; set; }
    }
}
