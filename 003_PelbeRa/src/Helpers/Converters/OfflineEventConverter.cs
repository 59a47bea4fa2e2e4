/*
 * Writes an OfflineEvent as a JSON object with rootId, employeeGuid, body and createDate.
 * CanConvert matches only that exact type, and ReadJson throws NotSupportedException, so the
 * converter is write-only.
 */
namespace PelbeRa.Helpers.Converters
{
    using System;
    using Newtonsoft.Json;
    using PelbeRa.Core.Models;

    internal class OfflineEventConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(OfflineEvent);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var packet = (OfflineEvent)value;
            writer.WriteStartObject();
            writer.WritePropertyName("rootId");
            writer.WriteValue(packet.RootId);
            writer.WritePropertyName("employeeGuid");
            writer.WriteValue(packet.EmployeeGuid);
            writer.WritePropertyName("body");
            // WriteRawValue copies the string into the output unquoted, so EventDetailsJsonString
            // must already be valid JSON text; body then nests as a JSON value instead of
            // appearing as a quoted string.
            writer.WriteRawValue(packet.EventDetailsJsonString);
            writer.WritePropertyName("createDate");
            writer.WriteValue(packet.CreateDate);
            writer.WriteEndObject();
        }
    }
}
