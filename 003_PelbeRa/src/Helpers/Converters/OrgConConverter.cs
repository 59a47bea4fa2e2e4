/*
 * Maps an OrgCon to and from a flat JSON object whose top-level keys hold both its own data and
 * values that live in its nested Settings and LocationSettings. Reading first lets the serializer
 * populate a new OrgCon from the loaded object, then overwrites the settings that the JSON keeps
 * at top level as enum strings or numbers. Writing builds a JObject by hand, turning enums into
 * strings with EnumUtils.ToString under the same keys ReadJson parses, and stops with a named
 * exception when a required member is null. CanConvert throws NotSupportedException for any type.
 */
namespace PelbeRa.Helpers.Converters
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    internal class OrgConConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var orgCon = new OrgCon();
            var jo = JObject.Load(reader);
            // Populate fills orgCon through a fresh reader over the already loaded object, so the
            // ordinary property mapping runs first and the explicit assignments below take
            // precedence over it.
            serializer.Populate(jo.CreateReader(), orgCon);

            // These seven keys are read without a presence check and assume Settings and
            // LocationSettings are non-null after Populate. A missing string key passes null to
            // ParseStringValue; a missing number key yields 0, because Value<double> returns the
            // default for an absent token.
            orgCon.Settings.ClockInReportSetting = (ClockReportSetting)EnumUtils.ParseStringValue(jo.Value<string>("reportRequiredForClockIn"), typeof(ClockReportSetting));
            orgCon.Settings.ClockOutReportSetting = (ClockReportSetting)EnumUtils.ParseStringValue(jo.Value<string>("reportRequiredForClockOut"), typeof(ClockReportSetting));
            orgCon.Settings.OfflineClockSetting = (OfflineClockSetting)EnumUtils.ParseStringValue(jo.Value<string>("offlineClock"), typeof(OfflineClockSetting));
            orgCon.Settings.LocationSettings.SettingsPreference = (LocationSettingsPreference)EnumUtils.ParseStringValue(jo.Value<string>("gpsSetting"), typeof(LocationSettingsPreference));
            orgCon.Settings.LocationSettings.GpsAccuracy = jo.Value<double>("gpsAccuracyMeters");
            orgCon.Settings.LocationSettings.GpsTimeout = jo.Value<double>("gpsTimeoutSeconds");
            orgCon.Settings.LocationSettings.ContinuousTrackingSetting = (ContinuousTrackingSetting)EnumUtils.ParseStringValue(jo.Value<string>("continuousTracking"), typeof(ContinuousTrackingSetting));

            // The settings from here on are optional: when a key is absent, the value left by
            // Populate or the constructor stays. A key present with JSON null still passes this
            // check, because the indexer returns a null-typed token rather than a C# null.
            if (jo["jobSortOrder"] != null)
            {
                orgCon.Settings.JobSortOrder = (JobSortOrder)EnumUtils.ParseStringValue(jo.Value<string>("jobSortOrder"), typeof(JobSortOrder));
            }

            if (jo["jobDisplayFormat"] != null)
            {
                // Display formats are kept as the raw string, with no parsing.
                orgCon.Settings.JobDisplayFormat = jo.Value<string>("jobDisplayFormat");
            }

            if (jo["employeeSortOrder"] != null)
            {
                orgCon.Settings.EmployeeSortOrder = (EmployeeSortOrder)EnumUtils.ParseStringValue(jo.Value<string>("employeeSortOrder"), typeof(EmployeeSortOrder));
            }

            if (jo["employeeDisplayFormat"] != null)
            {
                orgCon.Settings.EmployeeDisplayFormat = jo.Value<string>("employeeDisplayFormat");
            }

            if (jo["serviceItemOrder"] != null)
            {
                orgCon.Settings.ServiceItemOrder = (ServiceItemOrder)EnumUtils.ParseStringValue(jo.Value<string>("serviceItemOrder"), typeof(ServiceItemOrder));
            }

            if (jo["serviceItemDisplayFormat"] != null)
            {
                orgCon.Settings.ServiceItemDisplayFormat = jo.Value<string>("serviceItemDisplayFormat");
            }

            if (jo["customFieldOrder"] != null)
            {
                orgCon.Settings.CustomFieldOrder = (CustomFieldOrder)EnumUtils.ParseStringValue(jo.Value<string>("customFieldOrder"), typeof(CustomFieldOrder));
            }

            if (jo["customFieldDisplayFormat"] != null)
            {
                orgCon.Settings.CustomFieldDisplayFormat = jo.Value<string>("customFieldDisplayFormat");
            }

            if (jo["activityNoteSetting"] != null)
            {
                orgCon.Settings.ActivityNotes = (ActivityNotesSetting)EnumUtils.ParseStringValue(jo.Value<string>("activityNoteSetting"), typeof(ActivityNotesSetting));
            }

            if (jo["webExtensions"] != null)
            {
                // ToObject here uses Json.NET's default serializer, so settings and converters on
                // the serializer passed to ReadJson do not apply to these nested objects.
                orgCon.Settings.WebExtensions = jo["webExtensions"].ToObject<List<WebExtension>>();
            }

            if (jo["appSettings"] != null)
            {
                orgCon.AppSettings = jo["appSettings"].ToObject<AppSettings>();
            }

            if (jo["hideMenu"] != null)
            {
                orgCon.HideMenu = jo["hideMenu"].ToObject<HideMenu>();
            }

            return orgCon;
        }

        /// <summary>
        /// Serializes a required object into a JObject, throwing a plain Exception whose message
        /// names the member, for example "orgCon.Employee cannot be null", before any serialization
        /// is attempted.
        /// </summary>
        private JObject FromObjectWithCheck(object o, string objectName)
        {
            if (o == null)
            {
                throw new Exception($"{objectName} cannot be null");
            }

            return JObject.FromObject(o);
        }

        /// <summary>
        /// List counterpart of FromObjectWithCheck; JArray.FromObject expects the value to
        /// serialize to a JSON array.
        /// </summary>
        private JArray FromListWithCheck(object list, string objectName)
        {
            if (list == null)
            {
                throw new Exception($"{objectName} cannot be null");
            }

            return JArray.FromObject(list);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not an OrgCon, or is null, leaves packet null, and then nothing is
            // written.
            var packet = value as OrgCon;

            // A missing CompanySettings is replaced on the caller's own object, so after
            // serialization that instance keeps the new empty CompanySettings.
            if (packet != null && packet.CompanySettings == null)
            {
                packet.CompanySettings = new CompanySettings();
            }

            if (packet != null)
            {
                // Keys are added in a fixed order and include every settings key that ReadJson
                // reads back at top level; enum members go out as strings from EnumUtils.ToString
                // rather than as numbers.
                var jObject = new JObject();
                jObject.Add("version", packet.Version);
                jObject.Add("domain", packet.Domain);
                jObject.Add("companyName", packet.CompanyName);
                jObject.Add("companySettings", JObject.FromObject(packet.CompanySettings));
                jObject.Add("jobCodeRequiredForClockIn", EnumUtils.ToString(packet.JobSetting, typeof(JobSetting)));
                jObject.Add("serviceItemRequired", EnumUtils.ToString(packet.ServiceItemSetting, typeof(ServiceItemSetting)));
                jObject.Add("serviceItemCodeBehavior", EnumUtils.ToString(packet.ServiceItemBehaviorSetting, typeof(ServiceItemBehaviorSetting)));
                jObject.Add("reportRequiredForClockIn", EnumUtils.ToString(packet.Settings.ClockInReportSetting, typeof(ClockReportSetting)));
                jObject.Add("reportRequiredForClockOut", EnumUtils.ToString(packet.Settings.ClockOutReportSetting, typeof(ClockReportSetting)));
                jObject.Add("offlineClock", EnumUtils.ToString(packet.Settings.OfflineClockSetting, typeof(OfflineClockSetting)));
                jObject.Add("gpsSetting", EnumUtils.ToString(packet.Settings.LocationSettings.SettingsPreference, typeof(LocationSettingsPreference)));
                jObject.Add("gpsAccuracyMeters", packet.Settings.LocationSettings.GpsAccuracy);
                jObject.Add("gpsTimeoutSeconds", packet.Settings.LocationSettings.GpsTimeout);
                jObject.Add("continuousTracking", EnumUtils.ToString(packet.Settings.LocationSettings.ContinuousTrackingSetting, typeof(ContinuousTrackingSetting)));
                // Employee, CurrentState, the job, service item, group and custom field lists and
                // WebExtensions pass through the checked helpers, so a null among them stops the
                // write with its member name; JobRules, ServiceItemRules, AppSettings and HideMenu
                // are converted without that check.
                jObject.Add("employee", FromObjectWithCheck(packet.Employee, "orgCon.Employee"));
                jObject.Add("currentState", FromObjectWithCheck(packet.CurrentState, "orgCon.CurrentState"));
                jObject.Add("availableJobs", FromListWithCheck(packet.AvailableJobs, "orgCon.AvailableJobs"));
                jObject.Add("jobRules", JObject.FromObject(packet.JobRules));
                jObject.Add("availableServiceItems", FromListWithCheck(packet.AvailableServiceItems, "orgCon.AvailableServiceItems"));
                jObject.Add("serviceItemRules", JObject.FromObject(packet.ServiceItemRules));
                jObject.Add("managedGroups", FromListWithCheck(packet.ManagedGroups, "orgCon.ManagedGroups"));
                jObject.Add("memberOfGroups", FromListWithCheck(packet.MemberOfGroups, "orgCon.MemberOfGroups"));
                jObject.Add("customFields", FromListWithCheck(packet.CustomFields, "orgCon.CustomFields"));
                jObject.Add("jobSortOrder", EnumUtils.ToString(packet.Settings.JobSortOrder, typeof(JobSortOrder)));
                jObject.Add("jobDisplayFormat", packet.Settings.JobDisplayFormat);
                jObject.Add("employeeSortOrder", EnumUtils.ToString(packet.Settings.EmployeeSortOrder, typeof(EmployeeSortOrder)));
                jObject.Add("employeeDisplayFormat", packet.Settings.EmployeeDisplayFormat);
                jObject.Add("serviceItemOrder", EnumUtils.ToString(packet.Settings.ServiceItemOrder, typeof(ServiceItemOrder)));
                jObject.Add("serviceItemDisplayFormat", packet.Settings.ServiceItemDisplayFormat);
                jObject.Add("customFieldOrder", EnumUtils.ToString(packet.Settings.CustomFieldOrder, typeof(CustomFieldOrder)));
                jObject.Add("customFieldDisplayFormat", packet.Settings.CustomFieldDisplayFormat);
                jObject.Add("activityNoteSetting", EnumUtils.ToString(packet.Settings.ActivityNotes, typeof(ActivityNotesSetting)));
                jObject.Add("webExtensions", FromListWithCheck(packet.Settings.WebExtensions, "orgCon.Settings.WebExtensions"));
                jObject.Add("accessKey", packet.accessKey);
                jObject.Add("appSettings", JObject.FromObject(packet.AppSettings));
                jObject.Add("hideMenu", JObject.FromObject(packet.HideMenu));

                // geofences is the only conditional key: it is left out entirely when Geofences is
                // null.
                if (packet.Geofences != null)
                {
                    jObject.Add("geofences", JObject.FromObject(packet.Geofences));
                }

                // WriteTo is called without converters, so the finished tree goes to the caller's
                // writer exactly as built.
                jObject.WriteTo(writer);
            }
        }
    }
}
