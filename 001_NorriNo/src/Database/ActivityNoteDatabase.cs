/*
 * Wraps insert, update, lookup and delete operations for ActivityNote rows on the NorriNoDatabase
 * singleton. Saves and updates log any exception and swallow it, so callers get no sign of
 * failure. Reads and deletes let exceptions reach the caller.
 */
namespace NorriNo.Database
{
	using System;
	using System.Collections.Generic;
	using NorriNo.Database.Models;

	/// <summary>
	/// Static data-access helpers for ActivityNote rows in the shared NorriNoDatabase.
	/// </summary>
	public class ActivityNoteDatabase
	{
		public static void SaveActivityNote(ActivityNote activityNote)
		{
			try
			{
				NorriNoDatabase.Instance.Insert(activityNote);
			}
			catch (Exception ex)
			{
				NorriNo.Toolkit.Logger.LogException(ex);
			}
		}

		public static void UpdateActivityNote(ActivityNote activityNote)
		{
			try
			{
				NorriNoDatabase.Instance.Update(activityNote);
			}
			catch (Exception ex)
			{
				NorriNo.Toolkit.Logger.LogException(ex);
			}
		}

		public static List<ActivityNote> GetActivityNotes(Guid employeeGuid)
		{
			return NorriNoDatabase.Instance.Table<ActivityNote>().Where(v => v.EmployeeGuid.Equals(employeeGuid)).ToList();
		}

		public static List<ActivityNote> GetActivityNotesByFileName(string fileName)
		{
			// The fileName argument is compared exactly against the stored FilePath column, so
			// callers must pass the same path string that was saved.
			return NorriNoDatabase.Instance.Table<ActivityNote>().Where(v => v.FilePath.Equals(fileName)).ToList();
		}

		public static void DeleteByFileName(string fileName)
		{
			NorriNoDatabase.Instance.Table<ActivityNote>().Delete(v => v.FilePath.Equals(fileName));
		}

		public static void DeleteAllActivityNotes()
		{
			NorriNoDatabase.Instance.DeleteAll<ActivityNote>();
		}
	}
}
