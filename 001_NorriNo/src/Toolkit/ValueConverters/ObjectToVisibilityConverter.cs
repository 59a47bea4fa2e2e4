using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class ObjectToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible whenever there is a value.
            return value != null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
