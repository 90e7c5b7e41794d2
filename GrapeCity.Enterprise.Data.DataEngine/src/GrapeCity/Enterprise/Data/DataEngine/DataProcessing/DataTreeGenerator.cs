/*
 * Turns an aggregate data tree into a value tree in two phases. The definition is first compiled
 * into nested region, scope and member delegates, and compiling each field also records, per
 * nesting level, which running-value and cell running-value indexes the contexts must keep. The
 * delegates then run over evaluation contexts that wrap the aggregate tree and link each scope to
 * its parent, its previous sibling and, for tablix cells, its column member; a context derives its
 * running values from its previous sibling when it is constructed. Group lists, tablix members and
 * body rows are built lazily, and interactive sort, hierarchy, filter and sort are applied as they
 * are built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.Collections;
using GrapeCity.Enterprise.Data.DataEngine.Extensions;
using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.Expressions.Language.Intrinsic;
using GrapeCity.Enterprise.Data.Expressions.Tools;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
    /// <summary>
    /// Holds only the interactive sort state and the subreport context factory; all other state
    /// lives in the compiled delegates and in the CompileContext and EvalContext objects they
    /// create.
    /// </summary>
    internal sealed class DataTreeGenerator
    {
        /// <summary>
        /// When null, group lists and tablix members keep the order they have in the aggregate
        /// tree, and GetSort is not consulted.
        /// </summary>
        private readonly InteractiveSortState _interactiveSort;
        /// <summary>
        /// Read only by subreport regions, which call it with the subreport definition and its
        /// evaluated parameters to get the inner report's expression context, so it has to be
        /// supplied when the report holds subreports.
        /// </summary>
        private readonly ReportContextFn _makeContext;

        private static DataTree<Aggregate>.Tablix GetTablix(EvalContext ctx)
        {
            // Walks the chain of Parent links and returns the region of the first context whose
            // region is a Tablix, or null when there is none; GetCrossAggregate and
            // FindPreviousInTablix use it to reach the tablix body.
            return ctx.Recursive(c => c.Parent).Select(c => c.Region).OfType<DataTree<Aggregate>.Tablix>().FirstOrDefault();
        }

        private DataTreeGenerator(InteractiveSortState interactiveSort, ReportContextFn makeContext)
        {
            _interactiveSort = interactiveSort;
            _makeContext = makeContext;
        }

        /// <summary>
        /// report and original are walked in parallel: report supplies the expressions that are
        /// evaluated, while original pairs nested regions by position and, for interactive sort, is
        /// where sort expressions are looked up. The root context has no parent and carries the
        /// optional expression context, which every context below inherits through App.
        /// </summary>
        public static DataTree<object>.DataRegion Generate(Def.Report report, Def.Report original,
            DataTree<Aggregate>.DataRegion tree, InteractiveSortState interactiveSort = null, IExpressionContext ctx = null,
            ReportContextFn makeContext = null)
        {
            var generator = new DataTreeGenerator(interactiveSort, makeContext);
            // The whole definition is compiled before any evaluation starts, because compiling a
            // GetRunningValue call can add indexes to the running-value sets of outer levels, and
            // evaluation reads those sets when it seeds contexts.
            var finalRegion = generator.MakeRegionFn(new CompileContext(), report, original);
            return finalRegion(new EvalContext(tree, null, expressionContext: ctx));
        }

        /// <summary>
        /// Dispatches on the runtime type of the definition; original is cast to the same type, so
        /// both trees need the same kind of region at each position. Any region that is not a list,
        /// tablix or subreport only evaluates its own content.
        /// </summary>
        private RegionFn MakeRegionFn(CompileContext compileContext, Def.Region region, Def.Region original)
        {
            switch (region)
            {
                case Def.List list:
                    return MakeListFn(compileContext, list, (Def.List) original);
                case Def.Tablix tablix:
                    return MakeTablixFn(compileContext, tablix, (Def.Tablix) original);
                case Def.Subreport subreport:
                    return MakeSubreportFn(compileContext, subreport, (Def.Subreport) original);
                default:
                    return MakeSimpleRegionFn(compileContext, region, original);
            }
        }

        /// <summary>
        /// The list's own content is compiled in the list's compile context, while the per-group
        /// content gets a child compile context, so running values referenced from group fields are
        /// registered one level below those of the list content.
        /// </summary>
        private RegionFn MakeListFn(CompileContext compileContext, Def.List def, Def.List original)
        {
            var scopeFn = MakeScopeFn(compileContext, def.Content, original.Content);

            var itemCompileContext = new CompileContext(compileContext);
            var itemFn = MakeScopeFn(itemCompileContext, def.GroupContent, original.GroupContent);
            // A group without group expressions stands for the detail rows; for those, interactive
            // sorts are picked by an empty sort scope instead of by the group name.
            var isDetail = def.Group != null && def.Group.GroupExpressions.Length == 0;
            // Filters and sorts are compiled against the outer compile context, not the item one,
            // although they run on the item contexts built below.
            var filterFn = MakeFilterFn(compileContext, def.Group);
            var sortFn = MakeSortFn(compileContext, def.Sort);
            var levelFn = HierarchyImpl.MakeFn<DataTree<Aggregate>.Scope>(def.Group);
            // At evaluation the list's own scope is built at once, but its groups are produced
            // only when the list's group sequence is requested.
            return ctx =>
            {
                var list = (DataTree<Aggregate>.List) ctx.Region;

                return new DataTree<object>.List(scopeFn(ctx), () =>
                {
                    var groups = list.Groups;
                    if (_interactiveSort != null)
                    {
                        // GetSort looks for sorts stored under this scope's id and its ancestors'
                        // ids and gives null when none apply, in which case the aggregate order is
                        // kept.
                        var sort = ctx.GetSort(_interactiveSort, original.GroupContent, def.GroupContent);
                        if(sort != null)
                        {
                            groups = DataTreeSort.Apply(groups.ToArray(),
                                (!isDetail
                                    ? sort.Where(s => s.SortExpressionScope == def.Group?.Name)
                                    : sort.Where(s => String.IsNullOrEmpty(s.SortExpressionScope))).ToArray()).ToReadOnlyList();
                        }
                    }

                    int[] levels = null;
                    // A non-null levelFn marks a recursive hierarchy: it reorders the groups and
                    // returns each group's depth, which MakeContexts stores as Level and uses to
                    // list descendants for recursive aggregates.
                    if (levelFn != null)
                    {
                        var hier = levelFn(groups, g => g).ToList();
                        groups = hier.Select(p => p.Value).Memoize();
                        levels = hier.Select(p => p.Key).ToArray();
                    }

                    var cs = MakeContexts(ctx, groups, levels, itemCompileContext);
                    // Contexts are linked through Previous before filtering and sorting, so
                    // running values follow the order the groups have at this point, and a group
                    // the filter drops still sits in the Previous chain of the group after it.
                    cs = sortFn(filterFn(cs));

                    // Each context that passes the filter is turned into one item scope by the
                    // compiled group-content function.
                    return cs.Select(c => itemFn(c)).Memoize();
                }, list.Name);
            };
        }

        /// <summary>
        /// Lazily yields one context per group, each with the one before as Previous so the
        /// EvalContext constructor can extend its running values. Levels are read by position, so
        /// when given they must be as long as items.
        /// </summary>
        private static IEnumerable<EvalContext> MakeContexts(EvalContext parent, Collections.IReadOnlyList<DataTree<Aggregate>.Scope> items,  int[] levels, CompileContext compileContext)
        {
            EvalContext prevCell = null;
            int i = 0;
            foreach (var group in items)
            {
                var level = levels != null ? levels[i] : 0;
                // The item compile context's scope set decides which running values accumulate
                // across siblings and which only take the current value; each later context takes
                // the same set from its Previous.
                var current = new EvalContext(group, parent, prevCell, scopeRunningValues: compileContext.ScopeRunningValues)
                {
                    Level = level
                };
                // The first context is seeded here, before the next one combines with it.
                if (prevCell == null)
                    RunningValueImpl.SeedRunningValues(current, compileContext.RunningValues);
                if (levels != null)
                {
                    // The position is copied so the closure keeps this item's index rather than
                    // the loop counter's final value.
                    int index = i;
                    current.GetDescendants = () => GetDescendants(items, levels, index);
                }

                yield return current;
                prevCell = current;
                ++i;
            }
        }

        private static IEnumerable<DataTree<Aggregate>.Scope> GetDescendants(Collections.IReadOnlyList<DataTree<Aggregate>.Scope> items, int[] levels, int index)
        {
            // Yields the items after index while their level is deeper than the one at index,
            // stopping at the first item at the same or a shallower level. For levels 0,1,2,1,0
            // and index 0 it yields items 1, 2 and 3; for index 1 only item 2.
            var level = levels[index];
            for (int j = index + 1; j < items.Count; ++j)
            {
                if (levels[j] <= level)
                    break;
                yield return items[j];
            }
        }

        /// <summary>
        /// A subreport is evaluated as a separate report: its definition is compiled once in a
        /// child compile context, and each evaluation builds a fresh root context for it with no
        /// parent and the inner report's own expression context, so no outer running value or App
        /// reaches it.
        /// </summary>
        private RegionFn MakeSubreportFn(CompileContext compileContext, Def.Subreport def, Def.Subreport original)
        {
            var scopeFn = MakeScopeFn(compileContext, def.Content, original.Content);
            var reportFn = MakeRegionFn(new CompileContext(compileContext), def.Report, original.Report);
            return ctx =>
            {
                var region = (DataTree<Aggregate>.List) ctx.Region;
                var scope = scopeFn(ctx);
                DataTree<object>.Scope[] groups = null;
                // Only the first group of the aggregate list is used; when there is no group the
                // result gets a null group array and the inner report is not run.
                var group = region.Groups.FirstOrDefault();
                if(group != null)
                {
                    // The parameter expressions are compiled inside the evaluation and evaluated
                    // against the outer context; their values become the inner report's
                    // parameters.
                    var parameterFns = def.Parameters.Select(p =>
                            new { p.Name, Eval = ExpressionEvaluation.Eval.Compile(p.Value) })
                        .ToArray();

                    var parameters = parameterFns.Select(p => new DataParameter(p.Name, p.Eval(ctx).ToObject())).ToArray();
                        
                    var report = _makeContext(def.Report, parameters);
                    // The aggregate group becomes the scope of a list with no groups and no name,
                    // which is the region the compiled inner report reads; the inner result's
                    // Scope becomes the only group of the outer list.
                    var innerRegion = reportFn(
                        new EvalContext(new DataTree<Aggregate>.List(group, (DataTree<Aggregate>.Scope[]) null, null), null, null, report.ExpressionContext,
                            null));
                    groups = new[] {innerRegion.Scope};
                }
                return new DataTree<object>.List(scope, groups, ctx.Region.Name);
            };
        }

        private RegionFn MakeSimpleRegionFn(CompileContext compileContext, Def.Region def, Def.Region original)
        {
            var scopeFn = MakeScopeFn(compileContext, def.Content, original.Content);
            // Regions of other kinds get their content evaluated and an empty group array.
            return ctx => new DataTree<object>.List(scopeFn(ctx), new DataTree<object>.Scope[0], ctx.Region.Name);
        }

        private FilterFn<EvalContext> MakeFilterFn(CompileContext compileContext, Def.Group grp)
        {
            // Without a group, or with a group that has no filters, nothing is compiled and
            // Filters.Empty is returned; otherwise Filters.Make is given a function that compiles
            // a set of expressions into a field-value evaluator.
            if (grp == null || grp.Filters.Length == 0)
                return Filters.Empty;
            
            return Filters.Make<EvalContext>(grp.Filters, f => MakeFieldsFn(compileContext, f));
        }

        private SortFn<EvalContext> MakeSortFn(CompileContext compileContext, Def.Sort[] sort)
        {
            if (sort == null || sort.Length == 0)
                return Filters.Empty;

            // All sort expressions are compiled as one field set, so one evaluation yields the
            // values of every sort expression together for SortingImpl.MakeFn to use.
            var fieldset = sort.Select(s => s.Expression);
            var fieldsFn = MakeFieldsFn(compileContext, fieldset);
            return SortingImpl.MakeFn(sort, fieldsFn);
        }

        private Filters.EvalFn<EvalContext> MakeFieldsFn(CompileContext compileContext, IEnumerable<ExpressionInfo> fields)
        {
            // Wraps the expressions as content and reuses the scope compiler, with the same
            // content as definition and original, then returns the scope's values as Variants. The
            // expressions register running values in this compile context like any other field.
            var set = new Def.Content(fields);
            var fieldsFn = MakeScopeFn(compileContext, set, set);
            return ctx => fieldsFn(ctx).Values.Select(Variant.FromObject).ToArray();
        }

        //Compile:{ for inner DataRegion Definition.RunningValue needs to be supported, 
        //so ref set is needed to update.}
        private ScopeFn MakeScopeFn(CompileContext compileContext, Def.Content content, Def.Content original,
            List<ScopeCellAggregateKey> cellRunningValues = null)
        {
            // Compiles content into a function that evaluates its fields against a context and
            // builds its nested regions on demand. Field compilation goes through Compile, which
            // fills the running-value sets of compileContext and its ancestors and, when
            // cellRunningValues is given, collects the cell running values of a tablix cell. Null
            // or empty content yields a scope with null values that only keeps the aggregate
            // scope's id.
            if (content == null || content.IsEmpty)
            {
                return ctx => new DataTree<object>.Scope(null, ctx.Scope.Id);
            }

            // ToArray forces compiling now, so every running-value index is registered before any
            // returned function runs.
            var fieldFns = content.Fields.Select(f => CompileField(compileContext, f, cellRunningValues)).ToArray();

            // Each nested region gets its own child compile context and is paired by position with
            // the matching region of original.
            var regionFns = content.Regions.ZipEx(original.Regions, (r1, r2) => MakeRegionFn(new CompileContext(compileContext), r1, r2)).ToArray();

            return ctx =>
            {
                // Only the first item of a sequence seeds its running values from its own
                // aggregates; later items got theirs in the EvalContext constructor by combining
                // with the previous item.
                if (ctx.Previous == null)
                {
                    RunningValueImpl.SeedRunningValues(ctx, compileContext.RunningValues);
                }

                // Field values are computed at once, nested regions only when requested; each
                // nested region's root context is given this compile context's scope set, not the
                // set of the region's own child compile context.
                return new DataTree<object>.Scope(
                                fieldFns.Select(fn => fn(ctx).ToObject()).ToArray(),
                                        () => regionFns.ZipEx(ctx.Scope.Regions,
                                            (fn, r) =>
                                                fn(new EvalContext(r, ctx, scopeRunningValues: compileContext.ScopeRunningValues))).ToArray(), ctx.Scope.Id);
            };
        }

        /// <summary>
        /// Registers the running values the expression uses before compiling it, since evaluation
        /// only finds running values that were seeded from these sets.
        /// </summary>
        private static ExpressionEvaluation.Eval.EvalFn CompileField(CompileContext compileContext, ExpressionInfo expression, IList<ScopeCellAggregateKey> cellRunningValues)
        {
            Compile(compileContext, expression, cellRunningValues);
            return ExpressionEvaluation.Eval.Compile(expression);
        }

        /// <summary>
        /// Recursive walk over function calls, compound expressions and casts; any other kind of
        /// expression registers nothing.
        /// </summary>
        private static void Compile(CompileContext compileContext, ExpressionInfo expression, IList<ScopeCellAggregateKey> cellRunningValues)
        {
            if (expression == null)
            {
                return;
            }
            if (expression is FunctionExpressionInfo func)
            {
                // An unqualified GetRunningValue call needs constant arguments, and the j-th index
                // is registered at the compile context j levels up. For GetRunningValue(5, 7, 9),
                // 5 goes to this level and 7 to the parent, both also into ScopeRunningValues so
                // they accumulate across siblings, while 9 goes to the grandparent only as a plain
                // running value. Each argument needs a compile context at that depth.
                if (func.Qualifier == null && func.MethodName == "GetRunningValue")
                {
                    var parent = compileContext;
                    var indexes = func.Arguments.Select(a => Convert.ToInt32(a.EvalConst(), CultureInfo.InvariantCulture)).ToArray();
                    for (int j = 0; j < indexes.Length; j++)
                    {
                        var index = indexes[j];
                        parent.RunningValues.Add(index);
                        if (j < indexes.Length - 1)
                        {
                            parent.ScopeRunningValues.Add(index);
                        }
                        parent = parent.Parent;
                    }
                }else if (func.Qualifier == null && func.MethodName == "GetCellRunningValue" && cellRunningValues != null)
                {
                    // GetCellRunningValue is only registered while compiling a tablix cell, where
                    // cellRunningValues is supplied; elsewhere it falls to the generic walk below.
                    // Its first three constant arguments are the aggregate index and the row and
                    // column scope distances, and the key adds the cell's row, column and tablix
                    // name from the compile context.
                    var indexes = func.Arguments.Select(a => Convert.ToInt32(a.EvalConst(), CultureInfo.InvariantCulture)).ToArray();
                    
                    cellRunningValues.Add(new ScopeCellAggregateKey(indexes[0], indexes[1], indexes[2],
                        compileContext.Row, compileContext.Column, compileContext.Name));

                    // need combine last tablix's prev contextRunningValues
                    if (indexes.Length > 3 && compileContext.Tablix != null)
                    {
                        //compile the outermost Tablix's parent compile context, where GetCellRunningValue starts its walk
                        var parent = compileContext.Tablix.Parent;
                        // Each argument from the fourth on moves one compile context further out
                        // and is added to both sets, so those outer levels accumulate it across
                        // their siblings.
                        foreach (var index in func.Arguments.Skip(3).Select(a => Convert.ToInt32(a.EvalConst(), CultureInfo.InvariantCulture)).ToArray())
                        {
                            parent.RunningValues.Add(index);
                            parent.ScopeRunningValues.Add(index);
                            parent = parent.Parent;
                        }
                    }
                }
                else
                {
                    // Other calls are searched through their qualifier and arguments, so running
                    // values nested inside other functions are still registered.
                    Compile(compileContext, func.Qualifier, cellRunningValues);
                    foreach (var argument in func.Arguments)
                    {
                        Compile(compileContext, argument, cellRunningValues);
                    }
                }
            }

            if (expression is CompoundExpressionInfo compound)
            {
                Compile(compileContext, compound.InfoLeft, cellRunningValues);
                Compile(compileContext, compound.InfoRight, cellRunningValues);
            }

            if (expression is IntrinsicCastExpressionInfo cast)
            {
                Compile(compileContext, cast.Value, cellRunningValues);
            }
        }

        //Runtime: { for Definition.RunningValue aggregate calculation }
        private ScopeFn MakeCellFn(CompileContext compileContext, Def.Content content, Def.Content original)
        {
            // Each body cell gets its own list of cell running-value keys, filled while its
            // content is compiled. At evaluation the keys are combined into the cell context
            // first, because the cell's fields read those values through GetCellRunningValue.
            var runningValues = new List<ScopeCellAggregateKey>();
            var scopeFn = MakeScopeFn(compileContext, content, original, runningValues);
            return ctx =>
            {
                RunningValueImpl.CombineCellRunningValues(ctx, runningValues);
                return scopeFn(ctx);
            };
        }

        /// <summary>
        /// Compiles the tablix content, the row and column member trees and every body cell, then
        /// returns a function that builds the value tablix with lazily created members and rows.
        /// Rows and columns use separate leaf counters, so the n-th leaf definition on an axis gets
        /// DefIndex n, its position in bodyFns.
        /// </summary>
        private RegionFn MakeTablixFn(CompileContext compileContext, Def.Tablix def, Def.Tablix original)
        {
            // Leaves are numbered in the order MakeMemberFns reaches them, depth first: column
            // member A with children A1 and A2, followed by leaf B, gives A1 0, A2 1 and B 2.
            var makeColumnIndex = MakeMemberIndexFn();
            var makeRowIndex = MakeMemberIndexFn();

            //compile the content to generate Runningvalue slots
            //Running Value's result will be pass via DataTree<Aggregate>.Scope
            var scopeFn = MakeScopeFn(compileContext, def.Content, original.Content);
            var columnFns = MakeMemberFns(compileContext, def.ColumnMembers, original.ColumnMembers, makeColumnIndex);
            var rowFns = MakeMemberFns(compileContext, def.RowMembers, original.RowMembers, makeRowIndex);

            // Each cell gets a child compile context carrying its row and column position and the
            // tablix name; Tablix keeps the outermost enclosing tablix's compile context, so
            // nested tablixes register outer running values at the same level.
            var bodyFns = def.Body.ZipEx(original.Body, (i, row1, row2) => row1.Cells.ZipEx(row2.Cells,
                    (j, cell1, cell2) => MakeCellFn(new CompileContext(compileContext)
                    {
                        Row = i,
                        Column = j,
                        Tablix = compileContext.Tablix ?? compileContext,
                        Name = def.Name
                    }, cell1, cell2))
                .ToArray()).ToArray();

            return ctx =>
            {
                // Both arrays are still null here; the leaf getters built next read them through
                // closures, so they only work once the arrays are assigned below.
                TxMember[] columnMembers = null;
                TxMember[] rowMembers = null;
                
                var getColumnLeafs =
                    TablixImpl.GetLeafsFn(() => columnMembers, m => m.IsLeaf, m => m.Members, false);

                var getRowLeafs =
                    TablixImpl.GetLeafsFn(() => rowMembers, m => m.IsLeaf, m => m.Members, true);

                var columnIdFn = TablixImpl.MakeIdFn(getColumnLeafs);
                var rowIdFn = TablixImpl.MakeIdFn(getRowLeafs);

                // ReSharper disable once PossibleNullReferenceException
                var tablix = (DataTree<Aggregate>.Tablix) ctx.Region;
                
                var scope = scopeFn(ctx);
                // MakeMember reads Id, which calls the id function built on the leaf getters, so
                // it runs only after both member arrays are assigned.
                columnMembers = columnFns.ZipEx(tablix.ColumnMembers, (fn, m) => fn(new EvalContext(m, ctx), columnIdFn)).ToArray();
                rowMembers = rowFns.ZipEx(tablix.RowMembers, (fn, m) => fn(new EvalContext(m, ctx), rowIdFn)).ToArray();

                var c = columnMembers.Select(m => m.MakeMember()).ToArray();
                var r = rowMembers.Select(m => m.MakeMember()).ToArray();

                // Body rows are built on demand: the column leaves are listed once and one value
                // row is made per row leaf.
                return new DataTree<object>.Tablix(scope, c, r,
                        () =>
                        {
                            var leafs = getColumnLeafs().ToList();
                            return getRowLeafs().Select(rowMember => MakeRow(tablix, rowMember, leafs, bodyFns));
                        },
                        def.Name);
            };
        }

        private static DataTree<object>.TablixRow MakeRow(DataTree<Aggregate>.Tablix tablix, TxMember rowMember,        IList<TxMember> columnLeafs, ScopeFn[][] bodyFns)
        {
            // The aggregate row is picked by the row leaf's aggregate id and each cell by its
            // column leaf's aggregate id, while the compiled cell function is picked by the two
            // DefIndex values. Each cell context has the row member's context as parent, the
            // column member's context as Column and the cell to its left as Previous, so running
            // values carry along a row and restart at each row's first cell.
            var row = tablix.Body[rowMember.AggregateId];
            var cells = new DataTree<object>.Scope[columnLeafs.Count];
            EvalContext prevCell = null;
            for (var j = 0; j < cells.Length; ++j)
            {
                var colMember = columnLeafs[j];
                var cell = new EvalContext(row.Cells[colMember.AggregateId], rowMember.Context, prevCell, colMember.Context);
                cells[j] = bodyFns[rowMember.DefIndex][colMember.DefIndex](cell);
                prevCell = cell;
            }

            return new DataTree<object>.TablixRow(cells);
        }

        private delegate IEnumerable<TxMember> MakeMembersFn();

        private static MakeMembersFn Once(MakeMembersFn fn)
        {
            // The first call runs fn and keeps its memoized result; later calls return that same
            // result, and fn is dropped after use.
            IEnumerable<TxMember> result = null;
            return () =>
            {
                if (result == null)
                {
                    result = fn().Memoize();
                    fn = null;
                }
                return result;
            };
        }

        /// <summary>
        /// Intermediate tablix member pairing an evaluation context with its evaluated header. A
        /// collection member stands for a dynamic group, has DefIndex and AggregateId -1 and yields
        /// its instances through MakeMembers; a leaf member carries the DefIndex that picks body
        /// functions and the AggregateId that indexes the aggregate body.
        /// </summary>
        private class TxMember
        {
            public readonly EvalContext Context;
            public readonly MakeMembersFn MakeMembers;
            public readonly DataTree<object>.Scope Header;
            public readonly bool IsCollection;
            public readonly int DefIndex;
            public readonly int AggregateId;
            public readonly TablixImpl.IdFn<TxMember> IdFn;

            private int _id = -1;

            public static TxMember Create(EvalContext context, DataTree<object>.Scope header, bool isCollection, int defIndex,
                int aggregateId, TablixImpl.IdFn<TxMember> idFn,
                MakeMembersFn makeMembers)
            {
                // The child factory is wrapped by Once, so a member's children are created at most
                // once however often Members is read.
                return new TxMember(context, header, isCollection, defIndex, aggregateId, idFn, Once(makeMembers));
            }

            // ReSharper disable once TooManyDependencies
            private TxMember(EvalContext context, DataTree<object>.Scope header, bool isCollection, int defIndex,
                int aggregateId, TablixImpl.IdFn<TxMember> idFn, MakeMembersFn makeMembers)
            {
                Context = context;
                Header = header;
                DefIndex = defIndex;
                IsCollection = isCollection;
                AggregateId = aggregateId;
                IdFn = idFn;
                MakeMembers = makeMembers;
            }

            /// <summary>
            /// A leaf is a member that is not a collection and whose definition got a leaf index.
            /// </summary>
            public bool IsLeaf => !IsCollection && DefIndex >= 0;

            /// <summary>
            /// The id is asked from IdFn on first use and cached; non-leaf members report -1. A
            /// cached value is recognised by being non-negative, so a negative result from IdFn is
            /// asked for again on the next read.
            /// </summary>
            public int Id => IsLeaf
                ? (_id >= 0
                    ? _id
                    : (_id = IdFn(this)))
                : -1;

            public IEnumerable<TxMember> Members => MakeMembers();

            public DataTree<object>.TablixMember MakeMember()
            {
                // The value member gets the header, collection flag and id now, and its children
                // lazily from the cached child members.
                return new DataTree<object>.TablixMember(Header, IsCollection, Id,
                    () => Members.Select(m => m.MakeMember()).Memoize());
            }
        }

        private MemberFn[] MakeMemberFns(CompileContext compileContext,
            IEnumerable<Def.TablixMember> members, IEnumerable<Def.TablixMember> original, MemberIndexFn idx)
        {
            // Every member definition gets its own child compile context, and all share idx, so
            // leaf numbering continues across siblings and nesting levels.
            return members.ZipEx(original,  (m1, m2) => MakeMemberFn(new CompileContext(compileContext), m1, m2, idx)).ToArray();
        }

        private MemberFn MakeMemberFn(CompileContext compileContext,
            Def.TablixMember def, Def.TablixMember original, MemberIndexFn idx)
        {
            // Compiles filter, sort, header and child members once, and returns a function that
            // builds a TxMember from a member context. A collection member yields a collection
            // TxMember whose instances are made lazily, one per group after interactive sort,
            // hierarchy, filter and sort; any other member evaluates its header at once and builds
            // its children lazily.
            var defIndex = idx(def);
            var filterFn = MakeFilterFn(compileContext, def.Group);
            var sortFn = MakeSortFn(compileContext, def.Sort);
            var headerFn = MakeScopeFn(compileContext, def.Header, original.Header);
            var membersFn = MakeMemberFns(compileContext, def.Members, original.Members, idx).ToArray();
            var levelFn = HierarchyImpl.MakeFn<DataTree<Aggregate>.TablixMember>(def.Group);
            // The detail check reads the group of the original definition.
            var isDetail = original.Group.IsDetail();

            return (ctx, idFn) =>
            {
                var member = ctx.Member;
                if (member.IsCollection)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    MakeMembersFn makeMembersFn = () =>
                    {
                        Collections.IReadOnlyList<DataTree<Aggregate>.TablixMember> members = member.Members;
                        if (_interactiveSort != null)
                        {
                            // Interactive sorts stored for this scope or its ancestors reorder the
                            // aggregate members before hierarchy levels are computed.
                            var sort = ctx.GetSort(_interactiveSort, original.Header, def.Header);
                            if(sort != null)
                            {
                                members = DataTreeSort.Apply(members.ToArray(),
                                    (!isDetail
                                        ? sort.Where(s => s.SortExpressionScope == def.Group.Name)
                                        : sort.Where(s => String.IsNullOrEmpty(s.SortExpressionScope))).ToArray()).ToReadOnlyList();
                            }
                        }

                        int[] levels = null;
                        if (levelFn != null)
                        {
                            var hier = levelFn(members, m => m.Header).ToList();
                            members = hier.Select(p => p.Value).Memoize();
                            levels = hier.Select(p => p.Key).ToArray();
                        }

                        // Instance contexts are created under the collection's parent, so a
                        // collection context is never an ancestor of its instances' contexts.
                        var ctxs = MakeContexts(ctx.Parent, members, levels, compileContext);
                        ctxs = sortFn(filterFn(ctxs));

                        // prevCell is shared by the child lists of every instance of this
                        // collection, so each child context's Previous is the child context
                        // created just before it, in the order the child lists are enumerated;
                        // running values therefore continue from one instance's children into the
                        // next.
                        EvalContext prevCell = null;

                        // Each instance gets this definition's leaf index and its own aggregate
                        // id, which later finds its body row or cell.
                        return ctxs.Select(mx => new
                        {
                            mx,
                            t = mx.Member
                        }).Select(a => TxMember.Create(a.mx, headerFn(a.mx), false, defIndex, a.t.Id, idFn,       // member
                            () =>                                                                                // members
                                membersFn.ZipEx(a.t.Members, (fn, t) => fn(
                                    prevCell = new EvalContext(t, a.mx, prevCell),
                                    idFn))));
                    };
                    // The collection itself has no header and no leaf or aggregate id.
                    return TxMember.Create(ctx, null, true, -1, -1, idFn, makeMembersFn);
                }

                {
                    // A static member's header is evaluated at once; its children get fresh
                    // contexts without a previous sibling.
                    var header = headerFn(ctx);
                    return TxMember.Create(ctx, header, false, defIndex, member.Id, idFn,
                        () => membersFn.ZipEx(member.Members, (fn, m) => fn(new EvalContext(m, ctx), idFn)));
                }
            };
        }

        private static IEnumerable<EvalContext> MakeContexts(EvalContext parent,
            Collections.IReadOnlyList<DataTree<Aggregate>.TablixMember> members, int[] levels, CompileContext compileContext)
        {
            //make evalcontext level by level
            EvalContext prevCell = null;
            // Same as the scope overload, except the contexts wrap tablix members, whose Header
            // serves as the scope, and the scope set is passed positionally to the member
            // constructor.
            int i = 0;
            foreach (var member in members)
            {
                var level = levels != null ? levels[i] : 0;
                var current = new EvalContext(member, parent, prevCell, compileContext.ScopeRunningValues)
                {
                    Level = level
                };
                if (prevCell == null)
                    RunningValueImpl.SeedRunningValues(current, compileContext.RunningValues);
                if (levels != null)
                {
                    var index = i;
                    // The position is copied so the closure does not see the loop counter's later
                    // values.
                    current.GetDescendants = () => GetDescendants(members, levels, index);
                }
                yield return current;
                prevCell = current;
                ++i;
            }
        }

        private static IEnumerable<DataTree<Aggregate>.Scope> GetDescendants(
            Collections.IReadOnlyList<DataTree<Aggregate>.TablixMember> members, int[] levels, int index)
        {
            // Returns the headers of the members after index that lie deeper than it, stopping at
            // the first member at the same or a shallower level.
            var level = levels[index];
            for (int j = index + 1; j < members.Count; ++j)
            {
                if (levels[j] <= level)
                    break;
                yield return members[j].Header;
            }
        }

        private delegate DataTree<object>.DataRegion RegionFn(EvalContext ctx);

        private delegate DataTree<object>.Scope ScopeFn(EvalContext ctx);

        private delegate TxMember MemberFn(EvalContext ctx, TablixImpl.IdFn<TxMember> idFn);

        private delegate int MemberIndexFn(Def.TablixMember member);

        private static MemberIndexFn MakeMemberIndexFn()
        {
            int index = 0;
            // Each call returns a numbering function with its own counter: non-leaf definitions
            // get -1 and leaves get 0, 1, 2 and so on in call order.
            return member => !member.IsLeaf() ? -1 : index++;
        }

        /// <summary>
        /// Compile-time state of one nesting level. RunningValues lists the aggregate indexes that
        /// contexts at this level seed as running values, and ScopeRunningValues those that
        /// contexts given this set accumulate across siblings instead of taking the current value.
        /// Row, Column and Tablix are copied from the parent so anything nested in a body cell
        /// keeps the cell's position; Name is not copied.
        /// </summary>
        private class CompileContext
        {
            public readonly HashSet<int> ScopeRunningValues = new HashSet<int>();

            public readonly HashSet<int> RunningValues = new HashSet<int>();

            public CompileContext Parent { get; private set; }
            public CompileContext Tablix { get; set; }

            public string Name { get; set; }

            public int Row { get; set; }
            public int Column { get; set; }


            public CompileContext(CompileContext parent = null)
            {
                Parent = parent;
                if (parent != null)
                {
                    Row = parent.Row;
                    Column = parent.Column;
                    Tablix = parent.Tablix;
                }
            }

        }

        /// <summary>
        /// Runtime view of one aggregate scope, linked to its enclosing context, its previous
        /// sibling and, for body cells, the column member context; it answers aggregate, level,
        /// running-value and previous-scope requests from compiled expressions. CellRunningValues
        /// holds a cell's own cell running values, and ScopeCellRunningValues the accumulators a
        /// scope keeps for the cells under it.
        /// </summary>
        private class EvalContext : IAggregateContext, ExpressionEvaluation.Eval.IContext
        {
            public readonly EvalContext Parent;
            public readonly EvalContext Column;
            public readonly EvalContext Previous;
            public readonly DataTree<Aggregate>.DataRegion Region;
            public readonly DataTree<Aggregate>.Scope Scope;
            public readonly DataTree<Aggregate>.TablixMember Member;

            public readonly Dictionary<int, Aggregate> RunningValues = new Dictionary<int, Aggregate>();
            public readonly Dictionary<CellAggregateKey, Aggregate> CellRunningValues = new Dictionary<CellAggregateKey, Aggregate>();
            public readonly Dictionary<ScopeCellAggregateKey, Aggregate> ScopeCellRunningValues = new Dictionary<ScopeCellAggregateKey, Aggregate>();
            public readonly HashSet<int> ScopeRunningValues;

            /// <summary>
            /// Depth in a recursive hierarchy; stays 0 when no hierarchy applies.
            /// </summary>
            public int Level;

            /// <summary>
            /// Set only inside a recursive hierarchy, where it yields the scopes of all deeper
            /// items that follow this one.
            /// </summary>
            public Func<IEnumerable<DataTree<Aggregate>.Scope>> GetDescendants;

            /// <summary>
            /// Casts each region of the scope to a list and makes a fresh context without previous
            /// sibling for each of its groups; a new sequence is built on each read. FindPrevious
            /// uses it to step down to the last descendant.
            /// </summary>
            public IEnumerable<EvalContext> Children => Scope.Regions
                .SelectMany(r => ((DataTree<Aggregate>.List) r).Groups.Select(g => new EvalContext(g, this)))
                .Memoize();

            public RecordSet Data => RecordSet.Empty;

            /// <summary>
            /// Taken from the constructor argument, or inherited from the parent when none is
            /// given.
            /// </summary>
            public IExpressionContext App { get; private set; }

            // ReSharper disable once TooManyDependencies
            public EvalContext(DataTree<Aggregate>.Scope scope, EvalContext parent, EvalContext previous = null, EvalContext column = null, IExpressionContext expressionContext = null, HashSet<int> scopeRunningValues = null)
            {
                // Scope, Previous and ScopeRunningValues must be set before CombineRunningValues
                // runs, since it reads all three. A context with a previous sibling takes that
                // sibling's scope set, so every context in one chain shares the set given to its
                // first context.
                Scope = scope;
                Parent = parent;
                Previous = previous;
                Column = column;
                App = expressionContext == null && parent != null ? parent.App : expressionContext;
                ScopeRunningValues = previous != null ? previous.ScopeRunningValues : scopeRunningValues;
                RunningValueImpl.CombineRunningValues(this);
            }

            public EvalContext(DataTree<Aggregate>.DataRegion region, EvalContext parent, EvalContext previous = null, IExpressionContext expressionContext = null, HashSet<int> scopeRunningValues = null)
                : this(region.Scope, parent, previous, expressionContext: expressionContext, scopeRunningValues: scopeRunningValues)
            {
                // The region's scope was used as the context's scope; the region is kept so region
                // lookups can find it.
                Region = region;
            }

            public EvalContext(DataTree<Aggregate>.TablixMember member, EvalContext parent, EvalContext previous = null, HashSet<int> scopeRunningValues = null)
                : this(member.Header, parent, previous, scopeRunningValues: scopeRunningValues)
            {
                // A member context uses the member's header as its scope.
                Member = member;
            }

            IAggregateContext IAggregateContext.Parent => Parent;

            IAggregateContext IAggregateContext.Previous => Previous;

            public IAggregateContext FindPrevious(PathItem[] path)
            {
                return PreviousImpl.FindPrevious(this, path);
            }

            public Variant GetLevel(int parent, int axis)
            {
                // Axis 0 starts from this context, any other axis from the column context, and the
                // start then moves parent levels up. When that leaves no context or an empty
                // scope, the column context's level is used, or 0 when there is no column.
                var ctx = axis == 0 ? this : Column;
                while (ctx != null && parent-- > 0)
                {
                    ctx = ctx.Parent;
                }

                if (ctx == null || ctx.Scope.IsEmpty)
                {
                    if (Column == null)
                    {
                        return Variant.Zero;
                    }
                    return new Variant(GetColumnLevel());
                }

                return new Variant(ctx.Level);
            }

            public Variant GetCrossAggregate(int rowMemberId, int rowDistance, int colMemberId, int colDistance, int exprIndex)
            {
                //The aggregate results for levels on an edge of the tablix are placed in the statically generated rows or columns.
                var tablix = GetTablix(this);
                // Reads an aggregate from another cell of the nearest tablix body. A distance of 0
                // uses the current row or column member; otherwise FindParent picks a context
                // along the chain, its child member at the given index is followed down through
                // first children to a leaf, and the leaf's id selects the body row or cell. Null
                // is returned when there is no tablix or no context at the requested distance.
                if (tablix == null)
                {
                    return Variant.Null;
                }

                //Because header directly for tablix is not a DataTree<Aggregate>.TablixMember type, it's null
                var rowCtx = FindParent(rowDistance,Parent);
                if (rowCtx == null)
                {
                    return Variant.Null;
                }
                var colCtx = FindParent(colDistance, Column);
                if (colCtx == null)
                {
                    return Variant.Null;
                }
                //need find parent's members and find wanted member
                var rowId = rowDistance == 0 ? Parent.Member.Id : GetLeaf(rowCtx.Member.Members[rowMemberId]).Id;
                var colId = colDistance == 0 ? this.Column.Member.Id : GetLeaf(colCtx.Member.Members[colMemberId]).Id;
                return tablix.Body[rowId].Cells[colId].Values[exprIndex].GetValue();
            }

            private static DataTree<Aggregate>.TablixMember GetLeaf(DataTree<Aggregate>.TablixMember currentMember)
            {
                // Follows first children until a member has none; a member without children is
                // returned as is.
                while (currentMember.Members.Count > 0)
                {
                    currentMember = currentMember.Members[0];
                }
                return currentMember;
            }

            private static EvalContext FindParent(int parent, EvalContext ctx)
            {
                // Collection contexts are skipped, so the distance counts only group instances and
                // static members.
                return ctx.Recursive(x => x.Parent).Where(x => !x.Member.IsCollection).Skip(parent).FirstOrDefault();
            }

            private int GetColumnLevel()
            {
                // Returns the column context's level or, when that is 0, the first non-zero level
                // among its ancestors: a column at level 0 whose parent is at level 2 gives 2. It
                // stays 0 when no ancestor has a non-zero level.
                var level = this.Column.Level;
                var pcolumn = this.Column.Parent;
                while (level == 0 && pcolumn != null)
                {
                    level = pcolumn.Level;
                    pcolumn = pcolumn.Parent;
                }
                return level;
            }

            public Variant GetAggregate(int index, int parent, int axis, bool recursive)
            {
                // Selects the row or column context and climbs parent levels. With recursive set
                // and a hierarchy present, the value at index is combined with the values of all
                // descendants: an own sum of 3 with descendants of 4 and 5 gives 12.
                var ctx = axis == 0 ? this : Column;
                while (ctx != null && parent-- > 0)
                {
                    ctx = ctx.Parent;
                }

                if (ctx == null || ctx.Scope == null)
                {
                    return Variant.Null;
                }


                var aggregate = ctx.Scope.Values[index];
                if (recursive && ctx.GetDescendants != null)
                {
                    aggregate = ctx.GetDescendants().Aggregate(aggregate, (a, b) => a.Combine(b.Values[index]));
                }

                return aggregate.GetValue();
            }

            public Variant GetRegionAggregate(int index, int parent, int region)
            {
                // Climbs parent levels, then reads the aggregate at index from the scope of that
                // scope's region-th nested region.
                var ctx = this;
                while (ctx != null && parent-- > 0)
                {
                    ctx = ctx.Parent;
                }

                if (ctx == null || ctx.Scope == null)
                {
                    return Variant.Null;
                }

                return ctx.Scope.Regions[region].Scope.Values[index].GetValue();
            }

            public Aggregate GetRunningValue(int index)
            {
                // Throws when the index was not seeded for this context, that is when no compiled
                // GetRunningValue registered it at this level.
                return RunningValues[index] ;
            }

            public Variant GetRunningValue(int[] aggregates)
            {
                return RunningValueImpl.GetRunningValue(this, aggregates);
            }

            public Variant GetCellRunningValue(int[] data)
            {
                return RunningValueImpl.GetCellRunningValue(this, data);
            }

            public DataTreeSort[] GetSort(InteractiveSortState store, Def.Content details, Def.Content result)
            {
                // Collects interactive sorts stored under the scope ids of this context and its
                // ancestors, nearest first. A sort expression already taken is skipped further up,
                // and an aggregate with an explicit scope is skipped unless its scope matches the
                // sort's scope. Returns null when the store is empty or nothing applies.
                if (store == null || store.Count == 0)
                    return null;

                // The aggregate half holds one value per distinct aggregate, so a field of the
                // original content is read at the index its result field names, GetAggregate(i).
                int ValueIndex(int field) => field >= 0 && result.Fields[field] is FunctionExpressionInfo f && f.MethodName == "GetAggregate" && f.Arguments.Length == 1
                    ? Convert.ToInt32(f.Arguments[0].EvalConst(), CultureInfo.InvariantCulture)
                    : -1;

                var set = new HashSet<ExpressionInfo>();
                var sort = new List<DataTreeSort>();
                for (var ctx = this; ctx != null; ctx = ctx.Parent)
                    if (store.Get(ctx.Scope.Id) is InteractiveSort[] conf)
                        foreach (var s in conf)
                        {   
                            var agg = AggregateHelper.Describe(s.SortExpression as FunctionExpressionInfo);

                            if(agg != null && agg.IsScopeSpecified && agg.ScopeName != s.SortExpressionScope)
                                continue; //all sort specification for bulk data descriptors should match scope

                            if(set.Contains(s.SortExpression))
                                continue;
                            
                            // An expression that is not described as an aggregate, or has no
                            // arguments, is looked up as a whole field of details; otherwise the
                            // first details field calling the same aggregate function with an
                            // equal first argument matches. The details position is then mapped to
                            // a value index through ValueIndex.
                            var idx = ValueIndex(agg == null || agg.Arguments == null || agg.Arguments.Length == 0 ?
                                details.IndexOfListField(s.SortExpression) :
                                //for Sum(...) search for any field with aggregate "Sum(...)"
                                Array.FindIndex(details.Fields, fld =>
                                {
                                    if (!(fld is FunctionExpressionInfo f))
                                        return false;
                                    return f.MethodName == AggregateFunctions.Name(agg.Func)
                                            && f.Arguments.Any()
                                            && f.Arguments[0].Equals(agg.Arguments[0]);
                                }));

                            // A match sorts by the precomputed value at its index; otherwise the
                            // expression itself is compiled and evaluated per item.
                            if (idx >= 0)
                                sort.Add(new DataTreeSort(s.SortExpressionScope, idx, s.Direction));
                            else
                                sort.Add(new DataTreeSort(s.SortExpressionScope, ExpressionEvaluation.Eval.Compile(s.SortExpression.Replace( // when replacing fields with GetValue(index)
                                    expr =>                                                             // need to ensure the GetValue returns same type as the original expression
                                        {
                                            // A subexpression that equals a details field with a
                                            // value index is replaced by GetValue of that index,
                                            // keeping the field's result type; others stay
                                            // unchanged.
                                            var i = ValueIndex(Array.FindIndex(details.Fields, fld => fld == expr));
                                            if (i < 0)
                                                return expr;
                                            return new FunctionExpressionInfo("", expr.ResultType, null, "GetValue",
                                                new ConstantExpressionInfo("", i, ExpressionResultType.Number, true));
                                        })), s.Direction));

                            set.Add(s.SortExpression);
                        }

                return sort.Count == 0 ? null : sort.ToArray();
            }
        }

        //To support cell runningvalue use Previous cell, need store the cells's runningvalue aggregates in datatree generator
        private struct ScopeCellAggregateKey
        {
            /// <summary>
            /// Key of one cell running value as registered at compile time: aggregate index, row
            /// and column scope distances, and the body row, column and tablix name of the
            /// declaring cell. Default struct equality compares all six fields, so the same
            /// expression in different cells keeps separate accumulators.
            /// </summary>
            public readonly int Index;
            public readonly int RowScopeDistance;
            public readonly int ColScopeDistance;
            public readonly int Row;
            public readonly int Column;
            public readonly string Name;

            public ScopeCellAggregateKey(int index, int rowScopeDistance, int colScopeDistance, int row, int col, string name)
            {
                Index = index;
                RowScopeDistance = rowScopeDistance;
                ColScopeDistance = colScopeDistance;
                Row = row;
                Column = col;
                Name = name;
            }
        }


        /// <summary>
        /// Key of a cell running value within one cell context. Row and Column hold the two scope
        /// distances, both when converted from a ScopeCellAggregateKey and when GetCellRunningValue
        /// builds it from its arguments.
        /// </summary>
        private struct CellAggregateKey
        {
            public int Index;
            public int Row;
            public int Column;

            public CellAggregateKey(int index, int row, int col)
            {
                Index = index;
                Row = row;
                Column = col;
            }
            
            public CellAggregateKey(ScopeCellAggregateKey scopeCellAggregateKey)
            {
                Index = scopeCellAggregateKey.Index;
                Row = scopeCellAggregateKey.RowScopeDistance;
                Column = scopeCellAggregateKey.ColScopeDistance;
            }

        }

        /// <summary>
        /// Finds the context of the scope before the current one along a path of scope items.
        /// Outside a tablix it records each level's key values, finds the previous scope at the
        /// outermost path level and replays the path downward matching those keys; inside a tablix
        /// it walks the path to a previous sibling and descends through row or column members.
        /// </summary>
        private static class PreviousImpl
        {
            public static IAggregateContext FindPrevious(EvalContext current, PathItem[] path)
            {
                if (path.Length > 0 && path[0].Type == PathItemType.Tablix)
                {
                    return FindPreviousInTablix(current, path);
                }
                // Collects key values upward from the current context and returns the context
                // path.Length levels up, or null when the chain is shorter than the path.
                var parent = FindParent(current, path, out var prevKeys);
                
                if (parent == null)
                {
                    return null;
                }

                // The previous scope is found at that outer level, and the path below it is then
                // replayed inside it.
                var prev = FindPrevious(parent);
                if (prev == null)
                {
                    return null;
                }

                // Keys and path are reversed so the descent starts at the outermost level.
                prevKeys.Reverse();
                path = path.Reverse().ToArray();
                
                var ctx = prev;
                var s = prev.Scope;
                var key = 0;
                var list = prev.Region as DataTree<Aggregate>.List;
                while (key < path.Length)
                {
                    var item = path[key];
                    // Region items select a nested list by index; group items select the group of
                    // the current list whose values at the item's indexes equal the recorded keys.
                    // A missing scope, list or group ends the search with null.
                    if (item.IsRegion)
                    {
                        if (s == null)
                        {
                            return null;
                        }
                        list = s.Regions.ElementAtOrDefault(item.Indexes[0]) as DataTree<Aggregate>.List;
                        if (list == null)
                        {
                            return null;
                        }
                        ctx = new EvalContext(list, ctx);
                    }
                    else
                    {
                        if (list == null)
                        {
                            return null;
                        }

                        s = list.Groups.FirstOrDefault(g =>
                        {
                            var ec = new EvalContext(g, ctx);
                            return EqualityImp.ArrEq(item.Indexes.Select(t => ec.Scope.Values[t].GetValue()).ToArray(),
                                prevKeys[key].ToArray());
                        });
                        if (s == null)
                        {
                            return null;
                        }

                        ctx = new EvalContext(s, ctx);
                    }

                    ++key;
                }
                return s != null ? ctx : null;
            }

            private static EvalContext FindPrevious(EvalContext ctx)
            {
                // Returns the previous sibling when there is one. Otherwise it climbs until an
                // ancestor has a previous sibling, counting region levels passed, then descends up
                // to that many times through the last child, stopping early at a context with no
                // children. Null when no ancestor has a previous sibling.
                var prev = ctx.Previous;
                if (prev != null)
                    return prev;

                var up = 1;
                var c = ctx.Parent;
                while (c != null)
                {
                    prev = c.Previous;
                    if (prev != null)
                        break;

                    c = c.Parent;
                    if (c?.Region != null)
                        ++up;
                }

                if (prev != null)
                {
                    while (up-- > 0)
                    {
                        var last = prev.Children?.LastOrDefault();
                        if (last == null)
                            break;
                        prev = last;
                    }

                    return prev;
                }

                return null;
            }

            private static EvalContext FindParent(EvalContext scope, IEnumerable<PathItem> path, out List<List<Variant>> prevKeys)
            {
                // Region items record an empty key list, so keys stay aligned with path positions.
                prevKeys = new List<List<Variant>>();

                foreach (var item in path)
                {
                    if (scope == null)
                        break;

                    var prevKey = new List<Variant>();

                    if (!item.IsRegion)
                    {
                        prevKey.AddRange(item.Indexes.Select(t => scope.Scope.Values[t].GetValue()));
                    }

                    prevKeys.Add(prevKey);
                    scope = scope.Parent;
                }

                return scope;
            }

            private static IAggregateContext FindPreviousInTablix(EvalContext expressionContext, PathItem[] path)
            {
                //EvalContext navigate from the current tablix's child(datacell or member)
                //member's parent is members collection
                //datacell's parent is tablix's datacell collection, include current expression context 
                var tablix = GetTablix(expressionContext);

                

                path = path.Skip(1).ToArray();

                // A Column item right after the tablix marks the column axis; for a context
                // without a column the item is dropped, yet the top-level member list is still
                // taken from the column side.
                var columnContext = path.Length > 0 && path[0].Type == PathItemType.Column;
                var noColumn = expressionContext.Column == null;
                if (columnContext && noColumn)
                {
                    //for aggregate on rowgroup or columngroup,ignore column item in path
                    path = path.Skip(1).ToArray();
                }
                var scopePath = new Stack<ScopePathItem>();

                EvalContext curr = expressionContext;
                var scopeFound = false;
                var done = false;
                for (int i = 0; i < path.Length; i++)
                {
                    var item = path[i];
                    switch (item.Type)
                    {
                        case PathItemType.Scope:
                        {
                            scopeFound = true;
                            break;
                        }

                        case PathItemType.Member:
                        {
                            scopePath.Push(ScopePathItem.Idx(item.Indexes[0]));
                            break;
                        }

                        case PathItemType.Group:
                        {
                            if (!scopeFound)
                            {
                                if (curr.Member?.Header?.Values.Length > 0)
                                {
                                    //if it doesn't have header(header is null) or it doesn't have group fields(header.Values.Length == 0), it won't work
                                    var values = curr.Member.Header.Values.Select(x => x.GetValue()).ToArray();
                                    //add current value to the value stack
                                    scopePath.Push(ScopePathItem.Values(values));
                                }
                                curr = curr.Parent;
                            }
                            else if (curr.Previous != null)
                            {
                                curr = curr.Previous;
                                done = true;
                            }
                            else
                            {
                                scopePath.Push(ScopePathItem.Last());
                                curr = curr.Parent;
                            }

                            break;
                        }

                        case PathItemType.Column:
                            curr = curr.Column;
                            break;

                        default:
                            curr = curr.Parent;
                            break;
                    }

                    if (done)
                        break;
                }

                // Without reaching a previous sibling there is no previous scope.
                if (!done)
                    return null;

                DataTree<Aggregate>.TablixMember member;

                {
                    // When curr is not a member context, member is null and the descent starts at
                    // the tablix's top-level row or column members.
                    var ctx = curr;
                    member = ctx.Member;
                }

                // The stack gives items back outermost first, the reverse of the order they were
                // pushed while climbing.
                while (scopePath.Count > 0)
                {
                    var pathItem = scopePath.Pop();
                    var nextScope = member != null
                        ? member.Members.ToArray()
                        : (columnContext ? tablix.ColumnMembers : tablix.RowMembers);

                    switch (pathItem.Type)
                    {
                        case ScopePathItemType.Index:
                        {
                            // Index and Last pick a member by position; Values picks the member
                            // whose header values equal the recorded ones, or null when none does.
                            member = nextScope[pathItem.Index];
                            break;
                        }

                        case ScopePathItemType.Last:
                        {
                            member = nextScope.Last();
                            break;
                        }

                        case ScopePathItemType.Values: //need to find the exact member in the collection
                        {
                            member = nextScope.FirstOrDefault(x => EqualityImp.ArrEq(x.Header.Values.Select(y => y.GetValue()).ToArray(), pathItem.ScopeValues));
                            break;
                        }
                    }

                    // Collection members get no context of their own, as instance contexts
                    // elsewhere are parented under the collection's parent.
                    if (member != null && !member.IsCollection)
                    {
                        curr = new EvalContext(member, curr);
                    }
                }

                if (member == null)
                {
                    return null;
                }

                // A context without a column gets the member's header scope.
                if (noColumn)
                {
                    return new EvalContext(member.Header, curr);
                }

                // A negative id selects no body row or cell, so there is no previous scope.
                if (member.Id < 0)
                {
                    return null;
                }

                // Along rows the new row is paired with the current column leaf; along columns the
                // current row is paired with the new column, and the context found becomes the
                // cell's Column.
                if (!columnContext)
                {
                    return new EvalContext(tablix.Body[member.Id].Cells[expressionContext.Column.Member.Id], curr);
                }
                
                return new EvalContext(tablix.Body[expressionContext.Parent.Member.Id].Cells[member.Id],
                        expressionContext.Parent, null, curr);
            }

            /// <summary>
            /// One step of the downward descent: a member by index, the last member, or the member
            /// with given header values.
            /// </summary>
            private class ScopePathItem
            {
                public ScopePathItemType Type;
                public Variant[] ScopeValues;
                public int Index;

                public static ScopePathItem Values(Variant[] values)
                {
                    return new ScopePathItem
                    {
                        Type = ScopePathItemType.Values,
                        ScopeValues = values
                    };
                }

                public static ScopePathItem Last()
                {
                    return new ScopePathItem
                    {
                        Type = ScopePathItemType.Last
                    };
                }

                public static ScopePathItem Idx(int idx)
                {
                    return new ScopePathItem
                    {
                        Type = ScopePathItemType.Index,
                        Index = idx
                    };
                }

                public override string ToString()
                {
                    switch (Type)
                    {
                        case ScopePathItemType.Last:
                            return "Last";
                        case ScopePathItemType.Index:
                            return $"Index({Index})";
                        case ScopePathItemType.Values:
                            return $"Values({String.Join(",", ScopeValues)})";
                        default:
                            return base.ToString();
                    }
                }

            }

            private enum ScopePathItemType
            {
                Values,

                Index,

                Last,
            }
        }

        /// <summary>
        /// Keeps and reads running values. Contexts seed their registered indexes from their own
        /// aggregates, later siblings combine the previous running value with their own in the
        /// EvalContext constructor, and reads add the running values of previous siblings of
        /// ancestors so a value runs on across groups.
        /// </summary>
        private static class RunningValueImpl
        {
            /// <summary>
            /// Get the runningvalue for "RunningValue(Fields.Fld2 + Fields.Fld1, Sum), vars are the string of Aggregate.OperatorCode+AggregateIndex 
            /// for precalc value combine, datatreegenerator will use scope.runningvalue to short circuit.
            /// </summary>
            /// <param name="scope"></param>
            /// <param name="aggregateIndexes"></param>
            /// <returns></returns>
            public static Variant GetRunningValue(EvalContext scope, int[] aggregateIndexes)
            {
                // Returns Null for no indexes. The first index is read from this context; indexes
                // from the second to the one before last are read from the previous sibling of the
                // parent, grandparent and so on, and combined. For 5,7,9 the result is this
                // context's running value 5 combined with the parent's previous sibling's 7; with
                // three or more the last index is not read, and with one or two only the first
                // counts.
                if (aggregateIndexes.Length == 0)
                    return Variant.Null;
                var value = scope.GetRunningValue(aggregateIndexes[0]);
                var context = scope.Parent;
                foreach (var index in aggregateIndexes.Take(Math.Max(aggregateIndexes.Length - 1, 1)).Skip(1))
                {
                    var prevValue = context.Previous?.GetRunningValue(index);
                    context = context.Parent;
                    if (prevValue != null)
                    {
                        //Keep this result aggregate
                        value = value != null ? value.Combine(prevValue) : prevValue;
                    }
                }

                return value != null ? value.GetValue() : Variant.Null;
            }

            /// <summary>
            /// data holds the aggregate index, the row and column scope distances and, from the fourth item on,
            /// the running value indexes of the scopes outside the last tablix.
            /// the result is based on the previous value combined with the current value
            /// </summary>
            /// <param name="scope"></param>
            /// <param name="data"></param>
            /// <returns></returns>
            public static Variant GetCellRunningValue(EvalContext scope, int[] data)
            {
                // The context must lie inside a tablix, since the walk starts at the parent of the
                // outermost tablix context; there must also be a context for each further index.
                // The outer values are combined first, then with the cell's own running value
                // keyed by index and the two distances, which is returned alone when no outer
                // value exists.
                var ctx = scope;
                Aggregate prevAggregate = null;
                ctx = GetLastTablixContext(ctx);
                ctx = ctx.Parent;
                // Each scope above the tablix adds the running value of its previous sibling, so
                // the cell's value runs on across the outer groups too.
                foreach (var index in data.Skip(3))
                {
                    var prevValue = ctx.Previous?.GetRunningValue(index);
                    ctx = ctx.Parent;
                    if (prevValue != null)
                    {
                        //Keep this result aggregate
                        prevAggregate = prevAggregate != null ? prevAggregate.Combine(prevValue) : prevValue;
                    }
                }

                if (prevAggregate == null)
                {
                    return scope.CellRunningValues[new CellAggregateKey(data[0], data[1], data[2])].GetValue();
                }

                return prevAggregate.Combine(scope.CellRunningValues[new CellAggregateKey(data[0], data[1], data[2])])
                    .GetValue();
            }

            /// <summary>
            /// A running value that is already there is kept.
            /// </summary>
            public static void SeedRunningValues(EvalContext ctx, IEnumerable<int> runningValues)
            {
                foreach (var runningValue in runningValues)
                {
                    // Values come from the context's own aggregate scope at each registered index.
                    ctx.RunningValues.TryAdd(runningValue, ctx.Scope.Values[runningValue]);
                }
            }

            public static void CombineRunningValues(EvalContext ctx)
            {
                // Runs from the EvalContext constructor. Every key of the previous sibling is
                // carried over, so a chain keeps the keys its first context was seeded with. A key
                // in the scope set, or any key when the set is null, accumulates: a previous 10
                // and a current 5 give 15 for a sum; other keys take 5.
                if (ctx.Previous == null)
                    return;

                //For multilevel scope agg, only inner scope's contextRunningValues aggregate should combine current value. 
                //The outer scope's contextRunningValues only need current value.
                foreach (var prevValue in ctx.Previous.RunningValues)
                {
                    if (ctx.ScopeRunningValues == null || ctx.ScopeRunningValues.Contains(prevValue.Key))
                    {
                        var prevAggregate = prevValue.Value;
                        var aggregate = ctx.Scope.Values[prevValue.Key];
                        var currValue = prevAggregate.Combine(aggregate);
                        ctx.RunningValues.Add(prevValue.Key, currValue);
                    }
                    else
                    {
                        var currValue = ctx.Scope.Values[prevValue.Key];
                        ctx.RunningValues.Add(prevValue.Key, currValue);
                    }
                }
            }

            public static void CombineCellRunningValues(EvalContext ctx, IEnumerable<ScopeCellAggregateKey> cellRunningValues)
            {
                // based on row/col scope name dist,combine/update cell running values
                foreach (var scopeCell in cellRunningValues)
                {
                    // A row distance picks the context that many levels above the cell's row
                    // member context, and a column distance does the same from the column context,
                    // replacing the row choice when both are set. With neither, the outermost
                    // tablix context holds the accumulator.
                    EvalContext scopeCtx = null;
                    if (scopeCell.RowScopeDistance > -1)
                    {
                        scopeCtx = FindCellScope(ctx.Parent, scopeCell.RowScopeDistance);
                    }
                    if (scopeCell.ColScopeDistance > -1)
                    {
                        scopeCtx = FindCellScope(ctx.Column, scopeCell.ColScopeDistance);
                    }

                    if (scopeCtx == null)
                    {
                        //find the last tablix's context for store cell's cellrunningvalue
                        scopeCtx = GetLastTablixContext(ctx);
                    }

                    // The accumulator on the chosen scope context is shared by all cells evaluated
                    // under it, so cells add up in evaluation order: an accumulator of 7 and a
                    // cell value of 3 give the cell 10 and set the accumulator to 10. A cell that
                    // already holds the key is not counted again.
                    if (scopeCtx.ScopeCellRunningValues.ContainsKey(scopeCell))
                    {
                        //if the cell has no value yet, combine the current value with the scope's cell running value
                        var key = new CellAggregateKey(scopeCell);
                        if (!ctx.CellRunningValues.ContainsKey(key))
                        {
                            var prevValue = scopeCtx.ScopeCellRunningValues[scopeCell].Combine(ctx.Scope.Values[scopeCell.Index]);
                            ctx.CellRunningValues.Add(key, prevValue);
                            scopeCtx.ScopeCellRunningValues[scopeCell] = prevValue;
                        }
                    }
                    else
                    {
                        // The first cell under a scope starts the accumulator with its own value.
                        var value = ctx.Scope.Values[scopeCell.Index];
                        ctx.CellRunningValues.Add(new CellAggregateKey(scopeCell), value);
                        scopeCtx.ScopeCellRunningValues.Add(scopeCell, value);
                    }
                }
            }

            private static EvalContext GetLastTablixContext(EvalContext ctx)
            {
                // Walks the whole parent chain, not counting ctx itself, and keeps the last tablix
                // context met, which is the outermost; null when there is none.
                EvalContext parent = null;
                var cur = ctx;
                while (cur.Parent != null)
                {
                    cur = cur.Parent;
                    if (cur.Region is DataTree<Aggregate>.Tablix)
                    {
                        parent = cur;
                    }
                }

                return parent;
            }

            private static EvalContext FindCellScope(EvalContext nearestContext, int distance)
            {
                // Climbs distance parents; a distance of 0 returns the given context.
                var result = nearestContext;
                for (int i = 0; i < distance; ++i)
                {
                    result = result.Parent;
                }

                return result;
            }

        }
    }
}
