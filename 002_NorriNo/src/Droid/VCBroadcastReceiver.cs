using Android.Content;
using Android.OS;
using NorriNo.Toolkit;

namespace NorriNo.Droid
{
    /// <summary>
    /// Receives the battery-changed broadcast and keeps the level in Logger.lastBatteryUpdate.
    /// </summary>
    public class VCBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            int level = intent.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = intent.GetIntExtra(BatteryManager.ExtraScale, -1);
            if (level >= 0 && scale > 0)
            {
                Logger.lastBatteryUpdate = string.Format("{0}%", level * 100 / scale);
            }
        }
    }
}
