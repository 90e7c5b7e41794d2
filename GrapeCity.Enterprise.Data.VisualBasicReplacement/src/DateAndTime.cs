/*
 * Exposes the VB date and time functions, forwarding each to Microsoft.VisualBasic.DateAndTime.
 * FirstDayOfWeek, FirstWeekOfYear and DateInterval values reach it through plain casts. So each of
 * those enums must keep the same underlying numbers as its Microsoft.VisualBasic counterpart.
 */
using System;
using MV = Microsoft.VisualBasic;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB date functions, handed on to Microsoft.VisualBasic. The clock properties are read-only
	/// here, since Microsoft.VisualBasic's setters set the system clock.
	/// </summary>
	public static class DateAndTime
	{
		public static DateTime Now => MV.DateAndTime.Now;
		public static DateTime TimeOfDay => MV.DateAndTime.TimeOfDay;
		/// <summary>
		/// Timer counts the seconds since midnight, fractions included.
		/// </summary>
		public static double Timer => MV.DateAndTime.Timer;
		public static string DateString => MV.DateAndTime.DateString;
		public static string TimeString => MV.DateAndTime.TimeString;

		/// <summary>
		/// DateSerial and TimeSerial roll out-of-range parts over. Month 13 gives January of the
		/// next year, and day 0 gives the last day of the previous month.
		/// </summary>
		public static DateTime DateSerial(int year, int month, int day) => MV.DateAndTime.DateSerial(year, month, day);
		public static DateTime TimeSerial(int hour, int minute, int second) => MV.DateAndTime.TimeSerial(hour, minute, second);
		public static DateTime DateValue(string stringDate) => MV.DateAndTime.DateValue(stringDate);
		public static DateTime TimeValue(string stringTime) => MV.DateAndTime.TimeValue(stringTime);

		public static int Year(DateTime dateValue) => MV.DateAndTime.Year(dateValue);
		public static int Month(DateTime dateValue) => MV.DateAndTime.Month(dateValue);
		public static int Day(DateTime dateValue) => MV.DateAndTime.Day(dateValue);
		public static int Hour(DateTime timeValue) => MV.DateAndTime.Hour(timeValue);
		public static int Minute(DateTime timeValue) => MV.DateAndTime.Minute(timeValue);
		public static int Second(DateTime timeValue) => MV.DateAndTime.Second(timeValue);

		public static string MonthName(int month, bool abbreviate = false) => MV.DateAndTime.MonthName(month, abbreviate);
		/// <summary>
		/// Weekday numbers days from 1 starting at the chosen first day, so with the Sunday default
		/// a Sunday is 1 and a Saturday is 7.
		/// </summary>
		public static int Weekday(DateTime dateValue, FirstDayOfWeek dayOfWeek = FirstDayOfWeek.Sunday) =>
			MV.DateAndTime.Weekday(dateValue, (MV.FirstDayOfWeek)dayOfWeek);
		public static string WeekdayName(int weekday, bool abbreviate = false, FirstDayOfWeek firstDayOfWeekValue = FirstDayOfWeek.System) =>
			MV.DateAndTime.WeekdayName(weekday, abbreviate, (MV.FirstDayOfWeek)firstDayOfWeekValue);

		public static DateTime DateAdd(DateInterval interval, double number, DateTime dateValue) =>
			MV.DateAndTime.DateAdd((MV.DateInterval)interval, number, dateValue);
		/// <summary>
		/// The string overloads take VB interval codes such as "d", "m" or "yyyy", and take the
		/// date as an object that is converted first.
		/// </summary>
		public static DateTime DateAdd(string interval, double number, object dateValue) =>
			MV.DateAndTime.DateAdd(interval, number, dateValue);

		/// <summary>
		/// DateDiff counts the interval boundaries crossed, so two times a minute apart on either
		/// side of midnight differ by 1 in days.
		/// </summary>
		public static long DateDiff(DateInterval interval, DateTime date1, DateTime date2, FirstDayOfWeek dayOfWeek = FirstDayOfWeek.Sunday, FirstWeekOfYear weekOfYear = FirstWeekOfYear.Jan1) =>
			MV.DateAndTime.DateDiff((MV.DateInterval)interval, date1, date2, (MV.FirstDayOfWeek)dayOfWeek, (MV.FirstWeekOfYear)weekOfYear);
		public static long DateDiff(string interval, object date1, object date2, FirstDayOfWeek dayOfWeek = FirstDayOfWeek.Sunday, FirstWeekOfYear weekOfYear = FirstWeekOfYear.Jan1) =>
			MV.DateAndTime.DateDiff(interval, date1, date2, (MV.FirstDayOfWeek)dayOfWeek, (MV.FirstWeekOfYear)weekOfYear);

		/// <summary>
		/// DatePart returns one component, such as the week number, counted with the given
		/// first-day and first-week rules.
		/// </summary>
		public static int DatePart(DateInterval interval, DateTime dateValue, FirstDayOfWeek firstDayOfWeekValue = FirstDayOfWeek.Sunday, FirstWeekOfYear firstWeekOfYearValue = FirstWeekOfYear.Jan1) =>
			MV.DateAndTime.DatePart((MV.DateInterval)interval, dateValue, (MV.FirstDayOfWeek)firstDayOfWeekValue, (MV.FirstWeekOfYear)firstWeekOfYearValue);
		public static int DatePart(string interval, object dateValue, FirstDayOfWeek dayOfWeek = FirstDayOfWeek.Sunday, FirstWeekOfYear weekOfYear = FirstWeekOfYear.Jan1) =>
			MV.DateAndTime.DatePart(interval, dateValue, (MV.FirstDayOfWeek)dayOfWeek, (MV.FirstWeekOfYear)weekOfYear);
	}
}
