/*
 * Helpers for tablix leaves. GetLeafsFn returns a function that collects the leaf nodes on its
 * first call and reuses that sequence afterwards. MakeIdFn numbers leaves by their order in that
 * sequence, reading it only as far as the requested member.
 */
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using System;
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
  internal static class TablixImpl
  {
    public static Func<IEnumerable<T>> GetLeafsFn<T>(
      Func<IEnumerable<T>> getRoots,
      Func<T, bool> isLeaf,
      Func<T, IEnumerable<T>> getChildren,
      bool leavesFirst = false)
    {
      IEnumerable<T> leafs = null;
      return () => leafs ?? (leafs =
        getRoots()
        .CollectLeafNodes(isLeaf, getChildren, leavesFirst)
        .Memoize());
    }

    public static IdFn<T> MakeIdFn<T>(Func<IEnumerable<T>> getLeafMembers) where T : class {
      var iterator = (IEnumerator<T>)null;
      var map = new Dictionary<T, int>(ObjectRefComparer<T>.Instance);
      var index = 0;
      // Example: with leaves a, b, c, asking for c first assigns a 0, b 1 and c 2, and returns 2;
      // a later request for a returns 0 from the map. Matching is by reference.
      return member => {
        if (iterator == null)
          iterator = getLeafMembers().GetEnumerator();
        int id;
        if (map.TryGetValue(member, out id))
          return id;
        while (iterator.MoveNext()) {
          var itm = iterator.Current;
          if (itm == member)
            return map[itm] = index++;
          map[itm] = index++;
        }
        // Reached when the member is not among the leaves.
        throw new InvalidOperationException("Bad code path");
      };
    }

    public delegate int IdFn<T>(T member);
    private sealed class ObjectRefComparer<T> : IEqualityComparer<T> where T : class {
      public static readonly IEqualityComparer<T> Instance = new ObjectRefComparer<T>();
      public bool Equals(T x, T y) {
        return ReferenceEquals(x, y);
      }

      public int GetHashCode(T obj) {
        return obj.GetHashCode();
      }
    }
  }
}
