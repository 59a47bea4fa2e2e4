namespace PelbeRa.Helpers.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    /// <summary>
    /// Custom field values of a clock event: an array of each value's ToClockEventJson,
    /// {"guid","type","name","value"} or, for a list, {"guid","type","name","listItemGuid",
    /// "listItemName","listItemValue"}. Reading builds the values back from that shape.
    /// </summary>
    public class ClockEventCustomFieldValueListConverter : JsonConverter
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
            foreach (JObject item in JArray.Load(reader))
            {
                var value = CustomFieldValueListConverter.CreateValue(item);
                value.Guid = item["guid"]?.ToObject<Guid>() ?? Guid.Empty;
                value.Name = item.Value<string>("name");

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
                else if (item["listItemValue"] != null)
                {
                    ((ListCustomFieldValue)value).Value = new ListCustomFieldItem
                    {
                        Guid = item["listItemGuid"]?.ToObject<Guid>() ?? Guid.Empty,
                        Name = item.Value<string>("listItemName"),
                        Code = item.Value<int>("listItemValue")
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

            var jArray = new JArray();
            foreach (var v in values)
            {
                jArray.Add(v.ToClockEventJson());
            }

            jArray.WriteTo(writer);
        }
    }
}
