/*
 * Exposes the VB type tests through Microsoft.VisualBasic.Information. IsNothing is true for null,
 * IsDBNull is true for DBNull.Value, and IsNumeric is also true for strings that parse as numbers,
 * such as "12.5".
 */
using MV = Microsoft.VisualBasic;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB type tests, handed on to Microsoft.VisualBasic.
	/// </summary>
	public static class Information
	{
		public static bool IsArray(object varName) => MV.Information.IsArray(varName);
		public static bool IsDate(object expression) => MV.Information.IsDate(expression);
		public static bool IsNothing(object expression) => MV.Information.IsNothing(expression);
		public static bool IsNumeric(object expression) => MV.Information.IsNumeric(expression);
		public static bool IsError(object expression) => MV.Information.IsError(expression);
		public static bool IsDBNull(object expression) => MV.Information.IsDBNull(expression);
	}
}
