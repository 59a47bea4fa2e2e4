/*
 * Writes an UpdateLookupPositionRequest as a JSON object of four identifiers plus a nested
 * location object. CanConvert matches exactly that request type, and ReadJson throws
 * NotSupportedException, so it only writes.
 */
namespace PelbeRa.Helpers.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;
    using PelbeRa.Core.Requests;

    internal class UpdateLookupPositionRequestConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UpdateLookupPositionRequest);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var request = (UpdateLookupPositionRequest)value;
            var jObject = new JObject
            {
                { "employeeGuid", request.EmployeeGuid },
                { "customerGuid", request.CustomerGuid },
                { "clockEventId", request.ClockEventId },
                { "gpsId", request.GpsId }
            };
            // The location object is always emitted, so the output has the same shape whether or
            // not the request carries a Location.
            var locationObject = new JObject();
            if (request.Location != null)
            {
                locationObject.Add("latitude", request.Location.Latitude);
                locationObject.Add("longitude", request.Location.Longitude);
                locationObject.Add("accuracy", request.Location.Accuracy);
                locationObject.Add("altitude", request.Location.Altitude);
                locationObject.Add("gpsTime", DateTimeHelper.GetISO8601String(request.Location.Timestamp));
                // Status is cast to int so its numeric enum value is sent rather than its name,
                // and it sits inside location, not at top level.
                locationObject.Add("status", (int)request.Status);
            }
            else
            {
                // With no Location, every coordinate is 0 and gpsTime is the moment of
                // serialization in UTC; a request built without a position yields latitude 0,
                // longitude 0, accuracy 0, altitude 0 and the current time.
                locationObject.Add("latitude", 0);
                locationObject.Add("longitude", 0);
                locationObject.Add("accuracy", 0);
                locationObject.Add("altitude", 0);
                locationObject.Add("gpsTime", DateTimeHelper.GetISO8601String(DateTimeOffset.UtcNow));
                locationObject.Add("status", (int)request.Status);
            }

            jObject.Add("location", locationObject);
            jObject.WriteTo(writer);
        }
    }
}
