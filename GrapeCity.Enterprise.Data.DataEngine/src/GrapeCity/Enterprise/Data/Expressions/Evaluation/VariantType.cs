namespace GrapeCity.Enterprise.Data.Expressions.Evaluation
{
	/// <summary>
	/// The kind of value a Variant holds. The aliases are the other spellings the callers use.
	/// </summary>
	public enum VariantType
	{
		Null = 0,
		Boolean,
		Integer,
		Int32 = Integer,
		Long,
		Int64 = Long,
		UInt32,
		ULong,
		UInt64 = ULong,
		Single,
		Float = Single,
		Double,
		Decimal,
		DateTime,
		String,
		Char,
		Object,
		Array,
		Aggregate
	}
}
