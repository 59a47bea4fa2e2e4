/*
 * Internal type whose only member is an empty parameterless constructor.
 */
namespace PelbeRa.Core.Models
{
    internal class DeviceLocationTelemetry
    {
        public DeviceLocationTelemetry()
        {

        }
    }
}
