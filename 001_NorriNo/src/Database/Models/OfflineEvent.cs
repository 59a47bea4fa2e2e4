using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("offline_events")]
    public class OfflineEvent : BaseEntity
    {
        // offline events do not correspond to ids in the online system
        // so we use the guids to determine if an action has already
        // been reflected online, so we don't submit multiple times
        [Column("unique_guid")]
        public Guid UniqueGuid { get; set; } = Guid.NewGuid();

        // this id is here so that when we mark a shift inactive, we can update them
        // to the correct id when they are submitted and we get a new inserted record
        [Column("root_id")]
        public long RootId { get; set; }

        // unfortunately we need to track this as well, but its name isn't nearly as important as its purpose
        // for each new Clock In, the old RootGuid is replaced with the new Event's Guid
        [Column("root_guid")]
        public Guid? RootGuid { get; set; }

        // The employee these events are for
        [Column("employee_guid")]
        public Guid EmployeeGuid { get; set; }

        /// <summary>
        /// Values outside 0..2 are silently ignored and the previous value is kept, so a new object
        /// stays at 0 (clock in).
        /// </summary>
        [Column("type")]
        public int Type
        {
            get { return _type; }
            set
            {
                if (IsTypeValid(value))
                {
                    _type = value;
                }
            }
        }

        [Column("body")]
        public string Body { get; set; }

        [Column("create_date")]
        public DateTimeOffset CreateDate { get; set; }

        /// <summary>
        /// Version is stored as given and never checked here.
        /// </summary>
        [Column("version")]
        public int Version { get; set; }

        // __________________ helper methods

        public const int TypeClockIn = 0;

        public const int TypeClockOut = 1;

        public const int TypeGpsUpdate = 2;

        private int _type;

        /// <summary>
        /// Adding a type constant above TypeGpsUpdate requires widening this range, or the setter
        /// will drop it.
        /// </summary>
        private bool IsTypeValid(int type)
        {
            return type >= TypeClockIn && type <= TypeGpsUpdate;
        }
    }
}
