using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Serialized as the EnumMember string, not the number. Changing a Value string breaks JSON
    /// exchange, and an unlisted string fails deserialization.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ActivityNotesSetting
    {
        /// <summary>
        /// Notes are disabled.
        /// </summary>
        [EnumMember(Value = "disabled")]
        Disabled,

        /// <summary>
        /// Only textual accompanying notes are permitted.
        /// </summary>
        [EnumMember(Value = "textOnly")]
        TextOnly,

        /// <summary>
        /// A text file attachment can be included as an attachment.
        /// </summary>
        [EnumMember(Value = "textFile")]
        TextFile
    }
}
