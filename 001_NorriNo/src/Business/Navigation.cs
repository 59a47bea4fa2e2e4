using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using PelbeRa;
using PelbeRa.Core.Models;

using NorriNo.Models;
using NorriNo.Pages;
using NorriNo.Toolkit;
using NorriNo.ViewModels;

namespace NorriNo.Business
{
    /// <summary>
    /// Opens the app's pages: menu pages replace the root page of RootPage's Detail, dialogs are
    /// pushed modally, and detail pages are pushed on the Detail's navigation stack.
    /// </summary>
    public static class Navigation
    {
        public const string DebugModeChangedNotification = "DebugModeChangedNotification";

        public enum MainMenuPage { Other, ClockIn, ClockOut }

        /// <summary>
        /// The menu page shown as the Detail's root.
        /// </summary>
        public static MainMenuPage CurrentPage { get; private set; } = MainMenuPage.Other;

        /// <summary>
        /// Set while a page shows its busy overlay: menu navigation is ignored and the menu cannot
        /// be swiped open.
        /// </summary>
        private static bool _disableNavigation;
        public static bool DisableNavigation
        {
            get { return _disableNavigation; }
            set
            {
                _disableNavigation = value;
                var root = Root;
                if (root != null)
                {
                    Device.BeginInvokeOnMainThread(() => { root.IsGestureEnabled = !value; });
                }
            }
        }

        private static bool _debugMenuEnabled;
        public static bool DebugMenuEnabled
        {
            get { return _debugMenuEnabled; }
            set
            {
                if (_debugMenuEnabled == value)
                {
                    return;
                }
                _debugMenuEnabled = value;
                NotificationCenter.Send(DebugModeChangedNotification);
            }
        }

        // Set while a clock event page is open, so a second tap does not open another one.
        private static bool _clockEditBusy;

        static RootPage Root
        {
            get { return Application.Current?.MainPage as RootPage; }
        }

        static INavigation ModalNavigation
        {
            get { return Application.Current?.MainPage?.Navigation; }
        }

        static INavigation DetailNavigation
        {
            get { return (Root?.Detail as NavigationPage)?.Navigation; }
        }

        /// <summary>
        /// Makes the page the Detail's root and closes the menu.
        /// </summary>
        static void SetDetailPage(Func<Page> createPage, MainMenuPage menuPage = MainMenuPage.Other)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DisableNavigation)
                {
                    Logger.LogInfo("Navigation is disabled, page change ignored");
                    return;
                }
                var root = Root;
                if (root == null)
                {
                    Logger.LogError("Navigation: MainPage is not the RootPage");
                    return;
                }

