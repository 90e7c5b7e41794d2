/*
 * Node for a call or member access: an optional qualifier node, a method name and argument nodes.
 */
using System;
using System.Linq;

namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// A call such as Sum(x) or Math.Round(x, 2); MethodName keeps the case it was written in.
	/// </summary>
	public sealed class FunctionExpressionInfo : ExpressionInfo
	{
		public FunctionExpressionInfo(string expression, ExpressionResultType resultType, ExpressionInfo qualifier, string methodName, params ExpressionInfo[] arguments)
			: base(expression, resultType)
		{
			Qualifier = qualifier;
			MethodName = methodName;
			// A null argument array becomes empty, so Arguments is never null for Print or
			// hashing.
			Arguments = arguments ?? new ExpressionInfo[0];
		}

		public ExpressionInfo Qualifier { get; }

		public string MethodName { get; }

		public ExpressionInfo[] Arguments { get; }

		protected override string Print() =>
			(Qualifier == null ? "" : Qualifier.Expression + ".") + MethodName + "(" + string.Join(", ", Arguments.Select(a => a.Expression)) + ")";

		protected override bool EqualsNode(ExpressionInfo other)
		{
			var fn = (FunctionExpressionInfo)other;
			// Method names compare ignoring case, which matches HashNode. HashNode hashes the name
			// case-insensitively and folds in each argument as h * 31 plus its hash; the qualifier
			// takes no part in the hash.
			return string.Equals(MethodName, fn.MethodName, StringComparison.OrdinalIgnoreCase) && Qualifier == fn.Qualifier && Arguments.SequenceEqual(fn.Arguments);
		}

		protected override int HashNode() => Arguments.Aggregate(StringComparer.OrdinalIgnoreCase.GetHashCode(MethodName), (h, a) => h * 31 + a.GetHashCode());
	}
}
