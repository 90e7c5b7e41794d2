/*
 * Sequence helpers: AsIndexed pairs each item with its zero-based position, and Flatten walks a
 * tree depth-first through a caller-supplied children function.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.Expressions.Tools
{
	public struct Indexed<T>
	{
		public Indexed(T item, int index)
		{
			Item = item;
			Index = index;
		}

		public T Item { get; }

		public int Index { get; }
	}

	public static class EnumerableExtensions
	{
		public static IEnumerable<Indexed<T>> AsIndexed<T>(this IEnumerable<T> source) => source.Select((item, index) => new Indexed<T>(item, index));

		/// <summary>
		/// The root and all its descendants, parents before their children, read lazily.
		/// </summary>
		public static IEnumerable<T> Flatten<T>(T root, Func<T, IEnumerable<T>> children)
		{
			yield return root;
			foreach (T child in children(root))
			{
				// Each level adds one nested iterator, so a node at depth d passes through d+1
				// yields, and a very deep tree recurses just as deeply.
				foreach (T item in Flatten(child, children))
				{
					yield return item;
				}
			}
		}
	}
}
