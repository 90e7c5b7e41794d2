/*
 * Rewrites a report definition tree into two parallel trees: an aggregate tree for the first pass
 * and a result tree whose expressions are passed through ExpressionProcessor.RequestExpression
 * against an AggregateScope. ProcessRegion recurses through content, creating or reusing a scope
 * for each region and handing tablixes to TablixImpl. Groups, filters and sorts are split, so
 * parts without aggregates stay in the aggregate tree unchanged and the rest are rewritten for the
 * result tree. Region filters go to the aggregate tree only, and aggregate contents take their
 * fields from the scope once the requests have been made.
 */
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing
{
    // Helpers to rewrite incoming definition object tree into valid data engine
    // input - this involves splitting up subsets of trees or converting definitions
    // into more complex structures.
    internal static partial class Preprocessor
    {
        // Rewrite a definition into valid data engine input. This needs to split data
        // regions into two parts, one which contains only regions that can be
        // aggregated in a single datasource pass (which means no joins and returns
        // only data in a fixed layout) and another result which builds on the
        // aggregated content using multiple recordsets for aggregates that span
        // multiple data sources
        // Returns a Report with a subset of all the contained definitions for
        // aggregate pass 1 and recordset pass
        public static Pair<Def.Report> Process(Def.Report report, RecordSetProvider rsp = null)
        {
            // The report is the root region, so it gets index 0 and no parent scope; both halves
            // are cast back because the Report case builds Def.Report objects.
            Pair<Def.Region> result = ProcessRegion(parent: null, report, 0, rsp);
            return new Pair<Def.Report>((Def.Report)result.Aggregate, (Def.Report)result.Result);
        }

        private static Pair<Def.Region> ProcessRegion(AggregateScope parent, Def.Region region, int index = 0, RecordSetProvider rsp = null)
        {
            // tablix regions are special and need to be handled somewhat differently: an inverse tree from
            // rows to columns needs to be build
            if (region is Def.Tablix tablix) {
                var tablixPreprocessor = new TablixImpl(tablix);
                return tablixPreprocessor.Build(parent, index);
            }
            // Reuses the scope that RegisterRegions created for this region under its parent,
            // matched by name, so the registered scope and the processed one are the same object;
            // with duplicate names the first match wins.
            AggregateScope scope = null;
            if (parent != null)
            {
                scope = parent.Regions.FirstOrDefault(t => t.Name == region.Name);
            }
            if (scope == null)
            {
                // When rsp carries data, the scope gets a lambda, so
                // rsp.Data.AggregateDataProvider is read only when that lambda is invoked.
                scope = new AggregateScope(region, parent, index,
                    adp: rsp?.Data != null ? (() => rsp.Data.AggregateDataProvider) : null);
            }
            // Child scopes must exist before ProcessContent runs, because the nested ProcessRegion
            // calls look them up by name.
            RegisterRegions(scope, region.Content, rsp);
            // Filters stay only in the aggregate-pass region; every result region below is built
            // with null filters.
            var aggrFilters = region.Filters;
            var contentPair = ProcessContent(scope, region.Content, rsp);
            switch (region)
            {
                case Def.List list:
                    // The list's group gets its own child scope, with no cross scope and no tablix
                    // position, which is used for its group content, sort and group.
                    AggregateScope scopeReset = new AggregateScope(list.Group, scope, null, false, TablixPosition.None, -1);
                    RegisterRegions(scopeReset, list.GroupContent ?? Def.Content.Empty, rsp);
                    var sort = ProcessSort(scopeReset, list.Sort);
                    var grp = ProcessGroup(scopeReset, list.Group);
                    var groupContent = ProcessContent(scopeReset, list.GroupContent, rsp);
                    // The list's own fields are recomputed from the scope after the group content
                    // has been processed.
                    Def.Content completeContent = CompleteContent(scope, contentPair.Aggregate);
                    return Pair.Of(
                        new Def.List(region.Name, completeContent, aggrFilters,
                            grp.Aggregate, sort.Aggregate, groupContent.Aggregate, list.HandleEmptyGroups),
                        new Def.List(region.Name, contentPair.Result, filters: null,
                            grp.Result, sort.Result, groupContent.Result, list.HandleEmptyGroups)
                    );
                case Def.DataSet dataSet:
                    // Result parameters are rewritten through the region scope, while the
                    // aggregate dataset keeps the original parameters.
                    IEnumerable<Def.Parameter> parameters = dataSet.Parameters.Select(parameter =>
                        new Def.Parameter(parameter.Name, ExpressionProcessor.RequestExpression(scope, parameter.Value)));

                    return Pair.Of(
                        new Def.DataSet(region.Name, aggrFilters, contentPair.Aggregate, dataSet.FieldNames, dataSet.Parameters),
                        new Def.DataSet(region.Name, filters: null, contentPair.Result, dataSet.FieldNames, parameters)
                    );
                case Def.Report _:
                    return Pair.Of(
                        new Def.Report(region.Name, contentPair.Aggregate),
                        new Def.Report(region.Name, contentPair.Result)
                    );
                case Def.Subreport subreport:
                    // The inner report is processed as an independent report: its root scope has
                    // no parent and no record set provider is passed.
                    var subReportPair = Process(subreport.Report);
                    IEnumerable<Def.Parameter> subreportParameters = subreport.Parameters.Select(parameter =>
                        new Def.Parameter(parameter.Name, ExpressionProcessor.RequestExpression(scope, parameter.Value)));

                    return Pair.Of(
                        new Def.Subreport(region.Name, subReportPair.Aggregate, subreport.Parameters, contentPair.Aggregate.Fields),
                        new Def.Subreport(region.Name, subReportPair.Result, subreportParameters, contentPair.Result.Fields)
                    );
                default:
                    return Pair.Of(
                        new Def.SimpleRegion(region.Name, aggrFilters, contentPair.Aggregate),
                        new Def.SimpleRegion(region.Name, filters: null, contentPair.Result)
                    );
            }
        }
        /// <summary>
        /// Adds one child scope per content region, in order and with its index. Only dataset
        /// regions get a provider lambda, which asks rsp for the provider named after the region
        /// when invoked.
        /// </summary>
        private static void RegisterRegions(AggregateScope scope, Def.Content content, RecordSetProvider rsp)
        {
            scope.Regions.AddRange(content.Regions.Select((r, i) => new AggregateScope(r, scope, i, rsp != null && r != null && r is Def.DataSet ? () =>
                    rsp.GetAggregateDataProvider(r.Name) : null)));
        }

        /// <summary>
        /// A null group yields a default pair with null parts. A parent is allowed only with
        /// exactly one group expression, so a group with two expressions and a parent throws
        /// InvalidDefinitionException. The aggregate group keeps the original expressions and never
        /// a parent, and the result group holds the requested expression and parent.
        /// </summary>
        private static Pair<Def.Group> ProcessGroup(AggregateScope scope, Def.Group grp)
        {
            if (grp == null)
            {
                return default(Pair<Def.Group>);
            }
            var filters = ProcessGroupFilter(scope, grp);
            var expressions = grp.GroupExpressions;
            var parent = grp.Parent;
            if (!parent.IsNullOrEmpty())
            {
                if (expressions.Length != 1)
                {
                    throw new InvalidDefinitionException("Parent is only allowed if the grouping has exactly one group expression.");
                }
                expressions = new[] { ExpressionProcessor.RequestExpression(scope, expressions[0]) };
                parent = ExpressionProcessor.RequestExpression(scope, parent);
            }
            var aggregateGrp = new Def.Group(grp.Name, grp.GroupExpressions, filters.Aggregate, parent: null);
            var resultGrp = new Def.Group(grp.Name, expressions, filters.Result, parent);
            return Pair.New(aggregateGrp, resultGrp);
        }

        /// <summary>
        /// Validates against the group filter rules. Filters with no aggregates in the expression
        /// or in any value go to the aggregate pass unchanged; the others are rewritten for the
        /// result pass.
        /// </summary>
        private static Pair<Def.Filter[]> ProcessGroupFilter(AggregateScope scope, Def.Group grp)
        {
            if (grp == null)
            {
                return default(Pair<Def.Filter[]>);
            }
            Filters.Validate(grp.Filters, Filters.Scope.Group);
            var aggregateFilters = new List<Def.Filter>();
            var resultFilters = new List<Def.Filter>();
            foreach (var filter in grp.Filters)
            {
                if (IsSimpleFilter(filter, scope))
                {
                    aggregateFilters.Add(filter);
                }
                else
                {
                    resultFilters.Add(new Def.Filter(
                        ExpressionProcessor.RequestExpression(scope, filter.Expression),
                        filter.Op,
                        filter.Values.Select(v => ExpressionProcessor.RequestExpression(scope, v)).ToArray()));
                }
            }
            return Pair.New(aggregateFilters.ToArray(), resultFilters.ToArray());
        }

        private static bool IsSimpleFilter(Def.Filter filter, AggregateScope scope)
        {
            return !ExpressionProcessor.ContainsAggregates(filter.Expression, true, scope) && filter.Values.All(e => !ExpressionProcessor.ContainsAggregates(e, true, scope));
        }

        /// <summary>
        /// A null sort yields a default pair. The aggregate check here passes a null scope, unlike
        /// the filter check, and sorts without aggregates go to the aggregate pass unchanged.
        /// </summary>
        private static Pair<Def.Sort[]> ProcessSort(AggregateScope scope, IEnumerable<Def.Sort> sort)
        {
            if (sort == null)
            {
                return default(Pair<Def.Sort[]>);
            }
            var aggregateSorts = new List<Def.Sort>();
            var resultSorts = new List<Def.Sort>();
            foreach (var s in sort)
            {
                // sorts that refer to aggregates need to be processed (after calculating these)
                // otherwise sort is a plain index one
                if (ExpressionProcessor.ContainsAggregates(s.Expression, true, null))
                {
                    resultSorts.Add(new Def.Sort(ExpressionProcessor.RequestExpression(scope, s.Expression), s.Direction));
                }
                else
                {
                    aggregateSorts.Add(s);
                }
            }
            return Pair.New(aggregateSorts.ToArray(), resultSorts.ToArray());
        }

        /// <summary>
        /// Null content yields a default pair with null parts. Field requests run before the child
        /// regions and before scope.MakeFields, and the result content holds the requested
        /// expressions themselves.
        /// </summary>
        private static Pair<Def.Content> ProcessContent(AggregateScope scope, Def.Content content, RecordSetProvider rsp = null)
        {
            if (content == null)
            {
                return default(Pair<Def.Content>);
            }
            var fields = content.Fields.Select(f => ExpressionProcessor.RequestExpression(scope, f)).ToArray();
            var regions = content.Regions.Select((r, i) => ProcessRegion(scope, r, i, rsp)).ToArray();
            return Pair.New(
                new Def.Content(scope.MakeFields(), regions.Select(r => r.Aggregate)),
                new Def.Content(fields, regions.Select(r => r.Result)));
        }

        /// <summary>
        /// Keeps the regions but recomputes the fields from the scope, for callers that build the
        /// aggregate content after more requests may have reached that scope.
        /// </summary>
        private static Def.Content CompleteContent(AggregateScope scope, Def.Content content)
        {
            return new Def.Content(scope.MakeFields(), content.Regions);
        }

        /// <summary>
        /// Holds the aggregate and the result form of one definition; a default value has both
        /// parts null.
        /// </summary>
        public struct Pair<T>
        {
            public readonly T Aggregate;
            public readonly T Result;
            public Pair(T aggregate, T result)
            {
                this.Aggregate = aggregate;
                this.Result = result;
            }
        }

        private static class Pair
        {
            public static Pair<T> New<T>(T aggregate, T result)
            {
                return new Pair<T>(aggregate, result);
            }

            /// <summary>
            /// Lets a pair of one region subtype be returned as a region pair, as the cases of
            /// ProcessRegion's switch require.
            /// </summary>
            public static Pair<Def.Region> Of<T>(T aggregate, T result) where T : Def.Region
            {
                return new Pair<Def.Region>(aggregate, result);
            }
        }
    }
}
