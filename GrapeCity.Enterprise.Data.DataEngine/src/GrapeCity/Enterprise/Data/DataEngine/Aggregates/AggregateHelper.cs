using System;
using System.Globalization;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Tools;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	/// <summary>
	/// Reads aggregate calls: Sum(value[, scope[, Recursive]]), First(value[, scope]) and the like,
	/// CountRows([scope[, Recursive]]), RunningValue(value, function, scope) and RowNumber([scope]).
	/// </summary>
	public static class AggregateHelper
	{
		/// <summary>
		/// Null for anything that is not an unqualified aggregate call with a value argument.
		/// </summary>
		public static AggregateInfo Describe(FunctionExpressionInfo fn)
		{
			if (fn == null || fn.Qualifier != null || !AggregateFunctions.Lookup.TryGetValue(fn.MethodName, out AggregateFunction func))
			{
				return null;
			}
			ExpressionInfo[] args = fn.Arguments;
			bool countRows = func == AggregateFunction.CountRows;
			if (!countRows && args.Length == 0)
			{
				return null;
			}
			ExpressionInfo[] values = countRows ? new ExpressionInfo[0] : new[] { args[0] };
			int scopeIndex = values.Length;
			bool canRecurse = func != AggregateFunction.First && func != AggregateFunction.Last && func != AggregateFunction.Aggregate;
			bool recursive = canRecurse && args.Length > scopeIndex + 1 && string.Equals(args[scopeIndex + 1].EvalConstString(), "Recursive", StringComparison.OrdinalIgnoreCase);
			bool isNested = values.Any(v => EnumerableExtensions.Flatten(v, e => e.Children())
				.Any(e => e is FunctionExpressionInfo call && call.Qualifier == null && AggregateFunctions.Lookup.ContainsKey(call.MethodName)));
			return new AggregateInfo(func, values, Scope(args, scopeIndex), recursive, isNested);
		}

		/// <summary>
		/// RunningValue(value, function, scope); null for too few arguments or an unknown function.
		/// </summary>
		public static AggregateInfo DescribeRunningValue(FunctionExpressionInfo fn)
		{
			if (fn.Arguments.Length < 2)
			{
				return null;
			}
			ExpressionInfo function = fn.Arguments[1];
			AggregateFunction func;
			if (function.EvalConst() is AggregateFunction constant)
			{
				func = constant;
			}
			else if (!AggregateFunctions.Lookup.TryGetValue(function.EvalConstString() ?? "", out func))
			{
				return null;
			}
			ExpressionInfo[] values = func == AggregateFunction.CountRows ? new ExpressionInfo[0] : new[] { fn.Arguments[0] };
			return new AggregateInfo(func, values, Scope(fn.Arguments, 2), false, false);
		}

		/// <summary>
		/// RowNumber([scope]) is a running CountRows.
		/// </summary>
		public static AggregateInfo DescribeRowNumber(FunctionExpressionInfo fn) =>
			new AggregateInfo(AggregateFunction.CountRows, new ExpressionInfo[0], Scope(fn.Arguments, 0), false, false);

		/// <summary>
		/// The scope a scope argument names: a string, or a bare identifier; null for Nothing or none.
		/// </summary>
		public static string EvalScopeName(this ExpressionInfo expression) =>
			expression == null || expression is NothingExpressionInfo ? null : expression.EvalConstString();

		private static string Scope(ExpressionInfo[] args, int index)
		{
			if (args.Length <= index)
			{
				return null;
			}
			ExpressionInfo scope = args[index];
			return scope is NothingExpressionInfo || (scope is ConstantExpressionInfo constant && constant.Value == null) ? AggregateInfo.NothingScope : scope.EvalScopeName();
		}
	}
}
