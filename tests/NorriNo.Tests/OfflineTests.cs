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
    /// server: a sync that the server refuses keeps its package for the next sync.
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
