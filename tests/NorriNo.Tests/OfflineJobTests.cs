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
}
