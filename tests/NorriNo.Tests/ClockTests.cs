using NorriNo.Controls;
using NorriNo.ViewModels;
using Newtonsoft.Json.Linq;
using PelbeRa;
using PelbeRa.Core;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// Clock in and clock out as a user runs them on the screen, and the rules beneath them.
    /// </summary>
    [Collection("NorriNoApp")]
    public class ClockTests
    {
        static string Shown(string screen)
        {
            Assert.DoesNotContain("wait failed", screen);
            return screen;
        }

        [Fact]
        public void ClockInWithJobItemAndFieldsAfterAGeofenceWarning_ThenClockOutReportsTheTimeWorked()
        {
            using var app = new AppHost();
            app.SignIn("eddie@acme.example", "worker1");
            // The Roofing-only item is left out while no job is chosen; the chosen item stays when the job changes.
            Assert.DoesNotContain("Shingle Patch", Shown(app.Screen("tap \"Service Item\"", "wait \"Select Service Item\" 10")));
            app.Screen("select 2", "gps 45.6 -73.5673 10", "tap selectTitle", "wait \"Select Job\" 10", "select 4");
            Assert.Contains("2 - Repair", Shown(app.Screen("wait \"102 - Roofing\" 10")));
            app.Screen("type Units 7", "tap Clock In");

            Assert.Contains("You are not at the Acme yard.", Shown(app.Screen("wait \"You are not at the Acme yard.\" 20")));
            var clockOut = Shown(app.Screen("answer Proceed", "wait \"=== Clock Out ===\" 30"));
            Assert.Contains("102 - Roofing", clockOut);
            Assert.Contains("2 - Repair", clockOut);

            Assert.Contains("You worked for 0 minutes", Shown(app.Screen("tap Clock Out", "wait \"You worked for\" 30")));
            Shown(app.Screen("answer Ok", "wait \"=== Clock In ===\" 10"));
        }

        [Fact]
        public void StrictOrg_RequiresJobAndReport_BlocksOutsideTheGeofence_AndTakesThePhotoInside()
        {
            using var app = new AppHost();
            app.SignIn("stan@strict.example", "strict1");
            Shown(app.Screen("tap Clock In", "wait \"Job is required\" 10"));
            Shown(app.Screen("answer Ok", "tap selectTitle", "wait \"Select Job\" 10", "select 1", "tap Clock In", "wait \"Report is required\" 10"));

            app.Screen("answer Ok", "type Report line one", "gps 45.0 -75.0 10", "tap Clock In");
            Assert.Contains("Outside Geofence", Shown(app.Screen("wait \"Clock in only at the plant.\" 20")));

            app.Screen("answer Ok", "gps 45.4215 -75.6972 10", "tap Clock In");
            Shown(app.Screen("wait \"asked to take a photo\" 20"));
            Assert.Contains("1 - Assembly", Shown(app.Screen("answer Proceed", "wait \"=== Clock Out ===\" 30")));
        }

        [Fact]
        public async Task ClockOutAndNewJobFromAnotherDevice_ShowOnResumeAndRefresh()
        {
            using var app = new AppHost();
            app.SignIn("eddie@acme.example", "worker1");
            Shown(app.Screen("gps 45.5017 -73.5673 10", "tap Clock In", "wait \"=== Clock Out ===\" 30"));

            // Maria, Eddie's manager, on her own device.
            var api = new API(Guid.Parse("00000000-0000-0000-0000-000000000003"), app.server.Urls.First()) { ClientVersion = "2.0", ClientPlatform = ClientPlatform.Android };
            var maria = (await api.Authenticate(new AuthRequest { Username = "maria@acme.example", Password = "manager1" })).Orgs[0];
            var eddie = maria.OrgCon.ManagedGroups.SelectMany(g => g.Employees).First(e => e.FirstName == "Eddie").Guid;
            await api.ClockOut(new ClockOutRequest { AuthToken = maria.AuthToken, Domain = "acme", EmployeeGuid = eddie, DevicePlatform = DevicePlatform.Android });
            await api.AddJobForm(new AddJobFormRequest { AuthToken = maria.AuthToken, Domain = "acme", Name = "Fencing", Description = "", Status = "active", AccessControl = "none" });

            Shown(app.Screen("sleep", "resume", "wait \"=== Clock In ===\" 20"));
            // The refresh runs in the background: the first wait only gives it time (the job list is not open yet).
            app.Screen("tap Refresh", "wait Fencing 3");
            Assert.Contains("Fencing", Shown(app.Screen("tap selectTitle", "wait Fencing 20")));
        }

        [Fact]
        public async Task WithTheServerGone_RefreshSaysItNeedsAnInternetConnection()
        {
            using var app = new AppHost();
            app.SignIn("olive@roam.example", "offline1");
            await app.server.StopAsync();
            // The clock in is queued offline, and the app now knows the internet is gone.
            Shown(app.Screen("gps 45.5017 -73.5673 10", "tap Clock In", "wait \"=== Clock Out ===\" 30"));
            Assert.Contains("No internet access", Shown(app.Screen("tap Refresh", "wait \"Refresh is only available with an internet connection.\" 10")));
        }

        [Fact]
        public void CustomFieldList_TakesNoCollectionAfterHavingOne()
        {
            Forms.Init(null, null);
            var list = new CustomFieldListView { CustomFieldValueViewModels = new System.Collections.ObjectModel.ObservableCollection<BaseCustomFieldValueViewModel>() };

            Assert.Null(Record.Exception(() => list.CustomFieldValueViewModels = null));
        }

        [Fact]
        public void CustomFieldPairs_CarryEachFilledFieldsValueByNameAndLeaveBlankOnesEmpty()
        {
            Forms.Init(null, null);
            var units = new NumberCustomField { Guid = Guid.NewGuid(), Name = "Units", Type = CustomFieldType.Number };
            var notes = new TextCustomField { Guid = Guid.NewGuid(), Name = "Notes", Type = CustomFieldType.Text };
            var rain = new ListCustomFieldItem { Guid = Guid.NewGuid(), Code = 2, Name = "Rain" };
            var weather = new ListCustomField { Guid = Guid.NewGuid(), Name = "Weather", Type = CustomFieldType.List, ListItems = new List<ListCustomFieldItem> { rain } };
            var form = new ClockInOutFormViewModel();
            form.CustomFieldValueViewModels.Add(new NumberCustomFieldValueViewModel(units) { Value = "7" });
            form.CustomFieldValueViewModels.Add(new TextCustomFieldValueViewModel(notes));
            form.CustomFieldValueViewModels.Add(new ListCustomFieldValueViewModel(weather, "{0} - {1}") { SelectedItem = rain });

            var pairs = form.GetCustomFieldPairs();

            Assert.Equal(3, pairs.Count);
            Assert.Null(pairs[1].CustomFieldValue);
            var sent = JObject.FromObject(new ClockInRequest { EmployeeGuid = Guid.NewGuid(), CustomFieldValues = pairs.GetCustomFieldValues() })["customFieldData"];
            Assert.Equal("7", (string)sent["Units"]["value"]);
            Assert.Null(sent["Notes"]);
            Assert.Equal("Rain", (string)sent["Weather"]["list_name"]);
        }
    }
}
