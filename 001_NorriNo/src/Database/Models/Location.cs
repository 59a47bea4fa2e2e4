/*
 * Stores a GPS fix in gps_locations: latitude, longitude, altitude, accuracy and fix time, plus a
 * nullable geofence Guid.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    [Table("gps_locations")]
    public class Location : BaseEntity
    {
        [Column("latitude")]
        public double Latitude { get; set; }

        [Column("longitude")]
        public double Longitude { get; set; }

        [Column("altitude")]
        public double Altitude { get; set; }

        [Column("accuracy")]
        public double Accuracy { get; set; }

        /// <summary>
        /// The Timestamp property is stored in the gps_time column.
        /// </summary>
        [Column("gps_time")]
        public DateTimeOffset Timestamp { get; set; }

        [Column("violatedGeofenceGuid")]
        public Guid? ViolatedGeofenceGuid { get; set; }
    }
}
