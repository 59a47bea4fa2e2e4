/*
 * Turns a selected list item into two JSON shapes, adding its name and code to the base class's
 * object, and its Guid too for clock events.
 */
using System;
using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Models
{
    public sealed class ListCustomFieldValue : BaseCustomFieldValue
    {
        public ListCustomFieldItem Value { get; set; }

        public ListCustomFieldValue()
        {
            // Fixes the field type at construction, so callers never set it.
            Type = CustomFieldType.List;
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            // With no selected item, only the base fields are emitted.
            if (Value != null)
            {
                json.Add("list_name", new JValue(Value.Name));
                json.Add("value", new JValue(Value.Code));
            }
            return json;
        }

        public override JObject ToClockEventJson()
        {
            var json = base.ToClockEventJson();
            // Null check mirrors ToJson, so both shapes omit item keys together.
            if (Value != null)
            {
                json.Add("listItemGuid", Value.Guid);
                json.Add("listItemName", new JValue(Value.Name));
                json.Add("listItemValue", new JValue(Value.Code));
            }
            return json;
        }
    }
}
