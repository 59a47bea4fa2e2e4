using System.Collections.Generic;

namespace PelbeRa.Core.Models
{
    /// <summary>
    /// Not marked for JSON, so it is filled in code; the constructor values are the defaults the
    /// comments on each property describe.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>
        /// The location settings
        /// </summary>
        public LocationSettings LocationSettings { get; set; }

        /// <summary>
        /// Indicates whether offline clocking should be enabled. The default values is <see cref="OfflineClockSetting.Disabled"/>
        /// <seealso cref="OfflineClockSetting"/>
        /// </summary>
        public OfflineClockSetting OfflineClockSetting { get; set; }

        /// <summary>
        /// Whether or not a clock-in report should be displayed after clocking in or null if not. The default value is <see cref="ClockReportSetting.Disabled"/>
        /// <seealso cref="ClockReportSetting"/>
        /// </summary>
        public ClockReportSetting ClockInReportSetting { get; set; }

        /// <summary>
        /// Whether or not a clock-out report should be displayed after clocking out or null if not. The default value is <see cref="ClockReportSetting.Disabled"/>.
        /// <seealso cref="ClockReportSetting"/>
        /// </summary>
        public ClockReportSetting ClockOutReportSetting { get; set; }

        /// <summary>
        /// Job sorting preference for clocking related lists.  The default value is <see cref="JobSortOrder.IdAsc"/>.
        /// <seealso cref="JobSortOrder"/>
        /// </summary>
        public JobSortOrder JobSortOrder { get; set; }

        /// <summary>
        /// The formatting to decide how jobs should show up in job selection list. The default value is "%code - %name".
        /// </summary>
        public string JobDisplayFormat { get; set; }

        /// <summary>
        /// Employee sorting preference for clocking related lists.  The deafault value is <see cref="EmployeeSortOrder.IdAsc"/>.
        /// <seealso cref="EmployeeSortOrder"/>
        /// </summary>
        public EmployeeSortOrder EmployeeSortOrder { get; set; }

        /// <summary>
        /// The formatting to decide how employees should show up in employee list. The default values is "%id - %first%middle%ls%last".
        /// </summary>
        public string EmployeeDisplayFormat { get; set; }

        /// <summary>
        /// Service item sorting preference for clocking realted lists. The default value is <see cref="ServiceItemOrder.IdAsc"/>.
        /// <seealso cref="ServiceItemOrder"/>
        /// </summary>
        public ServiceItemOrder ServiceItemOrder { get; set; }

        /// <summary>
        /// The formatting to decide how service items should show up in service item list. The default values in "%code - %name".
        /// </summary>
        public string ServiceItemDisplayFormat { get; set; }

        /// <summary>
        /// Custom field sorting preference for clocking realted lists. The default value is <see cref="CustomFieldOrder.IdAsc"/>.
        /// <seealso cref="CustomFieldOrder"/>
        /// </summary>
        public CustomFieldOrder CustomFieldOrder { get; set; }

        /// <summary>
        /// The formatting to decide how custom fields should show up in custom field lists. The default values in "%code - %name".
        /// </summary>
        public string CustomFieldDisplayFormat { get; set; }

        /// <summary>
        /// Activity Notes Setting for this organization.  Either disable or enable
        /// </summary>
        public ActivityNotesSetting ActivityNotes { get; set; }

        /// <summary>
        /// List of Web Extensions links
        /// </summary>
        public List<WebExtension> WebExtensions { get; set; }

        /// <summary>
        /// Every default is set here so the OrgCon helpers can read these values without null
        /// checks.
        /// </summary>
        public Settings()
        {
            this.LocationSettings = new LocationSettings();
            this.OfflineClockSetting = OfflineClockSetting.Disabled;
            this.ClockInReportSetting = ClockReportSetting.Disabled;
            this.ClockOutReportSetting = ClockReportSetting.Disabled;
            this.JobSortOrder = JobSortOrder.IdAsc;
            this.JobDisplayFormat = "%code - %name";
            this.EmployeeSortOrder = EmployeeSortOrder.IdAsc;
            this.EmployeeDisplayFormat = "%id - %first%middle%ls%last";
            this.ServiceItemOrder = ServiceItemOrder.IdAsc;
            this.ServiceItemDisplayFormat = "%code - %name";
            this.CustomFieldOrder = CustomFieldOrder.IdAsc;
            this.CustomFieldDisplayFormat = "%code - %name";
            this.ActivityNotes = ActivityNotesSetting.Disabled;
            this.WebExtensions = new List<WebExtension>();

        }
    }
}
