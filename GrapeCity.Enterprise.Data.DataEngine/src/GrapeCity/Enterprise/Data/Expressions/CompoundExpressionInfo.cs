/*
 * Holds an operator node of the expression tree, prints it back as text and supports structural
 * equality and hashing.
 */
namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// An operator applied to its operands; a unary operator has no left operand.
	/// </summary>
	public sealed class CompoundExpressionInfo : ExpressionInfo
	{
		public CompoundExpressionInfo(string expression, ExpressionResultType resultType, ExpressionInfo left, ExpressionInfo right, OperatorType operatorType)
			: base(expression, resultType)
		{
			InfoLeft = left;
			InfoRight = right;
			OperatorType = operatorType;
		}

		public ExpressionInfo InfoLeft { get; }

		public ExpressionInfo InfoRight { get; }

		public OperatorType OperatorType { get; }

		/// <summary>
		/// Prints as (left op right), or (op right) for a unary operator, from the operands' own
		/// expression text.
		/// </summary>
		protected override string Print() =>
			"(" + (InfoLeft == null ? "" : InfoLeft.Expression + " ") + ExpressionParser.OperatorText(OperatorType) + " " + InfoRight?.Expression + ")";

		protected override bool EqualsNode(ExpressionInfo other)
		{
			var compound = (CompoundExpressionInfo)other;
			return OperatorType == compound.OperatorType && InfoLeft == compound.InfoLeft && InfoRight == compound.InfoRight;
		}

		/// <summary>
		/// Folds in the operator and each operand with the factor 31; a missing operand counts as
		/// 0.
		/// </summary>
		protected override int HashNode() => ((int)OperatorType * 31 + (InfoLeft?.GetHashCode() ?? 0)) * 31 + (InfoRight?.GetHashCode() ?? 0);
	}
}
