/*
 * Pairs a field name with its value, both fixed at construction.
 */
namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal sealed class Field
	{
		public Field(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public object Value { get; }
	}
}
