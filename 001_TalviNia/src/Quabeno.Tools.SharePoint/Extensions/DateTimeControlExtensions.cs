using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.Tools.SharePoint.Extensions
{
	/// <summary>
	/// Copies the web's regional settings onto the control. The frame URL is also rebased onto the
	/// web's path.
	/// </summary>
	internal static class DateTimeControlExtensions
	{
		/// <summary>
		/// Applies the regional settings to the date time control based on the data in the given <paramref name="currentWeb"/>.
		/// </summary>
		/// <param name="currentWeb">The current <see cref="SPWeb"/>.</param>
		public static void ApplyRegionalSettings(this DateTimeControl control, SPWeb currentWeb)
		{
			var regional = currentWeb.RegionalSettings;
			control.Calendar = (SPCalendarType) regional.CalendarType;
			control.LocaleId = (int) regional.LocaleId;
			control.TimeZoneID = regional.TimeZone.ID;
			control.UseTimeZoneAdjustment = false;
			control.HijriAdjustment = regional.AdjustHijriDays;
			control.HoursMode24 = regional.Time24;
			control.FirstDayOfWeek = (int) regional.FirstDayOfWeek;
			control.FirstWeekOfYear = regional.FirstWeekOfYear;
			control.ShowWeekNumber = regional.ShowWeeks;

			// The root web's server-relative URL is "/". Prefixing it would start the frame URL
			// with "//". Each call prefixes again, so call this once per control.
			if (currentWeb.ServerRelativeUrl != "/")
			{
				control.DatePickerFrameUrl = currentWeb.ServerRelativeUrl + control.DatePickerFrameUrl;
			}
		}
	}
}
