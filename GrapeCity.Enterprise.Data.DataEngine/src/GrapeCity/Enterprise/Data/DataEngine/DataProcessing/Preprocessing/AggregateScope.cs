/*
 * Models a tree of scopes used in preprocessing: regions, groups and cross scopes link to a
 * Parent, and a scope may also point to a Column scope and list nested Regions. Each scope
 * collects the aggregates requested inside it and gives each one a stable index, and MakeFields
 * turns them into field expressions in that same order. The extension methods find a scope by
 * walking up the Parent chain, counting the steps, and pass the match to a caller-supplied result
 * builder. GetAggregateFunction finds a data provider by the same kind of walk.
 */
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using GrapeCity.Enterprise.Data.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing
{
  internal sealed class AggregateScope : IAggregateDataProvider
  {
    public readonly Def.Region Region;
    public readonly string Name;
    public readonly int Index;
    public readonly AggregateScope Parent;
    /// <summary>
    /// The second chain searched by the name-based ResolveScope; only the cross-scope constructor
    /// sets it.
    /// </summary>
    public readonly AggregateScope Column;
    public readonly Def.Group Group;
    /// <summary>
    /// Searched at each level of the Parent chain by ResolveRegionScope.
    /// </summary>
    public readonly List<AggregateScope> Regions = new List<AggregateScope>();
    public readonly TablixPosition TablixPosition;
    public bool IsDetail { get { return Group.IsDetail(); } }
    public readonly bool SkipInResult;
    /// <summary>
    /// -1 unless a member index is passed to the cross or group constructor.
    /// </summary>
    public readonly int MemberIndex;

    private readonly List<AggregateInfo> _aggregates = new List<AggregateInfo>();
    private readonly Func<IAggregateDataProvider> _aggregateDataProvider;

    public readonly CrossScope CrossScope;

    /// <summary>
    /// Root-level
    /// </summary>
    public AggregateScope(Def.Region region, AggregateScope parent = null, int index = 0, Func<IAggregateDataProvider> adp = null)
    {
      if (region == null)
        throw new ArgumentNullException("region");
      Region = region;
      Name = region.Name;
      Parent = parent;
      Index = index;
      MemberIndex = -1;
      _aggregateDataProvider = adp;
    }

    /// <summary>
    /// Cross
    /// </summary>
    public AggregateScope(string name, AggregateScope parent = null, AggregateScope column=null, TablixPosition position = TablixPosition.None, int memberIndex = -1)
    {
      Name = name;
      Parent = parent;
      Column = column;
      TablixPosition = position;
      MemberIndex = memberIndex;
    }

    /// <summary>
    /// Takes the parent's data provider, so groups nested under a region share the region's
    /// provider; Column stays null for groups.
    /// </summary>
    public AggregateScope(Def.Group grp, AggregateScope parent = null, CrossScope crossScope=null, bool skipInResult = false, TablixPosition position = TablixPosition.None, int memberIndex=-1 )
      : this(grp != null ? grp.Name : string.Empty, parent,position:position, memberIndex:memberIndex)
    {
      Group = grp;
      if (parent != null)
        _aggregateDataProvider = parent._aggregateDataProvider;
      CrossScope = crossScope;
      SkipInResult = skipInResult;
    }

    /// <summary>
    /// Deduplicates by the aggregate's equality, so requesting A, B, A returns 0, 1, 0.
    /// </summary>
    public int InsertAggregate(AggregateInfo agg)
    {
      var index = _aggregates.IndexOf(agg);
      if (index >= 0) return index;
      index = _aggregates.Count;
      _aggregates.Add(agg);
      return index;
    }

    public IEnumerable<ExpressionInfo> MakeFields()
    {
      // Keeps the order of the indices InsertAggregate returned, so field i is aggregate i.
      return _aggregates.Select(a => (ExpressionInfo)a.ToString());
    }

    /// <summary>
    /// Uses the parent's provider, else this scope's own, so a nested data set reads its fields
    /// with its own provider; with neither, the nearest ancestor that has one. Returns NoAggregate
    /// when nothing yields one.
    /// </summary>
    public AggregateFunction GetAggregateFunction(string fieldName) {
      var agg = Parent == null ? _aggregateDataProvider?.Invoke() : null;
      // Example: scope C with parent B and grandparent A, where only A has a provider. At B both
      // checks fail, so the loop moves on and takes A's provider. If C had its own provider, it
      // would be used at B, before A is reached.
      for (var scope = Parent; scope != null; scope = scope.Parent) {
        if (scope._aggregateDataProvider != null)
          agg = scope._aggregateDataProvider();
        if (agg == null && _aggregateDataProvider != null)
          agg = _aggregateDataProvider();
        if (agg != null)
          break;
      }
      if (agg == null)
        return AggregateDataProviderExtension.NoAggregate;
      return agg.GetAggregateFunction(fieldName);
    }
  }

  internal static class AggregateScopeExt
  {
    public static TR ResolveScope<TR>(this AggregateScope current, string name, Func<AggregateScope, int, int, TR> makeResult) where TR: class
    {
      // Axis 0 is the current scope's own chain and axis 1 is the Column chain; the first non-null
      // result wins. A null Column causes no error, because the predicate overload's loop does not
      // run for null.
      return new[] { current, current.Column }
        .Select((from, axis) => from.ResolveScope(t => StringComparer.InvariantCultureIgnoreCase.Equals(t.Name, name), (scope, steps) => makeResult(scope, steps, axis)))
        .FirstOrDefault(t => t != null);
    }

    public static TR ResolveScope<TR>(this AggregateScope scope, Predicate<AggregateScope> predicate, Func<AggregateScope, int, TR> makeResult)
    {
      // steps counts Parent hops from the starting scope and is 0 when the scope itself matches.
      var steps = 0;
      while (scope != null)
      {
        if (predicate(scope))
          return makeResult(scope, steps);
        scope = scope.Parent;
        steps++;
      }
      return default(TR);
    }

    public static TR ResolveRegionScope<TR>(this AggregateScope scope, string name, Func<AggregateScope, int, int, TR> makeResult)
    {
      var steps = 0;
      while (scope != null)
      {
        // Names compare case-insensitively, and the region's position in that level's Regions list
        // is passed as the third argument.
        var r = scope.Regions.FindIndex(t => StringComparer.InvariantCultureIgnoreCase.Equals(t.Name, name));
        if (r >= 0)
          return makeResult(scope.Regions[r], steps, r);
        scope = scope.Parent;
        steps++;
      }
      return default(TR);
    }

    public static IEnumerable<AggregateScope> SelfAndAncestors(this AggregateScope scope)
    {
      while (scope != null)
      {
        yield return scope;
        scope = scope.Parent;
      }
    }
  }
}
