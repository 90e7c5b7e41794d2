/*
 * Builds and applies sort functions. MakeFn turns a single key into a direct OrderBy or
 * OrderByDescending. For several keys or group content, it evaluates all keys into a Variant array
 * per item and orders the items with Comparer. Apply runs such a function over the records of an
 * execution context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing {
  internal static class SortingImpl {
    public static ExecutionContext Apply(ExecutionContext data, SortFn<ExecutionContext> sort) {
      if (sort == null)
        return data;
      // Each record is wrapped in its own one-record context so the sort function can evaluate it,
      // and is unwrapped again after sorting.
      var recordSet = sort(data.Data.Records.Select(rec => data.MakeContext(new RecordSet(new[] { rec })))).Select(m => m.Data.Records.First());
      // Each record is rebuilt with its position i in the sorted order.
      return data.MakeContext(new RecordSet(recordSet.Select(((r, i) => new Record(i, r))).Memoize()));
    }

    public static SortFn<ExecutionContext> MakeFn(IList<Def.Sort> sort, Def.Content groupContent = null, Def.DataSet dataSet = null) {
      // no sort
      if (sort == null || sort.Count == 0)
        return NoSort;
      // simple sort
      if(groupContent == null)
        groupContent = Def.Content.Empty;
      // A single key with no group content skips the array comparer and compiles its expression
      // directly.
      if (sort.Count == 1 && groupContent.IsEmpty)
        return MakeFn(sort[0], dataSet);

      // multiple sorts
      var fields = sort.Select(s => s.Expression).ToArray();
      return MakeFn(sort, Filters.MakeFieldsFn(fields, groupContent, dataSet));
    }

    public static SortFn<T> MakeFn<T>(IList<Def.Sort> sort, Filters.EvalFn<T> eval) {
      if (sort == null || sort.Count == 0)
        return NoSort;
      return members => {
        var comparer = new Comparer(i => sort[i].Direction);
        return members.OrderBy(t => eval(t), comparer);
      };
    }

    private static SortFn<ExecutionContext> MakeFn(Def.Sort sort, Def.DataSet dataSet = null) {
      var compileContext = EvalEx.MakeCompileContext(dataSet);
      var fn = ExpressionEvaluation.Eval.Compile(sort.Expression, compileContext);
      return MakeFn<ExecutionContext>(sort, ctx => fn(ctx));
    }

    private static SortFn<T> MakeFn<T>(Def.Sort sort, Func<T, Variant> eval) {
      switch (sort.Direction) {
        case Def.SortDirection.Ascending:
          return (members => members.OrderBy(eval, Variant.Comparer));
        case Def.SortDirection.Descending:
          return (members => members.OrderByDescending(eval, Variant.Comparer));
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private static IEnumerable<T> NoSort<T>(IEnumerable<T> members) {
      return members;
    }

    public sealed class Comparer : IComparer<Variant[]> {
      private readonly Func<int, Def.SortDirection> _getDirection;

      public Comparer(Func<int, Def.SortDirection> getDirection) {
        _getDirection = getDirection;
      }

      /// <summary>
      /// Compares key by key and stops at the first difference, negating it for a descending key.
      /// Example: x = {1, b} and y = {1, a} with Ascending, Descending: position 0 ties, position 1
      /// is positive and is negated, so x sorts first. y must have at least as many elements as x.
      /// </summary>
      public int Compare(Variant[] x, Variant[] y) {
        for (var i = 0; i < x.Length; i++) {
          var cmp = x[i].CompareTo(y[i]);
          if (cmp != 0) {
            if (_getDirection(i) == Def.SortDirection.Descending)
              return -1 * cmp;
            return cmp;
          }
        }
        return 0;
      }
    }
  }
}
