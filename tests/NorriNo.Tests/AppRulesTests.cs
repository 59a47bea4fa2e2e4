using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Helpers;
using NorriNo.Models;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xunit;
using DbOfflineEvent = NorriNo.Database.Models.OfflineEvent;
using SearchableItem = NorriNo.Controls.ItemSearchPage.SearchableItem;

namespace NorriNo.Tests
{
    /// <summary>
    /// Rules of the shared app tested directly on its classes. The app's databases are
    /// process-wide singletons, so every test works on its own employee guid.
    /// </summary>
    [Collection("NorriNoApp")]
    public class AppRulesTests
    {
        public AppRulesTests()
        {
            InProcessApp.Start();
        }

        static DbOfflineEvent ClockEvent(Guid employee, int type, Guid? root, DateTimeOffset at, string body = null)
        {
            var request = type == DbOfflineEvent.TypeClockIn ? (BaseClockRequest)new ClockInRequest { EmployeeGuid = employee } : new ClockOutRequest { EmployeeGuid = employee };
            return new DbOfflineEvent { EmployeeGuid = employee, Type = type, RootGuid = root, CreateDate = at, Body = body ?? JsonConvert.SerializeObject(request) };
        }

        static Account MakeAccount(Guid employee, params Employee[] managed)
        {
            var orgCon = new OrgCon
            {
                Employee = new Employee { Guid = employee },
                CurrentState = new State { ClockState = ClockState.ClockedOut },
                AppSettings = new AppSettings { MinJobCountForRecentListToActivate = 1 }
            };
            orgCon.ManagedGroups.Add(new Group { Employees = managed.ToList() });
            return new Account { OrgCon = orgCon };
        }

        // ---- databases

