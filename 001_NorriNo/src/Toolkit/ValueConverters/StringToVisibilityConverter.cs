/*
 * Returns true for a non-empty string and false for null or empty. Any other value type throws on
 * the string cast.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty((string)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
