using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using PelbeRa;
using PelbeRa.Core;
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xunit;

namespace NorriNo.Tests
{
    /// <summary>
    /// PelbeRa.Core.API against the stand-in server (stubs/ApiServer), started on 127.0.0.1 for each test.
    /// </summary>
    public class ApiTests : IDisposable
    {
        readonly WebApplication server = ApiServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
        readonly API api;

        public ApiTests()
        {
            server.StartAsync().GetAwaiter().GetResult();
            api = NewApi(server.Urls.First());
        }

        public void Dispose() => server.DisposeAsync().AsTask().GetAwaiter().GetResult();

        static API NewApi(string host) => new API(Guid.Parse("00000000-0000-0000-0000-000000000003"), host) { ClientVersion = "2.0", ClientPlatform = ClientPlatform.Android };

        async Task<(Guid token, OrgCon org)> SignIn(string user, string password)
        {
            var item = (await api.Authenticate(new AuthRequest { Username = user, Password = password })).Orgs[0];
            return (item.AuthToken, item.OrgCon);
        }

        static T Req<T>((Guid token, OrgCon org) who, T request) where T : BaseRequest
        {
            request.AuthToken = who.token;
            request.Domain = who.org.Domain;
            return request;
        }

        [Fact]
        public async Task SignInAnswersEveryOrgOfTheUser()
        {
            var response = await api.Authenticate(new AuthRequest { Username = "sam@multi.example", Password = "multi1" });

            Assert.Equal(new[] { "acme", "easyco" }, response.Orgs.Select(o => o.OrgCon.Domain));
            Assert.Equal("Shared", response.Orgs[0].OrgCon.Employee.LastName);
            Assert.NotEqual(response.Orgs[0].AuthToken, response.Orgs[1].AuthToken);
        }

        [Fact]
        public async Task EmptyUserIsRejectedByTheRequest()
        {
            var ex = await Assert.ThrowsAsync<ArgumentException>(() => SignIn("", "multi1"));
            Assert.Equal("Username is required for this operation", ex.Message);
        }

        [Fact]
        public async Task WrongPasswordInactiveEmployeeAndOldClientAreRefused()
        {
            var wrong = await Assert.ThrowsAsync<APIException>(() => SignIn("sam@multi.example", "nope"));
            Assert.Equal(APIException.ExceptionCode.InvalidCredentials, wrong.Code);

            var inactive = await Assert.ThrowsAsync<APIException>(() => SignIn("ivan@acme.example", "gone1"));
            Assert.Equal(APIException.ExceptionCode.EmployeeNotActive, inactive.Code);

            api.ClientVersion = "0.9";
            var obsolete = await Assert.ThrowsAsync<APIException>(() => SignIn("paul@acme.example", "plain1"));
            Assert.Equal(APIException.ExceptionCode.ObsoleteClientVersion, obsolete.Code);
            Assert.False(string.IsNullOrEmpty(obsolete.Detail.UpgradeURL));
        }

        [Fact]
        public async Task ClockInStatusClockOut()
        {
            var paul = await SignIn("paul@acme.example", "plain1");
            var emp = paul.org.Employee.Guid;

            var clockIn = await api.ClockIn(Req(paul, new ClockInRequest { EmployeeGuid = emp, DevicePlatform = DevicePlatform.Android }));
            var status = await api.GetEmployeeClockStatus(Req(paul, new EmployeeClockStatusRequest { EmployeeGuid = emp }));
            var clockOut = await api.ClockOut(Req(paul, new ClockOutRequest { EmployeeGuid = emp, DevicePlatform = DevicePlatform.Android }));

            Assert.Equal(ClockState.ClockedIn, clockIn.State.ClockState);
            Assert.Equal(clockIn.State.RootGuid, status.State.RootGuid);
            Assert.Equal(ClockState.ClockedIn, status.State.ClockState);
            Assert.Equal(ClockState.ClockedOut, clockOut.State.ClockState);
            Assert.Equal(paul.org.Version, clockOut.ServerOrgConVersion);
        }

        [Fact]
        public async Task SearchFindsTheEventJustCreated()
        {
            var eddie = await SignIn("eddie@acme.example", "worker1");
            var start = new DateTimeOffset(DateTimeOffset.UtcNow.Date.AddDays(-1).AddHours(9), TimeSpan.Zero);
            var made = new ClockEvent { EmployeeGuid = eddie.org.Employee.Guid, ClockInTimestamp = start, ClockOutTimestamp = start.AddHours(9) };
            made.ClockInDetails.ClockMethod = ClockMethod.Edit;
            var create = Req(eddie, new CreateClockEventsRequest());
            create.ClockEvents.Add(made);
            var created = (await api.CreateClockEvents(create)).ClockEvents.Single();

            var search = Req(eddie, new ClockEventsRequest { CalculateOvertime = true });
            search.SearchPeriod.Start = start.AddHours(-9);
            search.SearchPeriod.End = start.AddDays(1);
            search.EmployeeFilter.Add(eddie.org.Employee.Guid);
            var found = (await api.GetClockEvents(search)).ClockEvents.Single();

            Assert.Equal(created.Guid, found.Guid);
            Assert.Equal(540, found.OriginalTimeInfo.Duration);
            Assert.Equal(60, found.OvertimeInfo.OT1Minutes);
        }

        [Fact]
        public async Task ReadFlagLowersTheUnreadCount()
        {
            var eddie = await SignIn("eddie@acme.example", "worker1");
            var list = await api.GetNotifications(Req(eddie, new NotificationQueryRequest { Count = 20 }));

            var read = await api.SetNofiticationsReadFlag(Req(eddie, new NotificationSetSingleRequest { NotificationGuid = list.UserNotification[0].Guid }));

            Assert.Equal(3, list.NorriNoInfo.UnreadNotifications);
            Assert.Equal(2, read.Payload.UnreadCount);
        }

        [Fact]
        public async Task NoServerListeningIsInternetUnavailable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            await Assert.ThrowsAsync<InternetUnavailableException>(() => NewApi("http://127.0.0.1:" + port).Authenticate(new AuthRequest { Username = "paul@acme.example", Password = "plain1" }));
        }
    }
}
