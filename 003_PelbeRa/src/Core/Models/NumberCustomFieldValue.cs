using System.Globalization;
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
                // Uses the current culture's number format, the same as typed text; the JSON
                // methods turn it into the invariant form.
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
        /// The value goes out as text, not a JSON number; a number in the current culture's
        /// format goes out in the invariant culture's (1,5 as 1.5), any other text as it is.
        /// </summary>
        public override JObject ToJson()
        {            
            var jObj = base.ToJson();            
            jObj.Add("value", new JValue(double.TryParse(ValueString, out var number) ? number.ToString(CultureInfo.InvariantCulture) : ValueString));
            return jObj;
        }

        public override JObject ToClockEventJson()
        {
            var jObj = base.ToClockEventJson();            
            jObj.Add("value", new JValue(double.TryParse(ValueString, out var number) ? number.ToString(CultureInfo.InvariantCulture) : ValueString));
            return jObj;
        }
    }
}
