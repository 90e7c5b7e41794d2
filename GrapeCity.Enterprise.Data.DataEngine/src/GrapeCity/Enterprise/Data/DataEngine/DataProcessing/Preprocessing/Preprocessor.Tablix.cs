/*
 * Splits a tablix definition into an aggregate-pass tablix and a result tablix. Column members are
 * walked before row members, so each leaf row can pair its body cells with the leaf column scopes
 * gathered so far. Before either walk, CrossAggregate calls found in body cells register a cross
 * scope per group name. A non-leaf member named this way gets an extra empty child, and the
 * columns and rows added for it stay in the aggregate tablix but are dropped from the result. The
 * index counters, leaf column list, body rows and cross map are never reset, so each instance
 * serves a single Build call.
 */
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing
{
    partial class Preprocessor
    {
        private class TablixImpl
        {
            /// <summary>
            /// Maps a member to a position; the instances made by MakeIdxFn give leaf members
            /// successive indices and every other member -1.
            /// </summary>
            private delegate int MemberIndexFn(Def.TablixMember member);

            /// <summary>
            /// A body row as pairs of aggregate and result cell content; SkipInResult marks rows
            /// added only for cross members, which Build keeps out of the result tablix.
            /// </summary>
            private class Row
            {
                public readonly bool SkipInResult;
                public readonly Pair<Def.Content>[] Cells;

                public Row(Pair<Def.Content>[] cells)
                {
                    this.Cells = cells;
                }

                private Row(Pair<Def.Content>[] cells, bool skipInResult)
                {
                    this.Cells = cells;
                    this.SkipInResult = skipInResult;
                }

                /// <summary>
                /// Creates a row that appears only in the aggregate tablix.
                /// </summary>
                public static Row Hidden(Pair<Def.Content>[] cells)
                {
                    return new Row(cells, skipInResult: true);
                }
            }

            private readonly Def.Tablix _tablix;
            private readonly MemberIndexFn _rowIdx;
            private readonly MemberIndexFn _columnIdx;
            /// <summary>
            /// Scopes of leaf column members in the order they were indexed, cross columns
            /// included; ProcessRowMember builds one cell per entry, so every column must be
            /// processed before any row.
            /// </summary>
            private readonly List<AggregateScope> _leafColumnScopes = new List<AggregateScope>();
            /// <summary>
            /// Body rows in the order leaf rows are reached, with each hidden cross row placed
            /// after the rows of its parent's children.
            /// </summary>
            private readonly List<Row> _body = new List<Row>();
            /// <summary>
            /// Cross scope per group name referenced by a CrossAggregate call, filled by
            /// EnsureCrossMembers before any member is processed; the first registration for a name
            /// wins.
            /// </summary>
            private readonly Dictionary<string, CrossScope> _crossMembersByGroupName = new Dictionary<string, CrossScope>();

            public TablixImpl(Def.Tablix tablix)
            {
                this._tablix = tablix;
                // Rows and columns use separate counters, so their leaves are numbered
                // independently.
                _rowIdx = MakeIdxFn();
                _columnIdx = MakeIdxFn();
            }

            /// <summary>
            /// Each call creates its own counter captured by the closure: for leaf members visited
            /// as A, B, C it returns 0, 1, 2, and for a non-leaf member it returns -1 without
            /// advancing the counter.
            /// </summary>
            private static MemberIndexFn MakeIdxFn()
            {
                var index = 0;
                return member => member.IsLeaf()
                    ? index++
                    : -1;
            }

            public Pair<Def.Region> Build(AggregateScope parent, int index)
            {
                // The parent may have registered this tablix's scope already, as ProcessRegion reuses it.
                var scope = parent?.Regions.FirstOrDefault(t => t.Name == _tablix.Name) ?? new AggregateScope(_tablix, parent, index);
                var contentPair = ProcessContent(scope, _tablix.Content);
                // Filters go only to the aggregate tablix; the result tablix is built with null
                // filters.
                var aggrFilters = _tablix.Filters;
                var sorts = ProcessSort(scope, _tablix.Sorts);
                // Must run before the member walks, since ProcessColumnMember and FindCrossContext
                // read the map it fills.
                EnsureCrossMembers(_tablix.Body);

                // Columns are processed first so _leafColumnScopes is complete when row members
                // build their body cells.
                var cols = _tablix.ColumnMembers.Select((m, i) => ProcessColumnMember(scope, m, i)).ToArray();
                var rows = _tablix.RowMembers.Select((m, i) => ProcessRowMember(scope, m, i)).ToArray();

                // The aggregate tablix keeps every member, hidden row and no-result cell and
                // recomputes its fields; the result tablix keeps only members and rows not marked
                // SkipInResult.
                return Pair.Of(
                    new Def.Tablix(_tablix.Name, aggrFilters,
                        cols.Select(p => p.MakeAggregateMember()),
                        rows.Select(p => p.MakeAggregateMember()),
                        CompleteContent(scope, contentPair.Aggregate),
                        _body.Select(r => new Def.TablixRow(r.Cells.Select(cell => cell.Aggregate))),
                        sorts.Aggregate),
                    new Def.Tablix(_tablix.Name, filters: null,
                        cols.Where(p => !p.Scope.SkipInResult).Select(p => p.MakeResultMember()),
                        rows.Where(p => !p.Scope.SkipInResult).Select(p => p.MakeResultMember()),
                        contentPair.Result,
                        // rewrite rows to contain only rows with results
                        _body.Where(r => !r.SkipInResult).Select(r => new Def.TablixRow(
                            // rewrite columns to omit cross cells
                            r.Cells.Where(cell => cell.Result != null).Select(cell => cell.Result))),
                        sorts.Result)
                );
            }

            /// <summary>
            /// Yields the expression and then all its sub-expressions, depth first. For f(a + b) it
            /// yields f(a + b), a + b, a, b, followed by the parts of any qualifier after those of
            /// the arguments.
            /// </summary>
            private IEnumerable<ExpressionInfo> Disassemble(ExpressionInfo expr)
            {
                yield return expr;
                switch (expr)
                {
                    case CompoundExpressionInfo comp:
                        foreach (var e in Disassemble(comp.InfoLeft)) {
                            yield return e;
                        }
                        foreach (var e in Disassemble(comp.InfoRight)) {
                            yield return e;
                        }
                        yield break;
                    case FunctionExpressionInfo func:
                        foreach(var e in func.Arguments.SelectMany(a => Disassemble(a))) {
                            yield return e;
                        }
                        if (func.Qualifier != null)
                        {
                            foreach (var e in Disassemble(func.Qualifier)) {
                                yield return e;
                            }
                        }
                        yield break;
                    default:
                        yield break;
                }
            }

            /// <summary>
            /// Collects every four-argument CrossAggregate call anywhere in the cell expressions,
            /// taking the column scope name from the third argument and the row scope name from the
            /// fourth. A leaf member is registered as its own cross member. A non-leaf member
            /// instead gets a new childless member whose only field is ExpressionInfo.EmptyString,
            /// with Index set to the member's child count, which is the position at which that
            /// extra child gets appended.
            /// </summary>
            private void EnsureCrossMembers(Def.TablixRow[] tablixBody)
            {
                foreach (var func in tablixBody.SelectMany(r => r.Cells).SelectMany(c => c.Fields).SelectMany(e => Disassemble(e)).OfType<FunctionExpressionInfo>()
                    .Where(e => e.MethodName == "CrossAggregate" && e.Arguments.Length == 4)) {

                    var columnScopeName = func.Arguments[2].EvalScopeName();
                    var rowScopeName = func.Arguments[3].EvalScopeName();

                    var rowMember = FindMember(_tablix.RowMembers, rowScopeName);
                    var columnMember = FindMember(_tablix.ColumnMembers, columnScopeName);

                    // Nothing is registered unless both names resolve to members, and two leaf
                    // members need no extra member.
                    if (rowMember != null && columnMember != null && (!rowMember.IsLeaf() || !columnMember.IsLeaf())) {
                        // A name already registered keeps its first entry, so later calls naming
                        // the same group reuse it.
                        if (!_crossMembersByGroupName.ContainsKey(rowScopeName))
                        {
                            if (rowMember.IsLeaf())
                            {
                                _crossMembersByGroupName.Add(rowScopeName, new CrossScope { Member = rowMember });

                            } else {
                                var inner = new Def.TablixMember(null, null, new Def.Content(new[] { ExpressionInfo.EmptyString }, null), Enumerable.Empty<Def.TablixMember>());
                                _crossMembersByGroupName.Add(rowScopeName, new CrossScope { Member = inner, Index = rowMember.Members.Length});
                            }
                        }
                        if (!_crossMembersByGroupName.ContainsKey(columnScopeName))
                        {
                            if (columnMember.IsLeaf()) {
                                _crossMembersByGroupName.Add(columnScopeName, new CrossScope { Member = columnMember });

                            } else {
                                var outer = new Def.TablixMember(null, null, new Def.Content(new[] { ExpressionInfo.EmptyString }, null), Enumerable.Empty<Def.TablixMember>());
                                _crossMembersByGroupName.Add(columnScopeName, new CrossScope { Member = outer, Index = columnMember.Members.Length });
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Searches the tree depth first, used for both row and column trees, and returns the
            /// first member whose group name matches; a member is checked before its descendants,
            /// and the result is null when nothing matches.
            /// </summary>
            private Def.TablixMember FindMember(Def.TablixMember[] tablixColumnMembers, string rowScopeName) {
                foreach (var m in tablixColumnMembers)
                {
                    if (m.Group?.Name == rowScopeName)
                    {
                        return m;
                    } else if (m.Members != null) {
                        var found = FindMember(m.Members, rowScopeName);
                        if (found != null) {
                            return found;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Builds the member's scope and header content, then its children, then any cross
            /// child. The leaf test runs after the children, so leaves are indexed left to right. A
            /// cross child is processed with crossScope set and, being a leaf, is also added to
            /// _leafColumnScopes, which gives the row walk a placeholder column for it.
            /// </summary>
            private Member ProcessColumnMember(AggregateScope parent, Def.TablixMember member, int memberIndex, bool crossScope = false)
            {
                var scope = new AggregateScope(member.Group, parent, FindCrossContext(member), crossScope,
                    TablixPosition.ColumnHeader, memberIndex);
                var contentPair = ProcessContent(scope, member.Header);
                var children = member.Members.Select((m, i) => ProcessColumnMember(scope, m, i)).ToList();
                // The member != cross.Member test stops a leaf that is its own cross member from
                // adding itself as a child.
                if (_crossMembersByGroupName.TryGetValue(scope.Name, out var cross) && member != cross.Member)
                {
                    var crossChild = ProcessColumnMember(scope, cross.Member, -1, true);
                    children.Add(crossChild);
                }
                if (_columnIdx(member) >= 0)
                {
                    _leafColumnScopes.Add(scope);
                }
                return new Member(scope, member, contentPair, children.ToArray());
            }

            /// <summary>
            /// Returns the cross scope registered for the member's group name, or null when the
            /// member has no group name or none is registered.
            /// </summary>
            private CrossScope FindCrossContext(Def.TablixMember member)
            {
                return string.IsNullOrEmpty(member.Group?.Name) || !_crossMembersByGroupName.TryGetValue(member.Group.Name, out var cross) ? null : cross;
            }

            /// <summary>
            /// Walks row members like columns; each leaf row takes the next body definition row and
            /// gets one cell per leaf column scope. Cross rows never call _rowIdx, so definition
            /// rows stay aligned with the real leaf rows.
            /// </summary>
            private Member ProcessRowMember(AggregateScope parent, Def.TablixMember member, int memberIndex)
            {
                var scope = new AggregateScope(member.Group, parent, FindCrossContext(member), false,
                    TablixPosition.RowHeader, memberIndex);
                var contentPair = ProcessContent(scope, member.Header);
                var children = member.Members.Select((m, i) => ProcessRowMember(scope, m, i)).ToArray();
                var rowIdx = _rowIdx(member);
                if (rowIdx >= 0 && _tablix.Body.Length > 0)
                {
                    var row = _tablix.Body[rowIdx];
                    int columnCrossOffset = 0;
                    // Placeholder columns have no cell in the definition row, so columnCrossOffset
                    // shifts later indices back: with leaf columns [X, Y, P's cross column, Z], Z
                    // at i = 3 reads row.Cells[2].
                    var cells = _leafColumnScopes.Select((colScope, i) => {
                        if (colScope.SkipInResult)
                        {
                            columnCrossOffset++;
                            // The placeholder carries the fields of the cross scope on the
                            // column's parent and a null result, so Build drops it from result
                            // rows.
                            return NoResultContent(colScope.Parent.CrossScope.Fields);
                        }

                        // Each body cell gets its own scope, which combines this row scope with
                        // the column scope.
                        return ProcessContent(new AggregateScope(string.Empty, scope, colScope, TablixPosition.Body, -1), row.Cells[i - columnCrossOffset]);
                    }).ToArray();
                    _body.Add(new Row(cells));
                }
                // For a registered cross member other than this member itself, a hidden child row
                // is appended after the child rows, with one no-result cell per leaf column
                // carrying the row cross scope's fields.
                if (scope.CrossScope != null && member != scope.CrossScope.Member)
                {
                    var crossChild = ProcessCrossRowMember(scope, scope.CrossScope.Member);
                    var cells = _leafColumnScopes.Select(colScope => NoResultContent(scope.CrossScope.Fields)).ToArray();
                    _body.Add(Row.Hidden(cells));
                    children = children.Concat(new[] { crossChild }).ToArray();
                }
                return new Member(scope, member, contentPair, children);
            }

            /// <summary>
            /// A pair whose Result is null; Build filters cells on that null to keep them out of
            /// result rows.
            /// </summary>
            private static Pair<Def.Content> NoResultContent(IEnumerable<ExpressionInfo> fields)
            {
                return new Pair<Def.Content>(new Def.Content(fields, null), null);
            }

            /// <summary>
            /// Cross rows get crossScope set, no tablix position, no children and no body index.
            /// </summary>
            private Member ProcessCrossRowMember(AggregateScope parent, Def.TablixMember member)
            {
                var scope = new AggregateScope(member.Group, parent, FindCrossContext(member), true, TablixPosition.None, -1);
                var contentPair = ProcessContent(scope, member.Header);
                return new Member(scope, member, contentPair, new Member[0]);
            }

            /// <summary>
            /// A processed tablix member with its scope, content pair and processed children. Group
            /// and sort are split only when the definition has a group; otherwise both stay default
            /// pairs with null parts.
            /// </summary>
            private class Member
            {
                public readonly AggregateScope Scope;
                public readonly Pair<Def.Content> Content;
                private readonly Pair<Def.Group> _group;
                private readonly Pair<Def.Sort[]> _sort;
                public readonly Member[] Members;

                public Member(AggregateScope scope, Def.TablixMember def, Pair<Def.Content> content, Member[] members)
                {
                    this.Scope = scope;
                    this.Content = content;
                    this.Members = members;
                    if (def.Group != null)
                    {
                        _group = ProcessGroup(scope, def.Group);
                        _sort = ProcessSort(scope, def.Sort);
                    }
                }

                public Def.TablixMember MakeAggregateMember()
                {
                    // Fields are taken from the scope again here, and Build reaches this only
                    // after every member and body cell has been processed.
                    var content = CompleteContent(Scope, Content.Aggregate);
                    return new Def.TablixMember(_group.Aggregate, _sort.Aggregate, content,
                        Members.Select(m => m.MakeAggregateMember())
                    );
                }

                public Def.TablixMember MakeResultMember()
                {
                    // Keeps the result content as processed and leaves out children whose scope is
                    // marked SkipInResult.
                    return new Def.TablixMember(_group.Result, _sort.Result, Content.Result,
                        Members.Where(m => !m.Scope.SkipInResult).Select(m => m.MakeResultMember())
                    );
                }
            }
        }
    }
}
