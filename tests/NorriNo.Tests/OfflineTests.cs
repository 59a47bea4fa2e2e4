using Microsoft.AspNetCore.Builder;
using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// The offline queue (OfflineEventsManager) with the app's own service against the stand-in
    /// server: what is stored while offline reaches the server on the next sync.
    /// </summary>
    [Collection("NorriNoApp")]
    public class OfflineTests : IDisposable
    {
        static readonly Guid Olive = Guid.Parse("e0000000-0000-0000-0000-000000000031");
        readonly WebApplication server = InProcessApp.StartWithServer();

        public OfflineTests()
        {
            // The database lives as long as the process: each test starts with the seed user's queue empty.
            OfflineEventDatabase.DeleteEvents(OfflineEventDatabase.GetOfflineEvents(Olive).Select(e => e.UniqueId).ToList());
            foreach (var package in OfflineEventDatabase.GetIdempotentRequests(Olive, "timesheet/syncofflineevents").ToList())
                OfflineEventDatabase.DeleteIdempotentRequest(package.Id);
        }

        public void Dispose() => server.DisposeAsync().AsTask().GetAwaiter().GetResult();

        [Fact]
        public async Task OfflineClockIn_IsStoredAndTheSyncSendsItToTheServer()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            AccountManager.Instance.AddAccount(account);
            var manager = OfflineEventsManager.Instance;
            int queued = OfflineEventDatabase.Count(account.EmployeeGuid);
            var request = new ClockInRequest { EmployeeGuid = account.EmployeeGuid, DevicePlatform = DevicePlatform.Android, Report = "on the road" };

            // The clock call failed for lack of connection: the clock in is queued.
            var response = await manager.ClockIn(account, request);
            account.UpdateClockState(response.State);

            Assert.False(manager.IsOnlineOperationAllowed());
            Assert.Equal(ClockState.ClockedIn, response.State.ClockState);
            Assert.Equal(queued + 1, OfflineEventDatabase.Count(account.EmployeeGuid));

            // The connection is back.
            manager.InternetAvailable = true;
            await manager.SyncEventsAsync(account);

            Assert.Equal(0, OfflineEventDatabase.Count(account.EmployeeGuid));
            var status = await NorriNoService.Instance.API.GetEmployeeClockStatus(new EmployeeClockStatusRequest
            {
                AuthToken = account.AuthToken,
                Domain = account.OrgCon.Domain,
                EmployeeGuid = account.EmployeeGuid
            });
            Assert.Equal(ClockState.ClockedIn, status.State.ClockState);
            Assert.Equal(response.State.RootGuid, status.State.RootGuid);
        }

        [Fact]
        public async Task SyncRefusedByTheServer_KeepsThePackageForTheNextSync()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            account.AuthToken = Guid.NewGuid();
            var manager = OfflineEventsManager.Instance;
            await manager.ClockIn(account, new ClockInRequest { EmployeeGuid = account.EmployeeGuid, DevicePlatform = DevicePlatform.Android });

            manager.InternetAvailable = true;
            await manager.SyncEventsAsync(account);

            // The clock in now waits as one sync package.
            Assert.Single(OfflineEventDatabase.GetIdempotentRequests(account.EmployeeGuid, "timesheet/syncofflineevents"));
            Assert.Equal(1, OfflineEventDatabase.Count(account.EmployeeGuid));
        }
    }
}
