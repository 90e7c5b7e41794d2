using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.Expressions.Tools;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// Gives the items of a recursive group in hierarchy order, each with its level (0 for a root).
	/// </summary>
	internal delegate IEnumerable<KeyValuePair<int, T>> HierarchyFn<T>(IEnumerable<T> items, Func<T, DataTree<Aggregate>.Scope> getScope);

	internal static class HierarchyImpl
	{
		/// <summary>
		/// Null unless the group has a Parent. The result half reads the group value and the parent
		/// value as =GetAggregate(i) of the item's own scope; an item whose parent value matches no
		/// group value is a root, and children follow their parent in their own order.
		/// </summary>
		public static HierarchyFn<T> MakeFn<T>(Def.Group group)
		{
			if (group == null || group.Parent.IsNullOrEmpty())
			{
				return null;
			}
			Func<DataTree<Aggregate>.Scope, Variant> keyFn = ValueFn(group.GroupExpressions[0]);
			Func<DataTree<Aggregate>.Scope, Variant> parentFn = ValueFn(group.Parent);
			return (items, getScope) =>
			{
				var nodes = items.Select(item => (Item: item, Key: keyFn(getScope(item)), Parent: parentFn(getScope(item)))).ToArray();
				var keys = new HashSet<Variant>(nodes.Select(n => n.Key));
				// An item that is its own parent is a root, so that no item is its own descendant.
				bool hasParent((T Item, Variant Key, Variant Parent) n) => !n.Parent.IsNull && !n.Parent.Equals(n.Key) && keys.Contains(n.Parent);
				ILookup<Variant, T> children = nodes.Where(hasParent).ToLookup(n => n.Parent, n => n.Item);
				return nodes.Where(n => !hasParent(n)).SelectMany(n => PreOrder(n.Item, 0, children, item => keyFn(getScope(item))));
			};
		}

		private static IEnumerable<KeyValuePair<int, T>> PreOrder<T>(T item, int level, ILookup<Variant, T> children, Func<T, Variant> keyFn)
		{
			yield return new KeyValuePair<int, T>(level, item);
			foreach (T child in children[keyFn(item)])
			{
				foreach (var descendant in PreOrder(child, level + 1, children, keyFn))
				{
					yield return descendant;
				}
			}
		}

		private static Func<DataTree<Aggregate>.Scope, Variant> ValueFn(ExpressionInfo expression)
		{
			int index = Convert.ToInt32(((FunctionExpressionInfo)expression).Arguments[0].EvalConst(), CultureInfo.InvariantCulture);
			return scope => scope.Values[index].GetValue();
		}
	}
}
