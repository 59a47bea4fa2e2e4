/*
 * Gives each deriving table an auto-incremented integer primary key column named id.
 */
using SQLite;

namespace NorriNo.Database.Models
{
    public abstract class BaseEntity
    {
        [PrimaryKey, AutoIncrement, Column("id")]
        public int Id { get; set; }
    }
}
