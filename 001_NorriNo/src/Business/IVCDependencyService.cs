using Plugin.Geofence.Abstractions;
using System.Threading.Tasks;

namespace NorriNo.Business
{
    /// <summary>
    /// Device services the shared code reaches through AppGlobals; VCDependencyService is the base
    /// implementation that platform projects subclass.
    /// </summary>
    public interface IVCDependencyService
    {
        void InitializeGeolocator();

        IGeofence GetGeofence();

        void SendLocationNofication(string title, string message);

        IDeviceDataStore GetDeviceDataStore();

        Task<bool> IsPushNotificationAllowed();

        void AskForNotificationPermissions();

        void GetNotificationToken();

        Task<bool> ConfirmReadMediaPermissionsForCamera();

        int GetAndroidSdkInt();
    }
}
