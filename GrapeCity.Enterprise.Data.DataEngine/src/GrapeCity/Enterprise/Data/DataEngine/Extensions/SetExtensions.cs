/*
 * Intersects two lists that are each sorted ascending by an integer key, yielding each matching
 * key once. Intersect uses a merge-style walk when the sizes are close, and binary search of the
 * longer list when they differ by more than 100. IndexComparer orders items by that key for
 * BinarySearch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
	using GrapeCity.Enterprise.Data.DataEngine.Collections;

	internal static class SetExtensions
	{
		private class IndexComparer<T> : IComparer<T>
		{
			private readonly Func<T, int> _selector;

			public IndexComparer(Func<T, int> selector)
			{
				_selector = selector;
			}

			public int Compare(T x, T y)
			{
				int xIndex = _selector(x);
				int yIndex = _selector(y);
				if (xIndex < yIndex)
				{
					return -1;
				}
				if (xIndex > yIndex)
				{
					return 1;
				}
				return 0;
			}
		}

		public static IEnumerable<T> Intersect<T>(this IReadOnlyList<T> first, IReadOnlyList<T> second, Func<T, int> indexSelector)
		{
			if (first.Count == 0 || second.Count == 0)
			{
				return Enumerable.Empty<T>();
			}
			// For example, 5 items against 500 uses IntersectBinary: about 5 searches of a
			// shrinking range, instead of walking both lists.
			if (Math.Abs(first.Count - second.Count) > 100)
			{
				return first.IntersectBinary(second, indexSelector);
			}
			return first.IntersectLinear(second, indexSelector);
		}

		private static IEnumerable<T> IntersectLinear<T>(this IReadOnlyList<T> first, IReadOnlyList<T> second, Func<T, int> indexSelector)
		{
			int i1 = 0;
			int i2 = 0;
			int lastKey = 0;
			int count = 0;
			while (i1 < first.Count && i2 < second.Count)
			{
				T f1 = first[i1];
				T f2 = second[i2];
				int v1 = indexSelector(f1);
				int v2 = indexSelector(f2);
				if (v1 == v2)
				{
					// Equal keys that repeat are yielded only once; count is the number yielded so far,
					// so the first match is always emitted.
					if (count == 0 || v1 != lastKey)
					{
						count++;
						lastKey = v1;
						yield return f1;
					}
					i1++;
					i2++;
				}
				else if (v1 < v2)
				{
					i1++;
				}
				else
				{
					i2++;
				}
			}
		}

		private static IEnumerable<T> IntersectBinary<T>(this IReadOnlyList<T> first, IReadOnlyList<T> second, Func<T, int> indexSelector)
		{
			// Items are yielded from the shorter list, and each of them is searched for in the
			// longer one.
			if (first.Count > second.Count)
			{
				IReadOnlyList<T> longer = first;
				first = second;
				second = longer;
			}
			IndexComparer<T> comparer = new IndexComparer<T>(indexSelector);
			int start = 0;
			for (int i = 0; i < first.Count; i++)
			{
				T value = first[i];
				int index = second.BinarySearch(start, second.Count - start, value, comparer);
				if (index >= 0)
				{
					// Because both lists are sorted, any later key lies at or after the last
					// match, so the next search starts there.
					start = index;
					// A key that repeats in the shorter list is yielded once, by comparing it with
					// the previous item.
					if (i == 0 || indexSelector(first[i - 1]) != indexSelector(value))
					{
						yield return value;
					}
				}
			}
		}

		public static int BinarySearch<T>(this IReadOnlyList<T> array, int index, int length, T value, IComparer<T> comparer)
		{
			int low = index;
			int high = index + length - 1;
			while (low <= high)
			{
				// Halving the difference keeps the midpoint from overflowing when low and high are
				// large.
				int mid = low + (high - low >> 1);
				int cmp = comparer.Compare(array[mid], value);
				if (cmp == 0)
				{
					return mid;
				}
				if (cmp < 0)
				{
					low = mid + 1;
				}
				else
				{
					high = mid - 1;
				}
			}
			// When the value is not found, the result is the bitwise complement of its insertion
			// point and is always negative, e.g. ~3 = -4 when it belongs at position 3.
			return ~low;
		}
	}
}
