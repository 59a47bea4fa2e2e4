using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Represents a Web extension item within the NorriNo system.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class WebExtension
    {
        /// <summary>
        /// Can be index/local/url
        /// </summary>
        [JsonProperty("type")]
        public WebExtensionType Type { get; set; }

        /// <summary>
        /// Should end-user be authenticated user or not.
        /// </summary>
        [JsonProperty("auth")]
        public bool Auth { get; set; }

        /// <summary>
        /// This is the page title part
        /// Only for 'Web Extensions' 
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Url to show in web extension tag.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Menu names
        /// </summary>
        [JsonProperty("menuName")]
        public Dictionary<string, string> MenuName { get; set; }

        /// <summary>
        /// menu Icon small base64 encoded
        /// </summary>
        [JsonProperty("menuIcon")]
        public string menuIcon { get; set; }

        /// <summary>
        /// menu Icon size in pixels
        /// </summary>
        [JsonProperty("menuIconSize")]
        public int menuIconSize { get; set; }

        /// <summary>
        /// Menu name location value
        /// </summary>
        [JsonProperty("location")]
        public int location { get; set; }

        /// <summary>
        /// Camera permission
        /// </summary>
        [JsonProperty("cameraPermission")]
        public bool cameraPermission { get; set; }

        /// <summary>
        /// Replace originally menu out.
        /// </summary>
        [JsonProperty("replaceMenu")]
        public string replaceMenu { get; set; }

        /// <summary>
        /// MenuName starts empty so lookups never hit null when the payload omits it.
        /// </summary>
        public WebExtension()
        {
            MenuName = new Dictionary<string, string>();
            cameraPermission = false;
        }
    }
}
