/*
 * Serializable alert with a title and message, both set by the only constructor and written under
 * the names Title and Message.
 */
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace NorriNo.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class DisplayAlert
    {
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }

        public DisplayAlert(string title, string message)
        {
            Title = title;
            Message = message;
        }
    }
}
