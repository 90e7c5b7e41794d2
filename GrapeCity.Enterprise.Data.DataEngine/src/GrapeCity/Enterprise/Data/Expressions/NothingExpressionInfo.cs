/*
 * Node for the Nothing literal. Every instance equals every other and hashes to 1, and Print
 * always gives Nothing whatever case was written.
 */
namespace GrapeCity.Enterprise.Data.Expressions
{
	public sealed class NothingExpressionInfo : ExpressionInfo
	{
		private NothingExpressionInfo(string expression) : base(expression, ExpressionResultType.Unknown)
		{
		}

		public static ExpressionInfo Create(string expression = "") => new NothingExpressionInfo(expression);

		public override bool IsConstant => true;

		protected override string Print() => "Nothing";

		protected override bool EqualsNode(ExpressionInfo other) => true;

		protected override int HashNode() => 1;
	}
}
