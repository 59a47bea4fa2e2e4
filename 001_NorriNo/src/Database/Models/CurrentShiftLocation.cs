/*
 * Reuses all Location columns but stores them in a separate current_shift_locations table.
 */
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("current_shift_locations")]
    public class CurrentShiftLocation : Location
    {
    }
}
