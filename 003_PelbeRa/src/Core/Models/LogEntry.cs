/*
 * A timestamped log message with the name of the function that logged it; ToString renders it for
 * display.
 */
using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class LogEntry
    {
        [JsonProperty("funcName")]
        public string FunctionName { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        [JsonProperty("date")]
        public DateTimeOffset Date { get; set; }

        public LogEntry(string functionName, string message, DateTimeOffset date)
        {
            this.FunctionName = functionName;
            this.Message = message;
            this.Date = date;
        }

        public override string ToString()
        {     
            // Converts to local time, and "tt" takes the culture's AM/PM designator, giving for
            // example "3:07:09.042 PM: message".
            string formattedDate = this.Date.ToLocalTime().ToString("h:mm:ss.fff tt");
            return formattedDate + ": " + this.Message;
        }
    }
}
