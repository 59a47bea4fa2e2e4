/*
 * Writes an UpdatePositionRequest as a bare JSON array with one object per entry in Locations, in
 * list order, each timestamp formatted by DateTimeHelper.GetISO8601String. CanConvert matches only
 * that exact type, and reading throws NotSupportedException.
 */
namespace PelbeRa.Helpers.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;
    using PelbeRa.Core.Requests;

    internal class UpdatePositionRequestConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UpdatePositionRequest);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var request = (UpdatePositionRequest)value;
            var jArray = new JArray();
            // Only Locations is written; an empty list produces [] rather than an object.
            foreach (var l in request.Locations)
            {
                var location = new JObject();
                location.Add("latitude", new JValue(l.Latitude));
                location.Add("longitude", new JValue(l.Longitude));
                location.Add("altitude", new JValue(l.Altitude));
                location.Add("accuracy", new JValue(l.Accuracy));
                location.Add("gpsTime", new JValue(DateTimeHelper.GetISO8601String(l.Timestamp)));
                // violatedGeofenceGuid appears only for points where it is set; for the others the
                // key is omitted, not written as null.
                if (l.ViolatedGeofenceGuid != null)
                {
                    location.Add("violatedGeofenceGuid", new JValue(l.ViolatedGeofenceGuid));
                }

                jArray.Add(location);
            }

            jArray.WriteTo(writer);
        }
    }
}
