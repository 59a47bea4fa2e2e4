/*
 * Loads the user's notifications from the service 20 at a time into a ListView, and keeps paging,
 * pull-to-refresh and deletion in step. RefreshList fetches page pageToLoad on a worker thread. It
 * then builds a new collection on the main thread, ends it with a loading or offline sentinel, and
 * binds it as ItemsSource. When the loading sentinel scrolls into view, itemAppearedHandler raises
 * the page number and fetches again, while pull-to-refresh goes back to page 0 and replaces the
 * list. Fetches are gated by _notifications_changed and serialized by _refreshing, and tapping an
 * item opens its details page, which marks it read or deletes it through this model.
 */
using System;
using System.Runtime.CompilerServices;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using NorriNo.Business;
using NorriNo.Models;
using Xamarin.Forms;
using System.Net.Http.Headers;
using System.Windows.Input;
using Newtonsoft.Json;

using PelbeRa.Core;
using System.Collections.ObjectModel;
using PelbeRa.Core.Models;
using PelbeRa.Core.Exceptions;
using NorriNo.Toolkit;

namespace NorriNo.ViewModels
{
    public class NotificationViewModel : BaseContentViewModel
    {
        private bool _isRefreshing;
        private bool _isEmptyList;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // Any write, even false, sends paging back to the first page, unless a page is
                // still being fetched: that page's results then keep their place in the list.
                if (!_refreshing)
                    pageToLoad = 0;
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        // Control if the whole screen is replaced by the message about being empty
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set
            {
                _isEmptyList = value;
                OnPropertyChanged("IsEmptyList");
            }
        }

        /// <summary>
        /// Set to true whenever a fetch is wanted. RefreshList clears it and does nothing while it
        /// is false; its initial true lets the first RefreshList call load page 0.
        /// </summary>
        private bool _notifications_changed = true;

        /// <summary>
        /// Replaced by a new collection after each fetch, so DeleteNotification removes from
        /// whichever collection is bound at the time.
        /// </summary>
        public ObservableCollection<NotificationItem> _items { get; set; } = new ObservableCollection<NotificationItem>();
        ListView _listView;

        private object _refreshLock = new object();

        /// <summary>
        /// Binds and watches the list. Nothing is fetched until RefreshList is called, and the
        /// loading text stays up until the first fetch finishes or fails.
        /// </summary>
        public NotificationViewModel(ListView listView)
        {
            _listView = listView;

            _listView.ItemsSource = _items;
            _listView.ItemAppearing += itemAppearedHandler;

            ShowLoadingText("Loading...");

            IsLoading = true;
        }

        /// <summary>
        /// Zero-based page index passed to GetUserNotifications. IsRefreshing writes reset it to 0
        /// when no fetch is running.
        /// </summary>
        int pageToLoad = 0;
        public void itemAppearedHandler(object sender, ItemVisibilityEventArgs e)
        {
            // Ignored during a fetch and before the list has items, so scrolling cannot start a
            // second fetch.
            if (_refreshing || _items.Count == 0) return;

            // Only the trailing loading sentinel triggers the next page; ordinary rows appearing
            // do nothing.
            if ((((NotificationItem)e.Item).Template == "loading"))
            {
                pageToLoad++;
                _notifications_changed = true;
                RefreshList();
            }
        }

        public async Task itemTapped(NotificationItem notificationItem)
        {
            await Navigation.PushAsync(new NorriNo.Pages.NotificationDetailsPage(notificationItem), true);
        }

