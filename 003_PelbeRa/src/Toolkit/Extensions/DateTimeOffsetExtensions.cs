namespace PelbeRa.Toolkit.Extensions
{
    using System;

    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Compares the instants, so the offsets of the two values do not matter.
        /// </summary>
        public static bool IsAfter(this DateTimeOffset value, DateTimeOffset other)
        {
            return value > other;
        }

        public static bool IsBefore(this DateTimeOffset value, DateTimeOffset other)
        {
            return value < other;
        }

        /// <summary>
        /// Compares the calendar dates as each value shows them in its own offset.
        /// </summary>
        public static bool IsSameDay(this DateTimeOffset value, DateTimeOffset other)
        {
            return value.Date == other.Date;
        }

        /// <summary>
        /// Midnight of the latest firstDay on or before the date.
        /// </summary>
        public static DateTime StartOfWeek(this DateTime value, DayOfWeek firstDay)
        {
            int days = (7 + (value.DayOfWeek - firstDay)) % 7;
            return value.Date.AddDays(-days);
        }

        /// <summary>
        /// The last moment of the earliest lastDay on or after the date.
        /// </summary>
        public static DateTime EndOfWeek(this DateTime value, DayOfWeek lastDay)
        {
            int days = (7 + (lastDay - value.DayOfWeek)) % 7;
            return value.Date.AddDays(days + 1).AddTicks(-1);
        }
    }
}
