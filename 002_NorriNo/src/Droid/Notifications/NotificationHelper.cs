using Android.Gms.Tasks;
using NorriNo.Business;
using NorriNo.Toolkit;

namespace NorriNo.Droid.Notifications
{
    /// <summary>
    /// Listens for the push token request and hands the token, or null on failure, to
    /// NotificationHandler exactly once.
    /// </summary>
    public class NotificationHelper : Java.Lang.Object, IOnCompleteListener, IOnFailureListener
    {
        bool tokenHandled = false;

        public void OnComplete(Task task)
        {
            // Also called for a failed task, after or before OnFailure.
            if (task.IsSuccessful)
            {
                string token = task.Result?.ToString();
                Logger.LogInfo("NotificationHelper: token received");
                TokenReady(token);
            }
            else
            {
                Logger.LogError("NotificationHelper: token request failed");
                TokenReady(null);
            }
        }

        public void OnFailure(Java.Lang.Exception e)
        {
            Logger.LogException(e);
            TokenReady(null);
        }

        void TokenReady(string token)
        {
            if (tokenHandled)
                return;
            tokenHandled = true;
            NotificationHandler.Instance.TokenReady(token);
        }
    }
}
