/*
 * Holds the shared identity of a user-entered custom field value and turns its type into the wire
 * string used in JSON. Derived types can extend Validate, ToJson and ToClockEventJson. Both JSON
 * builders call TypeToString, so an unmapped type throws while serializing.
 */
using Newtonsoft.Json.Linq;
using System;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Base class for user provided information with a clock event.
    /// <para>Derived types include text, number and list.</para>
    /// </summary>
    public abstract class BaseCustomFieldValue
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public CustomFieldType Type { get; set; }

        /// <summary>
        /// Only the name is checked here; a null or empty name throws ArgumentException.
        /// </summary>
        public virtual void Validate()
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("Custom field name is required");
            }
        }

        public virtual JObject ToJson()
        {
            return new JObject {
                { "type", TypeToString() }
            };
        }

        /// <summary>
        /// Adds guid and name to the type key that ToJson writes on its own.
        /// </summary>
        public virtual JObject ToClockEventJson()
        {
            return new JObject {
                { "guid", Guid },
                { "type", TypeToString() },
                { "name", Name }
            };
        }

        private string TypeToString()
        {
            // Text maps to "string", not "text"; any other enum value throws
            // NotImplementedException.
            switch (Type)
            {
                case CustomFieldType.Text:
                    return "string";
                case CustomFieldType.Number:
                    return "number";
                case CustomFieldType.List:
                    return "list";
                default:
                    throw new NotImplementedException($"Unknown type: {Type}");
            }
        }
    }
}
