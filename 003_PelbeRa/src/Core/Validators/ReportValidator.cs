using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Validators
{
    public class ReportValidator
    {
        public const int MaxReportLength = 65535;

        /// <summary>
        /// The length check uses the maxLength argument, which the callers below take from the
        /// org's settings.
        /// </summary>
        public static void ValidateReport(ClockReportSetting setting, int maxLength, string report)
        {
            if (setting == ClockReportSetting.Required && string.IsNullOrEmpty(report))
            {
                throw new ValidationException("Report is required");
            }

            // The length limit holds even when the report is optional; with a limit of 1000, 1000
            // chars passes and 1001 throws.
            if (!string.IsNullOrEmpty(report) && (report.Length > maxLength))
            {
                throw new ValidationException(string.Format("Report must not exceed {0} characters", maxLength));
            }
        }

        public static void ValidateClockInReport(OrgCon orgCon, string report)
        {
            // The limit falls back to 1000 when Prefs is missing or ClockReportMaxSize is 0.
            int maxLength = 1000;
            if (orgCon.CompanySettings.Prefs != null && orgCon.CompanySettings.Prefs.ClockReportMaxSize != 0)
            {
                maxLength = orgCon.CompanySettings.Prefs.ClockReportMaxSize;
            }
            ValidateReport(orgCon.GetClockInReportSetting(), maxLength, report);
        }

        public static void ValidateClockOutReport(OrgCon orgCon, string report)
        {
            int maxLength = 1000;
            if (orgCon.CompanySettings.Prefs != null && orgCon.CompanySettings.Prefs.ClockReportMaxSize != 0)
            {
                maxLength = orgCon.CompanySettings.Prefs.ClockReportMaxSize;
            }
            ValidateReport(orgCon.GetClockOutReportSetting(), maxLength, report);
        }
    }
}
