/*
 * Gives the VB constant names their values: control-character strings, and members of the
 * CompareMethod, DateFormat, VbStrConv, FirstDayOfWeek, FirstWeekOfYear and TriState enums used by
 * the VB functions here.
 */
namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB constants. They are const fields because VbGlobals reads only const fields.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// As const fields, these values are copied into code compiled against them, so a change
		/// takes effect there only after that code is rebuilt.
		/// </summary>
		public const string vbCr = "\r";
		public const string vbLf = "\n";
		public const string vbCrLf = "\r\n";
		/// <summary>
		/// vbNewLine is the fixed pair CR LF, the same as vbCrLf, and does not follow the
		/// platform's line ending.
		/// </summary>
		public const string vbNewLine = "\r\n";
		public const string vbTab = "\t";
		public const string vbBack = "\b";
		public const string vbFormFeed = "\f";
		public const string vbVerticalTab = "\v";
		/// <summary>
		/// vbNullChar is one U+0000 character, while vbNullString is a null reference, not an empty
		/// string.
		/// </summary>
		public const string vbNullChar = "\0";
		public const string vbNullString = null;

		public const CompareMethod vbBinaryCompare = CompareMethod.Binary;
		public const CompareMethod vbTextCompare = CompareMethod.Text;

		public const DateFormat vbGeneralDate = DateFormat.GeneralDate;
		public const DateFormat vbLongDate = DateFormat.LongDate;
		public const DateFormat vbShortDate = DateFormat.ShortDate;
		public const DateFormat vbLongTime = DateFormat.LongTime;
		public const DateFormat vbShortTime = DateFormat.ShortTime;

		public const VbStrConv vbUpperCase = VbStrConv.Uppercase;
		public const VbStrConv vbLowerCase = VbStrConv.Lowercase;
		public const VbStrConv vbProperCase = VbStrConv.ProperCase;
		public const VbStrConv vbWide = VbStrConv.Wide;
		public const VbStrConv vbNarrow = VbStrConv.Narrow;
		public const VbStrConv vbKatakana = VbStrConv.Katakana;
		public const VbStrConv vbHiragana = VbStrConv.Hiragana;
		public const VbStrConv vbSimplifiedChinese = VbStrConv.SimplifiedChinese;
		public const VbStrConv vbTraditionalChinese = VbStrConv.TraditionalChinese;
		/// <summary>
		/// StrConv in Strings masks LinguisticCasing off, so vbUpperCase combined with it converts
		/// like vbUpperCase alone.
		/// </summary>
		public const VbStrConv vbLinguisticCasing = VbStrConv.LinguisticCasing;

		/// <summary>
		/// vbUseSystemDayOfWeek and vbUseSystem defer to the system setting. Weekday and DateDiff
		/// default to Sunday and Jan1 instead, while WeekdayName defaults to System.
		/// </summary>
		public const FirstDayOfWeek vbUseSystemDayOfWeek = FirstDayOfWeek.System;
		public const FirstDayOfWeek vbSunday = FirstDayOfWeek.Sunday;
		public const FirstDayOfWeek vbMonday = FirstDayOfWeek.Monday;
		public const FirstDayOfWeek vbTuesday = FirstDayOfWeek.Tuesday;
		public const FirstDayOfWeek vbWednesday = FirstDayOfWeek.Wednesday;
		public const FirstDayOfWeek vbThursday = FirstDayOfWeek.Thursday;
		public const FirstDayOfWeek vbFriday = FirstDayOfWeek.Friday;
		public const FirstDayOfWeek vbSaturday = FirstDayOfWeek.Saturday;

		public const FirstWeekOfYear vbUseSystem = FirstWeekOfYear.System;
		public const FirstWeekOfYear vbFirstJan1 = FirstWeekOfYear.Jan1;
		public const FirstWeekOfYear vbFirstFourDays = FirstWeekOfYear.FirstFourDays;
		public const FirstWeekOfYear vbFirstFullWeek = FirstWeekOfYear.FirstFullWeek;

		public const TriState vbTrue = TriState.True;
		public const TriState vbFalse = TriState.False;
		public const TriState vbUseDefault = TriState.UseDefault;
	}
}
