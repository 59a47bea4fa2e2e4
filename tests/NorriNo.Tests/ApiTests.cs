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
