/*
 * Formats a count of seconds as "HH:MM", switching the colon to a space on odd seconds. A display
 * that updates every second therefore shows the separator alternating.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class SecondsToDurationStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed long, or the cast throws.
            long totalSeconds = (long)value;
            long calculatedHours = totalSeconds / 3600;
            long calculatedMinutes = (totalSeconds % 3600) / 60;
            // For non-negative input this equals totalSeconds % 60. For example, 3725 gives 1
            // hour, 2 minutes and 5 seconds.
            long calculatedSeconds = totalSeconds - calculatedHours * 3600 - calculatedMinutes * 60;
            string separator = @" ";
            // The seconds are used only to pick the separator, so 3725 shows "01 02" and 3726
            // shows "01:02". Hours above 99 print in full.
            if (calculatedSeconds % 2 == 0)
            {
                separator = @":";
            }

            return string.Format("{0:00}{2}{1:00}", calculatedHours, calculatedMinutes, separator);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
