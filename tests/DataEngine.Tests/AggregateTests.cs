/*
 * Tests the aggregates that AggregateImpl.MakeFn builds over one-column record sets. It checks
 * each function's value, the results on empty data, and combining partial aggregates. Context
 * wraps the given amounts as records with one Amount field under the data set name Sales. Compute
 * runs the compiled function and unwraps each aggregate into a plain object.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using Xunit;
using Record = GrapeCity.Enterprise.Data.Expressions.Evaluation.Record;

namespace DataEngine.Tests
{
	public class AggregateTests
	{
		private static ExecutionContext Context(params object[] amounts)
		{
			var records = new RecordSet(amounts.Select((a, i) => new Record(i, new[] { "Amount" }, a)));
			return new ExecutionContext(new RecordSetProvider(new Dictionary<string, RecordSet> { ["Sales"] = records }), records, null);
		}

		private static object[] Compute(ExecutionContext context, params ExpressionInfo[] fields) =>
			AggregateImpl.MakeFn(null, fields)(context).Select(a => a.GetValue().ToObject()).ToArray();

		[Fact]
		public void ComputesEachFunctionOverTheRecordsSkippingNothing()
		{
			// The values are 4, null, 2, 4 and 10. Count skips the null and gives 4, while
			// CountRows gives 5. Sum is 20 and Avg is 20 / 4 = 5. The distinct values are {4, 2,
			// 10}, so CountDistinct is 3. Median of 2, 4, 4, 10 is 4, and Mode is also 4.
			var context = Context(4, null, 2, 4, 10);
			string[] functions = { "Sum", "Avg", "Count", "CountDistinct", "Min", "Max", "First", "Last", "Median", "Mode" };
			object[] values = Compute(context, functions.Select(f => (ExpressionInfo)("=" + f + "(Fields!Amount.Value)")).Concat(new ExpressionInfo[] { "=CountRows()" }).ToArray());

			Assert.Equal(new object[] { 20m, 5m, 4, 3, 2, 10, 4, 10, 4m, 4, 5 }, values);
			// The mean is 5, so the squared deviations are 1, 9, 1 and 25, summing to 36. Var is
			// 36 / 3 = 12 and VarP is 36 / 4 = 9. The double results are rounded to ten places
			// before comparing.
			double[] spread = Compute(context, "=Var(Fields!Amount.Value)", "=StDev(Fields!Amount.Value)", "=VarP(Fields!Amount.Value)").Cast<double>().ToArray();
			Assert.Equal(new[] { 12.0, System.Math.Round(System.Math.Sqrt(12), 10), 9.0 }, spread.Select(v => System.Math.Round(v, 10)));
		}

		[Fact]
		public void EmptyDataStillGivesFirstOfAConstantAndZeroCounts()
		{
			// With no records, First of a constant still gives "x", the counts are 0, and First or
			// Sum of a field gives null.
			Assert.Equal(new object[] { "x", null, 0, 0, null }, Compute(Context(), "=First(\"x\")", "=First(Fields!Amount.Value)", "=Count(Fields!Amount.Value)", "=CountRows()", "=Sum(Fields!Amount.Value)"));
		}

		[Fact]
		public void CombiningPartsEqualsTheWholeAndLeavesThePartsAlone()
		{
			ExpressionInfo[] fields = { "=Sum(Fields!Amount.Value)", "=Avg(Fields!Amount.Value)", "=CountDistinct(Fields!Amount.Value)", "=StDevP(Fields!Amount.Value)" };
			// The parts are {1, 2, 2} and {2, 7}. Their Sums are 5 and 9, and their Avgs are 5/3
			// and 4.5. Combined, CountDistinct must be 3 for {1, 2, 7}, not 2 + 2, so Combine
			// merges the distinct values rather than adding the counts.
			Aggregate[] early = AggregateImpl.MakeFn(null, fields)(Context(1, 2, 2));
			Aggregate[] late = AggregateImpl.MakeFn(null, fields)(Context(2, 7));
			object[] whole = Compute(Context(1, 2, 2, 2, 7), fields);

			Assert.Equal(whole, early.Zip(late, (a, b) => a.Combine(b).GetValue().ToObject()));
			// These reread the parts after Combine to show it left them unchanged.
			Assert.Equal(new object[] { 5m, 5m / 3, 2 }, early.Take(3).Select(a => a.GetValue().ToObject()));
			Assert.Equal(new object[] { 9m, 4.5m, 2 }, late.Take(3).Select(a => a.GetValue().ToObject()));
		}
	}
}
