/*
 * Finds records of a named data set whose key, computed by a caller-supplied function, equals a
 * given Variant. LookupRecords scans the record set on every call and yields every match.
 * LookupRecord builds a dictionary per data set and index id on first use and answers later calls
 * from it. Both compare keys with VariantComparer, which lets equal integers of different widths
 * match.
 */
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using System;
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
  internal class LookupStore<TIndexKey> : ILookupStore<TIndexKey> {
    private readonly Func<string, IEnumerable<Record>> _getRecordSet;

    /// <summary>
    /// Keyed by data set name, then index id; each inner map holds the first record seen for each
    /// non-null key.
    /// </summary>
    private Dictionary<string, Dictionary<TIndexKey, IDictionary<Variant, Record>>> _indexes =
      new Dictionary<string, Dictionary<TIndexKey, IDictionary<Variant, Record>>>();

    private static VariantComparer VComparer = new VariantComparer();
    public LookupStore(Func<string, IEnumerable<Record>> getRecordSet) {
      _getRecordSet = getRecordSet;
    }

    public IEnumerable<Record> LookupRecords(string dataSetName, Func<Record, Variant> keyFn, Variant key) 
    {
      var records = _getRecordSet(dataSetName);

      if(records == null)
        yield break;
      foreach(var rec in records)
      {
        var evalResult = keyFn(rec);
        if (VComparer.Equals(evalResult, key))
          yield return rec;
      }
    }

    /// <summary>
    /// Returns null when there is no record set source, when the data set yields null, or when no
    /// record has the key.
    /// </summary>
    public Record LookupRecord(string dataSetName, TIndexKey indexId, Func<Record, Variant> keyFn, Variant key) {
      if (_getRecordSet == null)
        return null;

      var index = GetIndex(dataSetName, indexId, keyFn);
      Record rec;
      if (index != null && index.TryGetValue(key, out rec))
        return rec;
      return null;
    }

    private IDictionary<Variant, Record> GetIndex(string dataSetName, TIndexKey indexId, Func<Record, Variant> keyFn) {
      if (!_indexes.ContainsKey(dataSetName)) {
        _indexes.Add(dataSetName, new Dictionary<TIndexKey, IDictionary<Variant, Record>>());
      }
      var indexCache = _indexes[dataSetName];
      // The index is built once per id, so a keyFn passed on a later call with the same id is not
      // used. When the record set is null, nothing is cached and the next call tries again.
      if (!indexCache.ContainsKey(indexId)) {
        var records = _getRecordSet(dataSetName);
        if (records == null)
          return null;
        var map = new Dictionary<Variant, Record>(new VariantComparer());
        foreach (var rec in records) {
          var key = keyFn(rec);
          if (key.IsNull)
            continue;
          // With duplicate keys the first record wins, e.g. two records keyed 7 map 7 to the
          // earlier one.
          if (!map.ContainsKey(key))
            map.Add(key, rec);
        }
        indexCache.Add(indexId, map);
      }
      return indexCache[indexId];
    }

    private class VariantComparer : IEqualityComparer<Variant> {
      public bool Equals(Variant x, Variant y) {
        if(x.Type == y.Type)
          return x.Equals(y);

        if (CheckEquals(x, y))
          return true;
        if (CheckEquals(y, x))
          return true;
        return false;
      }

      /// <summary>
      /// Covers integer pairs only: Integer 5 equals Int64 5, and a negative Integer or Int64 never
      /// equals a UInt32, because only non-negative values are widened to ulong.
      /// </summary>
      private bool CheckEquals(Variant x, Variant y)
      {
        if(x.Type == VariantType.Integer && y.Type == VariantType.Int64)
          return (long)x == (long)y;
        if(x.Type == VariantType.Integer && y.Type == VariantType.UInt32)
          return (int)x >= 0 && (ulong)x == (ulong)y;
        return x.Type == VariantType.Int64 && y.Type == VariantType.UInt32 && (long)x >= 0 && (ulong)x == (ulong)y;
      }

      public int GetHashCode(Variant obj) {
        switch (obj.Type) {
          case VariantType.Integer:
          case VariantType.Int64:
          case VariantType.UInt32:
            // The three integer types hash through the same int cast, so values that Equals treats
            // as equal across types land in the same bucket.
            return (int) obj;
          case VariantType.Single:
          case VariantType.Double:
            var dbl = (double)obj;
            return dbl.GetHashCode();
          case VariantType.String:
            return obj.GetHashCode();
          default:
            return obj.GetHashCode();
        }
      }
    }
  }
}
