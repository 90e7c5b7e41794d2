/*
 * Splits a report definition tree into two parallel trees: an aggregate tree that keeps the
 * original filters, sorts and expressions, and a result tree whose expressions are rewritten
 * through ExpressionRequester against a RegionScope. The scopes built along the way are shared
 * between both sides, and each aggregate content takes its fields from scope.MakeFields() after
 * its children are processed. Regions recurse through the Process overloads, and tablixes go to
 * TablixBuilder. Within a builder, CrossAggregate calls must be recorded before members are
 * processed, and column members before row members.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.DataEngine;
using GrapeCity.Enterprise.Data.DataEngine.Def;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;

namespace Fennetix.Data.DataEngine.Functions
{
    /// <summary>
    /// Each Process overload returns a Pair whose Aggregate and Result halves are built from the
    /// same input.
    /// </summary>
    internal static class RegionSplitter
    {
        /// <summary>
        /// A default Pair holds default values, so null inputs to the group, filter, sort and
        /// content overloads come back as a pair of nulls.
        /// </summary>
        public struct Pair<T>
        {
            public readonly T Aggregate, Result;

            public Pair(T aggregate, T result) => (Aggregate, Result) = (aggregate, result);
        }

        private static class PairFactory
        {
            public static Pair<T> New<T>(T aggregate, T result) => new Pair<T>(aggregate, result);

            /// <summary>
            /// Widens both halves to Region so that every branch of the region switch can return
            /// the same pair type.
            /// </summary>
            public static Pair<Region> Of<T>(T aggregate, T result)
                where T: Region => new Pair<Region>(aggregate, result);
        }

        /// <summary>
        /// Starts at the root with no parent scope and index 0; both halves come back as Report
        /// because the Report case rebuilds the root as a Report.
        /// </summary>
        public static Pair<Report> Process(Report report, RecordSetProvider rsp = null)
        {
            var pair = Process(null, report, 0, rsp);

            return new Pair<Report>((Report) pair.Aggregate, (Report) pair.Result);
        }

        /// <summary>
        /// Builds or reuses this region's scope, registers a child scope for each nested region,
        /// processes the content, then rebuilds the region by its concrete type.
        /// </summary>
        private static Pair<Region> Process(RegionScope parent, Region region, int index = 0, RecordSetProvider rsp = null)
        {
            if (region is Tablix t)
            {
                var builder = new TablixBuilder(t);

                return builder.Build(parent, index);
            }

            // A nested region reuses the scope its parent registered under the same name, so the
            // data provider attached there carries over; with duplicate names the first match is
            // taken.
            var scope = parent == null ? null : parent.Regions.FirstOrDefault(i => i.Name == region.Name);

            if (scope == null)
            {
                // The provider is wrapped in a lambda, so rsp.Data.AggregateDataProvider is read
                // only when the scope calls it; with no rsp or no Data the scope gets no provider.
                scope = new RegionScope(region, parent, index, rsp?.Data != null ? (Func<IAggregateDataProvider>) (() => rsp.Data.AggregateDataProvider) : null);
            }

            // Child scopes must be added before the content is processed, because the nested
            // Process calls look them up by name. Only DataSet children receive a provider,
            // fetched by their own name.
            scope.Regions.AddRange(
                region.Content.Regions.Select((r, i) => new RegionScope(r, scope, i,
                    rsp != null && r != null && r is DataSet ? (Func<IAggregateDataProvider>) (() => rsp.GetAggregateDataProvider(r.Name)) : null)));

            var regionFilters = region.Filters;
            // The region's own filters stay on the aggregate side only; every result region below
            // is built with null filters.
            var content = Process(scope, region.Content, rsp);

            switch (region)
            {
                case List list:
                    // The group, sort and group content are processed in a scope of their own, a
                    // child of the region scope.
                    var listScope = new RegionScope(list.Group, scope);
                    var sort = Process(listScope, list.Sort);
                    var group = Process(listScope, list.Group);
                    var groupContent = Process(listScope, list.GroupContent, rsp);

                    // The aggregate content fields are taken again from scope through
                    // MakeAggregateContent, after the group, sort and group content have been
                    // processed, rather than reusing the fields made during content processing.
                    var aggregateList = PairFactory.Of(
                        new List(region.Name, MakeAggregateContent(scope, content.Aggregate), regionFilters, group.Aggregate, sort.Aggregate, groupContent.Aggregate, list.HandleEmptyGroups),
                        new List(region.Name, content.Result, null, group.Result, sort.Result, groupContent.Result, list.HandleEmptyGroups)
                    );
                    return aggregateList;
                case DataSet dataSet:
                    // The result parameters are rewritten lazily, so RequestExpression runs only
                    // when the new DataSet enumerates the sequence; the aggregate DataSet keeps
                    // the original parameters.
                    var parameters = dataSet.Parameters.Select(
                        (p => new Parameter(p.Name, ExpressionRequester.RequestExpression(scope, p.Value)))
                    );
                    var aggregateDataSet = PairFactory.Of(
                        new DataSet(region.Name, regionFilters, content.Aggregate, dataSet.FieldNames, dataSet.Parameters),
                        new DataSet(region.Name, null, content.Result, dataSet.FieldNames, parameters)
                    );
                    return aggregateDataSet;
                case Report report:
                    var aggregateReport = PairFactory.Of(
                        new Report(region.Name, content.Aggregate), 
                        new Report(region.Name, content.Result)
                    );
                    return aggregateReport;
                case Subreport subreport:
                    // The embedded report is split from scratch as a separate root, with no parent
                    // scope and no record set provider.
                    var pair = Process(subreport.Report);
                    // The parameter values are evaluated in the scope of the Subreport region, so
                    // each one becomes a request on the enclosing data.
                    var parametersResult = subreport.Parameters.Select(p => new Parameter(p.Name, ExpressionRequester.RequestExpression(scope, p.Value)));
                    var aggregateSubreport = PairFactory.Of(
                        new Subreport(
                            name: region.Name,
                            report: pair.Aggregate,
                            parameters: subreport.Parameters,
                            subreportParameters: content.Aggregate.Fields),
                        new Subreport(
                            name: region.Name,
                            report: pair.Result,
                            parameters: parametersResult,
                            subreportParameters: content.Result.Fields)
                    );
                    return aggregateSubreport;
                // Any other region type is rebuilt as a SimpleRegion, which keeps only its name,
                // filters and content.
                default:
                    var simpleRegionAg = new SimpleRegion(region.Name, regionFilters, content.Aggregate);
                    var simpleRegionRe = new SimpleRegion(region.Name, null, content.Result);
                    var aggregateSimpleRegion = PairFactory.Of(simpleRegionAg, simpleRegionRe);
                    return aggregateSimpleRegion;
            }
        }

        /// <summary>
        /// A group's aggregate half keeps the original group expressions and filters that are
        /// simple aggregates, and never has a parent; its result half gets the rewritten filters
        /// and, for parent groups, rewritten expressions.
        /// </summary>
        private static Pair<Group> Process(RegionScope scope, Group group)
        {
            if (group == null)
                return new Pair<Group>();

            var filters = ProcessFilters(scope, group);

            var groupExprs = group.GroupExpressions;
            var parent = group.Parent;
            // A parent group must have exactly one group expression; for example, two group
            // expressions with a parent set throw InvalidDefinitionException. Without a parent,
            // the result group reuses the original expressions.
            if (!parent.IsNullOrEmpty())
            {
                if (groupExprs.Length != 1)
                    throw new InvalidDefinitionException("Parent is only allowed if the grouping has exactly one group expression.");
                groupExprs = new[] { ExpressionRequester.RequestExpression(scope, groupExprs[0]) };
                parent = ExpressionRequester.RequestExpression(scope, parent);
            }

            var aggregateGroup = new Group(
                group.Name,
                group.GroupExpressions,
                filters.Aggregate,
                null);

            var resultGroup = new Group(
                group.Name,
                groupExprs,
                filters.Result,
                parent);

            return PairFactory.New(aggregateGroup, resultGroup);
        }

        /// <summary>
        /// Checks the filters against the group-scope rules, then sends each filter to exactly one
        /// side.
        /// </summary>
        private static Pair<Filter[]> ProcessFilters(RegionScope scope, Group group)
        {
            if (group == null)
                return new Pair<Filter[]>();

            FilterRules.Validate(group.Filters, FilterRules.Scope.Group);
            var aggregateFilters = new List<Filter>();
            var resultFilters = new List<Filter>();

            // A simple-aggregate filter moves to the aggregate side unchanged. Any other filter
            // has its expression and each value rewritten for the result side.
            foreach (var filter in group.Filters)
                if (IsSimpleAggregateFilter(filter, scope))
                    aggregateFilters.Add(filter);
                else
                    resultFilters.Add(new Filter(ExpressionRequester.RequestExpression(scope, filter.Expression), filter.Op, 
                            Array.ConvertAll(filter.Values, i => ExpressionRequester.RequestExpression(scope, i))));
            return PairFactory.New(aggregateFilters.ToArray(), resultFilters.ToArray());
        }

        /// <summary>
        /// Both the expression and every value must be simple aggregates; a filter with an empty
        /// Values array is decided by its expression alone, because TrueForAll is true on an empty
        /// array.
        /// </summary>
        private static bool IsSimpleAggregateFilter(Filter f, RegionScope scope) =>
            ExpressionRequester.IsSimpleAggregate(f.Expression, true, scope) && Array.TrueForAll(f.Values, v => ExpressionRequester.IsSimpleAggregate(v, true, scope));

        /// <summary>
        /// Sorts are divided the same way as filters, but the simple-aggregate check here gets a
        /// null scope while the rewrite uses scope.
        /// </summary>
        private static Pair<Sort[]> Process(RegionScope scope, IEnumerable<Sort> sorts)
        {
            if (sorts == null)
                return new Pair<Sort[]>();

            var aggregateSorts = new List<Sort>();
            var resultSorts = new List<Sort>();

            foreach (var sort in sorts)
                if (ExpressionRequester.IsSimpleAggregate(sort.Expression, true, null))
                    aggregateSorts.Add(sort);
                else
                    resultSorts.Add(new Sort(ExpressionRequester.RequestExpression(scope, sort.Expression), sort.Direction));

            return PairFactory.New(aggregateSorts.ToArray(), resultSorts.ToArray());
        }

        /// <summary>
        /// Rewrites the content's fields for the result side, splits each nested region with its
        /// index, and pairs the aggregate halves with the result halves in the same order.
        /// </summary>
        private static Pair<Content> Process(RegionScope scope, Content content, RecordSetProvider rsp = null)
        {
            if (content == null)
                return new Pair<Content>();

            var fields = Array.ConvertAll(content.Fields, f => ExpressionRequester.RequestExpression(scope, f));
            // ToArray runs every nested Process call at this point, after the fields have been
            // rewritten.
            var p = content.Regions.Select((r, i) => Process(scope, r, i, rsp)).ToArray();
            var first = content.Regions.Select((r, i) => new { Pair = p[i] }).ToArray();

            // scope.MakeFields() is called only after the fields and all nested regions above have
            // been processed, so the aggregate fields are produced after every request this
            // content makes.
            return PairFactory.New(new Content(scope.MakeFields(), first.Select(x => x.Pair.Aggregate)),
                    new Content(fields, first.Select(x => x.Pair.Result)));
        }

        /// <summary>
        /// Keeps the nested regions of source but replaces its fields with the ones scope makes
        /// now.
        /// </summary>
        private static Content MakeAggregateContent(RegionScope scope, Content source) => new Content(scope.MakeFields(), source.Regions);
        /// <summary>
        /// Splits a single tablix. Its lists, dictionary and leaf counters fill up as Build runs
        /// and are not cleared, and Process creates a new builder for each tablix.
        /// </summary>
        private sealed class TablixBuilder
        {
            internal delegate int MemberIndexer(TablixMember member);
            private readonly Tablix source;
            private readonly MemberIndexer columnIndexProvider, rowIndexProvider;
            private readonly List<RegionScope> columnScopes = new List<RegionScope>();
            private readonly List<TablixRowEntry> bodyRows = new List<TablixRowEntry>();
            /// <summary>
            /// Keyed by group name, it maps each row or column group named in a CrossAggregate call
            /// to the member slot that holds the cross values.
            /// </summary>
            private readonly Dictionary<string, MemberSlot> crossMemberInfos = new Dictionary<string, MemberSlot>();

            public TablixBuilder(Tablix tablix)
            {
                source = tablix;
                columnIndexProvider = GetLeafIndexProvider();
                rowIndexProvider = GetLeafIndexProvider();
            }

            /// <summary>
            /// Each delegate has its own counter, so columns and rows are numbered apart. Leaves
            /// get 0, 1, 2 in call order, and non-leaves get -1 without moving the counter.
            /// </summary>
            static MemberIndexer GetLeafIndexProvider() {
                int index = 0;
                return member => member.IsLeaf() ? index++ : -1;
            }

            /// <summary>
            /// The order matters: cross members are recorded before any member reads
            /// crossMemberInfos, and columns are processed before rows, because body cells are
            /// built per row from the completed columnScopes.
            /// </summary>
            public Pair<Region> Build(RegionScope parent, int index)
            {
                var scope = new RegionScope(source, parent, index);
                var content = Process(scope, source.Content);
                var filters = source.Filters;
                var tablixSorts = Process(scope, source.Sorts);

                RecordCrossTablixMembers(source.Body);
                var columnHeaders = source.ColumnMembers.Select((m, i) => ProcessColumnMember(scope, m, i)).ToArray();
                var rowHeaders = source.RowMembers.Select((m, i) => ProcessRowMember(scope, m, i)).ToArray();

                // The aggregate tablix keeps every header, body row and cell, including the hidden
                // cross ones. The result tablix drops headers marked SkipInResult, hidden rows,
                // and cells whose Result is null.
                return PairFactory.Of(
                    new Tablix(
                        source.Name,
                        filters,
                        columnHeaders.Select(h => h.MakeAggregateMember()),
                        rowHeaders.Select(h => h.MakeAggregateMember()),
                        RegionSplitter.MakeAggregateContent(scope, content.Aggregate),
                        bodyRows.Select(r => new TablixRow(r.Cells.Select(c => c.Aggregate))),
                        tablixSorts.Aggregate),
                    new Tablix(
                        source.Name,
                        null,
                        columnHeaders.Where(ch => !ch.Scope.SkipInResult).Select(h => h.MakeResultMember()),
                        rowHeaders.Where(h => !h.Scope.SkipInResult).Select(h => h.MakeResultMember()),
                        content.Result,
                        bodyRows.Where(r => !r.SkipInResult)
                            .Select(
                                r => new TablixRow(
                                    r.Cells.Where(c => c.Result != null)
                                    .Select(c => c.Result)
                                )
                            ),
                        tablixSorts.Result)
                );
            }

            /// <summary>
            /// Walks an expression tree in pre-order: the node, then the left and right parts of a
            /// compound, then a function's arguments followed by its qualifier.
            /// </summary>
            private IEnumerable<ExpressionInfo> EnumerateExpressions(ExpressionInfo expression)
            {
                yield return expression;

                if (expression is CompoundExpressionInfo compound)
                {
                    foreach (var e in EnumerateExpressions(compound.InfoLeft))
                        yield return e;
                    foreach (var e in EnumerateExpressions(compound.InfoRight))
                        yield return e;
                }
                else if (expression is FunctionExpressionInfo function)
                {
                    foreach (var e in function.Arguments.SelectMany(EnumerateExpressions))
                        yield return e;
                    if (function.Qualifier != null)
                        foreach (var e in EnumerateExpressions(function.Qualifier))
                            yield return e;
                }
            }

            /// <summary>
            /// Finds every four-argument CrossAggregate call in any body cell, at any depth, and
            /// registers the column and row groups it names.
            /// </summary>
            private void RecordCrossTablixMembers(TablixRow[] rows)
            {
                foreach (var xAggregate in
                    from row in rows
                    from cell in row.Cells
                    from field in cell.Fields
                    from f in EnumerateExpressions(field)
                    where f is FunctionExpressionInfo && ((FunctionExpressionInfo) f).MethodName == "CrossAggregate"
                    let e = (FunctionExpressionInfo)f
                    where e.Arguments.Length == 4
                    select e)
                {
                    // Argument 2 names the column group and argument 3 the row group.
                    var columnGroupName = AggregateHelper.EvalScopeName(xAggregate.Arguments[2]);
                    var rowGroupName = AggregateHelper.EvalScopeName(xAggregate.Arguments[3]);

                    var rowMember = FindMember(source.RowMembers, rowGroupName);
                    var columnMember = FindMember(source.ColumnMembers, columnGroupName);

                    // A call is skipped when either group is not found, or when both are leaves,
                    // because two leaf members need no extra cross row or column.
                    if (rowMember == null || columnMember == null || rowMember.IsLeaf() && columnMember.IsLeaf())
                        continue;

                    // Only the first call registers a group name; later calls that name the same
                    // group reuse that slot.
                    if (!crossMemberInfos.ContainsKey(rowGroupName))
                        crossMemberInfos.Add(rowGroupName, MakeCrossInfo(rowMember));

                    if (!crossMemberInfos.ContainsKey(columnGroupName))
                        crossMemberInfos.Add(columnGroupName, MakeCrossInfo(columnMember));
                }
            }

            /// <summary>
            /// A leaf member serves as its own slot. A non-leaf gets a synthetic child with no
            /// group or sort and one empty-string header field, and Index equals its current child
            /// count, which is where it is appended: a group with 3 children gets Index 3.
            /// </summary>
            private static MemberSlot MakeCrossInfo(TablixMember member) =>
                member.IsLeaf()
                    ? new MemberSlot { Member = member }
                    : new MemberSlot
                    {
                        Member = new TablixMember(null, null, new Content(new ExpressionInfo[] { ExpressionInfo.EmptyString }, null), Enumerable.Empty<TablixMember>()),
                        Index = member.Members.Length
                    };

            /// <summary>
            /// Depth-first search that returns the first member whose group name matches, checking
            /// a member before its children, or null.
            /// </summary>
            private TablixMember FindMember(TablixMember[] members, string name) {
                foreach (var member in members)
                    if (member.Group?.Name == name)
                        return member;
                    else if (member.Members != null) {
                        var result = FindMember(member.Members, name);

                        if (result != null)
                            return result;
                    }

                return null;
            }

            /// <summary>
            /// Builds a column header and its children recursively. If the member's group has a
            /// cross slot with a synthetic member, a fake header is appended after the real
            /// children.
            /// </summary>
            private TablixMemberEntry ProcessColumnMember(RegionScope scope, TablixMember member, int index, bool fake = false)
            {
                var memberScope = new RegionScope(
                    member.Group,
                    scope,
                    GetCrossInfo(member), 
                    skipInResult: fake,
                    position: TablixPosition.ColumnHeader, 
                    leafIndex: index);

                var content = Process(memberScope, member.Header);
                var headers = member.Members.Select((m, i) => ProcessColumnMember(memberScope, m, i)).ToList();

                // When the slot holds the member itself, as for a leaf, no extra header is added.
                if (crossMemberInfos.TryGetValue(memberScope.Name, out var cross))
                    if (member != cross.Member)
                    {
                        var crossHeader = ProcessColumnMember(memberScope, cross.Member, -1, fake: true);
                        headers.Add(crossHeader);
                    }

                // The index is drawn after the children are processed, but only leaves take one.
                // The leaf scopes, fake ones included, therefore land in columnScopes left to
                // right, with a fake column after its group's children.
                if (columnIndexProvider(member) >= 0)
                {
                    columnScopes.Add(memberScope);
                }
                return new TablixMemberEntry(memberScope, member, content, headers.ToArray());
            }

            /// <summary>
            /// Returns null for members without a group name and for groups no CrossAggregate call
            /// named.
            /// </summary>
            private MemberSlot GetCrossInfo(TablixMember member) =>
                !string.IsNullOrEmpty(member.Group?.Name) && crossMemberInfos.TryGetValue(member.Group.Name, out var info)
                    ? info : null;

            /// <summary>
            /// Builds a row header and its children, adds the body row of each leaf, and appends a
            /// hidden cross row with its own header for a group with a synthetic cross member.
            /// </summary>
            private TablixMemberEntry ProcessRowMember(RegionScope scope, TablixMember member, int index)
            {
                var memberScope = new RegionScope(
                    member.Group, 
                    scope, 
                    GetCrossInfo(member), 
                    skipInResult: false, 
                    position: TablixPosition.RowHeader, 
                    leafIndex: index
                );
                var content = Process(memberScope, member.Header);
                var headers = member.Members.Select((m, i) => ProcessRowMember(memberScope, m, i)).ToArray();

                // Leaf rows are numbered in document order, which matches the order of source.Body
                // rows.
                var rowIndex = rowIndexProvider(member);

                // Process body cells but only for leaf members:
                if (rowIndex >= 0 && source.Body.Length != 0)
                {
                    var row = source.Body[rowIndex];
                    int columnCrossOffset = 0;

                    // Fake columns have no cell in source.Body, so the offset counts them to keep
                    // the source index aligned. For columns [A, B, X fake, C], i = 0, 1 and 3 read
                    // cells 0, 1 and 2. ToArray runs the lambda once, in order, which the mutable
                    // offset requires.
                    var cells = columnScopes.Select((cs, i) =>
                    {
                        if (cs.SkipInResult)
                        {
                            columnCrossOffset++;
                            return Pair(cs.Parent.CrossScope.Fields);
                        }
                        else
                            return Process(
                                new RegionScope(string.Empty, memberScope, cs, position: TablixPosition.Body), 
                                row.Cells[i - columnCrossOffset], 
                                null
                            );
                    }).ToArray();

                    bodyRows.Add(new TablixRowEntry(cells));
                }

                // The hidden row is added after the children's rows, and its header after their
                // headers, so rows and row headers stay in the same order on the aggregate side.
                if (memberScope.CrossScope != null && member != memberScope.CrossScope.Member)
                {
                    var crossHeader = ProcessCrossRowMember(memberScope, memberScope.CrossScope.Member);
                    var cells = columnScopes.Select((cs, i) =>
                        Pair(memberScope.CrossScope.Fields)
                    ).ToArray();
                    
                    // Each column gets the cross fields as an aggregate-only cell, and Hidden
                    // marks the row so Build leaves it out of the result tablix.
                    bodyRows.Add(TablixRowEntry.Hidden(cells)); 
                    headers = headers.Concat(new[] { crossHeader }).ToArray();
                }
                return new TablixMemberEntry(memberScope, member, content, headers);
            }

            /// <summary>
            /// The cross row header is marked skip-in-result and takes no row index, so it uses no
            /// source.Body row.
            /// </summary>
            private TablixMemberEntry ProcessCrossRowMember(RegionScope scope, TablixMember member)
            {
                var memberScope = new RegionScope(member.Group, scope, GetCrossInfo(member), true, TablixPosition.None, -1);
                var content = Process(memberScope, member.Header);

                return new TablixMemberEntry(memberScope, member, content, new TablixMemberEntry[0]);
            }

            /// <summary>
            /// Rows made by the public constructor appear in the result; only Hidden rows are
            /// aggregate-only.
            /// </summary>
            internal class TablixRowEntry
            {
                public readonly bool SkipInResult;
                public readonly Pair<Content>[] Cells;

                public TablixRowEntry(Pair<Content>[] cells) => Cells = cells;
                private TablixRowEntry(Pair<Content>[] cells, bool skipInResult)
                {
                    Cells = cells;
                    SkipInResult = skipInResult;
                }
                
                public static TablixRowEntry Hidden(Pair<Content>[] cells) => new TablixRowEntry(cells, true);
            }

            /// <summary>
            /// The Result half is null, which Build uses to leave such cells out of the result
            /// rows.
            /// </summary>
            private static Pair<Content> Pair(IEnumerable<ExpressionInfo> fields) => new Pair<Content>(new Content(fields, null), null);

            /// <summary>
            /// Holds a processed member. Its group and sorts are split only when the member has a
            /// group, otherwise both halves stay null in the rebuilt members.
            /// </summary>
            internal class TablixMemberEntry
            {
                public readonly RegionScope Scope;
                public readonly Pair<Content> Content;
                public readonly TablixMemberEntry[] Members;

                readonly Pair<Group> groups;
                readonly Pair<Sort[]> sorts;


                public TablixMemberEntry(RegionScope scope, TablixMember def, Pair<Content> content, TablixMemberEntry[] members)
                {
                    Scope = scope;
                    Content = content;
                    Members = members;
                    if (def.Group != null)
                    {
                        groups = RegionSplitter.Process(scope, def.Group);
                        sorts = Process(scope, def.Sort);
                    }
                }

                /// <summary>
                /// The aggregate member keeps all child entries, including fake and cross ones, and
                /// takes its header fields from its scope again.
                /// </summary>
                public TablixMember MakeAggregateMember()
                {
                    var content = RegionSplitter.MakeAggregateContent(Scope, Content.Aggregate);

                    return new TablixMember(groups.Aggregate, sorts.Aggregate, content, Members.Select(m => m.MakeAggregateMember()));
                }

                /// <summary>
                /// The result member drops any child whose scope is marked SkipInResult,
                /// recursively.
                /// </summary>
                public TablixMember MakeResultMember()
                {
                    return new TablixMember(groups.Result, sorts.Result, Content.Result, Members.Where(h => !h.Scope.SkipInResult).Select(m => m.MakeResultMember()));
                }
            }
        }
    }
}
