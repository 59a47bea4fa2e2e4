/*
 * Parses a group status reply by hand, and lets each result be serialized back out. The
 * clockStatus object maps employee Guid keys to entries, and each entry yields one
 * GroupStatusResponseItem, added in JSON order. ClockState comes from EnumUtils parsing the status
 * string. Job Guid, root id, root Guid and clock-in time are copied only when their keys are
 * present.
 */
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Helpers;
using System;
using PelbeRa.Helpers.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Responses
{
    public sealed class GroupStatusResponse : BaseResponse
    {
        public List<GroupStatusResponseItem> GroupStatus { get; } = new List<GroupStatusResponseItem>();

        public GroupStatusResponse(string jsonString)
        {
            JObject obj = JObject.Parse(jsonString);
            var itemList = obj.Value<JObject>("clockStatus").Properties();
            foreach (var pair in itemList)
            {
                // Each entry must be a JSON object; the cast throws otherwise.
                var item = (JObject)pair.First;
                GroupStatusResponseItem status = new GroupStatusResponseItem
                {
                    EmployeeGuid = GuidHelper.ParseString(pair.Name),
                    ClockState = (ClockState)EnumUtils.ParseStringValue(
                        item.Value<string>("status"), typeof(ClockState))
                };

                // Absent keys leave the nullable properties null, so the item omits them when
                // serialized.
                if (item["jobGuid"] != null)
                {
                    status.JobGuid = GuidHelper.ParseStringIfExists(item.Value<string>("jobGuid"));
                }

                if (item["clockedInRootId"] != null)
                {
                    // A present JSON null reads as null.
                    status.RootId = item.Value<long?>("clockedInRootId");
                }

                // The key here is clockInRootGuid, unlike clockedInRootId above; the item's
                // JsonProperty names match both spellings.
                if (item["clockInRootGuid"] != null)
                {
                    status.RootGuid = GuidHelper.ParseStringIfExists(item.Value<string>("clockInRootGuid"));
                }

                if (item["clockInTime"] != null)
                {
                    // A present JSON null gives null through Newtonsoft's DateTime? conversion.
                    status.ClockInTime = item.Value<DateTime?>("clockInTime");
                }

                this.GroupStatus.Add(status);
            }
        }
    }

    /// <summary>
    /// Opt-in attributes give the item its own JSON names, and the four nullable fields are dropped
    /// from output when null.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class GroupStatusResponseItem
    {
        [JsonProperty("employeeGuid")]
        public System.Guid EmployeeGuid { get; set; }

        [JsonProperty("clockState")]
        public ClockState ClockState { get; set; }

        [JsonProperty("clockInTime", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ClockInTime { get; set; }

        [JsonProperty("jobGuid", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? JobGuid { get; set; }

        [JsonProperty("clockedInRootId", NullValueHandling = NullValueHandling.Ignore)]
        public long? RootId { get; set; }

        [JsonProperty("clockInRootGuid", NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? RootGuid { get; set; }
    }
}
