/*
 * Keeps the date part of a nullable date and sets the given time of day; null yields the default
 * DateTime.
 */
using System;

namespace Quabeno.TalviNia.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime SetTime(this DateTime? date, int hours, int minutes, int seconds)
        {
            if (date.HasValue)
                return new DateTime(date.Value.Year, date.Value.Month, date.Value.Day, hours, minutes, seconds);

            return new DateTime();
        }
    }
}
