namespace PelbeRa.Helpers.Converters
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Reads a week day given as a number (0 = Sunday) or a day name in any case; writes the
    /// lower-case day name, such as "monday".
    /// </summary>
    public class DayOfWeekConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DayOfWeek);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return (DayOfWeek)Convert.ToInt32(reader.Value);
            }

            if (reader.TokenType == JsonToken.String)
            {
                var text = (string)reader.Value;
                int number;
                if (int.TryParse(text, out number))
                {
                    return (DayOfWeek)number;
                }

                return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), text, true);
            }

            throw new JsonSerializationException($"Unexpected token {reader.TokenType} for a week day");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DayOfWeek)value).ToString().ToLowerInvariant());
        }
    }
}
