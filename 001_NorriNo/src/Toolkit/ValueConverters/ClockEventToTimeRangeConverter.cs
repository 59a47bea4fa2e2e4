/*
 * Turns a ClockEvent into a "start - end" time text for binding. Pass a boxed true as the
 * parameter to use OriginalTimeInfo instead of the clock-in and clock-out timestamps. Break
 * entries, and values that are not a ClockEvent, give an empty string.
 */
using System;
using PelbeRa.Core.Models;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class ClockEventToTimeRangeConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool timesFromClockEvent = false;
            if (parameter != null)
            {
                // A boxed bool matches this nullable check. Any other parameter type leaves the
                // default of false.
                if (parameter is bool?)
                    timesFromClockEvent = (bool)parameter;
            }
            string result = string.Empty;
            if (value is ClockEvent clockEvent)
            {
                // Break entries show no time range, so the result stays empty.
                if (clockEvent.ClockInDetails.ClockMethod != PelbeRa.ClockMethod.Break)
                {
                    // If OriginalTimeInfo is null, the code falls back to the clock timestamps
                    // even when the parameter asked for original times.
                    if (timesFromClockEvent && clockEvent.OriginalTimeInfo != null)
                    {
                        // Times are converted to device local time and formatted with the current
                        // culture, not the culture argument. For example, 9:05 to 17:30 local
                        // gives "9:05 AM - 5:30 PM".
                        result = clockEvent.OriginalTimeInfo.Start.ToLocalTime().ToString("h:mm tt");
                        if (clockEvent.OriginalTimeInfo.End.HasValue)
                            result += " - " + clockEvent.OriginalTimeInfo.End.Value.ToLocalTime().ToString("h:mm tt");
                    }
                    else
                    {
                        result = clockEvent.ClockInTimestamp.ToLocalTime().ToString("h:mm tt");
                        // An open entry with no clock-out time shows only its start, such as "9:05
                        // AM".
                        if (clockEvent.ClockOutTimestamp.HasValue)
                            result += " - " + clockEvent.ClockOutTimestamp.Value.ToLocalTime().ToString("h:mm tt");
                    }
                }
            }
            return result;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
