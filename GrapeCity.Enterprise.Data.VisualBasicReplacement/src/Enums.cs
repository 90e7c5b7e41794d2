namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	// The values match those of the Microsoft.VisualBasic enums, so a value of either unboxes as the other.
	public enum CompareMethod { Binary = 0, Text = 1 }

	public enum TriState { False = 0, True = -1, UseDefault = -2 }

	public enum DateFormat { GeneralDate = 0, LongDate = 1, ShortDate = 2, LongTime = 3, ShortTime = 4 }

	public enum VbStrConv
	{
		None = 0, Uppercase = 1, Lowercase = 2, ProperCase = 3, Wide = 4, Narrow = 8, Katakana = 16, Hiragana = 32,
		SimplifiedChinese = 256, TraditionalChinese = 512, LinguisticCasing = 1024
	}

	public enum FirstDayOfWeek { System = 0, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

	public enum FirstWeekOfYear { System = 0, Jan1 = 1, FirstFourDays = 2, FirstFullWeek = 3 }

	public enum DateInterval { Year = 0, Quarter, Month, DayOfYear, Day, WeekOfYear, Weekday, Hour, Minute, Second }
}
