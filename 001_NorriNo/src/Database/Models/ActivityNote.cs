/*
 * Maps an activity note to the activity_notes SQLite table through sqlite-net attributes. A row
 * holds the employee and clock event it belongs to, a category, a file path with the file's
 * original name, and a description. It also holds State, Progress, Retries and LastSendAttemptDate
 * columns.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("activity_notes")]
    public class ActivityNote : BaseEntity
    {
        /// <summary>
        /// Indexed to speed lookups by employee.
        /// </summary>
        [Column("employee_guid"), Indexed]
        public Guid EmployeeGuid { get; set; }

        [Column("clock_event_guid")]
        public Guid ClockEventGuid { get; set; }

        [Column("category")]
        public string Category { get; set; }

        [Column("file_path")]
        public string FilePath { get; set; }

        [Column("original_file_name")]
        public string OriginalFileName { get; set; }

        [Column("description")]
        public String Description { get; set; }

        [Column("createDate")]
        public DateTimeOffset CreateDate { get; set; }

        [Column("state")]
        public ActivityNoteState State { get; set; }

        [Column("progress")]
        public int Progress { get; set; }

        [Column("retries")]
        public int Retries { get; set; }

        [Column("lastSendAttemptDate")]
        public DateTimeOffset LastSendAttemptDate { get; set; }
    }
}
