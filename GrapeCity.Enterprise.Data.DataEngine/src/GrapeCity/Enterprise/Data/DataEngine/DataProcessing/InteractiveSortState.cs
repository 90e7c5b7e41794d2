using System.Collections.Generic;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The sorts a reader chose, by the id of the scope whose items they order.
	/// </summary>
	internal sealed class InteractiveSortState : Dictionary<int, InteractiveSort[]>
	{
		/// <summary>
		/// Null when the scope has no sort.
		/// </summary>
		public InteractiveSort[] Get(int scopeId) => TryGetValue(scopeId, out InteractiveSort[] sorts) ? sorts : null;
	}

	/// <summary>
	/// Orders the groups named by SortExpressionScope (the detail rows when it is null) by SortExpression.
	/// </summary>
	internal readonly struct InteractiveSort
	{
		public readonly ExpressionInfo SortExpression;
		public readonly string SortExpressionScope;
		public readonly Def.SortDirection Direction;

		public InteractiveSort(ExpressionInfo sortExpression, string sortExpressionScope, Def.SortDirection direction)
		{
			SortExpression = sortExpression;
			SortExpressionScope = sortExpressionScope;
			Direction = direction;
		}
	}
}
