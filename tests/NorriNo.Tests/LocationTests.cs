using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Models;
using NorriNo.Toolkit;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;
using Xunit;
using Settings = PelbeRa.Core.Models.Settings;

namespace NorriNo.Tests
{
    /// <summary>
    /// Location tracking and geofences: the automatic clock-out through the screen, then the rules
    /// beneath it on the app's own LocationService, GeofenceListener and NorriNoService.
    /// </summary>
    [Collection("NorriNoApp")]
    public class LocationTests
    {
        public LocationTests()
        {
            InProcessApp.Start();
            AppGlobals.Instance.vCDependencyService = new Dependencies();
        }

        [Fact]
        public void LeavingAClockOutGeofence_ClocksTheEmployeeOutAutomatically()
        {
            using var app = new AppHost();
            app.Screen("gps 45.4215 -75.6972 10"); // at Strict Co's plant
            app.SignIn("stan@strict.example", "strict1");
            app.Screen("tap SelectorIcon", "wait Assembly 10", "select 1", "type Report working", "tap Clock In", "wait photo 20", "answer Proceed", "wait Clock Out 30");

            var alert = app.Screen("gps 45.4300 -75.6972 10", "wait Geofence Exited 20");

            Assert.Contains("You have been clocked out automatically for leaving a geofence.", alert);
            Assert.Contains("Geofence \"Strict Plant\" exited on", alert);
            Assert.Contains("=== Clock In ===", app.Screen("answer Ok", "wait Clock In 20"));
        }

        [Fact]
        public void MapPagesLocationSettingsButton_OpensTheDevicesLocationSettings()
        {
            InProcessApp.TestPlatformInfo.OpenedSettings = null;
            var button = new NorriNo.Pages.MapPage().FindByName<Button>("LocationSettingsButton");

            ((IButtonController)button).SendClicked();

            Assert.False(InProcessApp.TestPlatformInfo.OpenedSettings);
        }

        [Fact]
        public void ManualGeofenceCheck_ExitsOnlyBeyondOneAndAHalfRadiiPlusTwiceTheAccuracyWithAccuracyUpTo100m()
        {
            var account = Fenced(new GeofenceSettings { ClockInWarnIfNotIn = true }, out _);
            AccountManager.Instance.AddAccount(account);
            LocationService.Instance.SetGeofences(account, null);
            var listener = new GeofenceListener();

            // Radius 100 m, accuracy 10 m: an exit needs more than 150 + 20 = 170 m from the centre.
            listener.ManualGeofenceCheck(45 + Metres(165), -73, 10);
            Assert.False(account.GeofenceWarning);
            listener.ManualGeofenceCheck(45 + Metres(1000), -73, 101);
            Assert.False(account.GeofenceWarning);
            // The device still records the fence as Entered; its own location does not cancel the exit.
            var region = LocationService.Instance.GetActiveGeofences(account)[0].CircularRegion;
            Plugin.Geofence.CrossGeofence.Current.StartMonitoring(region);
            StandIn.Device.SetPosition(45, -73, 10);
            listener.ManualGeofenceCheck(45 + Metres(175), -73, 10);
            Plugin.Geofence.CrossGeofence.Current.StopMonitoring(region.Id);
            Assert.True(account.GeofenceWarning);
        }

        [Fact]
        public void SetGeofences_KeepsClockInFencesWhenClockedOutAndExitOrTheJobsFencesWhenClockedIn()
        {
            var account = Fenced(new GeofenceSettings { ClockInBlockIfNotIn = true }, out var fences);
            var yard = fences.Locations.Keys.First();
            var job = Guid.NewGuid();
            var gate = Add(fences, new GeofenceSettings { WarnOnExit = true }, fences.Default);
            var site = Add(fences, new GeofenceSettings { ClockOutOnExit = true }, fences.JobMapping[job] = new List<Guid>());

            LocationService.Instance.SetGeofences(account, null);
            Assert.Equal(new[] { yard.ToString() }, Ids(account));

            account.UpdateClockState(new State { ClockState = ClockState.ClockedIn, RootGuid = Guid.NewGuid() });
            LocationService.Instance.SetGeofences(account, null);
            Assert.Equal(new[] { gate.ToString() }, Ids(account));
            LocationService.Instance.SetGeofences(account, job);
            Assert.Equal(new[] { site.ToString() }, Ids(account));
        }

