/*
 * Exposes the VB string functions, most forwarded to Microsoft.VisualBasic.Strings. CompareMethod,
 * TriState and DateFormat values are cast to that library's enums, so they need matching
 * underlying numbers. Positions are 1-based throughout, as in VB. StrConv is the exception and
 * does its own case conversion through .NET's TextInfo.
 */
using System;
using System.Globalization;
using System.Text;
using MV = Microsoft.VisualBasic;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB string functions, handed on to Microsoft.VisualBasic; StrConv does its case conversions here.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// A static constructor runs before any member of Strings is first used, so the provider is
		/// registered before Asc or Chr runs. The registration holds for the whole process.
		/// </summary>
		static Strings()
		{
			// Asc and Chr use the ANSI code page, which .NET provides only through this provider.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// AscW returns the UTF-16 code of the first character, while Asc maps that character
		/// through the current ANSI code page.
		/// </summary>
		public static int Asc(string @string) => MV.Strings.Asc(@string);
		public static int AscW(string @string) => MV.Strings.AscW(@string);
		public static char Chr(int charCode) => MV.Strings.Chr(charCode);
		public static char ChrW(int charCode) => MV.Strings.ChrW(charCode);

		/// <summary>
		/// Filter keeps the elements that contain match, or those that do not when include is
		/// false.
		/// </summary>
		public static string[] Filter(string[] source, string match, bool include = true, CompareMethod compare = CompareMethod.Binary) =>
			MV.Strings.Filter(source, match, include, (MV.CompareMethod)compare);
		public static string[] Filter(object[] source, string match, bool include = true, CompareMethod compare = CompareMethod.Binary) =>
			MV.Strings.Filter(source, match, include, (MV.CompareMethod)compare);

		public static string Format(object expression, string style = "") => MV.Strings.Format(expression, style);
		/// <summary>
		/// A numDigitsAfterDecimal of -1 and TriState.UseDefault both take the regional defaults.
		/// </summary>
		public static string FormatCurrency(object expression, int numDigitsAfterDecimal = -1, TriState includeLeadingDigit = TriState.UseDefault, TriState useParensForNegativeNumbers = TriState.UseDefault, TriState groupDigits = TriState.UseDefault) =>
			MV.Strings.FormatCurrency(expression, numDigitsAfterDecimal, (MV.TriState)includeLeadingDigit, (MV.TriState)useParensForNegativeNumbers, (MV.TriState)groupDigits);
		public static string FormatNumber(object expression, int numDigitsAfterDecimal = -1, TriState includeLeadingDigit = TriState.UseDefault, TriState useParensForNegativeNumbers = TriState.UseDefault, TriState groupDigits = TriState.UseDefault) =>
			MV.Strings.FormatNumber(expression, numDigitsAfterDecimal, (MV.TriState)includeLeadingDigit, (MV.TriState)useParensForNegativeNumbers, (MV.TriState)groupDigits);
		public static string FormatPercent(object expression, int numDigitsAfterDecimal = -1, TriState includeLeadingDigit = TriState.UseDefault, TriState useParensForNegativeNumbers = TriState.UseDefault, TriState groupDigits = TriState.UseDefault) =>
			MV.Strings.FormatPercent(expression, numDigitsAfterDecimal, (MV.TriState)includeLeadingDigit, (MV.TriState)useParensForNegativeNumbers, (MV.TriState)groupDigits);
		public static string FormatDateTime(DateTime expression, DateFormat namedFormat = DateFormat.GeneralDate) => MV.Strings.FormatDateTime(expression, (MV.DateFormat)namedFormat);

		public static char GetChar(string str, int index) => MV.Strings.GetChar(str, index);
		/// <summary>
		/// InStr returns the 1-based position of the first match, or 0 when there is none, so
		/// InStr("abc", "c") is 3. InStrRev searches backward from start, which means from the end
		/// when start is -1.
		/// </summary>
		public static int InStr(string string1, string string2, CompareMethod compare = CompareMethod.Binary) => MV.Strings.InStr(string1, string2, (MV.CompareMethod)compare);
		public static int InStr(int start, string string1, string string2, CompareMethod compare = CompareMethod.Binary) => MV.Strings.InStr(start, string1, string2, (MV.CompareMethod)compare);
		public static int InStrRev(string stringCheck, string stringMatch, int start = -1, CompareMethod compare = CompareMethod.Binary) => MV.Strings.InStrRev(stringCheck, stringMatch, start, (MV.CompareMethod)compare);
		public static string Join(string[] sourceArray, string delimiter = " ") => MV.Strings.Join(sourceArray, delimiter);
		public static string Join(object[] sourceArray, string delimiter = " ") => MV.Strings.Join(sourceArray, delimiter);

		public static string LCase(string value) => MV.Strings.LCase(value);
		public static string UCase(string value) => MV.Strings.UCase(value);
		public static string LTrim(string str) => MV.Strings.LTrim(str);
		public static string RTrim(string str) => MV.Strings.RTrim(str);
		public static string Trim(string str) => MV.Strings.Trim(str);
		public static string StrReverse(string expression) => MV.Strings.StrReverse(expression);
		public static string Space(int number) => MV.Strings.Space(number);
		public static string Left(string str, int length) => MV.Strings.Left(str, length);
		public static string Right(string str, int length) => MV.Strings.Right(str, length);
		/// <summary>
		/// LSet and RSet pad with spaces or cut to exactly length characters; LSet aligns the text
		/// left and RSet aligns it right.
		/// </summary>
		public static string LSet(string source, int length) => MV.Strings.LSet(source, length);
		public static string RSet(string source, int length) => MV.Strings.RSet(source, length);

		/// <summary>
		/// The typed Len overloads return the storage size of the type, so Len of an int is 4 and
		/// Len of a double is 8. The string overload counts characters and gives 0 for null.
		/// </summary>
		public static int Len(bool expression) => MV.Strings.Len(expression);
		public static int Len(int expression) => MV.Strings.Len(expression);
		public static int Len(long expression) => MV.Strings.Len(expression);
		public static int Len(ulong expression) => MV.Strings.Len(expression);
		public static int Len(decimal expression) => MV.Strings.Len(expression);
		public static int Len(float expression) => MV.Strings.Len(expression);
		public static int Len(double expression) => MV.Strings.Len(expression);
		public static int Len(DateTime expression) => MV.Strings.Len(expression);
		public static int Len(string expression) => MV.Strings.Len(expression);
		public static int Len(object expression) => MV.Strings.Len(expression);

		/// <summary>
		/// Mid counts from 1, so Mid("abcdef", 2, 3) is "bcd"; without a length it runs to the end.
		/// </summary>
		public static string Mid(string str, int start) => MV.Strings.Mid(str, start);
		public static string Mid(string str, int start, int length) => MV.Strings.Mid(str, start, length);

		/// <summary>
		/// A count of -1 replaces every match, and a limit of -1 in Split keeps every piece.
		/// </summary>
		public static string Replace(string expression, string find, string replacement, int start = 1, int count = -1, CompareMethod compare = CompareMethod.Binary) =>
			MV.Strings.Replace(expression, find, replacement, start, count, (MV.CompareMethod)compare);
		public static string[] Split(string expression, string delimiter = " ", int limit = -1, CompareMethod compare = CompareMethod.Binary) =>
			MV.Strings.Split(expression, delimiter, limit, (MV.CompareMethod)compare);
		/// <summary>
		/// StrComp returns -1, 0 or 1 as string1 sorts before, equal to or after string2.
		/// </summary>
		public static int StrComp(string string1, string string2, CompareMethod compare = CompareMethod.Binary) =>
			MV.Strings.StrComp(string1, string2, (MV.CompareMethod)compare);
		/// <summary>
		/// StrDup repeats only the first character of character, so StrDup(3, "ab") is "aaa".
		/// </summary>
		public static string StrDup(int number, string character) => MV.Strings.StrDup(number, character);
		public static object StrDup(int number, object character) => MV.Strings.StrDup(number, character);

		/// <summary>
		/// Applies the VB Like patterns, where ? is one character, * any run, # one digit and [ ] a
		/// character list. The two wrappers below fix the comparison mode.
		/// </summary>
		public static bool StrLike(string source, string pattern, CompareMethod compare) =>
			MV.CompilerServices.LikeOperator.LikeString(source, pattern, (MV.CompareMethod)compare);
		public static bool StrLikeBinary(string source, string pattern) => StrLike(source, pattern, CompareMethod.Binary);
		public static bool StrLikeText(string source, string pattern) => StrLike(source, pattern, CompareMethod.Text);

		/// <summary>
		/// Microsoft.VisualBasic's StrConv works only on Windows; the case conversions are done here
		/// with the casing rules of the given locale, and the others are not supported.
		/// </summary>
		public static string StrConv(string str, VbStrConv conversion, int localeID = 0)
		{
			if (str == null)
			{
				return null;
			}
			// A localeID of 0 picks the current culture. Any other id builds a CultureInfo, which
			// throws CultureNotFoundException for an unknown id.
			TextInfo textInfo = (localeID == 0 ? CultureInfo.CurrentCulture : new CultureInfo(localeID)).TextInfo;
			// Masking off LinguisticCasing sends Uppercase combined with it to the Uppercase
			// branch. Any other mix of flags, such as Uppercase with Wide, matches no case and
			// throws below.
			switch (conversion & ~VbStrConv.LinguisticCasing)
			{
				case VbStrConv.None:
					return str;
				case VbStrConv.Uppercase:
					return textInfo.ToUpper(str);
				case VbStrConv.Lowercase:
					return textInfo.ToLower(str);
				case VbStrConv.ProperCase:
					// ToTitleCase leaves all-capital words alone, so the text is lowered first;
					// "HELLO world" becomes "Hello World".
					return textInfo.ToTitleCase(textInfo.ToLower(str));
			}
			throw new NotSupportedException("StrConv conversion " + conversion + " is not supported.");
		}
	}
}
