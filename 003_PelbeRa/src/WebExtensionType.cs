/*
 * Lists the web extension types; DrawerWebsite is serialized as drawerWebsite.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa
{

    [JsonConverter(typeof(StringEnumConverter))]
    public enum WebExtensionType
    {
	    [EnumMember(Value = "drawerWebsite")]
	    DrawerWebsite
    }
}
