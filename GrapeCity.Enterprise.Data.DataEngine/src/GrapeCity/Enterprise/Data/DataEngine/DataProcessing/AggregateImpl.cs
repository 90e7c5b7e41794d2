/*
 * Builds, from a list of field expressions, a function that scans the current data scope and
 * returns one accumulated Aggregate per expression, in field order. MakeAggr resolves each
 * expression to an aggregate function and its compiled argument evaluators once, at build time.
 * The returned delegate creates fresh Aggregate instances on every call, so results are not shared
 * between executions. Accumulate evaluates the arguments against a per-record Context. It then
 * feeds each result in as a single value, as the elements of an array, or as a finished Aggregate
 * to combine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	internal static class AggregateImpl
	{
		/// <summary>
		/// Pairs an aggregate function with its compiled argument evaluators; IsSingleArgument
		/// selects the one-value path in Accumulate.
		/// </summary>
		private struct Aggr
		{
			public readonly AggregateFunction Func;

			public readonly EvalFn[] Args;

			public readonly bool IsSingleArgument;

			public Aggr(AggregateFunction func, EvalFn[] args)
			{
				Args = args;
				Func = func;
				IsSingleArgument = false;
				switch (func)
				{
				case AggregateFunction.Var:
				case AggregateFunction.VarP:
				case AggregateFunction.Avg:
				case AggregateFunction.Max:
				case AggregateFunction.Min:
				case AggregateFunction.StDev:
				case AggregateFunction.StDevP:
				case AggregateFunction.Sum:
				case AggregateFunction.First:
				case AggregateFunction.Last:
				case AggregateFunction.Count:
				case AggregateFunction.CountDistinct:
				case AggregateFunction.Median:
				case AggregateFunction.Mode:
					break;
				case AggregateFunction.Aggregate:
				case AggregateFunction.CountRows:
					return;
				default:
					return;
				}
				// Only the functions listed above reach this line; Aggregate, CountRows and any
				// other function keep IsSingleArgument false and receive all evaluated arguments
				// as one array.
				IsSingleArgument = true;
			}
		}

		private static readonly Aggregate[] EmptyAggregates = new Aggregate[0];

		public static Func<ExecutionContext, Aggregate[]> MakeFn(CompileContext context, IEnumerable<ExpressionInfo> fields)
		{
			Aggr[] aggrs = fields.Select((ExpressionInfo f) => MakeAggr(context, f)).ToArray();
			if (aggrs.Length == 0)
			{
				return (ExecutionContext _) => EmptyAggregates;
			}
			// When every field is First, only the first record matters, so the loop stops after
			// one record: First(A), First(B) reads one record, while First(A), Sum(B) reads them
			// all.
			bool onlyFirst = aggrs.All((Aggr a) => a.Func == AggregateFunction.First);
			return delegate (ExecutionContext exc)
			{
				Aggregate[] aggregates = aggrs.Select((Aggr a) => Aggregate.Create(a.Func)).ToArray();
				Context dataContext = new Context(exc.Data, exc.ExpressionContext, exc.DataSets.LookupStore);
				if (exc.Data.Records.Any())
				{
					foreach (Record record in exc.Data.Records)
					{
						Accumulate(new Context(record, dataContext, exc.ExpressionContext, exc.DataSets.LookupStore), aggrs, aggregates);
						if (onlyFirst)
						{
							break;
						}
					}
				}
				else
				{
					// With no records, one pass runs with a null record so First and Last still
					// evaluate their expression; Accumulate skips every other function.
					Accumulate(new Context(null, dataContext, exc.ExpressionContext, exc.DataSets.LookupStore), aggrs, aggregates);
				}
				return aggregates;
			};
		}

		/// <summary>
		/// True for every function except First and Last, which are the only ones still evaluated
		/// when the scope has no data.
		/// </summary>
		private static bool IsSkipCountingOnEmptyData(AggregateFunction func)
		{
			if (func != AggregateFunction.First)
			{
				return func != AggregateFunction.Last;
			}
			return false;
		}

		private static void Accumulate(Context ctx, Aggr[] aggrs, Aggregate[] aggregates)
		{
			for (int i = 0; i < aggrs.Length; i++)
			{
				Aggr aggr = aggrs[i];
				if (!ctx.Data.Any() && IsSkipCountingOnEmptyData(aggr.Func))
				{
					continue;
				}
				if (aggr.IsSingleArgument)
				{
					Variant variant = aggr.Args[0](ctx);
					// A nested aggregate result is merged into the accumulator with Combine
					// instead of being accumulated as a single value.
					if (variant.Type == VariantType.Aggregate && variant.ToObject() is Aggregate)
					{
						aggregates[i] = aggregates[i].Combine((Aggregate)variant.ToObject());
					}
					else if (variant.Type == VariantType.Array && variant.ToObject() is object[] collection)
					{
						foreach (object value in collection)
						{
							((ISingleArgumentAggregate)aggregates[i]).Accumulate(Variant.FromObject(value));
						}
					}
					else
					{
						((ISingleArgumentAggregate)aggregates[i]).Accumulate(variant);
					}
				}
				else
				{
					Variant[] args = aggr.Args.Select((EvalFn t) => t(ctx)).ToArray();
					aggregates[i].Accumulate(args);
				}
			}
		}

		private static Aggr MakeAggr(CompileContext cc, ExpressionInfo expr)
		{
			AggregateFunction aggregateFunction = AggregateDataProviderExtension.ResolveAggregateFunction(cc, expr);
			// A resolved aggregate function gets the whole expression as its one compiled
			// argument.
			if (aggregateFunction != AggregateDataProviderExtension.NoAggregate)
			{
				return new Aggr(aggregateFunction, new EvalFn[1]
				{
					DataEngine.ExpressionEvaluation.Eval.Compile(expr, cc)
				});
			}
			// Non-function expressions are wrapped in First, so an expression X becomes =First(X)
			// and yields the first record's value.
			AggregateInfo aggregateInfo = AggregateHelper.Describe(expr as FunctionExpressionInfo ?? (FunctionExpressionInfo)ExpressionInfo.Parse($"=First({expr.Expression})"));
			return new Aggr(aggregateInfo.Func, (from a in aggregateInfo.Arguments
												select DataEngine.ExpressionEvaluation.Eval.Compile(a, cc)).ToArray());
		}
	}
}
