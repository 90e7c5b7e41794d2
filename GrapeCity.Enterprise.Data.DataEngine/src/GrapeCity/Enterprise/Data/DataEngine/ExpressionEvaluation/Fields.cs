/*
 * Exposes a record's values by name as Field objects, returning null for unknown names; a null
 * record acts as Record.Empty.
 */
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal sealed class Fields
	{
		private readonly Record _fields;

		public Field this[string name]
		{
			get
			{
				if (!_fields.TryGetValue(name, out Variant value))
				{
					return null;
				}
				return new Field(name, value.ToObject());
			}
		}

		public Fields(Record fields)
		{
			_fields = (fields ?? Record.Empty);
		}
	}
}
