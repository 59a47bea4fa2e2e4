using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using NorriNo.Database.Models;

namespace NorriNo.Database
{
	/// <summary>
	/// This class is responsible for capturing logs and saving them to a database.
	/// It reads from that database when the logs are collected for sending.
	/// </summary>
	public class LogDatabase
	{
		/// <summary>
		/// Set once by LogInitialize; static members dereference Instance, so they throw before
		/// initialisation.
		/// </summary>
		private static LogDatabase _instance;
		public static LogDatabase Instance => _instance;
		public SQLiteConnection Connection { get; private set; }
		private object _lock = new object();
		/// <summary>
		/// Number of most recent log Ids that DeleteOldLogs keeps.
		/// </summary>
		private const int maxLogLength = 10000;

		/// <summary>
		/// Later calls with a different path are ignored once the instance exists.
		/// </summary>
		public static void LogInitialize(string dbPath)
		{
			if (_instance == null)
			{
				_instance = new LogDatabase(dbPath);
			}
		}

		private LogDatabase(string dbPath)
		{
			var sqliteFilename = "Log.db";
			string databasePath = System.IO.Path.Combine(dbPath, sqliteFilename);
			lock (_lock)
			{
				try
				{
					// If opening or creating the table fails, Connection is left null. Every
					// method then checks for null instead of throwing.
					Connection = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
					CreateTablesIfNotExists();
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("SQLITE ERROR " + ex);
					if (Connection != null)
					{
						Connection.Close();
						Connection = null;
					}
				}
			}
		}

		/// <summary>
		/// Creates the log table, but only if it does not already exist.
		/// </summary>
		private void CreateTablesIfNotExists()
		{
			Connection.CreateTable<LogMessage>();
		}

		/// <summary>
		/// This method is private because it should not be called directly.  Use the static method Add(LogMessage log)
		/// which will handle recovering from an exception from this method.
		/// </summary>
		/// <param name="log"></param>
		private void AddLog(LogMessage log)
		{
			lock (_lock)
			{
				Connection?.Insert(log);
			}
		}

		public void DeleteAll()
		{
			lock (_lock)
			{
				Connection?.DeleteAll<LogMessage>();
			}
		}

		public void Delete(int lastDbId)
		{
			lock (_lock)
			{
				Connection?.Table<LogMessage>().Delete(i => i.Id <= lastDbId);
			}
		}

		public static void Add(LogMessage log)
		{
			try
			{
				Instance.AddLog(log);
			}
			catch (Exception)
			{
				// we can't do anything here because the AddLog method failed and this is a wrapper to trap any
				// exceptions from the AddLog method.  We cannot log using the Logger.Log... method because it will cause recursion, so
				// silently doing nothing is the action taken in this case.
			}
		}

		/// <summary>
		/// lastDbId is the Id of the last row read, or 0 if none. When the connection is null, a
		/// single synthetic error entry is returned and lastDbId stays 0, so a follow-up DeleteLogs
		/// removes nothing.
		/// </summary>
		public static List<PelbeRa.Core.Models.LogEntry> GetLogs(out int lastDbId)
		{
			List<PelbeRa.Core.Models.LogEntry> logEntries = new List<PelbeRa.Core.Models.LogEntry>();
			lastDbId = 0;

			if (Instance.Connection == null)
			{
				logEntries.Add(new PelbeRa.Core.Models.LogEntry("Error", "DB connection is null - Logs are not working!", DateTimeOffset.Now));
				return logEntries;
			}

			var query = Instance.Connection.Table<LogMessage>().ToList();
			foreach (var result in query)
			{
				logEntries.Add(new PelbeRa.Core.Models.LogEntry(result.FunctionName, result.Message, result.CreatedDate));
			}

			if (query.Count() > 0)
			{
				lastDbId = query.Last().Id;
			}
			return logEntries;
		}

		public static List<PelbeRa.Core.Models.LogEntry> GetRecentLogs(int limit)
		{
			List<PelbeRa.Core.Models.LogEntry> logEntries = new List<PelbeRa.Core.Models.LogEntry>();

			if (Instance.Connection == null)
			{
				logEntries.Add(new PelbeRa.Core.Models.LogEntry("Error", "DB connection is null - Logs are not working!", DateTimeOffset.Now));
				return logEntries;
			}

			// Takes the newest rows by Id, then reverses them so entries come back oldest first.
			var query = Instance.Connection.Table<LogMessage>().OrderByDescending(x => x.Id).Take(limit).ToList();
			foreach (var result in query.Reverse<LogMessage>())
			{
				logEntries.Add(new PelbeRa.Core.Models.LogEntry(result.FunctionName, result.Message, result.CreatedDate));
			}

			return logEntries;
		}

		public static void DeleteLogs(int lastDbId)
		{
			Instance.Delete(lastDbId);
		}

		public static void DeleteAllLogs()
		{
			Instance.DeleteAll();
		}

		/// <summary>
		/// Keeps roughly the last maxLogLength Ids. Example: last Id 12500 deletes Id &lt;= 2500;
		/// last Id 800 clamps to 0.
		/// </summary>
		public static void DeleteOldLogs()
		{
			if (Instance.Connection == null)
			{
				return;
			}

			if (Instance.Connection.Table<LogMessage>().Count() == 0)
			{
				return;
			}

			var last = Instance.Connection.Table<LogMessage>().Last();
			int lastDbId = 0;
			if (last != null)
			{
				lastDbId = last.Id - maxLogLength;
			}

			if (lastDbId < 0)
			{
				lastDbId = 0;
			}

			DeleteLogs(lastDbId);
		}

		/// <summary>
		/// Lists mapped table names plus the log row count, for diagnostics.
		/// </summary>
		public static string GetDebugStats()
		{
			if (Instance.Connection == null)
			{
				return "No DB Connection";
			}
			string infoString = "";
			int count = Instance.Connection.Table<LogMessage>().Count();
			foreach (var mapping in Instance.Connection.TableMappings)
			{
				infoString += "Table Name = " + mapping.TableName + "    \n\r";
			}
			infoString += "Count = " + count.ToString();

			return infoString;
		}
	}
}
