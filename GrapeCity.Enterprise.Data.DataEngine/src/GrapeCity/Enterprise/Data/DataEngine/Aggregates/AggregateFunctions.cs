/*
 * Lists every AggregateFunction value and maps each one's enum member name to it, ignoring case,
 * so Lookup["sum"] finds Sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	public static class AggregateFunctions
	{
		public static readonly IEnumerable<AggregateFunction> All = (AggregateFunction[])Enum.GetValues(typeof(AggregateFunction));

		/// <summary>
		/// Function names ignore case, as VB does.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, AggregateFunction> Lookup = All.ToDictionary(Name, f => f, StringComparer.OrdinalIgnoreCase);

		public static string Name(AggregateFunction function) => function.ToString();
	}
}
