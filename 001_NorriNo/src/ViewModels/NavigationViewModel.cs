/*
 * Holds the navigation drawer's state: the menu entries, the other accounts the user can switch
 * to, the signed-in employee and company, and an online/offline badge. The fixed menu entries are
 * kept as fields and re-added to MenuItems on every rebuild. The sync and notification entries are
 * recreated whenever their badge text changes. UpdateMenu queues UpdateNavMenu on the main thread,
 * and UpdateNavMenu picks the logged-out or logged-in layout from the current account and refills
 * AccountItems. SubscribeNotifications must be called for the model to follow account, settings,
 * connectivity and count changes, and the three commands share IsLoading, which disables them
 * while one of them runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Input;

using NorriNo.Business;
using NorriNo.Models;
using NorriNo.Notifications;
using NorriNo.Toolkit;

using PelbeRa.Core.Models;

namespace NorriNo.ViewModels
{
    public class NavigationViewModel : BaseViewModel
    {
        /// <summary>
        /// Bound to menu entry taps. The argument must be a NavigationMenuItem, whose Action is
        /// then run; any other argument is ignored.
        /// </summary>
        public ICommand MenuItemSelectedCommand { get; private set; }
        public ICommand ToggleAccountsMenuCommand { get; private set; }
        /// <summary>
        /// Bound to taps in the accounts list. An entry with an Account switches to that account,
        /// and the trailing entry with no Account opens account management.
        /// </summary>
        public ICommand AccountItemSelectedCommand { get; private set; }

        /// <summary>
        /// Fixed entries are created once and reused on every rebuild, so MenuItems holds the same
        /// instances across layouts. Each of these passes 27 as icon size and either an image file
        /// or a glyph, not both.
        /// </summary>
        NavigationMenuItem _clockInOutMenuItem = new NavigationMenuItem("Clock In/Out", "ic_schedule_white.png", "", 27, () => { Navigation.NavigateToClockPage(); });
        NavigationMenuItem _groupMenuItem = new NavigationMenuItem("Group", "ic_group_white.png", "", 27, () => { Navigation.NavigateToGroupsPage(); });
        NavigationMenuItem _clockEventsMenuItem = new NavigationMenuItem("Events", "ic_date_range_white.png", "", 27, () => { Navigation.NavigateToClockEventsWeekPage(); });
        /// <summary>
        /// _syncEventsMenuItem and _notificationMenuItem are replaced by new instances in their
        /// build methods, so MenuItems must be rebuilt before a new badge can show.
        /// </summary>
        NavigationMenuItem _syncEventsMenuItem;
        /// <summary>
        /// The glyph is written as an HTML character reference and turned into the character by
        /// WebUtility.HtmlDecode.
        /// </summary>
        NavigationMenuItem _infoMenuItem = new NavigationMenuItem("Job/Service Item Info", "", WebUtility.HtmlDecode("&#xF05A;"), 27, () => { Navigation.NavigateToInfoPage(); });
        NavigationMenuItem _notificationMenuItem;
        NavigationMenuItem _manageAccountsMenuItem = new NavigationMenuItem("Manage Accounts", "ic_person_add_white.png", "", 27, () => { Navigation.NavigateToManageAccountsPage(); });
        NavigationMenuItem _aboutMenuItem = new NavigationMenuItem("About", "ic_help_white.png", "", 27, () => { Navigation.NavigateToAboutPage(); });
        NavigationMenuItem _debugMenuItem = new NavigationMenuItem("Debug", "ic_bug_report_white.png", "", 27, () => { Navigation.NavigateToDebugPage(); });
        NavigationMenuItem _debugLogsMenuItem = new NavigationMenuItem("Debug Logs", "ic_bug_report_white.png", "", 27, () => { Navigation.NavigateToDebugLogsPage(); });

        bool _isLoading;
        /// <summary>
        /// Cleared and refilled in place on each rebuild rather than replaced, so the bound
        /// collection instance stays the same.
        /// </summary>
        public ObservableCollection<NavigationMenuItem> MenuItems { get; } = new ObservableCollection<NavigationMenuItem>();
        /// <summary>
        /// Holds every account except the current one, followed by a Manage Accounts entry with no
        /// Account.
        /// </summary>
        public ObservableCollection<AccountsViewModel.AccountListItem> AccountItems { get; } = new ObservableCollection<AccountsViewModel.AccountListItem>();

        string _employeeName, _companyURL, _accountExpandImageSource;
        string _connectivityStatus;
        Xamarin.Forms.Color _connectivityStatusColor;
        bool _navMenuShown, _currentAccountExists;
        bool _hasMultipleAccounts;

        public string EmployeeName
        {
            get { return _employeeName; }
            set { SetProperty(ref _employeeName, value); }
        }

        public string CompanyURL
        {
            get { return _companyURL; }
            set { SetProperty(ref _companyURL, value); }
        }

        public string AccountExpandImageSource
        {
            get { return _accountExpandImageSource; }
            set { SetProperty(ref _accountExpandImageSource, value); }
        }

        public string ConnectivityStatus
        {
            get { return _connectivityStatus; }
            set { SetProperty(ref _connectivityStatus, value); }
        }

        public Xamarin.Forms.Color ConnectivityStatusColor
        {
            get { return _connectivityStatusColor; }
            set { SetProperty(ref _connectivityStatusColor, value); }
        }

        public bool NavMenuShown
        {
            get { return _navMenuShown; }
            // Setting it also swaps the arrow image: true gives the expand-more icon, false the
            // expand-less one. It is forced back to true when the drawer closes or no accounts
            // exist, and it can only be toggled while more than one account exists.
            set { SetProperty(ref _navMenuShown, value); AccountExpandImageSource = _navMenuShown ? "ic_expand_more_white.png" : "ic_expand_less_white.png"; }
        }

        public bool CurrentAccountExists
        {
            get { return _currentAccountExists; }
            set { SetProperty(ref _currentAccountExists, value); }
        }

        public bool HasMultipleAccounts
        {
            get { return _hasMultipleAccounts; }
            set { SetProperty(ref _hasMultipleAccounts, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Only the backing field is written, with no property-change notice. What changes
                // is the CanExecute state of all three commands, each of which returns !IsLoading.
                // The casts need the commands to exist already, so this must not be set before the
                // constructor has built them.
                _isLoading = value;
                ((Xamarin.Forms.Command)MenuItemSelectedCommand).ChangeCanExecute();
                ((Xamarin.Forms.Command)ToggleAccountsMenuCommand).ChangeCanExecute();
                ((Xamarin.Forms.Command)AccountItemSelectedCommand).ChangeCanExecute();
            }
        }

        public NavigationViewModel()
        {
            NavMenuShown = true;
            // These two fields have no initializer. This creates the sync entry with an empty
            // badge and the notification entry with a badge taken from the service's unread state.
            buildSyncEventMenuItem(0);
            buildNotificationEventMenuItem();

            MenuItemSelectedCommand = new Xamarin.Forms.Command((args) =>
            {
                // The action runs synchronously between the two flag writes. Web-extension actions
                // are async lambdas passed as an Action and return at their first await, so for
                // them the flag is cleared before navigation ends.
                IsLoading = true;

                NavigationMenuItem menuItem = args as NavigationMenuItem;
                if (menuItem != null)
                {
                    menuItem.Action();
                }

                IsLoading = false;
            }, (args) =>
            {
                return (!IsLoading);
            });

            ToggleAccountsMenuCommand = new Xamarin.Forms.Command(() =>
            {
                IsLoading = true;

                // With one account or none the toggle does nothing, and NavMenuShown keeps its
                // value.
                if (HasMultipleAccounts)
                {
                    NavMenuShown = !NavMenuShown;
                }

                IsLoading = false;
            }, () =>
            {
                return (!IsLoading);
            });

            AccountItemSelectedCommand = new Xamarin.Forms.Command((args) =>
            {
                IsLoading = true;

                AccountsViewModel.AccountListItem accountItem = args as AccountsViewModel.AccountListItem;
                if (accountItem != null)
                {
                    if (accountItem.Account != null)
                    {
                        // Makes the tapped account current by its EmployeeGuid, then opens the
                        // clock page.
                        AccountManager.Instance.SetCurrentAccount(accountItem.Account.EmployeeGuid);
                        Navigation.NavigateToClockPage();
                    }
                    else
                    {
                        // The Manage Accounts entry that UpdateNavMenu adds last is the entry that
                        // has no Account.
                        Navigation.NavigateToManageAccountsPage();
                    }
                }

                IsLoading = false;
            }, (args) =>
            {
                return (!IsLoading);
            });
        }

        public void SubscribeNotifications()
        {
            // Account changes, settings updates and debug-mode changes each trigger a full menu
            // rebuild. The sync count and unread changes first rebuild their own entry.
            NotificationCenter.Subscribe(this, "ConnectivityStatusChangedNotification", OnConnectivityStatusChanged);
            NotificationCenter.Subscribe(this, "CurrentAccountChangedNotification", UpdateMenu);
            NotificationCenter.Subscribe(this, "OrgconUpdatedNotification", UpdateMenu);
            NotificationCenter.Subscribe<int>(this, "OfflineSyncCountChanged", UpdateSyncEventCount);
            NotificationCenter.Subscribe<bool>(this, "NotificationCountChangedNotication", UpdateNotificationCount);
            NotificationCenter.Subscribe(this, "DebugModeChangedNotification", UpdateMenu);
            NotificationCenter.Subscribe<NavigationMenuVisibilityChangedNotification>(this, "NavigationMenuPresented", OnNavigationMenuVisibilityChanged);

            // Both handlers run once right away, so the badge and the menu show the present state
            // without waiting for a notification.
            OnConnectivityStatusChanged(null);
            UpdateMenu(null);
        }

        public void UnsubscribeNotifications()
        {
            NotificationCenter.Unsubscribe(this, "ConnectivityStatusChangedNotification");
            NotificationCenter.Unsubscribe(this, "CurrentAccountChangedNotification");
            NotificationCenter.Unsubscribe(this, "OrgconUpdatedNotification");
            NotificationCenter.Unsubscribe<int>(this, "OfflineSyncCountChanged");
            NotificationCenter.Unsubscribe(this, "DebugModeChangedNotification");
            NotificationCenter.Unsubscribe(this, "NavigationMenuPresented");
        }

        void OnNavigationMenuVisibilityChanged(object sender, NavigationMenuVisibilityChangedNotification notif)
        {
            // Only a close of the drawer has an effect: NavMenuShown is reset to true, and opening
            // the drawer changes nothing.
            if (!notif.IsPresented)
            {
                NavMenuShown = true;
            }
        }

        public void OnConnectivityStatusChanged(object sender)
        {
            // Reads the manager's current state instead of the sender, which is why
            // SubscribeNotifications can call it with null.
            if (OfflineEventsManager.Instance.InternetAvailable)
            {
                ConnectivityStatus = "Online";
                ConnectivityStatusColor = Xamarin.Forms.Color.Green;
            }
            else
            {
                ConnectivityStatus = "Offline";
                ConnectivityStatusColor = Xamarin.Forms.Color.Red;
            }
        }

        public void UpdateMenu(object sender)
        {
            // The rebuild changes bound collections, so it is queued on the main thread, and
            // UpdateMenu returns before the rebuild runs.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                UpdateNavMenu();
            });
        }

        readonly object _lock = new object();
        public void UpdateNavMenu()
        {
            // The lock keeps two rebuilds from interleaving their Clear and Add calls on MenuItems
            // and AccountItems.
            lock (_lock)
            {
                // A null current account selects the logged-out layout and blanks the header.
                // Otherwise the header comes from the account's OrgCon and its Employee, which
                // must then be non-null.
                Account currentAccount = AccountManager.Instance.CurrentAccount;
                if (currentAccount == null)
                {
                    SetLoggedOutMenu();
                    EmployeeName = "";
                    CompanyURL = "";
                    CurrentAccountExists = false;
                }
                else
                {
                    SetLoggedInMenu();
                    EmployeeName = currentAccount.OrgCon.Employee.GetFullName();
                    CompanyURL = currentAccount.OrgCon.GetCompanyURL();
                    CurrentAccountExists = true;
                }

                // Rebuilt from scratch each time. For example, with three accounts, one of them
                // current, AccountItems ends up holding the other two and then Manage Accounts,
                // and HasMultipleAccounts is true.
                AccountItems.Clear();
                var accounts = AccountManager.Instance.GetAccountsList();
                foreach (var account in accounts)
                {
                    if (currentAccount != account)
                    {
                        AccountItems.Add(new AccountsViewModel.AccountListItem
                        {
                            EmployeeName = account.OrgCon.Employee.GetFullName(),
                            Account = account
                        });
                    }
                }
                // The count includes the current account, so a single account gives false and the
                // toggle does nothing.
                HasMultipleAccounts = accounts.Count > 1;
                AccountItems.Add(new AccountsViewModel.AccountListItem { EmployeeName = "Manage Accounts" });

                if (accounts.Count == 0)
                {
                    NavMenuShown = true;
                }
            }
        }

        /// <summary>
        /// Builds a new entry each time instead of updating Count on the old one. A count of 3
        /// gives the badge " (3)"; zero or a negative count gives an empty badge.
        /// </summary>
        void buildSyncEventMenuItem(int count)
        {
            _syncEventsMenuItem = new NavigationMenuItem("Sync Events", "ic_sync_white.png", "", 27, () => { Navigation.NavigateToSyncEventsPage(); });
            if (count > 0)
            {
                _syncEventsMenuItem.Count = " (" + count.ToString() + ")";
            }
            else
            {
                _syncEventsMenuItem.Count = "";
            }
        }

        public void UpdateSyncEventCount(object sender, int count)
        {
            // The new entry only appears once UpdateMenu rebuilds MenuItems. In the logged-in
            // layout, SetLoggedInMenu then rebuilds it again from OfflineEventsManager's own
            // count.
            buildSyncEventMenuItem(count);
            UpdateMenu(null);
        }

        void buildNotificationEventMenuItem()
        {
            // The unread state is read from the service on every call, so the flag passed to
            // UpdateNotificationCount is not used.
            var hasUnread = NorriNoService.Instance.HasUnreadNotifications();
            _notificationMenuItem = new NavigationMenuItem("Notifications", "", WebUtility.HtmlDecode("&#xF0E0;"), 27, () => { Navigation.NavigateToNotificationPage(); });
            if (hasUnread)
            {
                _notificationMenuItem.Count = "(Unread)";
            }
            else
            {
                _notificationMenuItem.Count = "";
            }
        }

        public void UpdateNotificationCount(object sender, bool unread)
        {
            buildNotificationEventMenuItem();
            UpdateMenu(null);
        }

        public void SetLoggedOutMenu()
        {
            // Logged-out layout: Manage Accounts, then About, then the two debug entries when
            // debug mode is on.
            MenuItems.Clear();
            MenuItems.Add(_manageAccountsMenuItem);
            MenuItems.Add(_aboutMenuItem);
            AddDebugMenuIfNeeded();
        }

        public static byte[] _StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Needs a non-null CurrentAccount with an OrgCon, as UpdateNavMenu ensures before calling
        /// it. The account is read again here.
        /// </summary>
        public void SetLoggedInMenu()
        {
            Account currentAccount = AccountManager.Instance.CurrentAccount;


            MenuItems.Clear();
            // The clock entry is left out when a web extension replaces the clockInOut page.
            if (Navigation.GetPageReplacementWebExtension("clockInOut") == null)
            {
                MenuItems.Add(_clockInOutMenuItem);
            }
            // The logged-in order is clock, group, events, notifications, info, sync, Manage
            // Accounts, About and the debug entries, each gated by the account's OrgCon flags. Web
            // extensions are inserted after that.
            if (currentAccount.OrgCon.ManagedGroups.Count > 0 &&
                !currentAccount.OrgCon.HideMenu.group)
            {
                MenuItems.Add(_groupMenuItem);
            }
            if (currentAccount.OrgCon.Employee.CanViewOwnTimesheet &&
                !currentAccount.OrgCon.HideMenu.events)
            {
                MenuItems.Add(_clockEventsMenuItem);
            }
            {
                // The sync entry is rebuilt with the current offline count even when
                // HideMenu.syncEvents later keeps it out of the menu.
                buildSyncEventMenuItem(OfflineEventsManager.Instance.GetEventCount());
                if (!currentAccount.OrgCon.HideMenu.notifications)
                {
                    buildNotificationEventMenuItem();
                    MenuItems.Add(_notificationMenuItem);
                }
            }

            if (!currentAccount.OrgCon.HideMenu.jobServiceItemInfo) MenuItems.Add(_infoMenuItem);
            if (!currentAccount.OrgCon.HideMenu.syncEvents) MenuItems.Add(_syncEventsMenuItem);


            {
                MenuItems.Add(_manageAccountsMenuItem);
                MenuItems.Add(_aboutMenuItem);
                AddDebugMenuIfNeeded();
            }

            #region Web Extensions
            // Extensions are inserted one at a time, so each negative location is measured against
            // the list as already grown by the extensions before it.
            foreach (var webExtension in currentAccount.OrgCon.Settings.WebExtensions)
            {
                // An extension that needs auth is skipped, with an error logged, when the account
                // has no access key. Extensions without auth are added either way.
                if ((currentAccount.OrgCon.accessKey == null) && (webExtension.Auth == true))
                {
                    Logger.LogError("currentAccount.OrgCon.accessKey == null for " + currentAccount.EmployeeGuid.ToString());
                    continue;
                }

                string menuText;
                // Only the English name is used. If that key is missing, TryGetValue leaves
                // menuText null.
                webExtension.MenuName.TryGetValue("en", out menuText);

                int location = 0;

                // Non-negative locations are indexes from the top, and negative ones count from
                // the end, with -1 meaning after the last entry. With 8 entries, -1 gives 8, and
                // -3 gives 6, which places the entry before the last two.
                if (webExtension.location >= 0)
                {
                    location = webExtension.location;
                }
                else
                {
                    location = MenuItems.Count + webExtension.location + 1;
                }

                // A negative value larger than the list is clamped to the top, and a positive one
                // past the end is appended.
                if (location < 0)
                {
                    // For example, with 8 entries a location of -12 becomes -3 and ends up at 0,
                    // while 15 is cut to 8.
                    location = 0;
                }
                else if (location > MenuItems.Count)
                {
                    location = MenuItems.Count;
                }

                // The title, glyph and size come from the extension. The action captures that
                // extension and opens it with false as the third argument.
                var menuItem = new NavigationMenuItem(
                    menuText,
                    "",
                    WebUtility.HtmlDecode(webExtension.menuIcon),
                    webExtension.menuIconSize,
                    async () =>
                    {
                        await Navigation.NavigateToWebExtension(webExtension.Title, webExtension, false);
                    });

                // Inserting at Count appends, which is why the upper clamp stops at Count and not
                // at Count - 1.
                MenuItems.Insert(location, menuItem);
            }
            #endregion

        }

        void AddDebugMenuIfNeeded()
        {
            // The two debug entries are appended together, after About, in both layouts.
            if (Navigation.DebugMenuEnabled)
            {
                MenuItems.Add(_debugMenuItem);
                MenuItems.Add(_debugLogsMenuItem);
            }
        }

        /// <summary>
        /// A menu entry shown as either an image or a font glyph, with badge text in Count and the
        /// Action that MenuItemSelectedCommand runs.
        /// </summary>
        public class NavigationMenuItem
        {
            public NavigationMenuItem(string name, string imageSource, string fontAwesomeChar, int fontAwesomeSize, Action action)
            {
                Name = name;
                IconText = fontAwesomeChar;
                IconSize = fontAwesomeSize;
                ImageSource = imageSource;

                Action = action;

                Count = "";

                // IconTextVisible and IconTextNotVisible are always opposite. Only an empty glyph
                // string selects the image; a null glyph counts as present.
                IconTextVisible = false;
                IconTextNotVisible = true;
                if (fontAwesomeChar != "")
                {
                    IconTextVisible = true;
                    IconTextNotVisible = false;
                }
            }

            public string Name { get; set; }
            public string ImageSource { get; set; }
            public Action Action { get; set; }
            /// <summary>
            /// Badge text such as " (3)" or "(Unread)"; an empty string means no badge.
            /// </summary>
            public string Count { get; set; }
            public string IconText { get; set; }
            public int IconSize { get; set; }
            public bool IconTextVisible { get; set; }
            public bool IconTextNotVisible { get; set; }
        }
    }
}
