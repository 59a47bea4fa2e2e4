using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelbeRa.Core.Requests {
	/// <summary>
	/// Sent as the lowercase EnumMember strings. Unknown comes first, so an unset or default value
	/// reads as Unknown rather than as a permission state. Denied and Restricted are separate
	/// values, and both mean location is unavailable. An unrecognized incoming string throws
	/// instead of mapping to Unknown.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum GeoLocationAuthStatus {
        /// <summary>
        /// Unknown or cannot be determined.
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown,

        /// <summary>
        /// Permission was granted to access the user's current location. Location
        /// services are on and your app may call the Location APIs.
        /// </summary>
        [EnumMember(Value = "authorized")]
        Authorized,

        /// <summary>
        /// Permission was denied. The user may have explicitly denied permission for
        /// this client, or location services are turned off globally.
        /// </summary>
        [EnumMember(Value = "denied")]
        Denied,

        /// <summary>
        /// The client is not authorized to use location services. The user cannot
        /// enable location services, possibly due to active restrictions such as
        /// parental controls being in place.
        /// </summary>
        [EnumMember(Value = "restricted")]
        Restricted
	}
}
