using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// The report filter operators.
	/// </summary>
	internal enum FilterOperator
	{
		Equal, Like, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, TopN, BottomN, TopPercent, BottomPercent, In, Between
	}

	/// <summary>
	/// Keeps the items whose Expression compares to Values as Op says.
	/// </summary>
	internal sealed class Filter
	{
		public readonly ExpressionInfo Expression;
		public readonly FilterOperator Op;
		public readonly ExpressionInfo[] Values;

		public Filter(ExpressionInfo expression, FilterOperator op, ExpressionInfo[] values)
		{
			Expression = expression;
			Op = op;
			Values = values ?? new ExpressionInfo[0];
		}
	}
}
