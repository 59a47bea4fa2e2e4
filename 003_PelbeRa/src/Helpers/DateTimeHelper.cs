namespace PelbeRa.Helpers
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Date conversions for the wire: ISO 8601 strings with offset, and Unix milliseconds.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Keeps the value's own offset, e.g. "2024-01-02T03:04:05.000+00:00".
        /// </summary>
        public static string GetISO8601String(this DateTimeOffset dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A string without an offset is taken as UTC; result is null when parsing fails.
        /// </summary>
        public static bool TryParse(string value, out DateTimeOffset? result)
        {
            DateTimeOffset parsed;
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out parsed))
            {
                result = parsed;
                return true;
            }

            result = null;
            return false;
        }

        public static DateTimeOffset FromUnixTimeMilliseconds(this long milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
        }
    }
}
