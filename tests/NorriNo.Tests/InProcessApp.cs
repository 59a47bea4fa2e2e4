using NorriNo.Business;
using NorriNo.Database;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using NorriNo.Models;
using PelbeRa;
using PelbeRa.Core.Models;
using Xamarin.Forms;

namespace NorriNo.Tests
{
    /// <summary>
    /// The app's services in the test process, as the Android head sets them up before App starts,
    /// with the platform's interfaces answered in memory. NorriNoService is built once per process,
    /// so a test with a server of its own points the API at it.
    /// </summary>
    static class InProcessApp
    {
        public static void Start()
        {
            var dir = Path.Combine(Path.GetTempPath(), "norrino-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("NORRINO_HOME", dir);
            Forms.Init(null, null);
            NorriNoDatabase.InitDatabase(dir);
            LogDatabase.LogInitialize(dir);
            DependencyService.RegisterSingleton<IPlatformInfo>(new TestPlatformInfo());
            DependencyService.RegisterSingleton<IAccountDataStore>(new MemoryAccountStore());
            SdkGlobals.Instance.fileUploadDependency = new UploadDependency();
        }

        /// <summary>Start, with the API pointed at a stand-in server of its own, started here; the caller disposes it.</summary>
        public static WebApplication StartWithServer()
        {
            var server = ApiServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            var url = server.Urls.First();
            Start();
            Environment.SetEnvironmentVariable("NORRINO_API_URL", url);
            NorriNoService.Instance.API.Host = url;
            OfflineEventsManager.Instance.ForceOfflineMode = false;
            OfflineEventsManager.Instance.InternetAvailable = true;
            return server;
        }

        /// <summary>Makes ACCOUNT current without the setter's side effects (tracking, a status refresh); returns the one before.</summary>
        public static Account SetCurrentAccount(Account account)
        {
            var current = typeof(AccountManager).GetField("_currentAccount", BindingFlags.NonPublic | BindingFlags.Instance);
            var previous = (Account)current.GetValue(AccountManager.Instance);
            current.SetValue(AccountManager.Instance, account);
            return previous;
        }

        public class TestPlatformInfo : IPlatformInfo
        {
            public void LogDeviceTelemetry() { }
            public ClientPlatform GetClientPlatform() => ClientPlatform.Android;
            public string GetAppVersion() => "2.0";
            public string GetDeviceModel() => "test";
            public string GetDeviceName() => "test";
            public string GetDeviceOsVersion() => "14";
            public Task<bool> CheckLocationPermission() => Task.FromResult(true);
            public static bool? OpenedSettings;
            public void OpenPermissionSettings(bool goToAppSettings) => OpenedSettings = goToAppSettings;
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
