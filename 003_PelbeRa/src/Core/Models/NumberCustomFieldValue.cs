using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Value and ValueString are kept in step. Either setter updates the other field directly, so
    /// the two never call each other in a loop.
    /// </summary>
    public sealed class NumberCustomFieldValue : BaseCustomFieldValue
    {
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Uses the current culture's number format, and the text form is what goes into
                // JSON.
                ValueString = _value.ToString();
            }
        }
        private string _valueString;
        public string ValueString
        {
            get { return _valueString; }
            set
            {
                _valueString = value;
                var validNumberValue = true;
                double doubleResult = 0;
                // An empty or null string parses as 0. Text that is not a number is kept as typed,
                // and the previous number stays.
                if (!string.IsNullOrEmpty(value))
                    validNumberValue = double.TryParse(value, out doubleResult);                    

                if (validNumberValue)
                    _value = doubleResult;
            }
        }

        public NumberCustomFieldValue()
        {
            this.Type = CustomFieldType.Number;
            this.Value = 0;
        }

        /// <summary>
        /// The value goes out as the text form, not a JSON number.
        /// </summary>
        public override JObject ToJson()
        {            
            var jObj = base.ToJson();            
            jObj.Add("value", new JValue(ValueString));
            return jObj;
        }

        public override JObject ToClockEventJson()
        {
            var jObj = base.ToClockEventJson();            
            jObj.Add("value", new JValue(ValueString));
            return jObj;
        }
    }
}
