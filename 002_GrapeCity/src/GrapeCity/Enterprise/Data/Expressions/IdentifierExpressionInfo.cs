using System;

namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// A name such as Recursive, Math or Fields!Amount.Value; names ignore case.
	/// </summary>
	public sealed class IdentifierExpressionInfo : ExpressionInfo
	{
		public IdentifierExpressionInfo(string expression, string name) : base(expression, ExpressionResultType.Unknown)
		{
			Name = name;
		}

		public string Name { get; }

		protected override string Print() => Name;

		protected override bool EqualsNode(ExpressionInfo other) => string.Equals(Name, ((IdentifierExpressionInfo)other).Name, StringComparison.OrdinalIgnoreCase);

		protected override int HashNode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
	}
}
