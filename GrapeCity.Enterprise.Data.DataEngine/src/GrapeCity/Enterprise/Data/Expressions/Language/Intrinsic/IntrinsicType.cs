namespace GrapeCity.Enterprise.Data.Expressions.Language.Intrinsic
{
	/// <summary>
	/// The VB cast functions; each is named as the function that does its conversion.
	/// </summary>
	public enum IntrinsicType
	{
		CBool, CByte, CChar, CDate, CDbl, CDec, CInt, CLng, CObj, CShort, CSng, CStr
	}
}
