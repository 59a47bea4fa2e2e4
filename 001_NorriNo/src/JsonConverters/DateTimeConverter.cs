/*
 * Newtonsoft.Json converter that reads a JSON date as a nullable DateTimeOffset and writes it back
 * as an ISO 8601 string via GetISO8601String. Integers are read as Unix milliseconds, strings go
 * through DateTimeHelper.TryParse, and tokens the reader already parsed as dates are cast.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using PelbeRa.Helpers;

namespace NorriNo.JsonConverters
{
    class DateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(String) || objectType == typeof(long);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JToken jsonToken = JToken.Load(reader);

            if (reader.TokenType == JsonToken.Integer)
            {
                return jsonToken.Value<long>().FromUnixTimeMilliseconds();
            }
            else if (reader.TokenType == JsonToken.String)
            {
                string strData = jsonToken.Value<string>();

                DateTimeOffset? result = null;
                // A string that DateTimeHelper.TryParse rejects falls through to the final return
                // instead of throwing.
                if (DateTimeHelper.TryParse(strData, out result))
                    return result;
            }
            else if (reader.TokenType == JsonToken.Date)
            {
                // A reader that parses dates itself hands the ISO 8601 string over as a date.
                return (DateTimeOffset)jsonToken;
            }
            // Unparseable strings and any token type other than integer, string or date all yield
            // null.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var offset = value as DateTimeOffset?;
            if(offset.HasValue)
            {
                writer.WriteValue(offset.Value.GetISO8601String());
            }
        }
    }
}
