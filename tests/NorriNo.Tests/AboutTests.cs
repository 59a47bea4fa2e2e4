using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Models;
using NorriNo.Toolkit;
using NorriNo.ViewModels;
using PelbeRa;
using PelbeRa.Core.Models;
using Xamarin.Forms;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// About, feedback and debug: feedback sent from the running app, then the rules beneath
    /// (debug unlock taps, web extension menu places, the optional upgrade answer) on the app's classes.
    /// </summary>
    [Collection("NorriNoApp")]
    public class AboutTests
    {
        [Fact]
        public void Feedback_IsSentFromTheAboutPage()
        {
            using var app = new AppHost();
            app.SignIn("lee@easy.example", "easy1");
            app.Screen("menu About", "select 6", "wait Include Debug Logs");
            var screen = app.Screen("type Feedback The clock in button is slow", "tap Send Feedback", "wait successfully 20");

            Assert.Contains("Feedback sent successfully.", screen);
        }

        [Fact]
        public void DebugPagesIdEntries_TakeTextThatIsNoNumber()
        {
            using var app = new AppHost();
            app.SignIn("lee@easy.example", "easy1");
            app.Screen("menu About", "select 6", "type Feedback primate debug unlock", "tap Send Feedback", "wait \"Force Offline Mode\" 20");

            var screen = app.Screen("type \"Clock Event Id\" 12x", "type \"GPS Event Id\" \"\"", "show");

            Assert.Contains("=== Debug Options ===", screen);
        }

        [Fact]
        public void ClockInLinkWithAJobIdThatIsNoGuid_OpensTheClockPageWithoutAJob()
        {
            using var app = new AppHost();
            app.SignIn("dana@dev.example", "dev1");

            var screen = app.Screen("menu Break Room", "wait Break Room 10", "link norrinoclockin:?jobGuid=1234", "wait \"=== Clock In ===\" 20");

            Assert.DoesNotContain("wait failed", screen);
        }

        [Fact]
        public void DebugMenu_UnlocksOnlyAfterTheWholeTapSequenceWhereverItStarts()
        {
            using var server = InProcessApp.StartWithServer();
            Navigation.DebugMenuEnabled = false;
            var about = new AboutViewModel();
            void Tap(string taps)
            {
                foreach (var t in taps)
                    about.Items.First(i => i.Name == new[] { "Application Version", "Device Model", "Operating System" }[t - '1']).Action();
            }

            Tap("33" + "1232123");
            Assert.False(Navigation.DebugMenuEnabled);

            Tap("3");
            Assert.True(Navigation.DebugMenuEnabled);
            Assert.True(about.DebugModeEnabled);
            Navigation.DebugMenuEnabled = false;
        }

        [Fact]
        public void WebExtensions_GoToTheirPlaceReplaceClockInOutAndNeedAnAccessKeyForAuth()
        {
            using var server = InProcessApp.StartWithServer();
            Navigation.DebugMenuEnabled = false;
            var orgCon = new OrgCon { Employee = new Employee { Guid = Guid.NewGuid(), CanViewOwnTimesheet = true }, AppSettings = new AppSettings() };
            WebExtension Ext(string name, int location, bool auth = false, string replace = null) =>
                new WebExtension { Title = name, MenuName = new Dictionary<string, string> { ["en"] = name }, location = location, Auth = auth, replaceMenu = replace, Url = "https://x.example/" + name };
            orgCon.Settings.WebExtensions.AddRange(new[] { Ext("Portal", 1), Ext("Breaks", -2), Ext("Secret", 0, auth: true), Ext("Kiosk", 0, replace: "clockInOut"), Ext("Far", 99) });
            InProcessApp.SetCurrentAccount(new Account { OrgCon = orgCon });
            try
            {
                var menu = new NavigationViewModel();
                menu.SetLoggedInMenu();

                Assert.Equal(new[] { "Kiosk", "Events", "Portal", "Notifications", "Job/Service Item Info", "Sync Events", "Manage Accounts", "Breaks", "About", "Far" }, menu.MenuItems.Select(m => m.Name));
                Assert.Equal("Kiosk", Navigation.GetPageReplacementWebExtension("clockInOut").Title);

                // With the access key, the authenticated extension counts too.
                orgCon.accessKey = Guid.NewGuid();
                menu.SetLoggedInMenu();
                Assert.Equal(new[] { "Kiosk", "Secret", "Events" }, menu.MenuItems.Take(3).Select(m => m.Name));
            }
            finally
            {
                InProcessApp.SetCurrentAccount(null);
            }
        }

        [Fact]
        public async Task OptionalUpgradeAnswer_IsAnnouncedOnlyWhenTheRefreshChecksForUpdates()
        {
            using var server = InProcessApp.StartWithServer();
            var api = NorriNoService.Instance.API;
            var account = (await NorriNoService.Instance.Authenticate("lee@easy.example", "easy1"))[0];
            AccountManager.Instance.AddAccount(account);
            var announced = new List<string>();
            var subscriber = new object();
            NotificationCenter.Subscribe<string>(subscriber, "OptionalUpdateAvailable", (sender, url) => announced.Add(url));
            try
            {
                // The seed's current version is 2.0: a 2.0 client hears nothing, a 1.0 client hears of the upgrade.
                api.ClientVersion = "2.0";
                await NorriNoService.Instance.RefreshOrgConAsync(account, true);
                api.ClientVersion = "1.0";
                await NorriNoService.Instance.RefreshOrgConAsync(account, false);
                Assert.Empty(announced);

                await NorriNoService.Instance.RefreshOrgConAsync(account, true);
                Assert.Equal(new[] { "https://www.norrino.example/app/upgrade" }, announced);
            }
            finally
            {
                NotificationCenter.Unsubscribe<string>(subscriber, "OptionalUpdateAvailable");
                api.ClientVersion = "2.0";
                AccountManager.Instance.RemoveAccount(account);
            }
        }
    }
}
