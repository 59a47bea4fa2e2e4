using Microsoft.AspNetCore.Builder;
using NorriNo.Business;
using NorriNo.Database;
using PelbeRa.Core.Models;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// Working offline, run as a user runs it: the Debug page's Force Offline Mode, a clock in kept
    /// on the phone, the Sync Events page, and the sync once the mode is turned off.
    /// </summary>
    public class OfflineJobTests
    {
        const string DebugPage = "menu About|select 6|type Feedback primate debug unlock|tap Send Feedback|wait \"Force Offline Mode\"|toggle Offline Events";

        [Fact]
        public void OfflineClockIn_IsListedAndSyncedToTheServerWhenForceOfflineModeEnds()
        {
            using var app = new AppHost();
            app.SignIn("olive@roam.example", "offline1");
            app.Screen(DebugPage.Split('|'));

            var menu = app.Screen("menu Clock In/Out", "gps 45.0 -93.0 10", "tap Clock In", "wait \"Clock Out\" 40", "menu", "wait \"Sync Events |  (1)\" 10");
            Assert.Contains("Sync Events |  (1)", menu);
            Assert.Contains("\nOffline\n", menu);
            Assert.Contains("Olive Offline | Clock In", app.Screen("menu Sync Events"));

            // Back online: the queue empties and the server holds the shift, so a clock out succeeds.
            app.Screen(DebugPage.Split('|'));
            Assert.Contains("(empty)", app.Screen("menu Sync Events", "wait \"(empty)\" 30"));
            Assert.Contains("You worked for", app.Screen("menu Clock In/Out", "tap Clock Out", "wait \"You worked for\" 40"));
        }
    }

    /// <summary>
    /// The rules under the offline sync, on the app's classes against the stand-in server (set up
    /// as OfflineTests does).
    /// </summary>
    [Collection("NorriNoApp")]
    public class OfflineSyncRulesTests : IDisposable
    {
        readonly WebApplication server = InProcessApp.StartWithServer();

        public void Dispose() => server.DisposeAsync().AsTask().GetAwaiter().GetResult();

        [Fact]
        public async Task LocationBatchRefusedByTheServer_KeepsItsRowsWithTheErrorOfEachRow()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            foreach (var latitude in new[] { "45.0", "45.1" })
                OfflineEventDatabase.Insert(new NorriNo.Database.Models.OfflineEvent { EmployeeGuid = account.EmployeeGuid, Type = NorriNo.Database.Models.OfflineEvent.TypeGpsUpdate, RootId = 7, CreateDate = DateTimeOffset.UtcNow, Body = "[{\"latitude\":" + latitude + ",\"longitude\":-93.0}]" });
            var rows = OfflineEventDatabase.GetOfflineGpsEvents(account.EmployeeGuid).Select(e => e.UniqueId).ToList();

            // Not clocked in on the server: the batch of the shift is refused as a whole.
            var errors = await NorriNoService.Instance.SendOfflineEvents(account, OfflineEventsManager.Instance.GetOfflineClockEvents(account, true).ToList(), 1);
            var kept = OfflineEventDatabase.GetOfflineGpsEvents(account.EmployeeGuid).Count;
            OfflineEventDatabase.DeleteEvents(rows);

            Assert.Equal(2, kept);
            Assert.Equal(rows, errors.Keys.OrderBy(k => k));
            Assert.All(errors.Values, error => Assert.Equal("NotClockedIn", error));
        }

        [Fact]
        public async Task OfflineSyncPackage_IsKeptAfterAnErrorAndDroppedWhenTheServerReplaysIt()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            var key = Guid.NewGuid().ToString();

            Assert.False(await NorriNoService.Instance.SendOfflineClockEvents(account, key, new List<OfflineClockEvent>()));
            Assert.True(await NorriNoService.Instance.SendOfflineClockEvents(account, key, new List<OfflineClockEvent>()));
        }

        [Fact]
        public async Task FailedClockPhotoUpload_IsRetriedAndDroppedAtTheSixthFailure()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            // Uploads go with the current account's credentials.
            InProcessApp.SetCurrentAccount(account);
            var file = Path.GetTempFileName();
            ActivityNoteDatabase.SaveActivityNote(new NorriNo.Database.Models.ActivityNote { EmployeeGuid = account.EmployeeGuid, ClockEventGuid = Guid.NewGuid(), FilePath = file, OriginalFileName = "ClockInPhoto.jpg", Description = "Clock in photo", CreateDate = DateTimeOffset.Now });
            await server.StopAsync();

            int failures = 0;
            for (; failures < 10 && ActivityNoteDatabase.GetActivityNotesByFileName(file).Count > 0; failures++)
            {
                OfflineEventsManager.Instance.SendActivityNotes(account);
                // The upload fails in the background: the note leaves Sending (Error) or is dropped.
                for (int i = 0; i < 100 && ActivityNoteDatabase.GetActivityNotesByFileName(file).Any(n => n.State == NorriNo.Database.Models.ActivityNoteState.Sending); i++)
                    await Task.Delay(100);
            }

            InProcessApp.SetCurrentAccount(null);

            Assert.Equal(6, failures);
            Assert.False(File.Exists(file));
        }
    }
}
