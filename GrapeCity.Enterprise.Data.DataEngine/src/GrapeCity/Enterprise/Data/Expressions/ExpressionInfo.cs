namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// A node of a parsed expression. Text starting with "=" is a VB expression; any other text is a
	/// string constant. Two nodes are equal when their trees are, whatever their source text.
	/// </summary>
	public abstract class ExpressionInfo
	{
		public static readonly ExpressionInfo EmptyString = new ConstantExpressionInfo("", "", ExpressionResultType.String, false);

		private readonly string _expression;

		protected ExpressionInfo(string expression, ExpressionResultType resultType)
		{
			_expression = expression;
			ResultType = resultType;
		}

		/// <summary>
		/// The VB source of the node without the leading "="; a node built with empty text prints its tree.
		/// </summary>
		public string Expression => string.IsNullOrEmpty(_expression) ? Print() : _expression;

		public ExpressionResultType ResultType { get; }

		public virtual bool IsConstant => false;

		protected abstract string Print();

		protected abstract bool EqualsNode(ExpressionInfo other);

		protected abstract int HashNode();

		public static ExpressionInfo Parse(string text)
		{
			if (text == null)
			{
				return null;
			}
			if (!text.StartsWith("="))
			{
				return new ConstantExpressionInfo("", text, ExpressionResultType.String, false);
			}
			return new ExpressionParser(text.Substring(1)).ParseAll();
		}

		public static implicit operator ExpressionInfo(string text) => Parse(text);

		public static bool operator ==(ExpressionInfo left, ExpressionInfo right) => ReferenceEquals(left, right) || (left is object && left.Equals(right));

		public static bool operator !=(ExpressionInfo left, ExpressionInfo right) => !(left == right);

		public override bool Equals(object obj) => obj is ExpressionInfo other && other.GetType() == GetType() && EqualsNode(other);

		public override int GetHashCode() => HashNode();

		public override string ToString() => "=" + Expression;
	}

	public static class ExpressionInfoExtensions
	{
		public static bool IsNullOrEmpty(this ExpressionInfo expression) =>
			expression == null || (expression is ConstantExpressionInfo constant && constant.Value is string text && text.Length == 0);
	}
}
