/*
 * Describes one side, in or out, of a clock event: how it was made, an optional report, custom
 * field values, and the app and device that sent it. AppPlatform has a private setter; code
 * changes it only through SetAppPlatform, which maps a ClientPlatform value to a Platform code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ClockEventDetails
    {
        [JsonProperty("method")]
        public ClockMethod ClockMethod { get; set; }

        [JsonProperty("report", NullValueHandling = NullValueHandling.Ignore)]
        public ClockEventReport Report { get; set; }

        [JsonProperty("customFields")]
        [JsonConverter(typeof(ClockEventCustomFieldValueListConverter))]        
        public List<BaseCustomFieldValue> CustomFieldValues { get; set; }       

        [JsonProperty("userAgent")]
        public string UserAgent { get; set; }

        [JsonProperty("appVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string AppVersion { get; set; }

        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceModel { get; set; }

        /// <summary>
        /// A value type, so the Ignore setting never drops it, and Unknown (0) is still written.
        /// </summary>
        [JsonProperty("appPlatform", NullValueHandling = NullValueHandling.Ignore)]
        public Platform AppPlatform { get; private set; }

        [JsonProperty("osVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string OSVersion { get; set; }

        public void SetAppPlatform(ClientPlatform platform)
        {
            // Windows maps to WinPhone, and any ClientPlatform value not listed falls to Unknown.
            switch (platform)
            {
                case ClientPlatform.Android:
                    AppPlatform = Platform.Android;
                    break;
                case ClientPlatform.BlackBerry:
                    AppPlatform = Platform.BlackBerry;
                    break;
                case ClientPlatform.iOS:
                    AppPlatform = Platform.iOS;
                    break;
                case ClientPlatform.Windows:
                    AppPlatform = Platform.WinPhone;
                    break;
                default:
                    AppPlatform = Platform.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Explicit numbers fix each member's value, so reordering the members does not change what
        /// is stored.
        /// </summary>
        public enum Platform
        {
            Unknown = 0,
            iOS = 10,
            WinPhone = 30,
            Android = 40,
            BlackBerry = 80
        }
    }
}
