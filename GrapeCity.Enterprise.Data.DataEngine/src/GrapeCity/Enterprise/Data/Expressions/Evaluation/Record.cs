using System;
using System.Linq;

namespace GrapeCity.Enterprise.Data.Expressions.Evaluation
{
	/// <summary>
	/// One row of a data set: field values by name (ignoring case) or by ordinal, and the row's index.
	/// </summary>
	public sealed class Record
	{
		public static readonly Record Empty = new Record(-1, new string[0]);

		private readonly string[] _names;
		private readonly Variant[] _values;

		public Record(int index, string[] names, params object[] values)
		{
			Index = index;
			_names = names;
			_values = values.Select(Variant.FromObject).ToArray();
		}

		/// <summary>
		/// The same values under a new row index.
		/// </summary>
		public Record(int index, Record source)
		{
			Index = index;
			_names = source._names;
			_values = source._values;
		}

		public int Index { get; }

		public int Count => _values.Length;

		public Variant this[int ordinal] => _values[ordinal];

		public bool TryGetValue(string name, out Variant value)
		{
			int ordinal = Array.FindIndex(_names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			value = ordinal < 0 ? Variant.Null : _values[ordinal];
			return ordinal >= 0;
		}
	}
}