        [Fact]
        public async Task SendStoredLocations_SendsTheBatchAndTheNotClockedInAnswerClocksTheAccountOut()
        {
            await using var server = InProcessApp.StartWithServer();
            var api = NorriNoService.Instance.API;
            AccountManager.Instance.RemoveAllAccounts();
            var account = (await NorriNoService.Instance.Authenticate("olive@roam.example", "offline1"))[0];
            AccountManager.Instance.AddAccount(account);
            var clockIn = await api.ClockIn(new ClockInRequest { AuthToken = account.AuthToken, Domain = account.OrgCon.Domain, EmployeeGuid = account.EmployeeGuid, DevicePlatform = DevicePlatform.Android });
            account.UpdateClockState(clockIn.State);

            LocationDatabase.SaveLocation(Point());
            await NorriNoService.Instance.SendStoredLocationsAsync();
            Assert.Empty(LocationDatabase.GetLocations(out _));
            Assert.True(account.GetClockState().IsClockedIn());

            // Clocked out elsewhere: the server refuses the next batch as not clocked in.
            await api.ClockOut(new ClockOutRequest { AuthToken = account.AuthToken, Domain = account.OrgCon.Domain, EmployeeGuid = account.EmployeeGuid, DevicePlatform = DevicePlatform.Android });
            LocationDatabase.SaveLocation(Point());
            await NorriNoService.Instance.SendStoredLocationsAsync();
            Assert.Empty(LocationDatabase.GetLocations(out _));
            Assert.False(account.GetClockState().IsClockedIn());
        }

        [Fact]
        public async Task GeofenceClockOut_OfAnAccountThatIsNotTheCurrentOneClocksThatAccountOut()
        {
            await using var server = InProcessApp.StartWithServer();
            AccountManager.Instance.RemoveAllAccounts();
            var paul = (await NorriNoService.Instance.Authenticate("paul@acme.example", "plain1"))[0];
            var lee = (await NorriNoService.Instance.Authenticate("lee@easy.example", "easy1"))[0];
            AccountManager.Instance.AddAccount(paul);
            AccountManager.Instance.AddAccount(lee);
            var previous = InProcessApp.SetCurrentAccount(lee);
            try
            {
                var clockIn = await NorriNoService.Instance.API.ClockIn(new ClockInRequest { AuthToken = paul.AuthToken, Domain = paul.OrgCon.Domain, EmployeeGuid = paul.EmployeeGuid, DevicePlatform = DevicePlatform.Android });
                paul.UpdateClockState(clockIn.State);

                NotificationCenter.Send("GeofenceClockOutOnExit", new Notifications.GeofenceViolationNotification { account = paul, location = Point(), message = "" });

                for (var until = DateTime.UtcNow.AddSeconds(20); paul.GetClockState().IsClockedIn() && DateTime.UtcNow < until; await Task.Delay(100)) { }
                Assert.False(paul.GetClockState().IsClockedIn());
            }
            finally
            {
                InProcessApp.SetCurrentAccount(previous);
                AccountManager.Instance.RemoveAllAccounts();
            }
        }

        [Fact]
        public async Task SendStoredLocations_OfflineKeepsTheBatchUnlessAnOfflineClockOrgQueuesIt()
        {
            AccountManager.Instance.RemoveAllAccounts();
            LocationDatabase.DeleteAll();
            Account online = Tracking(OfflineClockSetting.Disabled), offline = Tracking(OfflineClockSetting.Enabled);
            AccountManager.Instance.AddAccount(online);
            OfflineEventsManager.Instance.InternetAvailable = false;
            try
            {
                LocationDatabase.SaveLocation(Point());
                await NorriNoService.Instance.SendStoredLocationsAsync();
                Assert.Single(LocationDatabase.GetLocations(out _));

                AccountManager.Instance.AddAccount(offline);
                await NorriNoService.Instance.SendStoredLocationsAsync();
                Assert.Empty(LocationDatabase.GetLocations(out _));
                Assert.Single(OfflineEventDatabase.GetOfflineGpsEvents(offline.EmployeeGuid));
            }
            finally
            {
                OfflineEventsManager.Instance.InternetAvailable = true;
                AccountManager.Instance.RemoveAllAccounts();
            }
        }

