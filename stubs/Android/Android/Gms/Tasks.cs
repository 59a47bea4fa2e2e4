// Stand-in for Android.Gms.Tasks (Google Play services Tasks): an operation that completes later; its
// listeners are called on the main thread once it has completed (at once if it already has).
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }

    public class Task : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly List<Action> pending = new List<Action>();
        bool complete;
        Java.Lang.Object result;

        public bool IsSuccessful { get { lock (gate) return complete && Exception == null; } }
        public Java.Lang.Exception Exception { get; private set; }

        public Java.Lang.Object Result
        {
            get
            {
                lock (gate)
                {
                    if (!complete)
                        throw new Java.Lang.IllegalStateException("Task is not yet complete");
                    if (Exception != null)
                        throw new Java.Lang.RuntimeException(Exception.Message);
                    return result;
                }
            }
        }

        internal static Task Run(Func<Java.Lang.Object> work)
        {
            var task = new Task();
            System.Threading.Tasks.Task.Run(() =>
            {
                Java.Lang.Object value = null;
                Java.Lang.Exception error = null;
                try { value = work(); }
                catch (Java.Lang.Exception e) { error = e; }
                catch (System.Exception e) { error = new Java.Lang.Exception(e.Message); }
                task.SetComplete(value, error);
            });
            return task;
        }

        void SetComplete(Java.Lang.Object value, Java.Lang.Exception error)
        {
            List<Action> toRun;
            lock (gate)
            {
                result = value;
                Exception = error;
                complete = true;
                toRun = new List<Action>(pending);
                pending.Clear();
            }
            foreach (var a in toRun)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(a);
        }

        void WhenComplete(Action action)
        {
            lock (gate)
            {
                if (!complete)
                {
                    pending.Add(action);
                    return;
                }
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public Task AddOnCompleteListener(Activity activity, IOnCompleteListener listener)
        {
            WhenComplete(() => listener.OnComplete(this));
            return this;
        }

        public Task AddOnFailureListener(Activity activity, IOnFailureListener listener)
        {
            WhenComplete(() =>
            {
                if (Exception != null)
                    listener.OnFailure(Exception);
            });
            return this;
        }
    }
}
