/*
 * Parses a group clock-out reply by hand. The clockedOut object maps each employee Guid key
 * straight to a boolean, and each pair becomes one GroupClockOutResponseItem, added in JSON order.
 * The parameterless constructor leaves the list empty.
 */
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Helpers;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PelbeRa.Core.Responses
{
    public sealed class GroupClockOutResponse : BaseResponse
    {
        public List<GroupClockOutResponseItem> ClockedOut { get; } = new List<GroupClockOutResponseItem>();

        public GroupClockOutResponse() { }

        public GroupClockOutResponse(string jsonString)
        {
            JObject obj = JObject.Parse(jsonString);
            var itemList = obj.Value<JObject>("clockedOut").Properties();
            foreach(var pair in itemList)
            {
                // Values here are bare booleans, not objects as in the clock-in reply; the cast to
                // JValue throws if an entry is an object.
                var clockedOut = (bool)((JValue)pair.First);
                this.ClockedOut.Add(new GroupClockOutResponseItem
                    (
                        GuidHelper.ParseString(pair.Name),
                        clockedOut
                    ));
            }
        }
    }

    /// <summary>
    /// One employee's clock-out result, with both values given through the constructor.
    /// </summary>
    public sealed class GroupClockOutResponseItem
    {
        public System.Guid EmployeeGuid { get; set; }
        public bool ClockedOut { get; set; }

        public GroupClockOutResponseItem(System.Guid employeeGuid, bool clockedOut)
        {
            this.EmployeeGuid = employeeGuid;
            this.ClockedOut = clockedOut;
        }
    }
}
