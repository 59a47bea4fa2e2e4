/*
 * Formats a DateTime or DateTimeOffset using the format string passed as the converter parameter,
 * and parses a string back into a DateTimeOffset.
 */
namespace NorriNo.Toolkit.ValueConverters
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dt)
            {
                // A null parameter uses the default format. Formatting uses the current culture
                // rather than the culture argument.
                return dt.ToString((string)parameter);
            }
            else if (value is DateTimeOffset dto)
            {
                return dto.ToString((string)parameter);
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty or non-string input gives null. Without a parameter, the text is parsed
            // loosely with culture. With one, it must match that exact format, and a mismatch
            // throws FormatException.
            if (!string.IsNullOrEmpty(value as string))
                return parameter == null ? DateTimeOffset.Parse(value as string, culture) : DateTimeOffset.ParseExact(value as string, (string)parameter, culture);
            else
                return null;
        }
    }
}
