namespace PelbeRa.Helpers.Converters
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    /// <summary>
    /// Reads the org's custom field array into TextCustomField, NumberCustomField or
    /// ListCustomField by each entry's "type"; writes each field with its own tagged properties.
    /// </summary>
    public class CustomFieldListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<BaseCustomField>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var fields = new List<BaseCustomField>();
            foreach (JObject item in JArray.Load(reader))
            {
                // An unknown type string fails here, as it does for any CustomFieldType value.
                BaseCustomField field;
                switch (item["type"].ToObject<CustomFieldType>())
                {
                    case CustomFieldType.Number:
                        field = new NumberCustomField();
                        break;
                    case CustomFieldType.List:
                        field = new ListCustomField();
                        break;
                    default:
                        field = new TextCustomField();
                        break;
                }

                serializer.Populate(item.CreateReader(), field);
                fields.Add(field);
            }

            return fields;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            JArray.FromObject(value, serializer).WriteTo(writer);
        }
    }
}
