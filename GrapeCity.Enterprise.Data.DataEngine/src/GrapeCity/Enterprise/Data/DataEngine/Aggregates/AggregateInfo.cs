using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	/// <summary>
	/// One aggregate call: its function, value arguments, scope and recursion. Equal calls share one
	/// aggregate slot, and ToString gives text that parses back to the same call.
	/// </summary>
	public sealed class AggregateInfo : IEquatable<AggregateInfo>
	{
		// The scope Nothing, which means the nearest data set; "" is the name of unnamed scopes.
		internal const string NothingScope = "\0Nothing";

		private readonly string _scopeName;

		public AggregateInfo(AggregateFunction func, ExpressionInfo[] arguments, string scopeName, bool recursive, bool isNested)
		{
			Func = func;
			Arguments = arguments ?? new ExpressionInfo[0];
			_scopeName = scopeName;
			IsRecursive = recursive;
			IsNested = isNested;
		}

		public static AggregateInfo First(ExpressionInfo expression) => new AggregateInfo(AggregateFunction.First, new[] { expression }, null, false, false);

		public static AggregateInfo Last(ExpressionInfo expression) => new AggregateInfo(AggregateFunction.Last, new[] { expression }, null, false, false);

		public AggregateFunction Func { get; }

		public ExpressionInfo[] Arguments { get; }

		public string ScopeName => IsNothingScope ? null : _scopeName;

		public bool IsScopeSpecified => _scopeName != null;

		public bool IsNothingScope => _scopeName == NothingScope;

		public bool IsRecursive { get; }

		/// <summary>
		/// The value argument itself holds an aggregate call.
		/// </summary>
		public bool IsNested { get; }

		public override string ToString()
		{
			var parts = new List<string>(Arguments.Select(a => a.Expression));
			if (IsNothingScope)
			{
				parts.Add("Nothing");
			}
			else if (_scopeName != null)
			{
				parts.Add("\"" + _scopeName.Replace("\"", "\"\"") + "\"");
			}
			if (IsRecursive)
			{
				parts.Add("Recursive");
			}
			return "=" + AggregateFunctions.Name(Func) + "(" + string.Join(", ", parts) + ")";
		}

		public bool Equals(AggregateInfo other) =>
			other != null && Func == other.Func && string.Equals(_scopeName, other._scopeName, StringComparison.OrdinalIgnoreCase)
			&& IsRecursive == other.IsRecursive && IsNested == other.IsNested && Arguments.SequenceEqual(other.Arguments);

		public override bool Equals(object obj) => Equals(obj as AggregateInfo);

		public override int GetHashCode() => Arguments.Aggregate((int)Func, (h, a) => h * 31 + a.GetHashCode());
	}
}
