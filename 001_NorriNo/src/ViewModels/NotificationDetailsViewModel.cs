/*
 * Shows one notification in full and lets the user delete it. Building the model from a list item
 * copies the item's fields and formats its date. If the item was unread, it is marked read on the
 * server in the background. The model then chooses between the plain message view and the HTML
 * message view.
 */
using System;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Toolkit;
using PelbeRa.Core.Exceptions;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class NotificationDetailsViewModel : BaseContentViewModel
    {
        public string From { get; set; }
        public string Message { get; set; }
        string _subject;
        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                _subject = value;
                HasSubject = !string.IsNullOrEmpty(value);
            }
        }

        public bool HasSubject { get; set; }
        public string Date { get; set; }
        public bool ShowNonHtmlMessage { get; set; }

        public ICommand DeleteNotificationCommand { get; private set; }

        /// <summary>
        /// Changing the busy flag re-queries the delete command, whose CanExecute is !IsLoading, so
        /// the command stays disabled while the confirm dialog is open.
        /// </summary>
        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                ((Command)DeleteNotificationCommand).ChangeCanExecute();
            }
        }

        public NotificationDetailsViewModel(NotificationViewModel.NotificationItem notificationItem)
        {
            // Must come before the Subject assignment, whose setter sets HasSubject.
            HasSubject = false;
            From = notificationItem.From;
            Message = notificationItem.Message;
            Subject = notificationItem.Subject;

            // The received time is shown in the device's local time zone, in a long form with
            // weekday and seconds.
            Date = notificationItem.ReceivedDateTime.LocalDateTime.ToString("ddd, MMM d yyyy h:mm:ss tt zzzz");

            if (notificationItem.Unread)
            {
                this.MarkAsRead(notificationItem);
            }

            // The plain message is shown only when the item has no web view content.
            if (notificationItem.WebviewContent != null)
            {
                ShowNonHtmlMessage = false;
            }
            else
            {
                ShowNonHtmlMessage = true;
            }
            // After Yes, the item is removed through the list's own view model, which also deletes
            // it on the server, and this page is popped. After No, the command is simply enabled
            // again.
            DeleteNotificationCommand = new Command(async () => 
            {
                IsLoading = true;

                if (await Application.Current.MainPage.DisplayAlert("Confirm", "Delete message?", "Yes", "No"))
                {
                    notificationItem.ViewModel.DeleteNotification(notificationItem);
                    await Navigation.PopAsync(true);
                }

                IsLoading = false;
            }, () =>
            {
                return (!IsLoading);
            });   
        }

        public void MarkAsRead(NotificationViewModel.NotificationItem notificationItem)
        {
            // The item is marked read locally at once, which updates its bold style in the list.
            // The server call starts on a worker thread and is not awaited, so its failures are
            // only logged.
            notificationItem.Unread = false;

            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                await NorriNoService.Instance.SetNotificationReadFlag(notificationItem.userNotification, false);
                }
                catch (APIException ex)
                {
                    // After an API error the call is repeated with the second argument set to
                    // true; a failure of that one is logged too.
                    try
                    {
                        await NorriNoService.Instance.SetNotificationReadFlag(notificationItem.userNotification, true);
                    }
                    catch (Exception retryEx)
                    {
                        Logger.LogException(retryEx);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

            });
        }
    }
}
