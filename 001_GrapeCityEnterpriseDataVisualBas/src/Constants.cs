namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB character constants. They are const fields because VbGlobals reads only const fields.
	/// </summary>
	public static class Constants
	{
		public const string vbCr = "\r";
		public const string vbLf = "\n";
		public const string vbCrLf = "\r\n";
		public const string vbNewLine = "\r\n";
		public const string vbTab = "\t";
		public const string vbBack = "\b";
		public const string vbFormFeed = "\f";
		public const string vbVerticalTab = "\v";
		public const string vbNullChar = "\0";
		public const string vbNullString = null;
	}
}
