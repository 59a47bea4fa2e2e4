/*
 * Wraps Xamarin.Forms MessagingCenter so that every message is sent from one private
 * NotificationCenter instance and is logged. Subscribing always removes an existing subscription
 * for the same subscriber, message and argument type first, so repeated subscribes leave only one
 * callback. Senders and subscribers must agree on TArgs, because MessagingCenter matches on both
 * sender type and argument type. The SendOnMainThread variants queue the send on the UI thread and
 * return without waiting.
 */
namespace NorriNo.Toolkit
{
    using System;
    using NorriNo.Views;
    using Xamarin.Forms;
    using System.Runtime.CompilerServices;

    #region Notification Protocol

    public class NotificationCenter
    {
        public NotificationCenter() { }

        static readonly NotificationCenter _instance = new NotificationCenter();

        /// <summary>
        /// subscriber must not be null, because its ToString is written into the log entry.
        /// </summary>
        public static void Subscribe(object subscriber, string message, Action<NotificationCenter> callback, [CallerFilePath] string filePath = null, [CallerMemberName]string caller = null, [CallerLineNumber]int linenumber = 0)
        {
            var sourcePath = Logger.GenerateSourcePath(filePath, caller, linenumber);
            Logger.LogInfo($"{sourcePath} - Subscribing {subscriber.ToString()} to {message}");
            // Removing any earlier registration first keeps a page that subscribes again, for
            // example on each appearance, from having its callback run twice.
            MessagingCenter.Unsubscribe<NotificationCenter>(subscriber, message);
            MessagingCenter.Subscribe(subscriber, message, callback);
        }


        public static void Subscribe<TArgs>(object subscriber, string message, Action<NotificationCenter, TArgs> callback, [CallerFilePath] string filePath = null, [CallerMemberName]string caller = null, [CallerLineNumber]int linenumber = 0)
        {
            var sourcePath = Logger.GenerateSourcePath(filePath, caller, linenumber);
            Logger.LogInfo($"{sourcePath} - Subscribing {subscriber.ToString()} to {message}");
            // Only the registration with this same TArgs is removed. A registration without
            // arguments, or with another argument type, stays in place.
            MessagingCenter.Unsubscribe<NotificationCenter, TArgs>(subscriber, message);
            MessagingCenter.Subscribe(subscriber, message, callback);
        }

        public static void Unsubscribe(object subscriber, string message)
        {
            MessagingCenter.Unsubscribe<NotificationCenter>(subscriber, message);
        }

        public static void Unsubscribe<TArgs>(object subscriber, string message)
        {
            MessagingCenter.Unsubscribe<NotificationCenter, TArgs>(subscriber, message);
        }

        public static void Send(string message)
        {
            Logger.LogInfo($"Sending {message}");
            // The shared instance is the sender, so callbacks registered through Subscribe receive
            // it as their first parameter.
            MessagingCenter.Send<NotificationCenter>(_instance, message);
        }

        public static void SendOnMainThread(string message)
        {
            Logger.LogFunction();
            // The send is queued, so subscribers run on the UI thread after this method has
            // returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                NotificationCenter.Send(message);
            });
        }

        /// <summary>
        /// Only subscribers registered with exactly this TArgs type receive args.
        /// </summary>
        public static void Send<TArgs>(string message, TArgs args)
        {
            Logger.LogInfo($"Sending {message} with args");
            MessagingCenter.Send<NotificationCenter, TArgs>(_instance, message, args);
        }

        public static void SendOnMainThread<TArgs>(string message, TArgs args)
        {
            Logger.LogFunction();
            Device.BeginInvokeOnMainThread(() =>
            {
                Send<TArgs>(message, args);
            });
        }
    }
    #endregion
}
