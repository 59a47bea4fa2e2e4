namespace PelbeRa.Helpers.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    /// <summary>
    /// Custom field values of a clock request ("customFieldData"). The values carry a name but no
    /// guid, and their ToJson holds neither, so the list goes out as an object keyed by field
    /// name: {"Color": {"type":"list","value":3,"list_name":"Red"}, "Notes": {"type":"string",
    /// "value":"abc"}}. Reading turns that back into the values, the key becoming the Name.
    /// </summary>
    public class CustomFieldValueListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<BaseCustomFieldValue>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var values = new List<BaseCustomFieldValue>();
            foreach (var property in JObject.Load(reader).Properties())
            {
                var item = (JObject)property.Value;
                var value = CreateValue(item);
                value.Name = property.Name;

                if (value is TextCustomFieldValue text)
                {
                    text.Value = item.Value<string>("value");
                }
                else if (value is NumberCustomFieldValue number)
                {
                    // The JSON holds the invariant form (see NumberCustomFieldValue.ToJson).
                    var valueText = item.Value<string>("value");
                    number.ValueString = double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed.ToString() : valueText;
                }
                else if (item["value"] != null)
                {
                    // A list value without a selected item has no list keys (see ListCustomFieldValue.ToJson).
                    ((ListCustomFieldValue)value).Value = new ListCustomFieldItem
                    {
                        Name = item.Value<string>("list_name"),
                        Code = item.Value<int>("value")
                    };
                }

                values.Add(value);
            }

            return values;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var values = value as List<BaseCustomFieldValue>;
            if (values == null)
            {
                writer.WriteNull();
                return;
            }

            var jObject = new JObject();
            foreach (var v in values)
            {
                // A second value with the same name replaces the first.
                jObject[v.Name] = v.ToJson();
            }

            jObject.WriteTo(writer);
        }

        /// <summary>
        /// New empty value of the class that the entry's "type" names ("string", "number", "list").
        /// </summary>
        internal static BaseCustomFieldValue CreateValue(JObject item)
        {
            switch (item["type"].ToObject<CustomFieldType>())
            {
                case CustomFieldType.Number:
                    return new NumberCustomFieldValue();
                case CustomFieldType.List:
                    return new ListCustomFieldValue();
                default:
                    return new TextCustomFieldValue();
            }
        }
    }
}
