/*
 * Backs a modal feedback form with send and cancel commands. Sending needs internet, shows a
 * loading text around the service call and pops the modal only after the success alert is
 * dismissed. A fixed unlock phrase typed as the message opens the debug page instead. IsLoading
 * gates both commands, so its override re-queries them on every change.
 */
using System;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Toolkit;
using PelbeRa.Core.Exceptions;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public sealed class FeedbackViewModel : BaseContentViewModel
    {
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public bool SendLogs
        {
            get { return _sendLogs; }
            set { SetProperty(ref _sendLogs, value); }
        }

        public override bool IsLoading
        {
            get { return base.IsLoading; }
            set
            {
                base.IsLoading = value;
                ((Command)SendFeedbackCommand).ChangeCanExecute();
                ((Command)CancelFeedbackCommand).ChangeCanExecute();
            }
        }

        public ICommand SendFeedbackCommand { get; private set; }
        public ICommand CancelFeedbackCommand { get; private set; }

        private string _message;
        /// <summary>
        /// Defaults to true, so logs go with the feedback unless this is set to false.
        /// </summary>
        private bool _sendLogs = true;

        public FeedbackViewModel()
        {
            SendFeedbackCommand = new Command(async () =>
            {
                try
                {
                    // The message is lower-cased before the comparison, so the phrase matches in
                    // any letter case; a null message skips to the normal send path.
                    if (Message != null && Message.ToLower().Equals("primate debug unlock"))
                    {
                        Navigation.NavigateToDebugPage();
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        // The internet check runs before the loading text is shown, so this return
                        // has nothing to hide.
                        if (!OfflineEventsManager.Instance.InternetAvailable)
                        {
                            NotificationCenter.Send("Alert", new AlertNotification { Title = "No internet access", Message = "Internet is required to send feedback" });
                            return;
                        }

                        ShowLoadingText("Sending feedback. Please wait...");
                        await NorriNoService.Instance.SendFeedback(Message, SendLogs);
                        HideLoadingText();
                        // Popping the modal is deferred to the alert's OnCompleted callback, so
                        // the form stays open until the alert is dismissed.
                        NotificationCenter.Send("Alert", new AlertNotification { Title = "Success", Message = "Feedback sent successfully.", OnCompleted = async () => { await Navigation.PopModalAsync(); } });
                    }
                }
                catch (APIException ex)
                {
                    // API failures are wrapped in a new exception with a fixed message that keeps
                    // the original as its inner exception; other failures are sent unchanged.
                    HideLoadingText();
                    NotificationCenter.Send("Error", new Exception("Failed to send feedback", ex));
                }
                catch (Exception ex)
                {
                    HideLoadingText();
                    NotificationCenter.Send("Error", ex);
                }
            },
            () =>
            {
                return !IsLoading;
            });

            CancelFeedbackCommand = new Command(async () =>
            {
                await Navigation.PopModalAsync();
            },
            () => 
            {
                return !IsLoading;
            });
        }
    }
}
