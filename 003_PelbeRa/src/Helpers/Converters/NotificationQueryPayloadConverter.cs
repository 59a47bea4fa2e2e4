/*
 * Reads a response object into a NotificationQueryPayload by turning the list under
 * payload.notifications into UserNotification objects; it only reads, since CanConvert and
 * WriteJson both throw NotSupportedException.
 */
namespace PelbeRa.Helpers.Converters
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    internal class NotificationQueryPayloadConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var notificationPayload = new NotificationQueryPayload();

            // The whole object is loaded first so the nested payload node can be found by name;
            // with no payload key, Notifications keeps whatever value the new instance starts
            // with.
            var jObject = JObject.Load(reader);
            var payloadNode = jObject["payload"];

            if (payloadNode != null)
            {
                // ToObject with no serializer argument uses Json.NET's default settings, not those
                // of the serializer passed to ReadJson.
                notificationPayload.Notifications = payloadNode["notifications"].ToObject<List<UserNotification>>();
            }

            return notificationPayload;
        }
    }
}
