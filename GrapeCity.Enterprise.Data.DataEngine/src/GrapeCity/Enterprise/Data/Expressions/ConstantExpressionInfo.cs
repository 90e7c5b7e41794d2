/*
 * Holds a constant of the expression tree and prints it back in VB literal syntax.
 */
using System;
using System.Globalization;

namespace GrapeCity.Enterprise.Data.Expressions
{
	public sealed class ConstantExpressionInfo : ExpressionInfo
	{
		/// <summary>
		/// isLiteral tells a value written in the expression from one given as plain text.
		/// </summary>
		public ConstantExpressionInfo(string expression, object value, ExpressionResultType resultType, bool isLiteral)
			: base(expression, resultType)
		{
			Value = value;
			IsLiteral = isLiteral;
		}

		public object Value { get; }

		public bool IsLiteral { get; }

		public override bool IsConstant => true;

		protected override string Print()
		{
			// Strings are quoted with inner quotes doubled, so say "hi" prints as "say ""hi""";
			// dates print as #MM/dd/yyyy HH:mm:ss# in the invariant culture.
			switch (Value)
			{
				case null:
					return "Nothing";
				case string text:
					return "\"" + text.Replace("\"", "\"\"") + "\"";
				case bool flag:
					return flag ? "True" : "False";
				case DateTime date:
					return "#" + date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
			}
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// object.Equals compares the runtime type too, so an Integer 1 and a Long 1 are different
		/// constants.
		/// </summary>
		protected override bool EqualsNode(ExpressionInfo other) => Equals(Value, ((ConstantExpressionInfo)other).Value);

		protected override int HashNode() => Value == null ? 0 : Value.GetHashCode();
	}
}
