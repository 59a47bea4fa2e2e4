/*
 * Keeps each employee's notifications in the local user_notifications table and converts between
 * stored rows and the shared UserNotification model. Reads build a predicate over the table and
 * map each matching row back to the model. SaveUserNotifications replaces an employee's whole set
 * with a fresh list. UpdateUserNotification overwrites one existing row found by notification Guid
 * and sets whether it still needs syncing. GetUnreadCount counts rows that have no read date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorriNo.Database.Models;

namespace NorriNo.Database
{
    public class UserNotificationDatabase
    {
        /// <summary>
        /// The result has Id 0, so Insert assigns a new id, and OfflineSyncNeeded is false;
        /// UpdateUserNotification sets the flag after this call.
        /// </summary>
        private static UserNotificationDbEntity ApiModelToDbModel(Guid employeeGuid, PelbeRa.Core.Models.UserNotification notification)
        {
            return new UserNotificationDbEntity()
            {
                Guid = notification.Guid,
                EmployeeGuid = employeeGuid,
                FromName = notification.FromName,
                Message = notification.Message,
                WebviewContent = notification.WebviewContent,
                Subject = notification.Subject,
                CreateDate = notification.CreateDate,
                ReceivedDate = notification.ReceivedDate,
                ReadDate = notification.ReadDate,
                OfflineSyncNeeded = false,
                ToBeDeleted = notification.ToBeDeleted
            };
        }

        /// <summary>
        /// Drops the row-only fields Id, EmployeeGuid and OfflineSyncNeeded.
        /// </summary>
        private static PelbeRa.Core.Models.UserNotification DbModelToApiModel(UserNotificationDbEntity notification)
        {
            return new PelbeRa.Core.Models.UserNotification()
            {
                Guid = notification.Guid,
                FromName = notification.FromName,
                Message = notification.Message,
                WebviewContent = notification.WebviewContent,
                Subject = notification.Subject,
                CreateDate = notification.CreateDate,
                ReceivedDate = notification.ReceivedDate,
                ReadDate = notification.ReadDate,
                ToBeDeleted = notification.ToBeDeleted
            };
        }

        private static List<PelbeRa.Core.Models.UserNotification> GetUserNotificationsWhere(System.Linq.Expressions.Expression<Func<UserNotificationDbEntity, bool>> predExpr)
        {
            // sqlite-net translates the predicate to SQL, and the query runs when the foreach
            // enumerates it.
            var dbNotifications = NorriNoDatabase.Instance.Table<UserNotificationDbEntity>()
                                                            .Where(predExpr);
            var apiNotifications = new List<PelbeRa.Core.Models.UserNotification>();
            foreach (var dbNotification in dbNotifications)
            {
                var apiNotification = DbModelToApiModel(dbNotification);
                apiNotifications.Add(apiNotification);
            }
            return apiNotifications;
        }

        public static List<PelbeRa.Core.Models.UserNotification> GetUserNotifications(Guid employeeGuid)
        {
            return GetUserNotificationsWhere(v => v.EmployeeGuid.Equals(employeeGuid));
        }

        public static List<PelbeRa.Core.Models.UserNotification> GetUserNotificationsThatNeedSync(Guid employeeGuid)
        {
            return GetUserNotificationsWhere(v => v.EmployeeGuid.Equals(employeeGuid) && v.OfflineSyncNeeded == true);
        }

        public static void SaveUserNotifications(Guid employeeGuid, List<PelbeRa.Core.Models.UserNotification> notifications)
        {
            // Deletes each stored row for the employee first, so notifications missing from the
            // new list are removed; an empty list leaves the employee with none.
            NorriNoDatabase.Instance.Delete<UserNotificationDbEntity>(v => v.EmployeeGuid.Equals(employeeGuid));
            foreach (var apiNotification in notifications)
            {
                var dbNotification = ApiModelToDbModel(employeeGuid, apiNotification);
                // Each row is inserted separately; a failing insert, such as a Guid already stored
                // for another employee, is logged and skipped while the rest continue.
                try
                {
                    NorriNoDatabase.Instance.Insert<UserNotificationDbEntity>(dbNotification);
                }
                catch (Exception ex)
                {
                    NorriNo.Toolkit.Logger.LogException(ex);
                }
            }
        }

        public static void UpdateUserNotification(Guid employeeGuid, PelbeRa.Core.Models.UserNotification notification, bool offlineSyncNeeded)
        {
            var dbNotification = ApiModelToDbModel(employeeGuid, notification);
            dbNotification.OfflineSyncNeeded = offlineSyncNeeded;

            // Looks up by notification Guid only, not by employee.
            var matchingList = NorriNoDatabase.Instance.Table<UserNotificationDbEntity>()
                                                         .Where(v => v.Guid.Equals(dbNotification.Guid));
            // When no row has this Guid, the update is dropped and nothing is inserted.
            if (matchingList.Count() == 0)
            {
                // no specific handling for now.
            }
            else
            {
                // Copying the stored id makes Update overwrite that row by primary key. For
                // example, Guid G stored at id 7 is rewritten in place with the new fields and
                // flag.
                dbNotification.Id = matchingList.First().Id;
                NorriNoDatabase.Instance.Update<UserNotificationDbEntity>(dbNotification);
            }
        }

        public static int GetUnreadCount(Guid employeeGuid)
        {
            // ReadDate == null becomes an IS NULL test in SQL. With three rows for the employee,
            // one of them read, the count is 2.
            return NorriNoDatabase.Instance.Table<UserNotificationDbEntity>()
                                             .Where(v => v.EmployeeGuid.Equals(employeeGuid) && v.ReadDate == null)
                                             .Count();
        }
    }
}
