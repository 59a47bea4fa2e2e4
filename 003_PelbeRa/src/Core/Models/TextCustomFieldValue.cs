/*
 * Holds a text custom field: the constructor marks it as the text type, and both JSON builders
 * extend the base class's object with the string under "value".
 */
namespace PelbeRa.Core.Models
{
    public sealed class TextCustomFieldValue : BaseCustomFieldValue
    {
        /// <summary>
        /// Gets or sets the text value.
        /// </summary>
        public string Value { get; set; }

        public TextCustomFieldValue()
        {
            Type = CustomFieldType.Text;
        }

        /// <summary>
        /// To the json.
        /// </summary>
        /// <returns>The json.</returns>
        public override Newtonsoft.Json.Linq.JObject ToJson()
        {
            var result = base.ToJson();

            // JObject.Add throws if the base result already has a "value" key; a null Value is
            // written as JSON null.
            result.Add("value", Value);

            return result;
        }

        public override Newtonsoft.Json.Linq.JObject ToClockEventJson()
        {
            var result = base.ToClockEventJson();

            // Same key as ToJson, so both outputs carry the text identically.
            result.Add("value", Value);

            return result;
        }
    }
}
