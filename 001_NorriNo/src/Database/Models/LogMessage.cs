/*
 * Persists one log line in the logs table: the function name, the message text, and when it was
 * created.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("logs")]
    public class LogMessage : BaseEntity
    {
        [Column("function_name")]
        public string FunctionName { get; set; }

        [Column("message")]
        public string Message { get; set; }
        
        [Column("created_date")]
        public DateTimeOffset CreatedDate { get; set; }
    }
}
