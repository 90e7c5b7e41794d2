/*
 * Node for a one-argument conversion whose name matched an IntrinsicType member; Value holds the
 * operand being converted.
 */
using GrapeCity.Enterprise.Data.Expressions.Language.Intrinsic;

namespace GrapeCity.Enterprise.Data.Expressions
{
	public sealed class IntrinsicCastExpressionInfo : ExpressionInfo
	{
		public IntrinsicCastExpressionInfo(string expression, ExpressionInfo value, ExpressionResultType resultType, IntrinsicType intrinsicType)
			: base(expression, resultType)
		{
			Value = value;
			IntrinsicType = intrinsicType;
		}

		public ExpressionInfo Value { get; }

		public IntrinsicType IntrinsicType { get; }

		protected override string Print() => IntrinsicType + "(" + Value?.Expression + ")";

		protected override bool EqualsNode(ExpressionInfo other)
		{
			var cast = (IntrinsicCastExpressionInfo)other;
			return IntrinsicType == cast.IntrinsicType && Value == cast.Value;
		}

		/// <summary>
		/// Mixes the type's enum value with the operand's hash, using 0 for a null Value. Print
		/// also allows a null Value and prints empty parentheses.
		/// </summary>
		protected override int HashNode() => (int)IntrinsicType * 31 + (Value?.GetHashCode() ?? 0);
	}
}
