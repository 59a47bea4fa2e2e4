/*
 * Key/value row in app_telemetry_kv; the jsonData property is stored in a column named value.
 */
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("app_telemetry_kv")]
    public class AppTelemetryKv : BaseEntity
    {
        [Column("key"), Indexed]
        public string Key { get; set; }

        [Column("value")]
        public string jsonData { get; set; }
    }
}
