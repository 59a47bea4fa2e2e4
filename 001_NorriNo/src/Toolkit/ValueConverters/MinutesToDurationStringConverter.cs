/*
 * Formats a whole number of minutes as hours and zero-padded minutes.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class MinutesToDurationStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            int minutes = (int)value;
            int calculatedHours = minutes / 60;
            // Taking the absolute value keeps the sign only on the hours. For example, 135 gives
            // "2h 15m", and -75 gives -1 and 15, shown as "-1h 15m".
            int calculatedMinutes = Math.Abs(minutes % 60);
            return string.Format("{0}h {1:00}m", calculatedHours, calculatedMinutes);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
