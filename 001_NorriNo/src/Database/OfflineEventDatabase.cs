/*
 * Persists offline clock-in, clock-out and GPS events per employee and turns clock events into
 * queued idempotent server requests. Insert stamps each row with the current schema version.
 * UpdateToVersion2 backfills missing unique GUIDs, and GetOldOfflineClockEvents returns clock rows
 * saved under another version. MakeIdempotentOfflineClockSyncRequest gathers an employee's
 * current-version clock rows oldest first, deletes them and inserts one request holding every row
 * that parsed, all in one transaction. Count adds pending clock rows to stored requests, and
 * GetIdempotentRequests and the delete methods let a sender consume requests by route.
 */
namespace NorriNo.Database
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json.Linq;
	using SQLite;
	using NorriNo.Database.Models;
	using NorriNo.Toolkit;
	using PelbeRa.Core.Models;
	using PelbeRa.Core.Requests;

	public class OfflineEventDatabase
	{
		/// <summary>
		/// Insert stamps every row with this value. Clock rows with any other Version are left out
		/// of the sync batch and are returned by GetOldOfflineClockEvents instead.
		/// </summary>
		private const int CurrentDBVersion = 3;

		public static void UpdateToVersion2()
		{
			Logger.LogFunction();
			// Loads offline event rows for all employees. Only rows whose UniqueGuid is still
			// Guid.Empty get a new GUID.
			var offlineEvents = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>();

			List<NorriNo.Database.Models.OfflineEvent> updatedEvents = new List<NorriNo.Database.Models.OfflineEvent>();
			foreach (var evt in offlineEvents)
			{
				if (evt.UniqueGuid.Equals(Guid.Empty))
				{
					evt.UniqueGuid = Guid.NewGuid();
					updatedEvents.Add(evt);
				}
			}

			if (updatedEvents.Count > 0)
			{
				Logger.LogInfo(string.Format("{0} offline events need to update", updatedEvents.Count));
				// Only the changed rows are written back, in one UpdateAll call. The second log
				// line reports UpdateAll's return value, so a lower number than the first line
				// shows rows that were not written.
				int updatedRows = NorriNoDatabase.Instance.UpdateAll(updatedEvents, true);
				Logger.LogInfo(string.Format("{0} offline events were updated", updatedRows));
			}
		}

		public static bool Insert(NorriNo.Database.Models.OfflineEvent evt)
		{
			// Overwrites any Version the caller set, so the row counts as current for the sync and
			// old-event queries.
			evt.Version = CurrentDBVersion;
			return NorriNoDatabase.Instance.Insert(evt) > 0;
		}

		public static List<PelbeRa.Core.Models.OfflineEvent> GetOfflineEvents(Guid employeeGuid)
		{
			var dbEvents = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid));
			return ParseDbOfflineEvents(dbEvents);
		}

		public static List<PelbeRa.Core.Models.OfflineEvent> GetOldOfflineClockEvents(Guid employeeGuid)
		{
			var dbEvents = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && (v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn || v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut));

			List<NorriNo.Database.Models.OfflineEvent> oldOfflineEvents = new List<NorriNo.Database.Models.OfflineEvent>();
			foreach (var evt in dbEvents)
			{
				if (evt.Version != CurrentDBVersion)
				{
					oldOfflineEvents.Add(evt);
				}
			}

			return ParseDbOfflineEvents(oldOfflineEvents);
		}

		public static List<PelbeRa.Core.Models.OfflineEvent> GetOfflineClockEvents(Guid employeeGuid)
		{
			var dbEvents = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && (v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn || v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut));
			return ParseDbOfflineEvents(dbEvents);
		}

		public static List<PelbeRa.Core.Models.OfflineEvent> GetOfflineGpsEvents(Guid employeeGuid)
		{
			var dbEvents = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.GpsUpdate);
			return ParseDbOfflineEvents(dbEvents);
		}

		public static void UpdateGpsEventsRootId(long oldRootId, long newRootId)
		{
			// Moves GPS events from one root to another with raw SQL. Clock rows that share the
			// old root_id are left unchanged.
			NorriNoDatabase.Instance.Execute("UPDATE offline_events SET root_id=? WHERE root_id=? AND type=?", newRootId, oldRootId, (int)PelbeRa.Core.Models.OfflineEvent.EventType.GpsUpdate);
		}

		public static int DeleteEvents(List<long> ids)
		{
			return NorriNoDatabase.Instance.Delete<NorriNo.Database.Models.OfflineEvent>(v => ids.Contains(v.Id));
		}

		public static void DeleteAll()
		{
			NorriNoDatabase.Instance.DeleteAll<NorriNo.Database.Models.OfflineEvent>();
		}

		/// <summary>
		/// Copies the row Id into UniqueId and Body into EventDetailsJsonString. A row with an
		/// unknown Type makes ParseEventTypeInt throw ArgumentException, and then the whole list
		/// fails.
		/// </summary>
		private static List<PelbeRa.Core.Models.OfflineEvent> ParseDbOfflineEvents(IEnumerable<NorriNo.Database.Models.OfflineEvent> dbEvents)
		{
			List<PelbeRa.Core.Models.OfflineEvent> offlineEvents = new List<PelbeRa.Core.Models.OfflineEvent>();
			foreach (var evt in dbEvents)
			{
				offlineEvents.Add(new PelbeRa.Core.Models.OfflineEvent()
				{
					UniqueId = evt.Id,
					UniqueGuid = evt.UniqueGuid,
					RootId = evt.RootId,
					Type = ParseEventTypeInt(evt.Type),
					EmployeeGuid = evt.EmployeeGuid,
					CreateDate = evt.CreateDate,
					EventDetailsJsonString = evt.Body,
				});
			}

			return offlineEvents;
		}

		private static PelbeRa.Core.Models.OfflineEvent.EventType ParseEventTypeInt(int val)
		{
			switch (val)
			{
				case (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn:
					return PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn;
				case (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut:
					return PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut;
				case (int)PelbeRa.Core.Models.OfflineEvent.EventType.GpsUpdate:
					return PelbeRa.Core.Models.OfflineEvent.EventType.GpsUpdate;
				default:
					throw new ArgumentException(string.Format("Invalid offline event type from DB: {0}", val));
			}
		}

		public static int Count(Guid employeeGuid)
		{
			// GPS events are not counted. Clock rows already folded into a request count as that
			// one request, not one per event.
			int offlineEventCount = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && (v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn || v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut)).Count();
			int idempotentRequestCount = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.IdempotentRequest>().Where(v => v.EmployeeGuid.Equals(employeeGuid)).Count();
			return offlineEventCount + idempotentRequestCount;
		}

		public static void MakeIdempotentOfflineClockSyncRequest(Guid employeeGuid)
		{
			NorriNoDatabase.Instance.DoTransaction((SQLiteConnection connection) =>
			{
				// Only current-version clock rows are taken. They are ordered by CreateDate, so
				// the array is built in the order the events happened.
				var oldestEvents = connection.Table<NorriNo.Database.Models.OfflineEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && v.Version.Equals(CurrentDBVersion) && (v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn || v.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut)).OrderBy(v => v.CreateDate);

				var syncEvents = new List<OfflineClockEvent>();
				var ids = new List<long>();

				foreach (var evt in oldestEvents)
				{
					// The Id is recorded before any check, so rows skipped for a missing root GUID
					// or a body that cannot be parsed are still deleted and never retried.
					ids.Add(evt.Id);

					if (!evt.RootGuid.HasValue)
					{
						Logger.LogError("MakeIdempotentOfflineClockSyncRequest - Offline event without a root guid.  Skipping");
						continue;
					}

					var syncEvent = new OfflineClockEvent()
					{
						RootGuid = evt.RootGuid.Value,
						Type = (evt.Type == (int)PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn) ? PelbeRa.Core.Models.ClockType.In : PelbeRa.Core.Models.ClockType.Out,
						EmployeeGuid = evt.EmployeeGuid,
						CreateDate = evt.CreateDate
					};

					BaseClockRequest clockRequest = null;
					if (syncEvent.Type == ClockType.In)
					{
						try
						{
							// Clock-in bodies supply the job, service item, notification and
							// geofence fields, and the body's employee GUID replaces the row's. If
							// the body has no EmployeeGuid, .Value throws and the row is handled
							// as corrupted.
							var clockInEvent = JObject.Parse(evt.Body).ToObject<ClockInRequest>();
							syncEvent.EmployeeGuid = clockInEvent.EmployeeGuid.Value;
							syncEvent.JobGuid = clockInEvent.JobGuid;
							syncEvent.ServiceItemGuid = clockInEvent.ServiceItemGuid;
							syncEvent.NotificationsEnabled = clockInEvent.NotificationsEnabled;
							syncEvent.Geofences = clockInEvent.Geofences;
							clockRequest = clockInEvent;
						}
						catch (Exception ex)
						{
							Logger.LogError("Corrupted offline clock in event in database, skipping it to get the app unstuck.");
							Logger.LogException(ex);
							continue;
						}
					}
					else
					{
						try
						{
							var clockOutEvent = JObject.Parse(evt.Body).ToObject<ClockOutRequest>();
							syncEvent.EmployeeGuid = clockOutEvent.EmployeeGuid.Value;
							clockRequest = clockOutEvent;
						}
						catch (Exception ex)
						{
							Logger.LogError("Corrupted offline clock out event in database, skipping it to get the app unstuck.");
							Logger.LogException(ex);
							continue;
						}
					}

					// clockRequest is always set here, because each parse failure above continues
					// the loop. These fields exist on both request types.
					syncEvent.Report = clockRequest.Report;
					syncEvent.CustomFieldData = clockRequest.CustomFieldValues;
					syncEvent.GpsAuthStatus = clockRequest.GpsAuthStatus;
					syncEvent.GpsData = clockRequest.Location;
					syncEvent.GpsError = clockRequest.GpsError;
					syncEvent.DevicePlatform = clockRequest.DevicePlatform;
					syncEvent.Flags = clockRequest.Flags;
					syncEvents.Add(syncEvent);
				}

				// The delete runs even when no event survived parsing, so a batch that is entirely
				// corrupt is cleared and does not block later syncs.
				connection.Table<NorriNo.Database.Models.OfflineEvent>().Delete(v => ids.Contains(v.Id));

				if (syncEvents.Count == 0)
				{
					return;
				}

				// For example, three valid rows become a JSON array of three objects, stored as
				// one request with a freshly generated IdempotentKey.
				var body = JArray.FromObject(syncEvents).ToString();

				var idempotentRequest = new NorriNo.Database.Models.IdempotentRequest
				{
					IdempotentKey = Guid.NewGuid().ToString(),
					EmployeeGuid = employeeGuid,
					Route = "timesheet/syncofflineevents",
					Body = body,
					CreateDate = DateTimeOffset.Now
				};

				connection.Insert(idempotentRequest);
			});
		}

		public static IEnumerable<NorriNo.Database.Models.IdempotentRequest> GetIdempotentRequests(Guid employeeGuid, string route)
		{
			// The query is returned without ToList, so rows are read only when the caller
			// enumerates it.
			var idempotentRequests = NorriNoDatabase.Instance.Table<NorriNo.Database.Models.IdempotentRequest>().Where(v => v.EmployeeGuid.Equals(employeeGuid) && v.Route == route);
			return idempotentRequests;
		}

		public static void DeleteIdempotentRequest(int id)
		{
			NorriNoDatabase.Instance.Delete<NorriNo.Database.Models.IdempotentRequest>(v => id == v.Id);
		}

		public static void DeleteAllIdempotentRequest(string route)
		{
			// Removes every stored request for the route for all employees, not just one.
			NorriNoDatabase.Instance.Delete<NorriNo.Database.Models.IdempotentRequest>(v => v.Route == route);
		}
	}
}
