using NorriNo.Business;
using NorriNo.Database;
using NorriNo.Models;
using PelbeRa;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using PelbeRa.Core.Responses;
using Xamarin.Forms;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// The notifications inbox: the job through the screen, and the merge of the flags kept on the
    /// device while offline with the server's list.
    /// </summary>
    [Collection("NorriNoApp")]
    public class NotificationsTests
    {
        [Fact]
        public async Task OpeningAnUnreadNotificationReadsItThenItIsDeleted()
        {
            using var app = new AppHost();
            app.SignIn("eddie@acme.example", "worker1");

            Assert.Contains("1. From: Acme Builders | Dec 3 | Subject: Safety (bold)", app.Screen("menu Notifications", "wait Safety 30"));
            Assert.Contains("You must read the message before deleting.", app.Screen("hold 1", "answer Delete"));
            Assert.Contains("Read the safety manual.", app.Screen("answer OK", "select 1", "wait Read the safety manual 15"));
            var list = app.Screen("tap Delete", "answer Yes", "wait Welcome 15");

            Assert.DoesNotContain("Safety", list);
            await Until(() => GetServerList(app.server.Urls.First()).Result.UserNotification.Count == 2);
            Assert.Contains("Notifications | (Unread)", app.Screen("menu", "wait Unread 10"));
        }

        [Fact]
        public async Task WithTheServerGone_TheInboxStopsLoadingAfterTheError()
        {
            using var app = new AppHost();
            app.SignIn("paul@acme.example", "plain1");
            await app.server.StopAsync();

            app.Screen("menu Notifications", "wait \"Internet Unavailable\" 30");

            Assert.DoesNotContain("Loading...", app.Screen("answer Ok"));
        }

        [Fact]
        public async Task PendingReadAndDeleteOverrideTheServerListAndAreSentOnTheNextRefresh()
        {
            await using var server = InProcessApp.StartWithServer();
            var service = NorriNoService.Instance;
            var account = (await service.Authenticate("eddie@acme.example", "worker1"))[0];
            InProcessApp.SetCurrentAccount(account);
            var online = await service.GetUserNotifications(0, 20);
            await Until(() => UserNotificationDatabase.GetUserNotifications(account.EmployeeGuid).Count == 3);

            // Offline: the read and the delete stay on the device.
            OfflineEventsManager.Instance.ForceOfflineMode = true;
            await service.SetNotificationReadFlag(online[0], false);
            online[1].ToBeDeleted = true;
            await service.DeleteNotification(online[1], false);
            OfflineEventsManager.Instance.ForceOfflineMode = false;
            var merged = await service.GetUserNotifications(0, 20);

            Assert.NotNull(merged.Single(n => n.Guid == online[0].Guid).ReadDate);
            Assert.True(merged.Single(n => n.Guid == online[1].Guid).ToBeDeleted);
            await Until(() => UserNotificationDatabase.GetUserNotificationsThatNeedSync(account.EmployeeGuid).Count == 0);
            var list = (await GetServerList(server.Urls.First())).UserNotification;
            Assert.DoesNotContain(list, n => n.Guid == online[1].Guid);
            Assert.NotNull(list.Single(n => n.Guid == online[0].Guid).ReadDate);
        }

        // Eddie's notifications as the server has them.
        static async Task<NotificationQueryResponse> GetServerList(string url)
        {
            var api = new PelbeRa.Core.API(Guid.Parse("00000000-0000-0000-0000-000000000003"), url) { ClientVersion = "2.0", ClientPlatform = ClientPlatform.Android };
            var item = (await api.Authenticate(new AuthRequest { Username = "eddie@acme.example", Password = "worker1" })).Orgs[0];
            return await api.GetNotifications(new NotificationQueryRequest { AuthToken = item.AuthToken, Domain = item.OrgCon.Domain, Count = 20 });
        }

        static async Task Until(Func<bool> done)
        {
            for (var until = DateTime.UtcNow.AddSeconds(15); !done() && DateTime.UtcNow < until;)
                await Task.Delay(100);
            Assert.True(done());
        }
    }
}
