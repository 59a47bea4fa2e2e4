namespace PelbeRa.Helpers.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PelbeRa.Core.Models;

    /// <summary>
    /// Read and write converter for Employee. Besides the tagged properties, the employee object
    /// carries the employee-level settings under the same flat keys as the org settings in
    /// OrgConConverter; they fill Employee.Settings, which the OrgCon getters use when an org
    /// setting is "employee".
    /// </summary>
    public class EmployeeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Employee);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var employee = new Employee();
            var jo = JObject.Load(reader);
            // Populate does not go through this converter again, so the tagged properties are
            // read by the default rules.
            serializer.Populate(jo.CreateReader(), employee);

            // Each settings key is optional; an absent key keeps the constructor default.
            var settings = employee.Settings;
            if (jo["reportRequiredForClockIn"] != null)
            {
                settings.ClockInReportSetting = (ClockReportSetting)EnumUtils.ParseStringValue(jo.Value<string>("reportRequiredForClockIn"), typeof(ClockReportSetting));
            }

            if (jo["reportRequiredForClockOut"] != null)
            {
                settings.ClockOutReportSetting = (ClockReportSetting)EnumUtils.ParseStringValue(jo.Value<string>("reportRequiredForClockOut"), typeof(ClockReportSetting));
            }

            if (jo["offlineClock"] != null)
            {
                settings.OfflineClockSetting = (OfflineClockSetting)EnumUtils.ParseStringValue(jo.Value<string>("offlineClock"), typeof(OfflineClockSetting));
            }

            if (jo["gpsSetting"] != null)
            {
                settings.LocationSettings.SettingsPreference = (LocationSettingsPreference)EnumUtils.ParseStringValue(jo.Value<string>("gpsSetting"), typeof(LocationSettingsPreference));
            }

            if (jo["gpsAccuracyMeters"] != null)
            {
                settings.LocationSettings.GpsAccuracy = jo.Value<double>("gpsAccuracyMeters");
            }

            if (jo["gpsTimeoutSeconds"] != null)
            {
                settings.LocationSettings.GpsTimeout = jo.Value<double>("gpsTimeoutSeconds");
            }

            if (jo["continuousTracking"] != null)
            {
                settings.LocationSettings.ContinuousTrackingSetting = (ContinuousTrackingSetting)EnumUtils.ParseStringValue(jo.Value<string>("continuousTracking"), typeof(ContinuousTrackingSetting));
            }

            return employee;
        }

        /// <summary>
        /// Writes the same keys ReadJson reads. The object is built by hand: serializing the
        /// Employee itself would come back to this converter.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var employee = value as Employee;
            if (employee == null)
            {
                writer.WriteNull();
                return;
            }

            var settings = employee.Settings;
            var jObject = new JObject
            {
                { "guid", employee.Guid },
                { "type", EnumUtils.ToString(employee.EmployeeType, typeof(EmployeeType)) },
                { "firstName", employee.FirstName },
                { "middleName", employee.MiddleName },
                { "lastName", employee.LastName },
                { "emailAddress", employee.EmailAddress },
                { "phoneID", employee.PhoneId },
                { "publicPhoneID", employee.PublicPhoneId },
                { "clockState", EnumUtils.ToString(employee.ClockState, typeof(ClockState)) },
                { "canViewOwnTimesheet", employee.CanViewOwnTimesheet },
                { "canEditOwnTimesheet", employee.CanEditOwnTimesheet },
                { "canViewJobDetails", employee.CanViewJobDetails },
                { "canViewServiceItemDetails", employee.CanViewServiceItemDetails },
                { "clockInRootId", employee.ClockInRootId },
                { "clockInRootGuid", employee.ClockInRootGuid },
                { "canEditJobs", employee.CanEditJobs }
            };

            if (settings != null)
            {
                jObject.Add("reportRequiredForClockIn", EnumUtils.ToString(settings.ClockInReportSetting, typeof(ClockReportSetting)));
                jObject.Add("reportRequiredForClockOut", EnumUtils.ToString(settings.ClockOutReportSetting, typeof(ClockReportSetting)));
                jObject.Add("offlineClock", EnumUtils.ToString(settings.OfflineClockSetting, typeof(OfflineClockSetting)));
                jObject.Add("gpsSetting", EnumUtils.ToString(settings.LocationSettings.SettingsPreference, typeof(LocationSettingsPreference)));
                jObject.Add("gpsAccuracyMeters", settings.LocationSettings.GpsAccuracy);
                jObject.Add("gpsTimeoutSeconds", settings.LocationSettings.GpsTimeout);
                jObject.Add("continuousTracking", EnumUtils.ToString(settings.LocationSettings.ContinuousTrackingSetting, typeof(ContinuousTrackingSetting)));
            }

            jObject.WriteTo(writer);
        }
    }
}
