/*
 * Copies a SharePoint web's regional settings (calendar, locale, time zone, Hijri offset, 24-hour
 * mode, week layout) onto a date-time control and points its date picker frame at the web's own
 * URL.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class DateTimeControlExtensions
    {
        public static void ApplyRegionalSettings(this DateTimeControl control, SPWeb currentWeb)
        {
            var settings = currentWeb.RegionalSettings;

            control.Calendar = (SPCalendarType) settings.CalendarType;
            control.LocaleId = (int) settings.LocaleId;
            control.TimeZoneID = settings.TimeZone.ID;
            control.UseTimeZoneAdjustment = false;
            control.HijriAdjustment = settings.AdjustHijriDays;
            control.HoursMode24 = settings.Time24;
            control.FirstDayOfWeek = (int) settings.FirstDayOfWeek;
            control.FirstWeekOfYear = settings.FirstWeekOfYear;
            control.ShowWeekNumber = settings.ShowWeeks;

            // For a web at "/sites/hr", the current frame URL gets "/sites/hr" put in front of it;
            // the root web "/" keeps it as it is.
            if (currentWeb.ServerRelativeUrl != "/")
            {
                control.DatePickerFrameUrl = currentWeb.ServerRelativeUrl + control.DatePickerFrameUrl;
            }
        }
    }
}
