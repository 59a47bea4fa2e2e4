using NorriNo.Business;
using NorriNo.Database;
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
        public static void Start(string url = null)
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
            if (url == null)
                return;
            Environment.SetEnvironmentVariable("NORRINO_API_URL", url);
            NorriNoService.Instance.API.Host = url;
            OfflineEventsManager.Instance.ForceOfflineMode = false;
            OfflineEventsManager.Instance.InternetAvailable = true;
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
