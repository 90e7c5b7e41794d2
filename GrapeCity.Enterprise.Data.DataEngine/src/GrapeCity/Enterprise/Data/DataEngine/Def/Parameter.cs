/*
 * Pairs a parameter name with the expression that gives its value.
 */
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	internal sealed class Parameter
	{
		public readonly string Name;
		public readonly ExpressionInfo Value;

		public Parameter(string name, ExpressionInfo value)
		{
			Name = name;
			Value = value;
		}
	}
}
