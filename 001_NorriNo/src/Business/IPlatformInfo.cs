using System.Threading.Tasks;

namespace NorriNo.Business
{
    /// <summary>
    /// Facts about the device and app that the platform project supplies.
    /// </summary>
    public interface IPlatformInfo
    {
        void LogDeviceTelemetry();

        PelbeRa.ClientPlatform GetClientPlatform();

        string GetAppVersion();

        string GetDeviceModel();

        string GetDeviceName();

        string GetDeviceOsVersion();

        Task<bool> CheckLocationPermission();

        void OpenPermissionSettings(bool goToAppSettings);
    }
}
