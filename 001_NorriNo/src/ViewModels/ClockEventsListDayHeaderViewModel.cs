/*
 * Bindable header for one day in a list of clock events, holding the date and that day's total
 * minutes, both raising change notifications.
 */
using System;
namespace NorriNo.ViewModels
{
    public class ClockEventsListDayHeaderViewModel : BaseViewModel
    {
        private DateTimeOffset _date;
        public DateTimeOffset Date { get { return _date; } set { SetProperty(ref _date, value); } }

        private int _totalMinutes;
        public int TotalMinutes { get { return _totalMinutes; } set { SetProperty(ref _totalMinutes, value); } }

        public ClockEventsListDayHeaderViewModel()
        {
        }
    }
}
