/*
 * Rewrites report expressions so that aggregate-style calls become calls that refer to aggregates
 * registered on an AggregateScope tree. RequestExpression is the entry point. Empty and constant
 * expressions pass through unchanged. An expression with no aggregate-like node is wrapped in
 * First. Any other expression is walked by RequestAggregates, which rebuilds function, compound
 * and cast nodes and hands Previous, Level, RunningValue, CrossAggregate and RowNumber to
 * dedicated helpers. Every route ends in InsertAggregate on some scope, and the returned index is
 * embedded in a generated call such as GetAggregate, GetRegionAggregate, GetCrossAggregate or
 * GetRunningValue, together with scope distances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.Expressions.Tools;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing
{
    internal static class ExpressionProcessor
    {
        /// <summary>
        /// Compared case-insensitively with method names in RequestAggregates and used in the trace
        /// messages; ContainsAggregates spells the same name as a literal.
        /// </summary>
        static string CrossAggregateFnName = "CrossAggregate";

        /// <summary>
        /// Argument order is expression, function name, column scope name, row scope name. The row
        /// scope is searched upward from scope.Parent and the column scope from scope.Column; each
        /// distance counts the parent hops taken. When either found scope belongs to a Tablix, the
        /// call collapses to an ordinary scoped aggregate over the other axis's name. When both
        /// distances are zero it becomes an unscoped aggregate. Otherwise it is registered on a
        /// CrossScope.
        /// </summary>
        private static ExpressionInfo RequestCrossAggregate(AggregateScope scope, FunctionExpressionInfo fn)
        {
            //   CrossAggregate(expr, func, scope of column, scope of row)
            if (fn.Arguments.Length < 4)
            {
                // Fewer than four arguments is traced as an error and yields Nothing; extra
                // arguments beyond the fourth are ignored.
                System.Diagnostics.Trace.TraceError(string.Format("The {0} function must be invoked with 4 arguments but invoked with {1}: {2}", CrossAggregateFnName, fn.Arguments.Length, fn));
                return NothingExpressionInfo.Create();
            }

            // The function name must evaluate to a constant string, because it is spliced into new
            // expression text below.
            string funcName = fn.Arguments[1].EvalConstString();


            // The source text of the first argument, not its parsed tree, is reused when building
            // the replacement aggregate strings.
            string expr = fn.Arguments[0].Expression;
            string scopeCol = AggregateHelper.EvalScopeName(fn.Arguments[2]);
            string scopeRow = AggregateHelper.EvalScopeName(fn.Arguments[3]);

            int distanceRow;
            // Because the search starts at scope.Parent, distanceRow 0 means the parent itself
            // carries the row scope name.
            var varRow = FindScope(scope.Parent, scopeRow, out distanceRow);

            int distanceCol;
            var varCol = FindScope(scope.Column, scopeCol, out distanceCol);

            // A name that matches nothing on its chain gives a null scope, which is traced and
            // turned into Nothing.
            if (varRow == null || varCol == null)
            {
                System.Diagnostics.Trace.TraceError(string.Format(
                    "Invalid scope specified for the {0} function: {1}",
                    CrossAggregateFnName,
                    fn));
                return NothingExpressionInfo.Create();
            }

            //  处理表类型
            if (varRow.Region is Def.Tablix)
            {
                // The row check runs first, so when both found scopes are Tablix regions the
                // column scope name is the one used.
                var agg = AggregateHelper.Describe((FunctionExpressionInfo)(ExpressionInfo)("=" + funcName + "(" + expr + ", " + scopeCol + ")"));
                return RequestAggregate(scope, agg);
            }

            //  处理表类型
            if (varCol.Region is Def.Tablix)
            {
                var agg = AggregateHelper.Describe((FunctionExpressionInfo)(ExpressionInfo)("=" + funcName + "(" + expr + ", " + scopeRow + ")"));
                return RequestAggregate(scope, agg);
            }

            // Both names match the nearest scope on their axis, so a plain aggregate in the
            // current scope is enough.
            if (distanceRow == 0 && distanceCol == 0)
            {
                var agg = AggregateHelper.Describe((FunctionExpressionInfo)(ExpressionInfo)("=" + funcName + "(" + expr + ")"));
                return RequestAggregate(scope, agg);
            }

            // 交叉汇总处理
            if (varRow.CrossScope == null || varCol.CrossScope == null)
                return ExpressionInfo.EmptyString;

            //  在当前范围对应的范围定义上保留交叉汇总函数节点
            int index = (distanceRow == 0 ? varCol : varRow).CrossScope.RequestAggregate((FunctionExpressionInfo)(ExpressionInfo)("=" + funcName + "(" + expr + ")"));

            // Example: row CrossScope index 1 at distance 2, column CrossScope index 3 at distance
            // 0, aggregate slot 5 gives "=GetCrossAggregate(1,2,3,0,5)". The slot comes from the
            // row CrossScope unless distanceRow is 0, in which case the column one is used.
            return (ExpressionInfo)("=" + "GetCrossAggregate" + string.Format("({0},{1},{2},{3},{4})", varRow.CrossScope.Index, distanceRow, varCol.CrossScope.Index, distanceCol, index));
        }

        /// <summary>
        /// Walks up the Parent chain comparing names with OrdinalIgnoreCase. distance counts the
        /// hops taken, so a match on the start scope gives 0. The result is null when no ancestor
        /// matches.
        /// </summary>
        private static AggregateScope FindScope(AggregateScope scope,string aggScopeName, out int distance)
        {
            distance = 0;
            while (scope != null && !scope.Name.Equals(aggScopeName, StringComparison.OrdinalIgnoreCase))
            {
                scope = scope.Parent;
                distance++;
            }
            return scope;
        }

        /// <summary>
        /// ContainsAggregates is asked with the current scope, so nodes that the scope itself
        /// resolves to provider aggregate functions also count. Example: "=Fields!A.Value" has none
        /// and becomes a First aggregate registered in this scope.
        /// </summary>
        public static ExpressionInfo RequestExpression(
            AggregateScope scope,
            ExpressionInfo expr
            )
        {
            if (expr.IsNullOrEmpty() || expr.IsConstant)
                return expr;

            if (!ContainsAggregates(expr, false, scope))
                return RequestAggregate(scope, AggregateInfo.First(expr));

            return RequestAggregates(scope, expr);
        }

        /// <summary>
        /// Tries the whole expression first: if the scope maps it to a provider aggregate function,
        /// it is registered under the current scope name. Otherwise an unqualified function call is
        /// matched against aggregate descriptions and then against the special function names.
        /// Anything else is rebuilt node by node, with every child passed back through
        /// RequestExpression. Leaf nodes are returned untouched.
        /// </summary>
        private static ExpressionInfo RequestAggregates(
            AggregateScope scope,
            ExpressionInfo expr)
        {
            if (scope != null)
            {
                AggregateFunction func = scope.ResolveAggregateFunction(expr);
                if (func != AggregateDataProviderExtension.NoAggregate)
                {
                    var aggregateInfo = new AggregateInfo(func, new[] {expr}, scope.Name, recursive: false,
                        isNested: false);
                    return RequestAggregate(scope, aggregateInfo);
                }
            }


            var functionExpr = expr as FunctionExpressionInfo;
            if (functionExpr != null)
            {
                if (functionExpr.Qualifier == null)
                {
                    // First(x), where the scope resolves x itself to an aggregate function,
                    // registers x directly rather than wrapping it in First.
                    if (string.Equals(functionExpr.MethodName, "First", StringComparison.OrdinalIgnoreCase) &&
                        scope != null)
                    {
                        ExpressionInfo firstArg = functionExpr.Arguments.FirstOrDefault();
                        if (firstArg != null)
                        {
                            AggregateFunction func = scope.ResolveAggregateFunction(firstArg);
                            if (func != AggregateDataProviderExtension.NoAggregate)
                            {
                                var aggregateInfo = new AggregateInfo(func, new[] {firstArg}, scope.Name,
                                    recursive: false, isNested: false);
                                return RequestAggregate(scope, aggregateInfo);
                            }
                        }
                    }

                    // Describe yields null for calls that are not recognised aggregates, and the
                    // code then falls through to the special names.
                    AggregateInfo agg = AggregateHelper.Describe(functionExpr);
                    if (agg != null)
                    {
                        // aggregates with no scope inside detail cells are promoted to the nearest named parent scope
                        if (scope.IsDetail && !agg.IsScopeSpecified && scope.Parent != null)
                        {
                            // Unnamed ancestors are skipped. If no ancestor is named, the
                            // aggregate keeps no scope and is registered in the detail scope.
                            AggregateScope root = scope.Parent;
                            while (root != null && string.IsNullOrEmpty(root.Name))
                            {
                                root = root.Parent;
                            }
                            if (root != null && !string.IsNullOrEmpty(root.Name))
                                agg = new AggregateInfo(agg.Func, agg.Arguments, root.Name, agg.IsRecursive, agg.IsNested);
                        }
                        return RequestAggregate(scope, agg);
                    }

                    if (string.Equals(functionExpr.MethodName, "Previous", StringComparison.OrdinalIgnoreCase))
                    {
                        return PreviousImpl.RequestPrevious(scope, functionExpr);
                    }

                    if (string.Equals(functionExpr.MethodName, "Level", StringComparison.OrdinalIgnoreCase))
                    {
                        // Level with no argument gives an empty scope name, which RequestLevel
                        // treats as the nearest recursive group.
                        var scopeName = AggregateHelper.EvalScopeName(functionExpr.Arguments.FirstOrDefault());
                        return RequestLevel(scope, scopeName);
                    }

                    if (string.Equals(functionExpr.MethodName, "RunningValue", StringComparison.OrdinalIgnoreCase))
                    {
                        // A RunningValue call that cannot be described becomes Nothing instead of
                        // being registered.
                        agg = AggregateHelper.DescribeRunningValue(functionExpr);
                        if (agg == null) return NothingExpressionInfo.Create();
                        return RunningValueImpl.RequestRunningValue(scope, agg);
                    }

                    if (string.Equals(functionExpr.MethodName, CrossAggregateFnName, StringComparison.OrdinalIgnoreCase))
                    {
                        return RequestCrossAggregate(scope, functionExpr);
                    }

                    if (string.Equals(functionExpr.MethodName, "RowNumber", StringComparison.OrdinalIgnoreCase))
                    {
                        // RowNumber is described as a running-value aggregate and shares the
                        // RunningValue registration path.
                        agg = AggregateHelper.DescribeRowNumber(functionExpr);
                        return RunningValueImpl.RequestRunningValue(scope, agg);
                    }
                }

                // Identifier qualifiers are kept as they are; any other qualifier is itself
                // rewritten, which is how calls chained on an aggregate result are handled.
                var newQualifier = functionExpr.Qualifier is IdentifierExpressionInfo
                    ? functionExpr.Qualifier
                    : RequestExpression(scope, functionExpr.Qualifier);
                ExpressionInfo[] newArgs = functionExpr.Arguments.Select(a => RequestExpression(scope, a)).ToArray();
                // The node is rebuilt with empty source text but the original result type and
                // method name.
                return new FunctionExpressionInfo("", expr.ResultType, newQualifier, functionExpr.MethodName, newArgs);
            }

            var compoundExpr = expr as CompoundExpressionInfo;
            if (compoundExpr != null)
            {
                // Operands are rewritten independently. For "Sum(x) + y", y has no aggregate, so
                // it becomes its own First aggregate and a separate GetAggregate call.
                ExpressionInfo newInfoLeft = RequestExpression(scope, compoundExpr.InfoLeft);
                ExpressionInfo newInfoRight = RequestExpression(scope, compoundExpr.InfoRight);
                return new CompoundExpressionInfo("", expr.ResultType, newInfoLeft, newInfoRight,
                    compoundExpr.OperatorType);
            }

            var intrinsicCastExpr = expr as IntrinsicCastExpressionInfo;
            if (intrinsicCastExpr != null)
            {
                ExpressionInfo newValue = RequestExpression(scope, intrinsicCastExpr.Value);
                return new IntrinsicCastExpressionInfo("", newValue, expr.ResultType,
                    intrinsicCastExpr.IntrinsicType);
            }

            // all other expressions are copied without modifications
            return expr;
        }

        /// <summary>
        /// Resolution order: an unscoped aggregate goes to the current scope; the Nothing scope
        /// goes to the nearest DataSet scope; a named scope is looked up by name with steps and
        /// axis, then as a data region. If every lookup fails, InvalidScope still registers the
        /// aggregate in the current scope, so callers always get an expression back.
        /// </summary>
        private static ExpressionInfo RequestAggregate(
            this AggregateScope current,
            AggregateInfo agg)
        {
            if (!agg.IsScopeSpecified)
            {
                return InsertAndMakeExpr(agg, current);
            }

            if (agg.IsNothingScope)
            {
                var findDataScope =
                    current.ResolveScope(
                            t => t.Region is Def.DataSet,
                            (scope, steps) => InsertAndMakeExpr(agg, scope, steps));
                return findDataScope ?? InvalidScope(current, agg);
            }

            // incell aggregates, aggregates over regions, Previous aggregates, ResolveScope determine scope by scope name and lexical distance
            var findScope = current.ResolveScope(
                agg.ScopeName,
                (scope, steps, axis) => InsertAndMakeExpr(agg, scope, steps, axis));
            if (findScope != null)
                return findScope;

            // otherwise the scope name is resolved to a data region
            var findRegion = current.ResolveRegionScope(
                agg.ScopeName,
                (scope, steps, region) =>
                { 
                    // Here the aggregate is inserted as described, scope name included, unlike
                    // InsertAndMakeExpr, which clears it first.
                    var index = scope.InsertAggregate(agg); 

                    return (ExpressionInfo)string.Format("=GetRegionAggregate({0}, {1}, {2})", index, steps, region); 
                });

            return findRegion ?? InvalidScope(current, agg);
        }

        /// <summary>
        /// Keeps the recursive flag, then inserts a copy with no scope name and with the recursive
        /// and nested flags cleared, so the scope position is carried only by steps and axis.
        /// Trailing zero arguments are trimmed, but inner zeros are kept. Examples: steps 2, axis
        /// 0, not recursive gives "=GetAggregate(i,2)"; a recursive aggregate with steps 0 and axis
        /// 0 gives "=GetAggregate(i,0,0,1)"; all zeros give "=GetAggregate(i)".
        /// </summary>
        private static ExpressionInfo InsertAndMakeExpr(AggregateInfo agg, AggregateScope scope, int steps = 0, int axis = 0)
        {
            var recursive = agg.IsRecursive ? 1 : 0;
            agg = new AggregateInfo(agg.Func, agg.Arguments, null, false, false);
            int index = scope.InsertAggregate(agg);

            var args = new[] { steps, axis, recursive }.Reverse().SkipWhile(t => t == 0).Reverse().Select(t => t.ToString(CultureInfo.InvariantCulture)).ToArray();
            var additionalArgs = args.Length > 0 ? "," + string.Join(",", args) : "";
            return (ExpressionInfo)string.Format("=GetAggregate({0}{1})", index, additionalArgs);
        }

        /// <summary>
        /// No error is raised for an unresolved scope; the aggregate is placed in the given scope
        /// with zero steps and axis.
        /// </summary>
        private static ExpressionInfo InvalidScope(AggregateScope scope, AggregateInfo agg)
        {
            return InsertAndMakeExpr(agg, scope);
        }

        /// <summary>
        /// Without a name, looks for the first of the scope and its ancestors whose group has a
        /// non-empty Parent expression. Its index, which is its distance from the current scope,
        /// becomes the argument. With a name, ResolveScope supplies steps and axis.
        /// </summary>
        private static ExpressionInfo RequestLevel(AggregateScope current, string scopeName)
        {
            if (string.IsNullOrEmpty(scopeName))
            {
                var scope = current.SelfAndAncestors().AsIndexed().FirstOrDefault(p => p.Item.Group != null && !p.Item.Group.Parent.IsNullOrEmpty());
                // A match at index 0, or no match, maps to the argument-less "=Level()"; a match 2
                // levels up gives "=Level(2)".
                if (scope.Item != null && scope.Index != 0)
                    return (ExpressionInfo)string.Format("=Level({0})", scope.Index);
                return Exprs.Level;
            }

            var levelExpr = current.ResolveScope(scopeName, (scope, steps, axis) =>  string.Format("=Level({0}, {1})", steps, axis));
            if (levelExpr != null)
                return (ExpressionInfo) levelExpr;
            
            return Exprs.Zero; // if nothing is found, Level() = 0
        }

        /// <summary>
        /// Flattens the whole tree through Children(), so aggregates nested at any depth are found,
        /// including inside the arguments of qualified calls. With withScope set, recognised
        /// aggregate calls count only when they name a scope; the special functions always count.
        /// </summary>
        public static bool ContainsAggregates(ExpressionInfo e, bool withScope = false, AggregateScope scope = null)
        {
            if (e.IsNullOrEmpty() || e.IsConstant)
                return false;

            return EnumerableExtensions.Flatten(e, t => t.Children()).Any(t =>
            {
                // Nodes that the scope maps to provider aggregate functions count before any name
                // check.
                if (scope.ResolveAggregateFunction(t) != AggregateDataProviderExtension.NoAggregate)
                    return true;

                var functionExpr = t as FunctionExpressionInfo;
                // A qualified call such as x.Sum() is not treated as an aggregate itself, though
                // its children are still visited by Flatten.
                if (functionExpr == null || functionExpr.Qualifier != null)
                    return false;

                if (AggregateFunctions.Lookup.ContainsKey(functionExpr.MethodName))
                {
                    if (withScope)
                    {
                        var agg = AggregateHelper.Describe(functionExpr);
                        return agg != null && agg.IsScopeSpecified;
                    }
                    return true;
                }

                return string.Equals(functionExpr.MethodName, "Level", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(functionExpr.MethodName, "RunningValue", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(functionExpr.MethodName, "RowNumber", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(functionExpr.MethodName, "Previous", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(functionExpr.MethodName, "CrossAggregate", StringComparison.OrdinalIgnoreCase);
            });
        }

        private static class Exprs
        {
            public static readonly ExpressionInfo Zero = "=0";
            public static readonly ExpressionInfo Level = "=Level()";
        }

        /// <summary>
        /// Rewrites Previous into a call that carries the registered argument aggregate plus a path
        /// string. The path describes where the previous value should be read from.
        /// </summary>
        internal static class PreviousImpl
        {
            public static ExpressionInfo RequestPrevious(AggregateScope scope, FunctionExpressionInfo fn)
            {
                // for the "Previous" function we should build a data-provider path so that
                // calling Move methods on data-provider results in previous aggregate values
                var argumentExpr = fn.Arguments.FirstOrDefault();

                // Only the outermost call of the argument is inspected; a non-function argument
                // passes unchecked.
                VerifyPreviousArgument(argumentExpr);
                
                // Without nested aggregates the argument is registered as a Last aggregate, so
                // Previous reads the last value of the prior group instance.
                ExpressionInfo arg = ContainsAggregates(argumentExpr, false, null)
                    ? RequestAggregates(scope, argumentExpr)
                    : RequestAggregate(scope, AggregateInfo.Last(argumentExpr));

                string scopeName = AggregateHelper.EvalScopeName(fn.Arguments.Skip(1).FirstOrDefault());
                
                
                string lastScope;
                // Outside a tablix and with no scope name, the path is empty.
                if (!string.IsNullOrEmpty(scopeName) || scope.TablixPosition != TablixPosition.Undefined)
                {
                    // The row/body chain is tried first; when the name is not found there, the
                    // column chain is tried. If both fail the path is null.
                    lastScope = BuildPath(scope, scopeName) ?? BuildPath(scope, scopeName, true);
                }
                else
                {
                    lastScope = string.Empty;
                }

                // Prefixes stack as "T;" then "C;". Example: a column header cell with path "S;P;"
                // produces "T;C;S;P;". Outside a tablix, a null path stays null and ends up as the
                // constant argument.
                var fullScope = lastScope;
                if (scope.TablixPosition == TablixPosition.ColumnHeader)
                    fullScope = "C;" + (fullScope ?? string.Empty);

                if (scope.TablixPosition != TablixPosition.Undefined)
                    fullScope = "T;" + (fullScope ?? string.Empty); // indicate reference to tablix frame, not cell itself


                return new FunctionExpressionInfo("", ExpressionResultType.Unknown, null, fn.MethodName,
                    new ExpressionInfo[] { arg, new ConstantExpressionInfo("", fullScope, default(ExpressionResultType), false) });
            }

            /// <summary>
            /// Build base path in data-provider for previous aggregates
            /// </summary>
            /// <param name="scope">Current scope</param>
            /// <param name="scopeName">
            ///   Start the resulting path from the group level that
            ///   corresponds to the specified scope</param>
            /// <param name="vertical">True to build a column header path; otherwise, false to build a body cell\row header path</param>
            private static string BuildPath(AggregateScope scope, string scopeName, bool vertical = false)
            {
                // Starting from the scope, one segment is appended per ancestor up to and
                // including the first Tablix-free level below the Tablix scope. A group adds "G_"
                // plus its key, a region adds "R_" plus its index, and any other scope adds "P;".
                // A member index of zero or more adds "M_n;". "S;" marks where the named scope
                // starts. An empty scopeName matches the first scope visited.
                var sb = new StringBuilder();

                // The column variant prefixes "C;" and walks scope.Column. A cell with no column
                // scope yields null.
                if (vertical)
                {
                    sb.Append("C;");
                    scope = scope.Column;
                }

                if (scope == null)
                    return null;

                bool found = false; // found scope referenced by name?

                foreach (var p in scope.SelfAndAncestors())
                {
                    if (!found)
                    {
                        if (StringComparer.InvariantCultureIgnoreCase.Equals(p.Name, scopeName) || string.IsNullOrEmpty(scopeName))
                        {
                            found = true;

                            // starting path at a group level, select start scope of the corresponding detail level
                            if (scope.TablixPosition == TablixPosition.Undefined)
                                break;
                            sb.Append("S;");
                        }
                    }

                    // The Tablix check runs after the name check, so a Tablix scope can itself be
                    // the match: "S;" is appended and then the walk stops.
                    if (p.Region is Def.Tablix)
                        break; // the path ends at the tablix scope

                    if (p.Group != null)
                    {
                        sb.AppendFormat("G_{0};", MakeGroupKey(p, p.Group));
                    }
                    else if (p.Region != null)
                    {
                        sb.AppendFormat("R_{0};", p.Index);
                    }
                    else
                    {
                        sb.Append("P;");
                    }

                    if (p.MemberIndex >= 0)
                        sb.AppendFormat("M_{0};", p.MemberIndex);
                }

                // no path if the referenced scope was not found
                if (!found)
                    return null;

                return sb.ToString();
            }

            /// <summary>
            /// Builds group expression key that refers to a data-provider group based on Group expressions
            /// </summary>
            /// <param name="parent">Scope in which group expression <paramref name="grp"/> is defined</param>
            /// <param name="grp">Group which key should be built</param>
            /// <returns>Comma-separated group key expressions</returns>
            static string MakeGroupKey(AggregateScope parent, Def.Group grp)
            {
                // Each group expression is registered in the parent scope as a First aggregate.
                // When the returned expression is a function call, its first argument's text is
                // kept; for a GetAggregate result that is the insertion index. Two group
                // expressions registered at indexes 3 and 4 would give "3,4".
                var aggregates = 
                    (from expr in grp.GroupExpressions
                    select new
                    {
                        keyFn = RequestAggregate(parent, AggregateInfo.First(expr)) as FunctionExpressionInfo
                    }
                    into a
                    where a.keyFn != null
                    select new
                    {
                        keyFn = a.keyFn,
                        arg = a.keyFn.Arguments.FirstOrDefault()
                    }
                    into a
                    where a.arg != null
                    select a.arg.Expression).ToArray();

                return string.Join(",", aggregates);
            }

            /// <summary>
            /// Throws InvalidDefinitionException when the argument is itself a Previous, Aggregate,
            /// Level or InScope call, or a recursive aggregate, or an aggregate whose function is
            /// Aggregate.
            /// </summary>
            private static void VerifyPreviousArgument(ExpressionInfo expr)
            {
                var functionExpr = expr as FunctionExpressionInfo;
                if (functionExpr == null)
                    return;

                if (string.Equals(functionExpr.MethodName, "Previous", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDefinitionException("Previous function cannot contain nested Previous function.");

                if (string.Equals(functionExpr.MethodName, "Aggregate", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDefinitionException("Previous function cannot contain nested Aggregate function.");
                
                if (string.Equals(functionExpr.MethodName, "Level", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDefinitionException("Previous function cannot contain nested Level function.");

                if (string.Equals(functionExpr.MethodName, "InScope", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDefinitionException("Previous function cannot contain nested InScope function.");

                var agg = AggregateHelper.Describe(functionExpr);
                if (agg != null)
                {
                    if (agg.IsRecursive)
                        throw new InvalidDefinitionException("Previous function cannot contain nested recursive aggregates.");

                    if (agg.Func == AggregateFunction.Aggregate)
                        throw new InvalidDefinitionException("Previous function cannot contain nested Aggregate function.");
                }
            }
        }

        internal static class RunningValueImpl
        {
            /// <summary>
            /// The report scope uses the ordinary aggregate path. A scope with a column axis is a
            /// tablix cell and gets GetCellRunningValue. Every other scope gets GetRunningValue
            /// with one inserted index per collected scope.
            /// </summary>
            public static ExpressionInfo RequestRunningValue(AggregateScope scope, AggregateInfo aggregate)
            {
                if (scope.Region is Def.Report)
                {
                    return RequestAggregate(scope, aggregate);
                }
                if (scope.Column != null)
                {
                    return RequestRunningValueInTablixCell(scope, aggregate);
                }

                var scopes = CollectScopes(scope, aggregate);
                return (ExpressionInfo) string.Format("=GetRunningValue({0})", MakeArgs(scopes, aggregate));
            }

            /// <summary>
            /// An unscoped call uses only the current scope. Nothing uses the current scope and its
            /// ancestors up to, but excluding, the first DataSet scope. A name collects scopes from
            /// the current one up to and including the first whose name, or one of whose regions'
            /// names, matches. An unknown name falls back to the current scope alone.
            /// </summary>
            private static IEnumerable<AggregateScope> CollectScopes(AggregateScope scope, AggregateInfo agg)
            {
                if (!agg.IsScopeSpecified)
                {
                    return new [] {scope};
                }
                if (agg.IsNothingScope)
                {
                    return scope.SelfAndAncestors().TakeWhile(t => !(t.Region is Def.DataSet)).ToArray();
                }

                var children = new List<AggregateScope>();
                for (var current = scope; current != null; current = current.Parent)
                {
                    children.Add(current);
                    if (StringComparer.InvariantCultureIgnoreCase.Equals(current.Name, agg.ScopeName) ||
                        current.Regions.Any(r => StringComparer.InvariantCultureIgnoreCase.Equals(r.Name, agg.ScopeName)))
                    {
                        return children;
                    }
                }
                return new [] {scope };
            }

            private static string MakeArgs(IEnumerable<AggregateScope> scopes, AggregateInfo agg)
            {
                // The same aggregate is inserted into each scope in order. Indexes 4 and 1 would
                // give "4, 1", and so "=GetRunningValue(4, 1)".
                return string.Join(", ", scopes.Select(t => t.InsertAggregate(agg).ToString(CultureInfo.InvariantCulture)).ToArray());
            }

            private static ExpressionInfo RequestRunningValueInTablixCell(AggregateScope scope, AggregateInfo agg)
            {
                // Unscoped and Nothing running values inside a cell use -1 for both distances. The
                // scope chain starts at the parent of the outermost Tablix above the cell and
                // stops before the DataSet.
                if (!agg.IsScopeSpecified || agg.IsNothingScope)
                {
                    var children =
                        GetLastTablixContext(scope.Parent).Parent.SelfAndAncestors()
                            .TakeWhile(t => !(t.Region is Def.DataSet))
                            .ToArray();
                    if (children.Length == 0)
                        return (ExpressionInfo)string.Format("=GetCellRunningValue({0},{1},{2})", scope.InsertAggregate(agg), -1, -1);
                    return (ExpressionInfo)string.Format("=GetCellRunningValue({0},{1},{2},{3})", scope.InsertAggregate(agg), -1, -1, MakeArgs(children, agg));
                }

                // Each axis gets its own distance, and -1 marks the axis where the name was not
                // found. Only when neither axis matches does the call become Nothing.
                var distAllAxis = DistanceToScope(scope.Parent, agg.ScopeName);
                var distColAxis = DistanceToScope(scope.Column, agg.ScopeName);
                if (distAllAxis == -1 && distColAxis == -1)
                    return NothingExpressionInfo.Create();
                return (ExpressionInfo)string.Format("=GetCellRunningValue({0},{1},{2})", scope.InsertAggregate(agg), distAllAxis, distColAxis); 
            }

            /// <summary>
            /// Checking starts at the parent of the given scope, and result is overwritten on every
            /// Tablix found, so the outermost Tablix is returned. The result is null when no
            /// ancestor is a Tablix.
            /// </summary>
            private static AggregateScope GetLastTablixContext(AggregateScope scope)
            {
                AggregateScope result = null;
                var current = scope;
                while (current.Parent != null)
                {
                    current = current.Parent;
                    if (current.Region is Def.Tablix)
                        result = current;
                }
                return result;
            }

            /// <summary>
            /// Counts parent hops using InvariantCultureIgnoreCase names: 0 when the starting scope
            /// matches, -1 when the chain ends without a match.
            /// </summary>
            private static int DistanceToScope(AggregateScope scope, string name)
            {
                int i = 0;
                while (scope != null)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Equals(scope.Name, name))
                        return i;
                    scope = scope.Parent;
                    i++;
                }
                return -1;
            }
        }
    }
}
