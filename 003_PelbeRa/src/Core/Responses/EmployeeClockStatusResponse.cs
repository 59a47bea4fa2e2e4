/*
 * Reads one employee's current clock State from the currentState JSON key.
 */
using Newtonsoft.Json;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public sealed class EmployeeClockStatusResponse : BaseResponse
    {
        [JsonProperty("currentState")]
        public State State { get; set; }
    }
}
