/*
 * A minimal read-only list: a count, indexed reads and enumeration.
 */
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.Collections
{
	public interface IReadOnlyList<T> : IEnumerable<T>
	{
		int Count { get; }

		T this[int index] { get; }
	}
}
