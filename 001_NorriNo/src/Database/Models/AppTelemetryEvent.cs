/*
 * Stores one telemetry event per row in app_telemetry_events: its time, the employee it belongs
 * to, and a JSON payload as text.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("app_telemetry_events")]
    public class AppTelemetryEvent : BaseEntity
    {
        [Column("eventDate")]
        public DateTime EventDate { get; set; }
        [Column("employee_guid"), Indexed]
        public Guid EmployeeGuid { get; set; }
        [Column("jsonData")]
        public string JsonData { get; set; }
    }
}
