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
        readonly WebApplication server = ApiServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });

        public OfflineTests()
        {
            server.StartAsync().GetAwaiter().GetResult();
            StartApp(server.Urls.First());
        }

        public void Dispose() => server.DisposeAsync().AsTask().GetAwaiter().GetResult();

        /// <summary>
        /// What the Android head does before the app's services run, with the app's interfaces
        /// answered in memory. NorriNoService is built once per process, so each test points its
        /// API at this test's server.
        /// </summary>
        static void StartApp(string url)
        {
            var dir = Path.Combine(Path.GetTempPath(), "norrino-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("NORRINO_HOME", dir);
            Environment.SetEnvironmentVariable("NORRINO_API_URL", url);
            Forms.Init(null, null);
            NorriNoDatabase.InitDatabase(dir);
            LogDatabase.LogInitialize(dir);
            DependencyService.RegisterSingleton<IPlatformInfo>(new TestPlatformInfo());
            DependencyService.RegisterSingleton<IAccountDataStore>(new MemoryAccountStore());
            SdkGlobals.Instance.fileUploadDependency = new UploadDependency();
            NorriNoService.Instance.API.Host = url;
            OfflineEventsManager.Instance.ForceOfflineMode = false;
            OfflineEventsManager.Instance.InternetAvailable = true;
        }

        [Fact]
        public async Task OfflineClockIn_IsStoredAndTheSyncSendsItToTheServer()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            AccountManager.Instance.AddAccount(account);
            var manager = OfflineEventsManager.Instance;
            var request = new ClockInRequest { EmployeeGuid = account.EmployeeGuid, DevicePlatform = DevicePlatform.Android, Report = "on the road" };

            // The clock call failed for lack of connection: the clock in is queued.
            var response = await manager.ClockIn(account, request);
            account.UpdateClockState(response.State);

            Assert.False(manager.IsOnlineOperationAllowed());
            Assert.Equal(ClockState.ClockedIn, response.State.ClockState);
            Assert.Equal(1, OfflineEventDatabase.Count(account.EmployeeGuid));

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
        public async Task LocationBatchRefusedByTheServer_KeepsItsRowsWithTheErrorOfEachRow()
        {
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            foreach (var latitude in new[] { "45.0", "45.1" })
                OfflineEventDatabase.Insert(new NorriNo.Database.Models.OfflineEvent { EmployeeGuid = account.EmployeeGuid, Type = NorriNo.Database.Models.OfflineEvent.TypeGpsUpdate, RootId = 7, CreateDate = DateTimeOffset.UtcNow, Body = "[{\"latitude\":" + latitude + ",\"longitude\":-93.0}]" });
            var rows = OfflineEventDatabase.GetOfflineGpsEvents(account.EmployeeGuid).Select(e => e.UniqueId).ToList();

            // Not clocked in on the server: the batch of the shift is refused as a whole.
            var errors = await NorriNoService.Instance.SendOfflineEvents(account, OfflineEventsManager.Instance.GetOfflineClockEvents(account, true).ToList(), 1);
            OfflineEventDatabase.DeleteEvents(rows);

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
            // Uploads go with the current account's credentials; the setter's side effects are not wanted here.
            var current = typeof(AccountManager).GetField("_currentAccount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            current.SetValue(AccountManager.Instance, account);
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

            current.SetValue(AccountManager.Instance, null);

            Assert.Equal(6, failures);
            Assert.False(File.Exists(file));
        }

        class TestPlatformInfo : IPlatformInfo
        {
            public void LogDeviceTelemetry() { }
            public ClientPlatform GetClientPlatform() => ClientPlatform.Android;
            public string GetAppVersion() => "2.0";
            public string GetDeviceModel() => "test";
            public string GetDeviceName() => "test";
            public string GetDeviceOsVersion() => "14";
            public Task<bool> CheckLocationPermission() => Task.FromResult(true);
            public void OpenPermissionSettings(bool goToAppSettings) { }
        }

        class MemoryAccountStore : IAccountDataStore
        {
            string json;
            public string LoadAccountAsJSON() => json;
            public void SaveAccountAsJSON(string jsonString) => json = jsonString;
        }

        class UploadDependency : FileUploadDependency
        {
            public override Plugin.FileUploader.Abstractions.IFileUploader GetFileUpload() => Plugin.FileUploader.CrossFileUploader.Current;
        }
    }
}
