// Stand-in for Xamarin.Essentials.Permissions: checks and requests are answered by the device stand-in
// (DeviceStandIn.SetPermission, set with the screen's `permission grant|deny NAME` command).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().CheckStatusAsync();
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            /// <summary>The name the device stand-in answers for.</summary>
            protected abstract string DeviceName { get; }

            public Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(DeviceStandIn.IsGranted(DeviceName) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public Task<PermissionStatus> RequestAsync()
            {
                return Task.FromResult(DeviceStandIn.Request(DeviceName) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }

        public class Camera : BasePermission
        {
            protected override string DeviceName => "Camera";
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string DeviceName => "LocationWhenInUse";
        }
    }
}
