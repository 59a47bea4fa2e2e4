/*
 * A process-wide singleton holding the device OS, the active app settings replaced by
 * AccountManager.Save, and a dependency service.
 */
namespace NorriNo.Business
{
    public sealed class AppGlobals
    {
        public DeviceOS DeviceOS { get; set; }
        public PelbeRa.Core.Models.AppSettings AppSettings { get; set; } = new PelbeRa.Core.Models.AppSettings();

        public static AppGlobals Instance { get; } = new AppGlobals();

        public IVCDependencyService vCDependencyService;
    }
}
