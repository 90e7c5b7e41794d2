using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.Expressions.Tools
{
	public static class ExpressionTools
	{
		/// <summary>
		/// The value of a constant node, Nothing or a signed constant; null for anything else.
		/// </summary>
		public static object EvalConst(this ExpressionInfo expression)
		{
			switch (expression)
			{
				case ConstantExpressionInfo constant:
					return constant.Value;
				case CompoundExpressionInfo compound when compound.InfoLeft == null && compound.OperatorType == OperatorType.Negate:
					return Operators.NegateObject(compound.InfoRight.EvalConst());
				case CompoundExpressionInfo compound when compound.InfoLeft == null && compound.OperatorType == OperatorType.Plus:
					return Operators.PlusObject(compound.InfoRight.EvalConst());
			}
			return null;
		}

		/// <summary>
		/// A constant's value as text, or the name of a bare identifier.
		/// </summary>
		public static string EvalConstString(this ExpressionInfo expression) =>
			expression is IdentifierExpressionInfo identifier ? identifier.Name : Convert.ToString(expression.EvalConst(), CultureInfo.InvariantCulture);

		/// <summary>
		/// The direct subexpressions of a node, without nulls.
		/// </summary>
		public static IEnumerable<ExpressionInfo> Children(this ExpressionInfo expression)
		{
			switch (expression)
			{
				case FunctionExpressionInfo function:
					return new[] { function.Qualifier }.Concat(function.Arguments).Where(e => e != null);
				case CompoundExpressionInfo compound:
					return new[] { compound.InfoLeft, compound.InfoRight }.Where(e => e != null);
				case IntrinsicCastExpressionInfo cast when cast.Value != null:
					return new[] { cast.Value };
			}
			return Enumerable.Empty<ExpressionInfo>();
		}

		/// <summary>
		/// Applies fn to a node first; where it leaves the node as it was, it goes on into the children.
		/// </summary>
		public static ExpressionInfo Replace(this ExpressionInfo expression, Func<ExpressionInfo, ExpressionInfo> fn)
		{
			if (expression == null)
			{
				return null;
			}
			ExpressionInfo replaced = fn(expression);
			if (!ReferenceEquals(replaced, expression))
			{
				return replaced;
			}
			switch (expression)
			{
				case FunctionExpressionInfo function:
					return new FunctionExpressionInfo("", function.ResultType, function.Qualifier.Replace(fn), function.MethodName, function.Arguments.Select(a => a.Replace(fn)).ToArray());
				case CompoundExpressionInfo compound:
					return new CompoundExpressionInfo("", compound.ResultType, compound.InfoLeft.Replace(fn), compound.InfoRight.Replace(fn), compound.OperatorType);
				case IntrinsicCastExpressionInfo cast:
					return new IntrinsicCastExpressionInfo("", cast.Value.Replace(fn), cast.ResultType, cast.IntrinsicType);
			}
			return expression;
		}
	}
}