                try
                {
                    root.Detail = new VCNavigationPage(createPage());
                    CurrentPage = menuPage;
                    root.IsPresented = false;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        static Task PushModalPage(Page page)
        {
            return PushModalAsync(new VCNavigationPage(page));
        }

        #region Push / Pop
        public static Task PushModalAsync(Page page)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = ModalNavigation;
                if (navigation != null)
                {
                    await navigation.PushModalAsync(page);
                }
            });
        }

        public static Task PopModalAsync(bool animated = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = ModalNavigation;
                if (navigation != null && navigation.ModalStack.Count > 0)
                {
                    await navigation.PopModalAsync(animated);
                }
            });
        }

        public static Task PushAsync(Page page, bool animated)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = DetailNavigation;
                if (navigation != null)
                {
                    await navigation.PushAsync(page, animated);
                }
            });
        }

        public static Task PopAsync(bool animated)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var navigation = DetailNavigation;
                if (navigation != null && navigation.NavigationStack.Count > 1)
                {
                    await navigation.PopAsync(animated);
                }
            });
        }
        #endregion

        #region Menu pages
        public static void NavigateToClockPage()
        {
            NavigateToClockPage(null, null);
        }

        /// <summary>
        /// Clock Out when the current employee is clocked in, otherwise Clock In with the job and
        /// service item preselected. With no account the accounts page opens instead, and a web
        /// extension that replaces the clock page opens in its place.
        /// </summary>
        public static void NavigateToClockPage(Guid? jobGuid, Guid? serviceItemGuid)
        {
            Account account = AccountManager.Instance.CurrentAccount;
            if (account == null)
            {
                NavigateToManageAccountsPage();
                return;
            }

            var replacement = GetPageReplacementWebExtension("clockInOut");
            if (replacement != null)
            {
                NavigateToWebExtension(replacement.Title, replacement, false);
                return;
            }

            if (account.OrgCon.Employee.ClockState == ClockState.ClockedIn)
            {
                SetDetailPage(() => new ClockOutPage(), MainMenuPage.ClockOut);
            }
            else
            {
                SetDetailPage(() => new ClockInPage(jobGuid, serviceItemGuid), MainMenuPage.ClockIn);
            }
        }

        public static void NavigateToGroupsPage()
        {
            SetDetailPage(() => new GroupsPage());
        }

        public static void NavigateToClockEventsWeekPage()
        {
            SetDetailPage(() => new ClockEventsWeekPage());
        }

        public static void NavigateToInfoPage()
        {
            SetDetailPage(() => new InfoPage());
        }

        public static void NavigateToSyncEventsPage()
        {
            SetDetailPage(() => new OfflineEventsPage());
        }

        public static void NavigateToNotificationPage()
        {
            SetDetailPage(() => new NotificationPage());
        }

        public static void NavigateToManageAccountsPage()
        {
            SetDetailPage(() => new AccountsListPage());
        }

        public static void NavigateToAboutPage()
        {
            SetDetailPage(() => new AboutPage());
        }

        public static void NavigateToDebugPage()
        {
            SetDetailPage(() => new DebugPage());
        }

        public static void NavigateToDebugLogsPage()
        {
            SetDetailPage(() => new DebugLogsPage());
        }

        /// <summary>
        /// Shown modally with no way back: the app must be upgraded.
        /// </summary>
        public static void NavigateToObsoleteClientPage(string url)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var navigation = ModalNavigation;
                if (navigation == null)
                {
                    return;
                }
                if (navigation.ModalStack.LastOrDefault() is ObsoleteClientPage)
                {
                    return;
                }
                await navigation.PushModalAsync(new ObsoleteClientPage(url));
            });
        }
        #endregion

        #region Dialogs and detail pages
        public static Task NavigateToAccountDetailPage(Account account, Action<bool> onDone)
        {
            return PushModalPage(new AccountDetailPage(account, onDone));
        }

        public static Task DisplayLoginPage(string username, string password, Action onSuccess)
        {
            return PushModalPage(new LoginPage(username, password, onSuccess));
        }

        public static Task NavigateToMapsPage()
        {
            return PushAsync(new MapPage(), true);
        }

        /// <summary>
        /// Check mode: explains what is wrong with the location settings before a clock in/out.
        /// </summary>
        public static void DisplayLocationPermissionWarning(Action<bool> onResult)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PushModalPage(new WarnLocationPermissionPage(onResult, false));
            });
        }

        /// <summary>
        /// Ask mode: explains why the location is tracked before the system asks for permission.
        /// </summary>
        public static void DisplayLocationPermission(Action<bool> onResult)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PushModalPage(new WarnLocationPermissionPage(onResult, true));
            });
        }

        /// <summary>
        /// The current account's web extension that replaces the menu entry menuKey, or null.
        /// Extensions needing authentication count only when the account has an access key.
        /// </summary>
        public static WebExtension GetPageReplacementWebExtension(string menuKey)
        {
            var orgCon = AccountManager.Instance.CurrentAccount?.OrgCon;
            if (orgCon?.Settings?.WebExtensions == null)
            {
                return null;
            }

            return orgCon.Settings.WebExtensions.FirstOrDefault(ext => ext.replaceMenu == menuKey && (ext.Auth == false || orgCon.accessKey != null));
        }

        /// <summary>
        /// Opens the extension's page, modally or as a menu page. An extension with Auth gets the
        /// account's access key and employee in its query string.
        /// </summary>
        public static Task NavigateToWebExtension(string title, WebExtension webExtension, bool isModal = true)
        {
            string url = webExtension.Url;
            if (webExtension.Auth)
            {
                Account account = AccountManager.Instance.CurrentAccount;
                if (account != null && account.OrgCon.accessKey != null)
                {
                    url += (url.Contains("?") ? "&" : "?") + "accessKey=" + account.OrgCon.accessKey.Value.ToString() +
                           "&employeeGuid=" + account.EmployeeGuid.ToString();
                }
            }

            if (isModal)
            {
                return PushModalPage(new WebExtensionPage(title, url, webExtension.cameraPermission, true));
            }

            SetDetailPage(() => new WebExtensionPage(title, url, webExtension.cameraPermission, false));
            return Task.CompletedTask;
        }

        public static Task NavigateToClockEventPage(ClockEventViewModel viewModel)
        {
            return PushClockEventPage(() => new ClockEventPage(viewModel));
        }

        /// <summary>
        /// The optional argument keeps a call with a plain null bound to the view model overload.
        /// </summary>
        public static Task NavigateToClockEventPage(ProcessedOfflineEvent offlineEvent, bool readOnly = true)
        {
            return PushClockEventPage(() => new ClockEventPage(offlineEvent));
        }

        static async Task PushClockEventPage(Func<Page> createPage)
        {
            if (_clockEditBusy)
            {
                return;
            }
            _clockEditBusy = true;
            try
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var navigation = DetailNavigation;
                    if (navigation != null)
                    {
                        await navigation.PushAsync(createPage(), true);
                    }
                    else
                    {
                        _clockEditBusy = false;
                    }
                });
            }
            catch (Exception)
            {
                _clockEditBusy = false;
                throw;
            }
        }

        public static void ClearClockEditBusy()
        {
            _clockEditBusy = false;
        }

        public static Task NavigateToWebPage(string title, string url)
        {
            return PushModalPage(new WebViewPage(title, url));
        }

        public static Task NavigateToSendFeedbackPage()
        {
            return PushModalPage(new FeedbackPage());
        }
        #endregion
    }
}
