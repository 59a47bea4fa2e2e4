using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value throws on the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
