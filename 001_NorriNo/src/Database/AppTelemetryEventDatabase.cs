/*
 * Stores telemetry events in the shared database and later folds one employee's pending events
 * into a single queued IdempotentRequest. MakeIdempotentSyncRequests runs its read, its delete of
 * the batched events and its insert of the replacement request inside one DoTransaction call.
 */
namespace NorriNo.Database
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json.Linq;
	using SQLite;
	using NorriNo.Database.Models;

	public class AppTelemetryEventDatabase
	{
		public static bool SaveToSendTelemetryEvent(AppTelemetryEvent telemetryEvent)
		{
			int rowCount = 0;
			try
			{
				rowCount = NorriNoDatabase.Instance.Insert(telemetryEvent);
			}
			catch (Exception ex)
			{
				NorriNo.Toolkit.Logger.LogException(ex);
			}

			// Insert returns the number of rows added. If the insert throws, rowCount stays 0, so
			// the method returns false instead of throwing.
			return rowCount > 0;
		}

		public static List<AppTelemetryEvent> GetTelemetryEvents(Guid employeeGuid)
		{
			var events = NorriNoDatabase.Instance.Table<AppTelemetryEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid)).ToList();
			return events;
		}

		public static void DeleteAllAppTelemetryEvents()
		{
			NorriNoDatabase.Instance.DeleteAll<AppTelemetryEvent>();
		}

		public static void MakeIdempotentSyncRequests(Guid employeeGuid)
		{
			NorriNoDatabase.Instance.DoTransaction((SQLiteConnection connection) =>
			{
				var oldestEvents = connection.Table<AppTelemetryEvent>().Where(v => v.EmployeeGuid.Equals(employeeGuid)).OrderBy(v => v.EventDate);

				var jsonObjects = new List<JObject>();
				var ids = new List<long>();

				foreach (var evt in oldestEvents)
				{
					ids.Add(evt.Id);
					// Each event's JsonData must parse as a JSON object. A parse failure throws
					// out of the transaction lambda before anything is deleted.
					jsonObjects.Add(JObject.Parse(evt.JsonData));
				}

				if (ids.Count > 0)
				{
					connection.Table<AppTelemetryEvent>().Delete(v => ids.Contains(v.Id));
				}

				if (jsonObjects.Count > 0)
				{
					// Events go out oldest first, by EventDate, as one JSON array in a single
					// request body.
					var body = JArray.FromObject(jsonObjects).ToString();

					var idempotentRequest = new IdempotentRequest
					{
						IdempotentKey = Guid.NewGuid().ToString(),
						EmployeeGuid = employeeGuid,
						Route = "app/telemetry",
						Body = body,
						CreateDate = DateTimeOffset.Now
					};

					connection.Insert(idempotentRequest);
				}
			});
		}
	}
}
