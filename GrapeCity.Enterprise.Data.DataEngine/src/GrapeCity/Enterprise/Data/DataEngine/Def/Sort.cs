/*
 * Describes one sort key: the expression to sort by and whether the order is ascending or
 * descending.
 */
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	internal enum SortDirection
	{
		Ascending,
		Descending
	}

	internal sealed class Sort
	{
		public Sort(ExpressionInfo expression, SortDirection direction)
		{
			Expression = expression;
			Direction = direction;
		}

		public ExpressionInfo Expression { get; }

		public SortDirection Direction { get; }
	}
}
