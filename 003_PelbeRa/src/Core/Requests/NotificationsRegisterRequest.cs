using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to register a device for push notifications
	/// </summary>
	public class NotificationsRegisterRequest : BaseRequest
	{
		/// <summary>
		/// Whether the device allows push notifications to be received
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum PushNotificationsAllowedType
		{
			/// <summary>
			/// Wire strings "yes", "no" and "unknown" come from EnumMember through
			/// StringEnumConverter.
			/// </summary>
			[EnumMember(Value = "yes")]
			Yes,
			[EnumMember(Value = "no")]
			No,
			[EnumMember(Value = "unknown")]
			Unknown
		}

		/// <summary>
		/// Push notification registration id of the device
		/// </summary>
		[JsonProperty("registrationId")]
		public string RegistrationId { get; set; }

		/// <summary>
		/// Platform of the client device
		/// </summary>
		[JsonProperty("platformType")]
		public ClientPlatform PlatformType { get; set; }

        /// <summary>
        /// Whether push notifications are allowed on the device
        /// </summary>
        [JsonProperty("pushNotificationsAllowed")]
		public PushNotificationsAllowedType PushNotificationsAllowed { get; set; }
	}
}
