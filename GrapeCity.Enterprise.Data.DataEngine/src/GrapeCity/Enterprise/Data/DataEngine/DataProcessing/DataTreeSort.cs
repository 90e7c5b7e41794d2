/*
 * Sorts arrays of data-tree scopes or tablix members by a list of sort keys. Each key either reads
 * the scope's aggregate value at FieldIndex or runs a compiled expression through SortContext.
 * Apply builds one Variant array per item and orders the items with SortingImpl.Comparer, which
 * applies each key's direction.
 */
using System;
using System.Globalization;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing {
  internal struct DataTreeSort {
    public readonly string SortExpressionScope;
    public readonly int FieldIndex;
    public readonly Def.SortDirection Direction;
    public readonly EvalFn EvalFn;

    public DataTreeSort(string sortExpressionScope, int fieldIndex, Def.SortDirection direction) {
      SortExpressionScope = sortExpressionScope;
      FieldIndex = fieldIndex;
      Direction = direction;
      EvalFn = null;
    }

    /// <summary>
    /// FieldIndex -1 marks an expression key, which is the test Apply uses to choose EvalFn over a
    /// direct read.
    /// </summary>
    public DataTreeSort(string sortExpressionScope, EvalFn resultExpr, Def.SortDirection direction) {
      SortExpressionScope = sortExpressionScope;
      FieldIndex = -1;
      Direction = direction;
      EvalFn = resultExpr;
    }

    /// <summary>
    /// Returns the same array when there are no keys, otherwise a new array; OrderBy is stable, so
    /// items with equal keys keep their input order.
    /// </summary>
    public static T[] Apply<T>(T[] items, DataTreeSort[] sort, Func<T, DataTree<Aggregate>.Scope> getItem) {
      if (sort == null || sort.Length == 0)
        return items;
      var comparer = new SortingImpl.Comparer(i => sort[i].Direction);
      return items
        .OrderBy(g => sort.Select(t => {
          var scope = getItem(g);
          if (t.FieldIndex < 0)
            return t.EvalFn(new Eval.Context(Record.Empty, new SortContext(scope.Values), null, 0));
          return scope.Values[t.FieldIndex].GetValue();
        }).ToArray(), comparer)
        .ToArray();
    }

    public static DataTree<Aggregate>.Scope[] Apply(DataTree<Aggregate>.Scope[] groups, DataTreeSort[] sort) {
      return Apply(groups, sort, g => g);
    }

    public static DataTree<Aggregate>.TablixMember[] Apply(DataTree<Aggregate>.TablixMember[] members, DataTreeSort[] sort) {
      return Apply(members, sort, m => m.Header);
    }

    private class SortContext : IExpressionContext {
      private readonly Aggregate[] _itemValues;

      public SortContext(Aggregate[] itemValues) {
        _itemValues = itemValues;
      }

      public object GetValue(string name) {
        return null;
      }

      /// <summary>
      /// Only a one-argument GetValue call is answered, and its argument must be a boxed int index,
      /// e.g. GetValue(2) returns the third aggregate's value; any other call yields null.
      /// </summary>
      public object Invoke(string name, object[] args) {
        if (name != "GetValue" || args.Length != 1)
          return null;
        return _itemValues[(int)args[0]].GetValue();
      }

      public CultureInfo Culture { get; }
    }
  }
}
