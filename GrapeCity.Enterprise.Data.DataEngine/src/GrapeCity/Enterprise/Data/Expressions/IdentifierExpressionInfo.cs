using System;
using System.Text.RegularExpressions;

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

		private static readonly Regex FieldPattern = new Regex(@"^Fields!(\w+)(\.Value)?$", RegexOptions.IgnoreCase);

		public string Name { get; }

		/// <summary>
		/// The field a Fields!Name.Value node reads, or null for any other name.
		/// </summary>
		public string FieldName
		{
			get
			{
				Match match = FieldPattern.Match(Name);
				return match.Success ? match.Groups[1].Value : null;
			}
		}

		protected override string Print() => Name;

		protected override bool EqualsNode(ExpressionInfo other) => string.Equals(Name, ((IdentifierExpressionInfo)other).Name, StringComparison.OrdinalIgnoreCase);

		protected override int HashNode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
	}
}
