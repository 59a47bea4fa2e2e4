using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{    
    /// <summary>
    /// The member Text travels as "string", not "text". Renaming members is harmless, but editing
    /// the EnumMember values changes the JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CustomFieldType
    {
        /// <summary>
        /// Field type is a number
        /// </summary>
        [EnumMember(Value = "number")]
        Number,

        /// <summary>
        /// Field type is a string (text)
        /// </summary>
        [EnumMember(Value = "string")]
        Text,

        /// <summary>
        /// Field type is a list of values
        /// </summary>
        [EnumMember(Value = "list")]
        List
    }
}
