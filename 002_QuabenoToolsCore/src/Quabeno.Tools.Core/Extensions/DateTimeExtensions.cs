namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using JetBrains.Annotations;
    using System.Threading;

    /// <summary>
    /// Various <see cref="T:System.DateTime"/> extension methods.
    /// </summary>
    internal static class DateTimeExtensions {
        /// <summary>
        /// Converts the value of the current <see cref="T:System.DateTime"/> object to its equivalent short date and
        /// (optionally) its long time string representation by using the formatting conventions of a specified culture.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="lcid">A locale identifier (LCID).</param>
        /// <param name="includeTime">Whether to include time or not.</param>
        /// <returns>
        /// A string that contains the short date string and (optionally) the long time string representation of the current <see cref="T:System.DateTime"/> 
        /// object, as specified by <paramref name="lcid"/>.
        /// </returns>
        public static string ToLocalizedString(this DateTime dateTime, int lcid, bool includeTime) {
            // new CultureInfo(lcid) throws for an unknown LCID. Date and time are formatted with
            // the same culture and joined by one space.
            var format = new CultureInfo(lcid).DateTimeFormat;
            string result = dateTime.ToString(format.ShortDatePattern, format);
            if (includeTime)
                result += " " + dateTime.ToString(format.LongTimePattern, format);
            return result;
        }

        /// <summary>
        /// Returns a new <see cref="T:System.DateTime"/> that adds the specified number of weeks to the value of
        /// this instance.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="weeks">Number of whole and fractional weeks. The number can be negative or positive.</param>
        /// <returns>
        /// An object whose value is the sum of the date and time represented by this instance and the number of weeks represented by value.
        /// </returns>
        public static DateTime AddWeeks(this DateTime dateTime, int weeks) {
            // Only whole weeks are supported, e.g. -2 moves back 14 days. AddDays throws
            // ArgumentOutOfRangeException when the result leaves the DateTime range.
            return dateTime.AddDays(7 * weeks);
        }

        /// <summary>
        /// Gets the an absolute week number based on {culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <returns>The absolute week per {culture}.</returns>
        public static int GetWeekOfYear(this DateTime dateTime) {
            return GetWeekOfYear(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the an absolute week number based on {culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The absolute week per {culture}.</returns>
        public static int GetWeekOfYear(this DateTime dateTime, CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            // The number follows the culture's CalendarWeekRule and FirstDayOfWeek. The same date
            // can therefore get a different week number in another culture, and the result is not
            // necessarily an ISO 8601 week.
            return culture.Calendar.GetWeekOfYear(dateTime, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Determines whether the specified DateTime, is a weekend.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <returns>
        /// <c>true</c> if the specified DateTime is a weekend; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWeekend(this DateTime dateTime) {
            // Saturday and Sunday are fixed here and do not depend on the culture.
            return dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday;
        }

        /// <summary>
        /// Indicates whether this instance of DateTime is earlier than the specified DateTime.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="other">A DateTime to compare to this instance.</param>
        /// <returns>
        /// <c>true</c> if this instance is earlier than the specified DateTime; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBefore(this DateTime dateTime, [NotNull] DateTime other) {
            // DateTime.CompareTo compares ticks only and ignores Kind, so a Utc value and a Local
            // value are not converted before comparing. The same holds for IsAfter.
            return dateTime.CompareTo(other) < 0;
        }

        /// <summary>
        /// Indicates whether this instance of DateTime is later than the specified DateTime.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="other">A DateTime to compare to this instance.</param>
        /// <returns>
        /// <c>true</c> if this instance is later than the specified DateTime; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAfter(this DateTime dateTime, [NotNull] DateTime other) {
            return dateTime.CompareTo(other) > 0;
        }

        /// <summary>
        /// Gets the name of the day in the week for the specified <paramref name="dateTime"/> in the <see cref="Thread.CurrentCulture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <returns>the name of the day in the week in the {current culture}.</returns>
        public static string GetDayOfWeekName(this DateTime dateTime) {
            return GetDayOfWeekName(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the name of the day in the week for the specified <paramref name="dateTime"/> in the <paramref name="culture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <param name="culture">The culture to use.</param>
        /// <returns>The name of the day in the week in the {culture}.</returns>
        public static string GetDayOfWeekName(this DateTime dateTime, [NotNull] CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.DateTimeFormat.GetDayName(dateTime.DayOfWeek);
        }

        /// <summary>
        /// Gets the abbreviatated name of the day in the week for the specified <paramref name="dateTime"/> in the <see cref="Thread.CurrentCulture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <returns>The abbreviatated name of the day in the week in the current culture.</returns>
        public static string GetDayOfWeekAbbreviation(this DateTime dateTime) {
            return GetDayOfWeekAbbreviation(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the abbreviatated name of the day in the week for the specified <paramref name="dateTime"/> in the <paramref name="culture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <param name="culture">The culture to use.</param>
        /// <returns>The name of the day in the week in the {culture}.</returns>
        public static string GetDayOfWeekAbbreviation(this DateTime dateTime, [NotNull]CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.DateTimeFormat.GetAbbreviatedDayName(dateTime.DayOfWeek);
        }

        /// <summary>
        /// Gets the shortest abbreviatated name of the day in the week for the specified <paramref name="dateTime"/> in the <see cref="Thread.CurrentCulture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <returns>The abbreviatated name of the day in the week in the current culture.</returns>
        public static string GetDayOfWeekShortAbbreviation(this DateTime dateTime) {
            return GetDayOfWeekShortAbbreviation(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the shortest abbreviatated name of the day in the week for the specified <paramref name="dateTime"/> in the <paramref name="culture"/>.
        /// </summary>
        /// <param name="dateTime">The date to use.</param>
        /// <param name="culture">The culture to use.</param>
        /// <returns>The name of the day in the week in the {culture}.</returns>
        public static string GetDayOfWeekShortAbbreviation(this DateTime dateTime, [NotNull]CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.DateTimeFormat.GetShortestDayName(dateTime.DayOfWeek);
        }

        /// <summary>
        /// Gets the full month name for a specific DateTime in the {current culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <returns>The month's full name for {culture}.</returns>
        public static string GetMonthName(this DateTime dateTime) {
            return GetMonthName(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the full month name for a specific DateTime in the {culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The month's full name for {culture}.</returns>
        public static string GetMonthName(this DateTime dateTime, [NotNull] CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.DateTimeFormat.GetMonthName(dateTime.Month);
        }

        /// <summary>
        /// Gets the abbreviated month name for a specific DateTime in the {current culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <returns>The month's abbreviated name for {culture}.</returns>
        public static string GetMonthAbbreviation(this DateTime dateTime) {
            return GetMonthAbbreviation(dateTime, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the abbreviated month name for a specific DateTime in the {culture}.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The month's abbreviated name for {culture}.</returns>
        public static string GetMonthAbbreviation(this DateTime dateTime, [NotNull] CultureInfo culture) {
            if (culture == null)
                throw new ArgumentNullException("culture");

            return culture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        }

        /// <summary>
        /// Gets a range of all days till another specified DateTime.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <param name="otherDate">The other date.</param>
        /// <param name="includeFirst">if set to <c>true</c> include the date <paramref name="dateTime"/>.</param>
        /// <param name="includeLast">if set to <c>true</c> include the date <paramref name="otherDate"/>.</param>
        public static IEnumerable<DateTime> GetAllDaysUntil(this DateTime dateTime, [NotNull]DateTime otherDate, bool includeFirst, bool includeLast) {
            // Time of day is dropped, so the range is made of whole calendar days at midnight.
            var from = dateTime.Date;
            var to = otherDate.Date;

            // When the dates are reversed, both bounds and both include flags are swapped.
            // includeFirst still refers to dateTime, and the result is always ascending.
            if (from > to) {
                var tmp = from;
                from = to;
                to = tmp;
                var tmpInclude = includeFirst;
                includeFirst = includeLast;
                includeLast = tmpInclude;
            }

            var dates = new List<DateTime>();
            // Example: from day 1 to day 3 with both flags false gives only day 2. For equal dates
            // the list starts with one day.
            for (; from <= to; from = from.AddDays(1))
                dates.Add(from);

            // The Count checks matter when both dates are the same day. If either flag is false
            // the result is empty, and the second removal is skipped.
            if (!includeFirst && dates.Count > 0)
                dates.RemoveAt(0);

            if (!includeLast && dates.Count > 0)
                dates.RemoveAt(dates.Count - 1);

            // The list is built eagerly, so the caller gets a finished collection, not a lazy
            // sequence.
            return dates;
        }

        /// <summary>
        /// Gets the UNIX timestamp for a given date.
        /// </summary>
        /// <param name="dateTime">The original DateTime.</param>
        /// <returns>The amount of seconds since UNIX epoch.</returns>
        public static long ToUnixTimestamp(this DateTime dateTime) {
            // origin has Kind Unspecified, and subtracting DateTimes ignores Kind. Only Local
            // values are converted; Utc and Unspecified values are taken as UTC.
            var origin = new DateTime(1970, 1, 1, 0, 0, 0);
            // The cast truncates toward zero: 1.9 s gives 1, and -0.5 s before the epoch gives 0.
            return (long)((dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime) - origin).TotalSeconds;
        }

        /// <summary>
        /// Calculates the date of Easter Sunday of a given year.
        /// </summary>
        /// <param name="dateTime">The original DateTime containing the year to calculate for.</param>
        /// <returns>The DateTime for the year specified.</returns>
        public static DateTime GetEasterSunday(this DateTime dateTime)
        {
            // Only the year is used; the month, day and time of the input are ignored. The
            // arithmetic gives the Gregorian Easter date.
            var year = dateTime.Year;

            int a = year%19;
            int b = year/100;
            int c = year%100;
            int d = b/4;
            int e = b%4;
            int f = (b + 8)/25;
            int g = (b - f + 1)/3;
            int h = (19*a + b - d - g + 15)%30;
            int i = c/4;
            int k = c%4;
            int l = (32 + 2*e + 2*i - h - k)%7;
            int m = (a + 11*h + 22*l)/451;
            // The month is always 3 or 4. Example: if h + l - 7*m + 114 is 123, month = 123 / 31 =
            // 3 and day = 123 % 31 + 1 = 31.
            int month = (h + l - 7*m + 114)/31;
            int day = ((h + l - 7*m + 114)%31) + 1;

            // The result is midnight with Kind Unspecified.
            return new DateTime(year, month, day);
        }
    }
}
