using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing;
using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.Expressions.Tools;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The report filters: each compares its expression with its values as its operator says, and
	/// an item passes when it passes them all. Items keep their order.
	/// </summary>
	internal static class Filters
	{
		public delegate Variant[] EvalFn<T>(T item);

		public enum Scope
		{
			DataSet,
			Region,
			Group
		}

		/// <summary>
		/// Between takes two values, In one or more, every other operator one.
		/// </summary>
		public static void Validate(IEnumerable<Def.Filter> filters, Scope scope)
		{
			foreach (Def.Filter filter in filters)
			{
				int count = filter.Values.Length;
				bool valid = filter.Op == Def.FilterOperator.Between ? count == 2 : filter.Op == Def.FilterOperator.In ? count >= 1 : count == 1;
				if (!valid)
				{
					throw new InvalidDefinitionException($"The {filter.Op} filter of the {scope} scope has {count} values.");
				}
			}
		}

		public static IEnumerable<T> Empty<T>(IEnumerable<T> items) => items;

		/// <summary>
		/// makeFieldsFn gives the function that evaluates a filter's expression and values on an item.
		/// </summary>
		public static FilterFn<T> Make<T>(IEnumerable<Def.Filter> filters, Func<IEnumerable<ExpressionInfo>, EvalFn<T>> makeFieldsFn)
		{
			var compiled = filters.Select(f => (Filter: f, Fn: makeFieldsFn(new[] { f.Expression }.Concat(f.Values)))).ToArray();
			if (compiled.Length == 0)
			{
				return Empty;
			}
			return items =>
			{
				T[] result = items.ToArray();
				foreach (var (filter, fn) in compiled)
				{
					var evaluated = result.Select(item => (Item: item, Values: fn(item))).ToArray();
					bool[] keep = Apply(filter.Op, evaluated.Select(e => e.Values).ToArray());
					result = evaluated.Where((e, i) => keep[i]).Select(e => e.Item).ToArray();
				}
				return result;
			};
		}

		// VB's comparison, which converts the values to a common type first.
		private static int Compare(Variant x, Variant y) =>
			Operators.ConditionalCompareObjectEqual(x.ToObject(), y.ToObject(), false) ? 0 : Operators.ConditionalCompareObjectLess(x.ToObject(), y.ToObject(), false) ? -1 : 1;

		/// <summary>
		/// Each row holds an item's expression value and then its filter values.
		/// </summary>
		private static bool[] Apply(Def.FilterOperator op, Variant[][] rows)
		{
			switch (op)
			{
				case Def.FilterOperator.Equal: return rows.Select(r => Compare(r[0], r[1]) == 0).ToArray();
				case Def.FilterOperator.NotEqual: return rows.Select(r => Compare(r[0], r[1]) != 0).ToArray();
				case Def.FilterOperator.GreaterThan: return rows.Select(r => Compare(r[0], r[1]) > 0).ToArray();
				case Def.FilterOperator.GreaterThanOrEqual: return rows.Select(r => Compare(r[0], r[1]) >= 0).ToArray();
				case Def.FilterOperator.LessThan: return rows.Select(r => Compare(r[0], r[1]) < 0).ToArray();
				case Def.FilterOperator.LessThanOrEqual: return rows.Select(r => Compare(r[0], r[1]) <= 0).ToArray();
				case Def.FilterOperator.Like:
					return rows.Select(r => LikeOperator.LikeString((string)r[0], (string)r[1], Microsoft.VisualBasic.CompareMethod.Binary)).ToArray();
				case Def.FilterOperator.In: return rows.Select(r => r.Skip(1).Any(v => Compare(r[0], v) == 0)).ToArray();
				case Def.FilterOperator.Between: return rows.Select(r => Compare(r[0], r[1]) >= 0 && Compare(r[0], r[2]) <= 0).ToArray();
			}
			// TopN, BottomN, TopPercent and BottomPercent keep the items ranked within the count,
			// and those tied with the last of them.
			if (rows.Length == 0)
			{
				return new bool[0];
			}
			bool top = op == Def.FilterOperator.TopN || op == Def.FilterOperator.TopPercent;
			double n = (double)rows[0][1];
			int count = op == Def.FilterOperator.TopN || op == Def.FilterOperator.BottomN ? (int)n : (int)Math.Ceiling(rows.Length * n / 100);
			if (count <= 0)
			{
				return new bool[rows.Length];
			}
			Variant[] ranked = rows.Select(r => r[0]).OrderBy(v => v, Variant.Comparer).ToArray();
			Variant limit = top ? ranked[Math.Max(ranked.Length - count, 0)] : ranked[Math.Min(count, ranked.Length) - 1];
			return rows.Select(r => top ? Variant.Comparer.Compare(r[0], limit) >= 0 : Variant.Comparer.Compare(r[0], limit) <= 0).ToArray();
		}

		/// <summary>
		/// Evaluates the fields over the records of an execution context as group fields are: each
		/// aggregate over them all, a part without aggregates on the first record, and what stands
		/// around them on their values.
		/// </summary>
		public static EvalFn<ExecutionContext> MakeFieldsFn(IEnumerable<ExpressionInfo> fields, Def.Content groupContent, Def.DataSet dataSet)
		{
			Eval.CompileContext compileContext = EvalEx.MakeCompileContext(dataSet);
			var aggregates = new List<ExpressionInfo>();
			// Each aggregate is read back as the field AggregateN of a record that holds their values.
			ExpressionInfo Request(ExpressionInfo aggregate)
			{
				aggregates.Add(aggregate);
				return new IdentifierExpressionInfo("", "Fields!Aggregate" + (aggregates.Count - 1) + ".Value");
			}
			Eval.EvalFn[] outer = fields.Select(f => Eval.Compile(f.Replace(e =>
				e.IsNullOrEmpty() || e.IsConstant ? e
				: e is FunctionExpressionInfo fn && fn.Qualifier == null && AggregateHelper.Describe(fn) != null
					|| compileContext.ResolveAggregateFunction(e) != AggregateDataProviderExtension.NoAggregate ? Request(e)
				: !ExpressionProcessor.ContainsAggregates(e) ? Request(new FunctionExpressionInfo("", ExpressionResultType.Unknown, null, "First", e))
				: e))).ToArray();
			Func<ExecutionContext, Aggregate[]> aggregatesFn = AggregateImpl.MakeFn(compileContext, aggregates);
			string[] names = aggregates.Select((a, i) => "Aggregate" + i).ToArray();
			return ctx =>
			{
				var values = new Record(0, names, aggregatesFn(ctx).Select(a => a.GetValue().ToObject()).ToArray());
				var context = new Eval.Context(values, null, ctx.ExpressionContext, ctx.DataSets.LookupStore);
				return outer.Select(fn => fn(context)).ToArray();
			};
		}
	}
}
