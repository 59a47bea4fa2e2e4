using System;
using Newtonsoft.Json;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Current clock status of the employee as returned at login.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class State
    {
        /// <summary>
        /// If the user is clocked in this will refer to the user's Job Guid, otherwise it will be null.
        /// </summary>
        [JsonProperty("currentJobGuid")]
        public Guid? CurrentJobGuid { get; set; }

        /// <summary>
        /// If the user is clocked in this will refer to the user's Service Item Guid, otherwise it will be null.
        /// </summary>
        [JsonProperty("currentServiceItemGuid")]
        public Guid? CurrentServiceItemGuid { get; set; }

        /// <summary>
        /// If the user is clocked in this will refer to the user's Clock In Time, otherwise it will be null.
        /// </summary>
        [JsonProperty("clockInTime")]
        public DateTimeOffset? ClockInTime { get; set; }

        /// <summary>
        /// If the user is clocked in, then the RootId is the record id of the first clock in event
        /// </summary>
        [JsonProperty("rootId")]
        public long? RootId { get; set; }

        /// <summary>
        /// If the user is clocked in, then the RootGuid is the guid of the first clock in event
        /// </summary>
        [JsonProperty("clockInRootGuid")]
        public Guid? RootGuid { get; set; }
        /// <summary>
        /// Equal to ClockState.ClockedOut or ClockState.ClockedIn
        /// </summary>
        [JsonProperty("clockedIn")]
        public ClockState ClockState { get; set; }

        /// <summary>
        /// What duration has this shift been clocked in for (minutes)
        /// </summary>
        [JsonProperty("duration")]
        public long Duration { get; set; }

        /// <summary>
        /// Only ClockedIn counts; any other state value means not clocked in.
        /// </summary>
        public bool IsClockedIn()
        {
            return this.ClockState == ClockState.ClockedIn;
        }
    }
}
