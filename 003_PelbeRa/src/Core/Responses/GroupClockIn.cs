/*
 * Parses a group clock-in reply by hand. The clockedIn object maps each employee Guid key to an
 * entry holding a flag, a root id and a root Guid. Each key becomes one GroupClockInResponseItem,
 * added in JSON order. The parameterless constructor leaves the list empty.
 */
using System.Collections.Generic;
using PelbeRa.Helpers;
using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Responses
{
    public sealed class GroupClockInResponse : BaseResponse
    {
        public List<GroupClockInResponseItem> ClockedIn { get; } = new List<GroupClockInResponseItem>();
        
        public GroupClockInResponse() { }

        public GroupClockInResponse(string jsonString)
        {
            JObject obj = JObject.Parse(jsonString);
            var itemList = obj.Value<JObject>("clockedIn").Properties();
            foreach(var pair in itemList)
            {
                // Each property value must be a JSON object; the cast throws InvalidCastException
                // otherwise.
                var item = (JObject)pair.First;
                // An employee not clocked in may send a null root id and Guid, or none; both read
                // as null.
                this.ClockedIn.Add(new GroupClockInResponseItem
                {
                    EmployeeGuid = GuidHelper.ParseString(pair.Name),
                    ClockedIn = item.Value<bool>("clockedIn"),
                    RootId = item.Value<long?>("clockedInRootId"),
                    RootGuid = GuidHelper.ParseStringIfExists(item.Value<string>("clockedInRootGuid"))
                });
            }
        }
    }

    /// <summary>
    /// One employee's clock-in result; RootId and RootGuid are null when the reply gives no value.
    /// </summary>
    public sealed class GroupClockInResponseItem
    {
        public System.Guid EmployeeGuid { get; set; }
        public bool ClockedIn { get; set; }
        public long? RootId { get; set; }
        public System.Guid? RootGuid { get; set; }
    }
}
