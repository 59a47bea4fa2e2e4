/*
 * Local copy of a user notification in user_notifications. Apart from the integer id, each row is
 * keyed by the notification's own Guid and holds the employee, sender, message, webview content,
 * subject and dates, plus two boolean flags.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("user_notifications")]
    public class UserNotificationDbEntity : BaseEntity
    {
        /// <summary>
        /// Unique, so inserting a second row with the same Guid fails, even when it belongs to
        /// another employee.
        /// </summary>
        [Column("guid"), Unique]
        public Guid Guid { get; set; }

        [Column("employee_guid"), Indexed]
        public Guid EmployeeGuid { get; set; }

        [Column("fromName")]
        public string FromName { get; set; }

        [Column("message")]
        public string Message { get; set; }

        [Column("webviewContent")]
        public string WebviewContent { get; set; }

        [Column("subject")]
        public string Subject { get; set; }

        [Column("createDate"), Indexed]
        public DateTimeOffset CreateDate { get; set; }

        [Column("receivedDate")]
        public DateTimeOffset? ReceivedDate { get; set; }

        /// <summary>
        /// A null ReadDate marks an unread notification; GetUnreadCount counts on this.
        /// </summary>
        [Column("readDate")]
        public DateTimeOffset? ReadDate { get; set; }

        [Column("offlineSyncNeeded")]
        public bool OfflineSyncNeeded { get; set; }

        [Column("toBeDeleted")]
        public bool ToBeDeleted { get; set; }
    }
}