        // ---- helpers

        static double Metres(double metres) => metres / (6372800 * Math.PI / 180);

        static Location Point() => new Location { Latitude = 45, Longitude = -73, Accuracy = 10, Timestamp = DateTimeOffset.UtcNow };

        static string[] Ids(Account account) => LocationService.Instance.GetActiveGeofences(account).Select(g => g.LocationId).ToArray();

        /// <summary>A clocked-out account whose default geofence (100 m around 45,-73) has these settings.</summary>
        static Account Fenced(GeofenceSettings settings, out Geofences fences)
        {
            fences = new Geofences { Locations = new Dictionary<Guid, GeofenceLocation>(), Settings = new Dictionary<Guid, GeofenceSettings>(), Default = new List<Guid>(), JobMapping = new Dictionary<Guid, List<Guid>>() };
            Add(fences, settings, fences.Default);
            return MakeAccount(new Settings(), fences);
        }

        /// <summary>Adds a 100 m fence around 45,-73 with these settings, listed in usedBy; returns its location guid.</summary>
        static Guid Add(Geofences fences, GeofenceSettings settings, List<Guid> usedBy)
        {
            var location = Guid.NewGuid();
            var id = Guid.NewGuid();
            fences.Locations[location] = new GeofenceLocation { Identifier = "Fence", Latitude = 45, Longitude = -73, Radius = 100 };
            settings.locationGuids = new List<Guid> { location };
            fences.Settings[id] = settings;
            usedBy.Add(id);
            return location;
        }

        /// <summary>A clocked-in account of an org with continuous tracking and the given offline clock setting.</summary>
        static Account Tracking(OfflineClockSetting offlineClock)
        {
            var settings = new Settings { OfflineClockSetting = offlineClock };
            settings.LocationSettings.SettingsPreference = LocationSettingsPreference.Enabled;
            settings.LocationSettings.ContinuousTrackingSetting = ContinuousTrackingSetting.Enabled;
            var account = MakeAccount(settings, null);
            account.UpdateClockState(new State { ClockState = ClockState.ClockedIn, RootGuid = Guid.NewGuid(), RootId = 1 });
            return account;
        }

        static Account MakeAccount(Settings settings, Geofences fences)
        {
            var orgCon = new OrgCon { Employee = new Employee { Guid = Guid.NewGuid() }, CurrentState = new State { ClockState = ClockState.ClockedOut }, Settings = settings, AppSettings = new AppSettings(), Geofences = fences };
            return new Account { OrgCon = orgCon };
        }

        /// <summary>The device: the geofencing stand-in and a device store that keeps nothing.</summary>
        class Dependencies : VCDependencyService, IDeviceDataStore
        {
            public override Plugin.Geofence.Abstractions.IGeofence GetGeofence() => Plugin.Geofence.CrossGeofence.Current;
            public override IDeviceDataStore GetDeviceDataStore() => this;
            public AppSettings LoadAppSettings() => null;
            public void SaveAppSettings(AppSettings appSettings) { }
            public void DeleteAppSettings() { }
            public void SaveDisplayAlert(DisplayAlert displayAlert) { }
            public DisplayAlert GetDisplayAlert() => null;
            public void SaveGeofenceState(Dictionary<Guid, List<Geofence>> activeGeofences, Dictionary<Guid, List<Geofence>> queuedGeofences) { }
            public void LoadGeofenceState(out Dictionary<Guid, List<Geofence>> activeGeofences, out Dictionary<Guid, List<Geofence>> queuedGeofences)
            {
                activeGeofences = new Dictionary<Guid, List<Geofence>>();
                queuedGeofences = new Dictionary<Guid, List<Geofence>>();
            }
        }
    }
}