        /// <summary>
        /// Refreshes the notifications list. It reads the data from the api.
        /// </summary>
        bool _refreshing = false;
        public void RefreshList()
        {
            // The change flag is cleared before the busy check, so a request that arrives during a
            // running fetch is dropped, not queued.
            if (!_notifications_changed)
            {
                return;
            }
            _notifications_changed = false;
            // Holding the lock only for the check-and-set keeps two callers from both starting a
            // fetch.
            lock (_refreshLock)
            {
                if (_refreshing) return;
                _refreshing = true;
            }
            Task.Run(async () =>
            {
                try
                {
                    // The page size of 20 matches the check below that decides whether another
                    // page may exist.
                    var notifications = await NorriNoService.Instance.GetUserNotifications(pageToLoad, 20);

                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // Works on a copy, which is swapped in as ItemsSource afterwards. For page
                        // 0 the copy is emptied. For later pages its last element is the loading
                        // sentinel that started this fetch, and it is dropped before the new rows
                        // are appended.
                        var newItems = new ObservableCollection<NotificationItem>(_items);
                        if (pageToLoad == 0) // This means that is a full refresh
                        {
                            newItems.Clear();
                        }
                        else // Removing the loading template
                        {
                            newItems.RemoveAt(newItems.Count - 1);
                        }

                        foreach (var notification in notifications)
                        {
                            // Notifications with ToBeDeleted set are left out.
                            if (!notification.ToBeDeleted)
                            {
                                var item = new NotificationItem
                                {
                                    ViewModel = this,
                                    From = notification.FromName,
                                    ReceivedDateTime = notification.CreateDate,
                                    Date = this.calculateShortDate(notification.CreateDate),
                                    Subject = notification.Subject,
                                    Message = notification.Message,
                                    WebviewContent = notification.WebviewContent,
                                    userNotification = notification
                                };

                                // Items start unread from the NotificationItem constructor, and a
                                // read date switches them to normal weight.
                                if (notification.ReadDate != null)
                                {
                                    item.Unread = false;
                                }

                                newItems.Add(item);
                            }
                        }
                        
                        // Adding load template
                        if (OfflineEventsManager.Instance.IsOnlineOperationAllowed())
                        {
                            // A full page of 20 means more may follow, so the loading sentinel is
                            // added; fewer means this was the last page. The count includes
                            // skipped ToBeDeleted entries, so a page of 20 with 2 of them gives 18
                            // rows plus the sentinel.
                            if (notifications.Count == 20)
                            {
                                newItems.Add(new NotificationItem() { Template = "loading"});
                            }
                        }
                        else
                        {
                            // When online operations are not allowed, an offline row ends the list
                            // instead and no further page can be requested.
                            newItems.Add(new NotificationItem() { Template = "offline"});
                        }

                        this._items = newItems;
                        _listView.ItemsSource = _items;
                        _listView.EndRefresh();

                        // Sentinel rows count here, so an offline result with no notifications
                        // still has one item and is not treated as empty.
                        IsEmptyList = _items.Count == 0;
                        HideLoadingText();
                        IsLoading = false;
                    });
                }
                catch (Exception ex)
                {
                    // On failure the busy flag is still cleared below, and the loading indicator and
                    // pull-to-refresh are ended.
                    NotificationCenter.SendOnMainThread("Error", ex);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _listView.EndRefresh();
                        HideLoadingText();
                        IsLoading = false;
                    });
                }

                // Cleared on the worker thread once the main-thread update is queued, which may be
                // before that update has run. This happens on both the success path and the error
                // path.
                lock (_refreshLock)
                {
                    _refreshing = false;
                }
            });
        }

        /// <summary>
        /// Turns a date into a short label relative to today. A date on the current day shows as a
        /// time, such as "3:05 PM". Other dates are labeled by the whole days between them and
        /// 23:59:59 tonight. Yesterday at 10:00 is 1 day 13 hours away, so 1, giving "Yesterday"; 4
        /// days give the weekday name, 30 days give "MMM d", and 365 or more add the year.
        /// </summary>
        private string calculateShortDate(DateTimeOffset date)
        {
            var dateToCompare = date.ToLocalTime();
            var now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59, 0);

            var difference = now.Subtract(dateToCompare.LocalDateTime).Days;

            if (dateToCompare.Year == DateTime.Now.Year)
            {
                if (dateToCompare.Month == DateTime.Now.Month)
                {
                    // Dates on current day should be shown in time format
                    if (dateToCompare.Day == DateTime.Now.Day)
                    {
                        return dateToCompare.ToString("h:mm tt");
                    }
                }
            }

            if (difference <= 1)
            {
                return "Yesterday";
            }
            else if (difference < 7)
            {
                return dateToCompare.ToString("dddd");
            }
            else if (difference < 365)
            {
                return dateToCompare.ToString("MMM d");
            }
            else
            {
                return dateToCompare.ToString("MMM d yyyy");
            }
        }

        /// <summary>
        /// Implementation for the user refreshing command
        /// </summary>
        /// <value>The refresh command.</value>
        public ICommand RefreshCommand
        {
            // A new Command is made on each read. It sets IsRefreshing, which moves paging back to
            // page 0 when no fetch is running, and starts a fetch. RefreshList returns at once, so
            // IsRefreshing is false again before the data arrives, and the list's own spinner is
            // ended later by EndRefresh.
            get
            {
                return new Command(() =>
                {
                    IsRefreshing = true;
                    _notifications_changed = true;
                    RefreshList();
                    IsRefreshing = false;
                });
            }
        }

        public ICommand TapCommand
        {
            get
            {
                // The IsRefreshing write matters only for its side effect: with no fetch running,
                // paging goes back to page 0.
                return new Command((parameter) =>
                {
                    IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// One list row: either a notification, or a sentinel whose Template is "loading" or
        /// "offline" and which keeps the constructor defaults.
        /// </summary>
        public class NotificationItem : BaseViewModel, System.ComponentModel.INotifyPropertyChanged
        {
            public string From { get; set; }
            public string Message { get; set; }
            public string WebviewContent { get; set; }

            private string _subject;
            public string Subject
            {
                get
                {
                    return _subject;
                }
                set
                {
                    _subject = value;
                    // Only a non-empty subject marks the item as having a subject.
                    HasSubject = !string.IsNullOrEmpty(value);
                }
            }

            public bool HasSubject { get; set; }
            public string Date { get; set; }
            public DateTimeOffset ReceivedDateTime;

            private bool _unread;
            public bool Unread
            {
                get
                {
                    return _unread;
                }

                set
                {
                    // Unread rows are bold and not destructive; read rows use normal weight and
                    // are marked destructive. Change notices are raised for these two style
                    // properties only.
                    _unread = value;
                    if (value == true)
                    {
                        UnreadBold = FontAttributes.Bold;
                        this.OnPropertyChanged("UnreadBold");

                        this.IsDestructive = false;
                        this.OnPropertyChanged("IsDestructive");
                    }
                    else
                    {
                        UnreadBold = FontAttributes.None;
                        this.OnPropertyChanged("UnreadBold");

                        this.IsDestructive = true;
                        this.OnPropertyChanged("IsDestructive");
                    }
                }
            }

            /// <summary>
            /// Raises no change notice of its own when Unread changes.
            /// </summary>
            public bool ShowOneLineMessagePreview
            {
                get
                {
                    return !Unread;
                }
            }

                public UserNotification userNotification { get; set; }
            // All the variables for the style

            public bool IsDestructive
            {
                get;
                set;
            }
            public ICommand TapCommand { get; set; }

            public FontAttributes UnreadBold { get; set; }

            /// <summary>
            /// Gets or sets the template that defines 
            /// what item is being showed depending on some rules.
            /// can be loading, default or offline.
            /// </summary>
            /// <value>The template.</value>
            public string Template { get; set; }

            /// <summary>
            /// That is the view model that holds the state for this view.
            /// </summary>
            /// <value>The view model.</value>
            public NotificationViewModel ViewModel { get; set; }
            /// <summary>
            /// New items start unread, and so bold, with no subject and the default template.
            /// </summary>
            public NotificationItem()
            {
                HasSubject = false;
                Unread = true;
                Template = "default";

                this.TapCommand = new Command(async parameter =>
                {
                    // When SetBusy returns false the tap is ignored. Otherwise ClearBusy runs once
                    // the push has been awaited. The tapped item comes from the command parameter,
                    // not from this instance.
                    if (!this.SetBusy())
                    {
                        return;
                    }
                    await this.ViewModel.itemTapped(parameter as NotificationItem);
                    this.ClearBusy();
                });
            }
        }

        /// <summary>
        /// Removes the row at once and sets ToBeDeleted on its UserNotification, the flag
        /// RefreshList checks. The server delete then runs on a worker thread without being
        /// awaited, and its failures are only logged.
        /// </summary>
        public void DeleteNotification(NotificationItem item)
        {
            _items.Remove(item);
            item.userNotification.ToBeDeleted = true;

            Task.Run(async () =>
            {
                try
                {
                    await NorriNoService.Instance.DeleteNotification(item.userNotification, false);
                }
                catch (APIException ex)
                {
                    // After an API error the delete is repeated with the second argument set to
                    // true; a failure of that one is logged too.
                    try
                    {
                        await NorriNoService.Instance.DeleteNotification(item.userNotification, true);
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
