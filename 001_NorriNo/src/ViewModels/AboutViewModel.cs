using System;
using System.Collections.Generic;
using NorriNo.Business;
using NorriNo.Toolkit;
using PelbeRa.Core.Exceptions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private bool _debugModeEnabled;
        public bool DebugModeEnabled
        {
            get { return _debugModeEnabled; }
            set { SetProperty(ref _debugModeEnabled, value); }
        }

        public List<AboutListItem> Items { get; } = new List<AboutListItem>();

        private string _secretKey = string.Empty;

        /// <summary>
        /// Debug-only entries are added before and after the regular items, so their place in the
        /// list depends on DebugMenuEnabled at construction time.
        /// </summary>
        public AboutViewModel()
        {
            if (Navigation.DebugMenuEnabled)
            {
                Items.Add(new AboutListItem
                {
                    Name = "Notification Permissions",
                    Detail = "Requestotronic permissions",
                    Action = async () =>
                    {
                        if (await Application.Current.MainPage.DisplayAlert("Notifications!", "I can haz permission?", "Ok", "Cancel"))
                            AppGlobals.Instance.vCDependencyService.AskForNotificationPermissions();
                    }
                });

                Items.Add(new AboutListItem
                {
                    Name = "Notification Token",
                    Detail = "Requestotronic a tokenz",
                    Action = async () =>
                    {
                        if (await Application.Current.MainPage.DisplayAlert("Notifications!", "I can haz token?", "Ok", "Cancel"))
                            AppGlobals.Instance.vCDependencyService.GetNotificationToken();
                    }
                });
            }

            Items.Add(new AboutListItem
            {
                Name = "Application Version",
                Detail = NorriNoService.Instance.API.ClientVersion,
                Action = ()=>
                {
                    AppendSecretKeyChar('1');
                }

            });
            Items.Add(new AboutListItem
            {
                Name = "Device Model",
                Detail = NorriNoService.Instance.API.DeviceModel,
                Action = ()=>
                {
                    AppendSecretKeyChar('2');
                }
            });

            Items.Add(new AboutListItem
            {
                Name = "Operating System",
                Detail = NorriNoService.Instance.API.DeviceOsVersion,
                Action = ()=>
                {
                    AppendSecretKeyChar('3');
                }
            });

            Items.Add(new AboutListItem
            {
                Name = "Terms of Service",
                Action = async () =>
                {
                    // SetBusy returning false means another action holds the busy state; the tap
                    // is dropped rather than queued, which keeps repeated taps from opening a page
                    // twice.
                    if (!SetBusy())
                        return;

                    await Navigation.NavigateToWebPage("Terms of Service", "https://www.norrino.example/termsOfService/app");
                    ClearBusy();
                }
            });

            Items.Add(new AboutListItem
            {
                Name = "Privacy Policy",
                Action = async () =>
                {
                    if (!SetBusy())
                        return;

                    await Navigation.NavigateToWebPage("Privacy Policy", "https://www.norrino.example/privacy/app");
                    ClearBusy();
                }
            });

            Items.Add(new AboutListItem
            {
                Name = "Feedback",
                Action = async () =>
                {
                    if (!SetBusy())
                        return;

                    await Navigation.NavigateToSendFeedbackPage();
                    ClearBusy();
                }
            });

            // Not added on iOS, so the item list differs by platform.
            if (Device.RuntimePlatform != Device.iOS)
            {
                Items.Add(new AboutListItem
                {
                    Name = "Visit Us",
                    Detail = "https://www.norrino.example",
                    Action = async () =>
                    {
                        if (!SetBusy())
                            return;
                        // OpenAsync can throw when no app handles the URI; the failure is logged
                        // and shown to the user, and ClearBusy still runs afterwards.
                        try
                        {
                            await Launcher.OpenAsync("https://www.norrino.example");
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("Exception while attemping to Xamarin.Essentials.Launcher.OpenAsync");
                            Logger.LogException(e);
                            // OnCompleted is set to a no-op, so dismissing the error notification
                            // triggers nothing else.
                            NotificationCenter.Send("Error",
                                new ExceptionNotification(new OpenUriException("Unable to find an appropriate application to load this link: https://www.norrino.example"))
                                {
                                    OnCompleted = () => { }
                                });
                        }

                        ClearBusy();
                    }
                });
            }

            Items.Add(new AboutListItem
            {
                Name = "Call Us",
                Detail = "1-800-555-0100",
                Action = async ()=>
                {
                    if (!SetBusy())
                        return;
                    try
                    {
                        await Launcher.OpenAsync("tel:+18005550100");
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Exception while attemping to Xamarin.Essentials.Launcher.OpenAsync");
                        Logger.LogException(e);
                        NotificationCenter.Send("Error",
                            new ExceptionNotification(new OpenUriException("Unable to find an appropriate application to load this link: tel:+18005550100"))
                            {
                                OnCompleted = () => { }
                            });
                    }

                    ClearBusy();
                }
            });

            // The token is read once here; a token that arrives later is not shown until the
            // screen is rebuilt.
            if (Navigation.DebugMenuEnabled)
                Items.Add(new AboutListItem
                {
                    Name = "Notification Token",
                    Detail = "NotifToken: " + NotificationHandler.Instance.Token
                });

            DebugModeEnabled = Navigation.DebugMenuEnabled;
        }

        /// <summary>
        /// Each tap on the version, device model or operating system row appends that row's digit
        /// ('1', '2' or '3').
        /// </summary>
        private void AppendSecretKeyChar(char theChar)
        {
            _secretKey += theChar;
            // The key grows without limit and is never cleared, so Contains matches the sequence
            // anywhere in the tap history; earlier stray taps do not prevent the unlock.
            if (_secretKey.Contains("12321233"))
            {
                // Setting the flag only affects screens built afterwards; the debug entries in
                // this list are added in the constructor, so they appear only when the screen is
                // opened again.
                Navigation.DebugMenuEnabled = true;
                DebugModeEnabled = true;
            }
        }

        /// <summary>
        /// Derives from BaseViewModel, but its properties are plain auto-properties that raise no
        /// change notifications.
        /// </summary>
        public class AboutListItem : BaseViewModel
        {
            public string Name { get; set; }
            public string Detail { get; set; }
            public Action Action { get; set; }
        }
    }
}
