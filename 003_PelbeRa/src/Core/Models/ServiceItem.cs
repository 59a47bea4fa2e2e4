using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeRa.Helpers;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Represents a service item within the NorriNo system.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class ServiceItem
    {
        /// <summary>
        /// Has a value assigned server side. Used to uniquely identify this service item
        /// </summary>
        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Preset service item code, or null to use the device generated ID; per organization.
        /// </summary>
        [JsonProperty("serviceItemCode")]
        public int? Code { get; set; }

        /// <summary>
        /// Given name of the service item - readonly when syncing from server.
        /// </summary>
        [JsonProperty("name")]
        public String Name { get; set; }

        /// <summary>
        /// Status is used when loading service items from the server.
        /// </summary>
        [JsonProperty("status")]
        public ServiceItemStatus Status { get; set; }

        /// <summary>
        /// Related service item guid, or null if there is no parent service item.
        /// </summary>
        [JsonProperty("parentGuid")]
        public Guid? ParentGuid { get; set; }

        /// <summary>
        /// More details about the service item. (Not used on clocks)
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }


        /// <summary>
        /// Service Item related job access control based on <see cref="JobAcccessControlType"/>.
        /// </summary>
        [JsonProperty("jobAccessControl")]
        public JobAcccessControlType JobAccessControl { get; set; }

        /// <summary>
        /// Service Item jobs for Job Service Mode.
        /// </summary>
        [JsonProperty("JobAssignment")]
        public JobAssignment JobAssignment { get; set; }

        /// <summary>
        /// ServiceItem
        /// </summary>
        public ServiceItem()
        {
            // A JobAssignment with an empty list is always present, so callers need not check for
            // null when the payload omits it.
            JobAssignment = new JobAssignment();
            JobAssignment.JobGuids = new List<Guid>();
        }

        #region SDK helper functions
        /// <summary>
        /// Determines how a service item should be displayed
        /// </summary>
        /// <param name="ServiceItemDisplayFormat">A formatting string to tell how service item codes and names should be displayed</param>
        /// <returns>the servie item's displayable value</returns>
        public string GetDisplayValue(string ServiceItemDisplayFormat)
        {
            // Null or "default" both mean "%code - %name"; for example, code 12 named Repair gives
            // "12 - Repair".
            string displayFormat = "default";
            if (ServiceItemDisplayFormat != null)
            {
                displayFormat = ServiceItemDisplayFormat;
            }

            // Handling default
            if (displayFormat == "default")
            {
                displayFormat = "%code - %name";
            }

            displayFormat = displayFormat.Replace("%code", Code.ToString());
            // Replacing %code first means a code can never produce %name; a null Name replaces
            // %name with an empty string.
            displayFormat = displayFormat.Replace("%name", Name);

            return displayFormat;
        }
        #endregion
    }
}
