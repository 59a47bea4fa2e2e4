/*
 * Holds an employee's identity, clock state, permissions and settings, with JSON handled by
 * EmployeeConverter. GetFullName and GetDisplayValue build display text from the name fields, and
 * GetDisplayValue fills a format string of % tokens.
 */
using System;
using Newtonsoft.Json;
using PelbeRa.Helpers.Converters;

namespace PelbeRa.Core.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    [JsonConverter(typeof(EmployeeConverter))]
    public sealed class Employee
    {
        public Employee()
        {
            // Creates Settings up front so it is non-null even when nothing assigns it.
            this.Settings = new Settings();
        }        

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("type")]
        public EmployeeType EmployeeType { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("middleName")]
        public string MiddleName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("phoneID")]
        public string PhoneId { get; set; }

        [JsonProperty("publicPhoneID")]
        public string PublicPhoneId { get; set; }

        [JsonProperty("clockState")]
        public ClockState ClockState { get; set; }

        public Settings Settings { get; set; }

        [JsonProperty("canViewOwnTimesheet")]
        public bool CanViewOwnTimesheet { get; set; }

        [JsonProperty("canEditOwnTimesheet")]
        public bool CanEditOwnTimesheet { get; set; }

        [JsonProperty("canViewJobDetails")]
        public bool CanViewJobDetails { get; set; }

        [JsonProperty("canViewServiceItemDetails")]
        public bool CanViewServiceItemDetails { get; set; }

        [JsonProperty("clockInRootId")]
        public long ClockInRootId { get; set; }

        [JsonProperty("clockInRootGuid")]
        public Guid? ClockInRootGuid { get; set; }

        [JsonProperty("canEditJobs")]
        public bool CanEditJobs { get; set; }


        public string GetFullName()
        {
            var fullName = FirstName;
            // First name "Ann" with an empty LastName gives "Ann"; with LastName "Cole" it gives
            // "Ann Cole".
            if (!string.IsNullOrEmpty(LastName))
                fullName += " " + LastName;
            return fullName;
        }

        public bool IsClockedIn()
        {
            return (ClockState == ClockState.ClockedIn);
        }

        public string GetDisplayValue(string EmployeeDisplayFormat)
        {
            var MiddleDotValue = "";
            var MiddleValue = "";
            // For middle name "Beth", %middle becomes " Beth" and %mdot " B."; both stay empty
            // when there is no middle name.
            if (this.MiddleName != null && this.MiddleName.Length > 0)
            {
                MiddleValue = this.MiddleName;
                MiddleDotValue = " " + this.MiddleName.Substring(0, 1) + ".";
                MiddleValue = " " + MiddleValue;
            }
            var LastSpace = "";
            var LastSpaceComma = "";
            // %ls yields a space and %lastComma a comma only when a last name exists, so a format
            // leaves no stray separators.
            if (!string.IsNullOrEmpty(this.LastName))
            {
                LastSpace = " ";
                LastSpaceComma = ",";
            }

            //CHECK IF FORMAT NULL
            var ActualFormat = "default";
            if (EmployeeDisplayFormat != null)
                ActualFormat = EmployeeDisplayFormat;

            // A null format and the literal "default" both use this built-in format.
            if (ActualFormat == "default")
                ActualFormat = "%id - %first%middle%ls%last";

            // Replacing with a null value removes the token, so a null PhoneId, FirstName or
            // LastName leaves nothing; id "42" with "Ann", "Beth" and "Cole" gives "42 - Ann Beth
            // Cole".
            ActualFormat = ActualFormat.Replace("%id", this.PhoneId);
            ActualFormat = ActualFormat.Replace("%first", this.FirstName);
            ActualFormat = ActualFormat.Replace("%middle", MiddleValue);
            ActualFormat = ActualFormat.Replace("%mdot", MiddleDotValue);
            ActualFormat = ActualFormat.Replace("%ls", LastSpace);
            // %lastComma must be replaced before %last, or %last would match inside it and leave
            // "Comma" behind.
            ActualFormat = ActualFormat.Replace("%lastComma", LastSpaceComma);
            ActualFormat = ActualFormat.Replace("%last", this.LastName);

            return ActualFormat;
        }
    }
}
