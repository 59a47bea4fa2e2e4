/*
 * Converts between the core Location model and two database row types: a queue of pending
 * locations and a separate table for the current shift. Pending locations are read together with
 * the Id of the last row returned. Passing that Id to DeleteLocations removes rows with Id up to
 * it, so rows added afterwards with higher Ids are kept. Shift locations are stored without the
 * geofence field and can only be cleared all at once.
 */
namespace NorriNo.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PelbeRa.Core.Models;

	public class LocationDatabase
	{
		public static List<Location> GetLocations(out int lastDbId)
		{
			var locations = NorriNoDatabase.Instance.GetList<NorriNo.Database.Models.Location>();
			List<Location> retLocations = new List<Location>();
			foreach (var location in locations)
			{
				retLocations.Add(new Location()
				{
					Latitude = location.Latitude,
					Longitude = location.Longitude,
					Accuracy = location.Accuracy,
					Altitude = location.Altitude,
					Timestamp = location.Timestamp,
					ViolatedGeofenceGuid = location.ViolatedGeofenceGuid
				});
			}

			lastDbId = 0;
			if (locations.Count() > 0)
			{
				// The last row in the list supplies the cutoff. For rows with Ids 5, 6 and 7,
				// lastDbId becomes 7, and DeleteLocations(7) removes those three. For an empty
				// table it stays 0.
				lastDbId = locations.Last().Id;
			}

			return retLocations;
		}

		public static void DeleteLocations(int lastDbId)
		{
			// Deletes every row at or below the cutoff, including rows the caller never read if
			// their Ids are lower.
			NorriNoDatabase.Instance.Delete<NorriNo.Database.Models.Location>(i => i.Id <= lastDbId);
		}

		public static void DeleteAll()
		{
			NorriNoDatabase.Instance.DeleteAll<NorriNo.Database.Models.Location>();
		}

		public static void SaveLocation(Location location)
		{
			var dbLoc = new NorriNo.Database.Models.Location
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude,
				Accuracy = location.Accuracy,
				Altitude = location.Altitude,
				Timestamp = location.Timestamp,
				ViolatedGeofenceGuid = location.ViolatedGeofenceGuid
			};

			NorriNoDatabase.Instance.Insert(dbLoc);
		}

		public static List<Location> GetShiftLocations()
		{
			// Shift rows have no ViolatedGeofenceGuid, so the returned locations leave that
			// property at its default.
			var locations = NorriNoDatabase.Instance.GetList<NorriNo.Database.Models.CurrentShiftLocation>();
			List<Location> retLocations = new List<Location>();
			foreach (var location in locations)
			{
				retLocations.Add(new Location()
				{
					Latitude = location.Latitude,
					Longitude = location.Longitude,
					Accuracy = location.Accuracy,
					Altitude = location.Altitude,
					Timestamp = location.Timestamp
				});
			}

			return retLocations;
		}

		public static void SaveShiftLocation(Location location)
		{
			var dbLoc = new NorriNo.Database.Models.CurrentShiftLocation
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude,
				Accuracy = location.Accuracy,
				Altitude = location.Altitude,
				Timestamp = location.Timestamp,
			};

			NorriNoDatabase.Instance.Insert(dbLoc);
		}

		public static void DeleteAllShiftLocations()
		{
			NorriNoDatabase.Instance.DeleteAll<NorriNo.Database.Models.CurrentShiftLocation>();
		}
	}
}