        [Fact]
        public void OfflineClockEvents_AreReadBackInOrderWithTheirTypes()
        {
            var employee = Guid.NewGuid();
            var start = DateTimeOffset.Now;
            Assert.True(OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockIn, Guid.NewGuid(), start)));
            Assert.True(OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockOut, Guid.NewGuid(), start.AddHours(1))));

            var events = OfflineEventDatabase.GetOfflineClockEvents(employee);

            Assert.Equal(new[] { PelbeRa.Core.Models.OfflineEvent.EventType.ClockIn, PelbeRa.Core.Models.OfflineEvent.EventType.ClockOut }, events.Select(e => e.Type));
            Assert.Equal(2, OfflineEventDatabase.Count(employee));
        }

        [Fact]
        public void UpdateToVersion2_GivesRowsWithoutUniqueGuidANewOne()
        {
            var employee = Guid.NewGuid();
            var evt = ClockEvent(employee, DbOfflineEvent.TypeClockIn, Guid.NewGuid(), DateTimeOffset.Now);
            evt.UniqueGuid = Guid.Empty;
            OfflineEventDatabase.Insert(evt);

            OfflineEventDatabase.UpdateToVersion2();

            Assert.NotEqual(Guid.Empty, OfflineEventDatabase.GetOfflineEvents(employee).Single().UniqueGuid);
        }

        [Fact]
        public void IdempotentSyncRequest_BundlesQueuedClockEventsOldestFirstAndEmptiesTheQueue()
        {
            var employee = Guid.NewGuid();
            var root = Guid.NewGuid();
            var start = DateTimeOffset.Now;
            OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockOut, root, start.AddHours(8)));
            OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockIn, root, start));
            OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockIn, null, start.AddHours(9)));
            OfflineEventDatabase.Insert(ClockEvent(employee, DbOfflineEvent.TypeClockIn, root, start.AddHours(10), "not json"));

            OfflineEventDatabase.MakeIdempotentOfflineClockSyncRequest(employee);

            var request = OfflineEventDatabase.GetIdempotentRequests(employee, "timesheet/syncofflineevents").Single();
            var bundled = JArray.Parse(request.Body);
            Assert.Equal(new[] { "in", "out" }, bundled.Select(e => (string)e["type"]));
            Assert.Empty(OfflineEventDatabase.GetOfflineEvents(employee));
            Assert.Equal(1, OfflineEventDatabase.Count(employee));
        }

        [Fact]
        public void DeleteOldLogs_KeepsOnlyTheNewestTenThousand()
        {
            var connection = LogDatabase.Instance.Connection;
            connection.InsertAll(Enumerable.Range(0, 10005).Select(i => new NorriNo.Database.Models.LogMessage { Message = "m" + i, CreatedDate = DateTimeOffset.Now }));
            int cutoff = connection.Table<NorriNo.Database.Models.LogMessage>().OrderByDescending(m => m.Id).First().Id - 10000;

            LogDatabase.DeleteOldLogs();

            Assert.Equal(0, connection.Table<NorriNo.Database.Models.LogMessage>().Where(m => m.Id <= cutoff).Count());
            int firstKept = cutoff + 1;
            Assert.Equal(1, connection.Table<NorriNo.Database.Models.LogMessage>().Where(m => m.Id == firstKept).Count());
        }

        // ---- account state

        [Fact]
        public void UpdateClockState_ClockInMarksUserAndManagedEntryThenClockOutClearsLocalState()
        {
            var employee = Guid.NewGuid();
            var asManaged = new Employee { Guid = employee, ClockState = ClockState.ClockedOut };
            var account = MakeAccount(employee, asManaged);
            var root = Guid.NewGuid();

            account.UpdateClockState(new State { ClockState = ClockState.ClockedIn, RootGuid = root, ClockInTime = DateTimeOffset.Now });

            Assert.Equal(root, account.GetLocalClockEventRootGuidForMainUser());
            Assert.Equal(ClockState.ClockedIn, asManaged.ClockState);
            Assert.NotNull(account.LocalClockInTime);

            account.UpdateClockState(new State { ClockState = ClockState.ClockedOut });

            Assert.False(account.IsClockedInLocally());
            Assert.Null(account.LocalClockInTime);
        }

        [Fact]
        public void UpdateOrgCon_AClockStateThatChangedResetsTheGeofenceWarning()
        {
            var employee = Guid.NewGuid();
            var account = MakeAccount(employee);
            account.GeofenceWarning = true;
            var refreshed = MakeAccount(employee).OrgCon;
            refreshed.CurrentState = new State { ClockState = ClockState.ClockedIn, RootGuid = Guid.NewGuid() };

            account.UpdateOrgCon(refreshed);

            Assert.False(account.GeofenceWarning);
        }

        [Fact]
        public void SavedAccount_KeepsItsLocalClockInTimeWhenReadBack()
        {
            var clockIn = new DateTimeOffset(2026, 12, 14, 8, 30, 0, TimeSpan.FromHours(-5));
            var account = MakeAccount(Guid.NewGuid());
            account.LocalClockInTime = clockIn;

            var read = JsonConvert.DeserializeObject<Account>(JsonConvert.SerializeObject(account));

            Assert.Equal(clockIn, read.LocalClockInTime);
        }

        [Fact]
        public void UpdateLocalStateFromOrgCon_AddsMainUserStateAndSyncsManagedEmployeesBothWays()
        {
            var employee = Guid.NewGuid();
            var stillIn = new Employee { Guid = Guid.NewGuid(), ClockState = ClockState.ClockedIn, ClockInRootGuid = Guid.NewGuid() };
            var nowOut = new Employee { Guid = Guid.NewGuid(), ClockState = ClockState.ClockedOut };
            var account = MakeAccount(employee, stillIn, nowOut);
            var oldRoot = Guid.NewGuid();
            account.SetLocalClockEventRootGuidForMainUser(oldRoot);
            account.SetLocalClockEventRootGuid(nowOut.Guid, Guid.NewGuid());

            account.UpdateLocalStateFromOrgCon();

            Assert.Equal(oldRoot, account.GetLocalClockEventRootGuidForMainUser());
            Assert.Equal(stillIn.ClockInRootGuid, account.GetLocalClockEventRootGuid(stillIn.Guid));
            Assert.False(account.IsClockedInLocally(nowOut.Guid));
        }

        // ---- job and service item lists

        [Fact]
        public void BuildAvailableJobList_PutsRecentJobsFirstNewestFirstAndDropsUnassignedOnes()
        {
            var account = MakeAccount(Guid.NewGuid());
            var jobs = Enumerable.Range(1, 3).Select(i => new Job { Guid = Guid.NewGuid(), Code = i, Name = "J" + i }).ToList();
            account.OrgCon.AvailableJobs.AddRange(jobs);
            account.OrgCon.JobSetting = JobSetting.Optional;
            account.RecentlyUsedJobs.AddRange(new[] { new Job { Guid = jobs[0].Guid }, new Job { Guid = Guid.NewGuid() }, new Job { Guid = jobs[2].Guid } });
            InProcessApp.SetCurrentAccount(account);
            var list = new List<SearchableItem>();

            AppHelper.BuildAvailableJobList(list, null, false, true);

            Assert.Equal(new[] { "Recently Used", "3 - J3", "1 - J1", "", "None", "1 - J1", "2 - J2", "3 - J3" }, list.Select(i => i.Name));
            Assert.Equal(2, account.RecentlyUsedJobs.Count);
        }

        [Fact]
        public void BuildAvailableServiceItemList_LeavesOutItemsBlockedForTheJobAndReportsWhetherTheSelectionStillFits()
        {
            var account = MakeAccount(Guid.NewGuid());
            var job = Guid.NewGuid();
            var open = new ServiceItem { Guid = Guid.NewGuid(), Code = 1, Name = "Open" };
            var otherJobsOnly = new ServiceItem { Guid = Guid.NewGuid(), Code = 2, Name = "Other", JobAccessControl = JobAcccessControlType.BlockUnassigned };
            var notForThisJob = new ServiceItem { Guid = Guid.NewGuid(), Code = 3, Name = "Blocked", JobAccessControl = JobAcccessControlType.BlockAssigned };
            notForThisJob.JobAssignment.JobGuids.Add(job);
            account.OrgCon.AvailableServiceItems.AddRange(new[] { open, otherJobsOnly, notForThisJob });
            InProcessApp.SetCurrentAccount(account);
            var list = new List<SearchableItem>();

            Assert.True(AppHelper.BuildAvailableServiceItemList(list, open, job, true, false, true));
            Assert.Equal(new[] { "1 - Open" }, list.Select(i => i.Name));
            Assert.False(AppHelper.BuildAvailableServiceItemList(list, notForThisJob, job, true, false, true));
        }
    }
}
