using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Collections;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
	internal static class SequenceExtensions
	{
		/// <summary>
		/// Pairs items by position and stops at the end of the shorter sequence.
		/// </summary>
		public static IEnumerable<TResult> ZipEx<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> selector) =>
			first.ZipEx(second, (i, a, b) => selector(a, b));

		public static IEnumerable<TResult> ZipEx<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<int, TFirst, TSecond, TResult> selector)
		{
			using (IEnumerator<TFirst> a = first.GetEnumerator())
			using (IEnumerator<TSecond> b = second.GetEnumerator())
			{
				for (int i = 0; a.MoveNext() && b.MoveNext(); i++)
				{
					yield return selector(i, a.Current, b.Current);
				}
			}
		}

		/// <summary>
		/// The start, then next of it, and so on until null.
		/// </summary>
		public static IEnumerable<T> Recursive<T>(this T start, Func<T, T> next) where T : class
		{
			for (T item = start; item != null; item = next(item))
			{
				yield return item;
			}
		}

		/// <summary>
		/// A list over the items; a list or an array is wrapped, not copied.
		/// </summary>
		public static Collections.IReadOnlyList<T> ToReadOnlyList<T>(this IEnumerable<T> items) => new ListWrapper<T>(items as IList<T> ?? items.ToArray());

		/// <summary>
		/// The leaves below the roots, depth first and left to right, read lazily. Only leaves are
		/// yielded, so their order is the same whether each is taken as it is reached or after its
		/// siblings (leavesFirst).
		/// </summary>
		public static IEnumerable<T> CollectLeafNodes<T>(this IEnumerable<T> roots, Func<T, bool> isLeaf, Func<T, IEnumerable<T>> getChildren, bool leavesFirst = false)
		{
			foreach (T node in roots)
			{
				if (isLeaf(node))
				{
					yield return node;
					continue;
				}
				foreach (T leaf in getChildren(node).CollectLeafNodes(isLeaf, getChildren, leavesFirst))
				{
					yield return leaf;
				}
			}
		}

		private sealed class ListWrapper<T> : Collections.IReadOnlyList<T>
		{
			private readonly IList<T> _items;

			public ListWrapper(IList<T> items)
			{
				_items = items;
			}

			public int Count => _items.Count;

			public T this[int index] => _items[index];

			public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

			IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		}
	}
}
