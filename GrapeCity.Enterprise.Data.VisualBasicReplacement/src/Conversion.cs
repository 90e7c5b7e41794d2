/*
 * Exposes the VB conversion functions as static methods. Int, Fix, Oct, Hex, Str and Val go to
 * Microsoft.VisualBasic.Conversion, and the C-prefixed casts go to Conversions in its
 * CompilerServices namespace. C# overload resolution picks a typed overload when the argument's
 * static type is known, and the object overload for late-bound values.
 */
using System;
using MV = Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB conversion functions, handed on to Microsoft.VisualBasic and its Conversions class.
	/// </summary>
	public static class Conversion
	{
		/// <summary>
		/// Int rounds toward negative infinity and Fix toward zero, so Int(-2.5) is -3 while
		/// Fix(-2.5) is -2.
		/// </summary>
		public static float Int(float number) => MV.Conversion.Int(number);
		public static double Int(double number) => MV.Conversion.Int(number);
		public static decimal Int(decimal number) => MV.Conversion.Int(number);
		public static object Int(object number) => MV.Conversion.Int(number);

		public static double Fix(double number) => MV.Conversion.Fix(number);
		public static float Fix(float number) => MV.Conversion.Fix(number);
		public static decimal Fix(decimal number) => MV.Conversion.Fix(number);
		public static object Fix(object number) => MV.Conversion.Fix(number);

		/// <summary>
		/// Oct and Hex show a negative number in two's complement at the parameter's width, so
		/// Hex(-1) as an int gives FFFFFFFF.
		/// </summary>
		public static string Oct(int number) => MV.Conversion.Oct(number);
		public static string Oct(long number) => MV.Conversion.Oct(number);
		public static string Oct(ulong number) => MV.Conversion.Oct(number);
		public static string Oct(object number) => MV.Conversion.Oct(number);

		public static string Hex(int number) => MV.Conversion.Hex(number);
		public static string Hex(long number) => MV.Conversion.Hex(number);
		public static string Hex(ulong number) => MV.Conversion.Hex(number);
		public static string Hex(object number) => MV.Conversion.Hex(number);

		/// <summary>
		/// Str keeps a leading space for the sign of a non-negative number, so Str(5) is " 5". Val
		/// reads only the leading number of a string, so Val("12abc") is 12.
		/// </summary>
		public static string Str(object number) => MV.Conversion.Str(number);
		public static double Val(string inputStr) => MV.Conversion.Val(inputStr);
		public static double Val(object expression) => MV.Conversion.Val(expression);

		public static bool CBool(string value) => Conversions.ToBoolean(value);
		public static bool CBool(object value) => Conversions.ToBoolean(value);
		public static byte CByte(string value) => Conversions.ToByte(value);
		public static byte CByte(object value) => Conversions.ToByte(value);
		public static char CChar(string value) => Conversions.ToChar(value);
		public static char CChar(object value) => Conversions.ToChar(value);
		public static DateTime CDate(string value) => Conversions.ToDate(value);
		public static DateTime CDate(object value) => Conversions.ToDate(value);
		public static double CDbl(string value) => Conversions.ToDouble(value);
		public static double CDbl(object value) => Conversions.ToDouble(value);
		/// <summary>
		/// Booleans follow the VB rule that True is -1, so CDec(True) is -1.
		/// </summary>
		public static decimal CDec(bool value) => Conversions.ToDecimal(value);
		public static decimal CDec(string value) => Conversions.ToDecimal(value);
		public static decimal CDec(object value) => Conversions.ToDecimal(value);
		/// <summary>
		/// CInt and CLng round halves to even, so CInt(2.5) is 2 and CInt(3.5) is 4.
		/// </summary>
		public static int CInt(string value) => Conversions.ToInteger(value);
		public static int CInt(object value) => Conversions.ToInteger(value);
		public static long CLng(string value) => Conversions.ToLong(value);
		public static long CLng(object value) => Conversions.ToLong(value);
		public static short CShort(string value) => Conversions.ToShort(value);
		public static short CShort(object value) => Conversions.ToShort(value);
		public static float CSng(string value) => Conversions.ToSingle(value);
		public static float CSng(object value) => Conversions.ToSingle(value);
		public static object CObj(object value) => value;

		/// <summary>
		/// A Boolean becomes "True" or "False".
		/// </summary>
		public static string CStr(bool value) => Conversions.ToString(value);
		public static string CStr(int value) => Conversions.ToString(value);
		public static string CStr(long value) => Conversions.ToString(value);
		public static string CStr(ulong value) => Conversions.ToString(value);
		public static string CStr(float value) => Conversions.ToString(value);
		public static string CStr(double value) => Conversions.ToString(value);
		public static string CStr(DateTime value) => Conversions.ToString(value);
		public static string CStr(decimal value) => Conversions.ToString(value);
		public static string CStr(object value) => Conversions.ToString(value);
	}
}
