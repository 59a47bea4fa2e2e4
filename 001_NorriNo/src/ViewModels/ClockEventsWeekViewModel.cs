/*
 * Drives a week view of clock events: it tracks the current week's bounds, loads that week's
 * events from the service, and fills a list control and a grid of minute totals. Changing the
 * week, refreshing, or receiving an event-change notification only marks the data stale through a
 * shared flag. UpdateClockEvents then reloads once for each stale mark. Loading runs on a
 * background task, while sorting, grouping by day and summing happen on the main thread before the
 * list's items are replaced and UpdateTotals rebuilds the grid. Every command is disabled while
 * IsLoading is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Exceptions;
using NorriNo.Models;
using NorriNo.Toolkit;
using NorriNo.Toolkit.ValueConverters;
using PelbeRa.Core.Models;
using PelbeRa.Toolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class ClockEventsWeekViewModel : BaseContentViewModel
    {
        private string _weekHeaderText;
        private DateTime _selectedWeekDate;
        /// <summary>
        /// _eventList and _otTimeTotals are the page's own controls, passed to the constructor.
        /// This view model writes to them directly rather than through bindings, so the methods
        /// that touch them must run on the main thread.
        /// </summary>
        private VCListView _eventList;
        private Grid _otTimeTotals;

        public string WeekHeaderText
        {
            get { return _weekHeaderText; }
            set
            {
                SetProperty(ref _weekHeaderText, value);
            }
        }
        /// <summary>
        /// Both bounds are set by the SelectedWeekDate setter and shifted by the week commands.
        /// UpdateClockEvents converts them to UTC for its query.
        /// </summary>
        public DateTime WeekStart { get; set; }
        public DateTime WeekEnd { get; set; }

        public DateTime SelectedWeekDate
        {
            get { return _selectedWeekDate; }
            set
            {
                SetProperty(ref _selectedWeekDate, value);

                // The week start day is read from the current account's company settings, so an
                // account must be loaded before the first assignment, which the constructor makes.
                DayOfWeek weekStartDay = AccountManager.Instance.CurrentAccount.OrgCon.CompanySettings.WeekStartDay;

                // The end day is the weekday before the start day, wrapping around. A Monday start
                // (1) gives 0, Sunday, and a Sunday start (0) gives -1, which becomes 6, Saturday.
                int dayNum = (int)weekStartDay - 1;
                if (dayNum < 0)
                {
                    dayNum += 7;
                }

                WeekStart = _selectedWeekDate.StartOfWeek(weekStartDay);
                WeekEnd = _selectedWeekDate.EndOfWeek((DayOfWeek)dayNum);

                UpdateHeaderText();
                // This only marks the events stale; UpdateClockEvents must still be called to load
                // the new week.
                _events_changed = true;
            }
        }

        public override bool IsLoading
        { 
            get { return base.IsLoading; } 
            // Each command's can-execute test is !IsLoading, so every command is told to re-query
            // whenever the flag changes.
            set { 
                base.IsLoading = value; 
                (PreviousWeekCommand as Command).ChangeCanExecute();
                (NextWeekCommand as Command).ChangeCanExecute();
                (ViewClockEventDetailsCommand as Command).ChangeCanExecute();
                (AddClockEventCommand as Command).ChangeCanExecute();
                (RefreshCommand as Command).ChangeCanExecute();
                (ShowTotalsDisclaimerCommand as Command).ChangeCanExecute();
            }
        }

        public ICommand PreviousWeekCommand { get; private set; }
        public ICommand NextWeekCommand { get; private set; }
        public ICommand ViewClockEventDetailsCommand { get; private set; }
        public ICommand AddClockEventCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand ShowTotalsDisclaimerCommand { get; private set; }

        #region Locks
        /// <summary>
        /// Dirty flag read by UpdateClockEvents. It starts true so that the first call loads.
        /// </summary>
        bool _events_changed = true;
        object _clockEventsLock = new object();
        public ObservableCollection<ClockEventCustomOtTypes> CustomOtTypes { get; } = new ObservableCollection<ClockEventCustomOtTypes>();
        #endregion

        public ClockEventsWeekViewModel(Grid OtTimeTotals, VCListView eventList)
        {
            _otTimeTotals = OtTimeTotals;
            _eventList = eventList;

            PreviousWeekCommand = new Command( () => {
                // Both bounds move by exactly seven days. SelectedWeekDate is left as it was, so
                // the week is not recomputed from company settings.
                WeekStart = WeekStart.AddDays(-7); 
                WeekEnd = WeekEnd.AddDays(-7);
                UpdateHeaderText();
                _events_changed = true;
                UpdateClockEvents();
            }, () => { return !IsLoading; } );
            NextWeekCommand = new Command( () => {
                WeekStart = WeekStart.AddDays(7);
                WeekEnd = WeekEnd.AddDays(7);
                UpdateHeaderText();
                _events_changed = true;
                UpdateClockEvents();
            }, () => { return !IsLoading; } );
            // Opens the details page with a new ClockEventViewModel built from the tapped item's
            // ClockEvent rather than reusing the tapped view model. IsLoading stays set until
            // navigation completes, which blocks the other commands.
            ViewClockEventDetailsCommand = new Command<ClockEventViewModel>( async (ClockEventViewModel viewModel) => {
                IsLoading = true;
                await Navigation.NavigateToClockEventPage( new ClockEventViewModel( viewModel.ClockEvent ) );
                IsLoading = false;
            }, (ClockEventViewModel viewModel) => { return !IsLoading; } );
            AddClockEventCommand = new Command<ClockEventViewModel>( async (ClockEventViewModel viewModel) => {
                IsLoading = true;
                // Navigates with null instead of an existing event; the command parameter is
                // ignored.
                await Navigation.NavigateToClockEventPage( null );
                IsLoading = false;
            }, (ClockEventViewModel viewModel) => { return !IsLoading; } );
            RefreshCommand = new Command( async () => {
                // Refresh needs the network. Offline, it reports an InternetRequiredException on
                // the Error channel and leaves the loading state unchanged.
                if (!OfflineEventsManager.Instance.InternetAvailable)
                {
                    NotificationCenter.Send<Exception>("Error", new InternetRequiredException("Refresh is only available with an internet connection."));
                    return;
                }
                try
                {
                    ShowLoadingText("Refreshing, please wait...");
                    // The org configuration is refreshed first and the events are then marked
                    // stale, so the following UpdateClockEvents reloads even if nothing else
                    // changed. On failure, the catch hides the loading text shown here. On
                    // success, UpdateClockEvents hides it when its task finishes.
                    await NorriNoService.Instance.RefreshOrgConAsync(false);
                    _events_changed = true;
                    UpdateClockEvents();
                }
                catch (Exception ex)
                {
                    HideLoadingText();
                    NotificationCenter.Send<Exception>("Error", ex);
                }

            }, () => { return !IsLoading; } );
            ShowTotalsDisclaimerCommand = new Command( () =>
            {
                // IsLoading is cleared as soon as Send returns, not when the alert is dismissed.
                IsLoading = true;
                NotificationCenter.Send<AlertNotification>("Alert", new AlertNotification() {
                    Title = "Disclaimer",
                    Message = "Totals are based on company's OT, rounding and break rules if applicable",
                    OnCompleted = async () => {
                        await Navigation.PopAsync(true);
                    }
                });
                IsLoading = false;
            }, () => { return !IsLoading; });

            // Sets the initial week around the current local time. Events are not loaded until
            // UpdateClockEvents is called.
            SelectedWeekDate = DateTime.Now;

            // When another part of the app announces a changed event, only the dirty flag is set,
            // so the next UpdateClockEvents call reloads.
            NotificationCenter.Subscribe(this, "EventChangedNotification", (sender) =>
            {
                _events_changed = true;
            });
        }

        void UpdateHeaderText()
        {
            // Produces an abbreviated month, a day without a leading zero and a four-digit year
            // for each bound, joined by a dash.
            WeekHeaderText = WeekStart.ToString("MMM d, yyyy") + " - " + WeekEnd.ToString("MMM d, yyyy");
        }

        private string getDisplayTime( int value )
        {
            // Formats minutes with the same value converter the UI uses. The result is null if the
            // converter returns something that is not a string.
            var converter = new MinutesToDurationStringConverter();
            string ret = converter.Convert(value, null, null, null) as string;

            return ret;
        }

        public void UpdateTotals( List<ClockEventCustomOtTypes> totals, int breakTimeMinutes, int totalTimeMinutes )
        {
            // The small font size and black are resolved from their XAML names. Orange must exist
            // as the OrangeColor application resource.
            double fontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            Color black = (Color)new ColorTypeConverter().ConvertFromInvariantString("Black");
            Color orange = (Color)Xamarin.Forms.Application.Current.Resources["OrangeColor"];

            // Columns and children are rebuilt from scratch on each call: one equal-width column
            // per total type, plus Break and Total. With three types (Reg, OT1, OT2) there are
            // five columns, with Break in column 3 and Total in column 4. Row 0 holds the orange
            // headers and row 1 the black values.
            _otTimeTotals.ColumnDefinitions.Clear();

            for (int i = 0; i < totals.Count + 2; i++)
            {
                _otTimeTotals.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }
            _otTimeTotals.Children.Clear();
            for (int i = 0; i < totals.Count; i++)
            {
                var header = new Label { Text = totals[i].DisplayName, HorizontalTextAlignment = TextAlignment.Center, TextColor = orange, FontSize = fontSize };
                var value = new Label { Text = getDisplayTime( totals[i].Minutes),   HorizontalTextAlignment = TextAlignment.Center, TextColor = black,  FontSize = fontSize };
                _otTimeTotals.Children.Add(header, i, 0);
                _otTimeTotals.Children.Add(value, i, 1);
            }

            var breakHeader = new Label { Text = "Break", HorizontalTextAlignment = TextAlignment.Center, TextColor = orange, FontSize = fontSize };
            var breakValue = new Label { Text = getDisplayTime( breakTimeMinutes ),     HorizontalTextAlignment = TextAlignment.Center, TextColor = black,  FontSize = fontSize }; 
            this._otTimeTotals.Children.Add(breakHeader, totals.Count, 0);
            this._otTimeTotals.Children.Add(breakValue, totals.Count, 1);

            var totalHeader = new Label { Text = "Total", HorizontalTextAlignment = TextAlignment.Center, TextColor = orange, FontSize = fontSize };
            var totalValue = new Label { Text = getDisplayTime( totalTimeMinutes ),     HorizontalTextAlignment = TextAlignment.Center, TextColor = black,  FontSize = fontSize }; 
            this._otTimeTotals.Children.Add(totalHeader, totals.Count + 1, 0);
            this._otTimeTotals.Children.Add(totalValue, totals.Count + 1, 1);
        }

        public void UpdateClockEvents()
        {
            // Repeated calls with no stale mark do nothing.
            if (!_events_changed)
            {
                return;
            }
            // The flag is cleared before the fetch starts, so a change notification that arrives
            // during the fetch marks the data stale again for the next call.
            _events_changed = false;

            ShowLoadingText("Loading events. Please wait...");

            Task.Run( async () =>
            {
                try
                {
                    // The local week bounds are converted to UTC for the service query. This await
                    // runs off the main thread.
                    List<ClockEvent> clockEvents = await NorriNoService.Instance.GetClockEvents(WeekStart.ToUniversalTime(), WeekEnd.ToUniversalTime());

                    ObservableCollection<BaseViewModel> newClockEvents = new ObservableCollection<BaseViewModel>();
                    // Sorting, grouping and summing all run on the main thread because their
                    // results are written into the list control and the totals grid.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var totals = new List<ClockEventCustomOtTypes>();
                        // A column that an older event needs and the newest event lacks is added
                        // at the end.
                        ClockEventCustomOtTypes Total(string displayName)
                        {
                            var total = totals.Find(obj => obj.DisplayName == displayName);
                            if (total == null)
                                totals.Add(total = new ClockEventCustomOtTypes() { DisplayName = displayName, Minutes = 0 });
                            return total;
                        }
                        int totalMinutes = 0;
                        int totalBreakMinutes = 0;
                        lock (_clockEventsLock)
                        {
                            ClockEventsListDayHeaderViewModel currentHeader = null;
                            var account = AccountManager.Instance.CurrentAccount;

                            // sort by clock-in time
                            clockEvents.Sort( (a,b) => {
                                // The comparer returns -1 when a is later, so the list is sorted
                                // newest first. Events with equal timestamps have no guaranteed
                                // order.
                                if (a.ClockInTimestamp.IsAfter( b.ClockInTimestamp ))
                                {
                                    return -1;
                                }
                                if (a.ClockInTimestamp.IsBefore( b.ClockInTimestamp ))
                                {
                                    return 1;
                                }
                                return 0;
                            });

                            foreach (ClockEvent clockEvent in clockEvents)
                            {
                                DateTimeOffset clock_in = clockEvent.ClockInTimestamp.ToLocalTime();
                                // Because events arrive newest first, each local calendar day gets
                                // one header placed before its events. A new group starts whenever
                                // the local clock-in day differs from the current header's day.
                                if (currentHeader == null || (currentHeader != null && !currentHeader.Date.IsSameDay(clock_in)))
                                {
                                    currentHeader = new ClockEventsListDayHeaderViewModel();
                                    currentHeader.Date = clock_in;
                                    newClockEvents.Add(currentHeader);
                                }
                                // The day header sums DurationBeforeAdjustments, while the week
                                // total sums the adjusted Duration, so the two can differ.
                                currentHeader.TotalMinutes += clockEvent.OriginalTimeInfo.DurationBeforeAdjustments;
                                totalMinutes += clockEvent.OriginalTimeInfo.Duration;

                                // Break minutes are the adjustment gap minus any change in span
                                // length. Example: 480 minutes before adjustments and a 450-minute
                                // Duration give 30. If the original span is 480 minutes and the
                                // clock span is 485, SpanDifference is -5 and 35 break minutes are
                                // added. Fractional minutes are truncated by the int cast.
                                int OTAndBreaktime = clockEvent.OriginalTimeInfo.DurationBeforeAdjustments - clockEvent.OriginalTimeInfo.Duration;
                                if (clockEvent.OriginalTimeInfo.End.HasValue)
                                {
                                    int SpanDifference = (int)((clockEvent.OriginalTimeInfo.End.Value - clockEvent.OriginalTimeInfo.Start).TotalMinutes - 
                                                    (clockEvent.ClockOutTimestamp.Value - clockEvent.ClockInTimestamp).TotalMinutes);
                                    totalBreakMinutes += OTAndBreaktime - SpanDifference;
                                }
                                else
                                {
                                    totalBreakMinutes += OTAndBreaktime;
                                }

                                // The per-type columns come from one of three sources: custom OT
                                // types, the fixed Reg/OT1/OT2 split, or, when there is no
                                // overtime info, the whole adjusted duration counted as Reg. Only
                                // the first event to reach a branch with an empty totals list
                                // seeds the columns.
                                if (!(clockEvent.OvertimeInfo is null))
                                {
                                    if (clockEvent.OvertimeInfo.CustomOtTypes != null && clockEvent.OvertimeInfo.CustomOtTypes.Count > 0)
                                    {
                                        // The first event that reaches here is the newest one, and
                                        // it fixes which total columns come first and their order.
                                        // Later events add to the columns by DisplayName.
                                        if (totals.Count == 0)
                                        {
                                            foreach (ClockEventCustomOtTypes customOtType in clockEvent.OvertimeInfo.CustomOtTypes)
                                            {
                                                totals.Add(new ClockEventCustomOtTypes() {DisplayName = customOtType.DisplayName, Minutes = 0 });
                                            }
                                        }
                                        foreach (ClockEventCustomOtTypes customOtType in clockEvent.OvertimeInfo.CustomOtTypes)
                                        {
                                            Total(customOtType.DisplayName).Minutes += customOtType.Minutes;
                                        }
                                    }
                                    else
                                    {
                                        // Reg = RegularMinutes
                                        // OT1 = OT1Minutes
                                        // OT2 = OT2Minutes

                                        if (totals.Count == 0)
                                        {
                                            totals.Add(new ClockEventCustomOtTypes() { DisplayName = "Reg", Minutes = 0 });
                                            totals.Add(new ClockEventCustomOtTypes() { DisplayName = "OT1", Minutes = 0 });
                                            totals.Add(new ClockEventCustomOtTypes() { DisplayName = "OT2", Minutes = 0 });
                                        }
                                        Total("Reg").Minutes += clockEvent.OvertimeInfo.RegularMinutes;
                                        Total("OT1").Minutes += clockEvent.OvertimeInfo.OT1Minutes;
                                        Total("OT2").Minutes += clockEvent.OvertimeInfo.OT2Minutes;
                                    }
                                } 
                                else
                                {
                                    if (totals.Count == 0)
                                    {
                                        totals.Add(new ClockEventCustomOtTypes() { DisplayName = "Reg", Minutes = 0 });
                                    }

                                    Total("Reg").Minutes += clockEvent.OriginalTimeInfo.Duration;
                                }

                                ClockEventViewModel viewModel = new ClockEventViewModel( clockEvent );
                                // Items are enabled only when the employee is allowed to edit
                                // their own timesheet.
                                viewModel.IsEnabled = account.OrgCon.Employee.CanEditOwnTimesheet;
                                newClockEvents.Add(viewModel);
                            }
                            // Each load assigns a new collection to ItemsSource instead of
                            // changing the previous one.
                            _eventList.ItemsSource = newClockEvents;
                        }
                        // The grid is rebuilt even for a week with no events, which leaves only
                        // Break and Total, both at zero.
                        UpdateTotals( totals, totalBreakMinutes, totalMinutes);
                    });
                }
                catch (Exception ex)
                {
                    // Failures are sent to the Error channel on the main thread. The dirty flag
                    // stays cleared, so a retry needs a new stale mark.
                    NotificationCenter.SendOnMainThread<Exception>("Error", ex);
                }
                // The loading text is hidden after both success and failure.
                Device.BeginInvokeOnMainThread( () =>
                {
                    HideLoadingText();
                });
            });
        }
    }
}
