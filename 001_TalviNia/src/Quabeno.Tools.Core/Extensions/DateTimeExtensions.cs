/*
 * Extension methods for DateTime that format a value for a given culture, shift it by whole weeks,
 * ask for week numbers, weekday and month names, compare values, list the calendar days between
 * two dates, convert to Unix seconds and compute the Easter Sunday of the value's year. Most
 * culture-aware methods come in pairs: the parameterless one passes CultureInfo.CurrentCulture to
 * the overload that takes a culture, and that overload throws on a null culture. No method keeps
 * state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// Builds the text from the culture's short date pattern, then appends a space and the long
        /// time pattern when includeTime is set. The CultureInfo constructor throws for an LCID it
        /// does not know.
        /// </summary>
        public static string ToLocalizedString(this DateTime dateTime, int lcid, bool includeTime)
        {
            var dtfi = new CultureInfo(lcid).DateTimeFormat;
            var result = dateTime.ToString(dtfi.ShortDatePattern, dtfi);
            if (includeTime)
            {
                result += " " + dateTime.ToString(dtfi.LongTimePattern, dtfi);
            }
            return result;
        }

        public static DateTime AddWeeks(this DateTime dateTime, int weeks)
        {
            // A negative count moves backwards, so AddWeeks(-2) is the same as AddDays(-14).
            return dateTime.AddDays(7 * weeks);
        }

        public static int GetWeekOfYear(this DateTime dateTime)
        {
            return dateTime.GetWeekOfYear(CultureInfo.CurrentCulture);
        }

        public static int GetWeekOfYear(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            // The result depends on the culture's CalendarWeekRule and FirstDayOfWeek, so the same
            // date can get different week numbers in different cultures.
            return culture.Calendar.GetWeekOfYear(dateTime, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
        }

        public static bool IsWeekend(this DateTime dateTime)
        {
            return dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday;
        }

        public static bool IsBefore(this DateTime dateTime, DateTime other)
        {
            // DateTime.CompareTo compares ticks only, so Kind is ignored and a Local and a Utc
            // value with equal ticks count as equal.
            return dateTime.CompareTo(other) < 0;
        }

        public static bool IsAfter(this DateTime dateTime, DateTime other)
        {
            return dateTime.CompareTo(other) > 0;
        }

        public static string GetDayOfWeekName(this DateTime dateTime)
        {
            return dateTime.GetDayOfWeekName(CultureInfo.CurrentCulture);
        }

        public static string GetDayOfWeekName(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            return culture.DateTimeFormat.GetDayName(dateTime.DayOfWeek);
        }

        public static string GetDayOfWeekAbbreviation(this DateTime dateTime)
        {
            return dateTime.GetDayOfWeekAbbreviation(CultureInfo.CurrentCulture);
        }

        public static string GetDayOfWeekAbbreviation(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            return culture.DateTimeFormat.GetAbbreviatedDayName(dateTime.DayOfWeek);
        }

        public static string GetDayOfWeekShortAbbreviation(this DateTime dateTime)
        {
            return dateTime.GetDayOfWeekShortAbbreviation(CultureInfo.CurrentCulture);
        }

        public static string GetDayOfWeekShortAbbreviation(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            return culture.DateTimeFormat.GetShortestDayName(dateTime.DayOfWeek);
        }

        public static string GetMonthName(this DateTime dateTime)
        {
            return dateTime.GetMonthName(CultureInfo.CurrentCulture);
        }

        public static string GetMonthName(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            return culture.DateTimeFormat.GetMonthName(dateTime.Month);
        }

        public static string GetMonthAbbreviation(this DateTime dateTime)
        {
            return dateTime.GetMonthAbbreviation(CultureInfo.CurrentCulture);
        }

        public static string GetMonthAbbreviation(this DateTime dateTime, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }
            return culture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        }

        /// <summary>
        /// Returns the calendar days (time parts dropped) from the earlier date to the later one.
        /// If the arguments come in reverse order, the include flags are swapped with them, so each
        /// flag keeps applying to its own date.
        /// </summary>
        public static IEnumerable<DateTime> GetAllDaysUntil(this DateTime dateTime, DateTime otherDate, bool includeFirst, bool includeLast)
        {
            var since = dateTime.Date;
            var until = otherDate.Date;
            if (since > until)
            {
                var swap = until;
                until = since;
                since = swap;
                var swapInclude = includeFirst;
                includeFirst = includeLast;
                includeLast = swapInclude;
            }
            var result = new List<DateTime>();
            // The loop first builds the full inclusive range, and the following steps trim its
            // ends. For three days with both flags false, only the middle day remains.
            for (var day = since; day <= until; day = day.AddDays(1.0))
            {
                result.Add(day);
            }
            // The Count guards matter for a one-day range. With both flags false, the first
            // removal empties the list and the second removal is skipped.
            if (!includeFirst && result.Count > 0)
            {
                result.RemoveAt(0);
            }
            if (!includeLast && result.Count > 0)
            {
                result.RemoveAt(result.Count - 1);
            }
            return result;
        }

        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            // Local values are converted to UTC before the epoch is subtracted, and values of any
            // other Kind are used as they are. The cast truncates toward zero, so 1.9 seconds
            // after the epoch gives 1.
            return (long)((dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime) - epoch).TotalSeconds;
        }

        public static DateTime GetEasterSunday(this DateTime dateTime)
        {
            // Computes the Gregorian Easter date with integer arithmetic only, and all divisions
            // truncate. Only the year of the input is used.
            int year = dateTime.Year;
            int golden = year % 19;
            int century = year / 100;
            int yearInCentury = year % 100;
            int centuryQuarter = century / 4;
            int centuryRemainder = century % 4;
            int leapCorrection = (century + 8) / 25;
            int moonCorrection = (century - leapCorrection + 1) / 3;
            int epact = (19 * golden + century - centuryQuarter - moonCorrection + 15) % 30;
            int yearQuarter = yearInCentury / 4;
            int yearRemainder = yearInCentury % 4;
            int weekdayOffset = (32 + 2 * centuryRemainder + 2 * yearQuarter - epact - yearRemainder) % 7;
            int correction = (golden + 11 * epact + 22 * weekdayOffset) / 451;
            // The value sum + 114 gives the month as the quotient by 31 (3 or 4) and the day as
            // the remainder plus one. For example, a sum of 0 gives month 114/31 = 3 and day
            // 114%31+1 = 22.
            int month = (epact + weekdayOffset - 7 * correction + 114) / 31;
            int day = (epact + weekdayOffset - 7 * correction + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
