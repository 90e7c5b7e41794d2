/*
 * Exercises record sorting and the report filter operators over a fixed five-record Sales set.
 * Sorting goes through SortingImpl.MakeFn and Apply on a whole execution context. Filtering wraps
 * each record in its own one-record context and keeps the names of those that Filters.Make lets
 * through.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Xunit;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;
using Record = GrapeCity.Enterprise.Data.Expressions.Evaluation.Record;

namespace DataEngine.Tests
{
	public class SortAndFilterTests
	{
		private static readonly string[] Names = { "Name", "Region", "Amount" };

		/// <summary>
		/// Each call builds a fresh context, and these record values drive every expected order
		/// below.
		/// </summary>
		private static ExecutionContext Sales()
		{
			var records = new RecordSet(new[]
			{
				new Record(0, Names, "Ann", "North", 5), new Record(1, Names, "Bob", "South", 12), new Record(2, Names, "Cid", "North", 7),
				new Record(3, Names, "Dee", "East", 12), new Record(4, Names, "Eve", "South", 1)
			});
			return new ExecutionContext(new RecordSetProvider(new Dictionary<string, RecordSet> { ["Sales"] = records }), records, null);
		}

		private static string[] SortedNames(params Def.Sort[] sort) =>
			SortingImpl.Apply(Sales(), SortingImpl.MakeFn(sort)).Data.Records.Select(r => (string)r[0]).ToArray();

		[Fact]
		public void SortsRecordsByOneKeyAndByTwoKeysInOppositeDirections()
		{
			// Amounts are 1, 5, 7, 12, 12, and the tie keeps Bob before Dee as in the input. The
			// second sort gives East, then North with Cid 7 before Ann 5, then South with Bob 12
			// before Eve 1.
			Assert.Equal(new[] { "Eve", "Ann", "Cid", "Bob", "Dee" }, SortedNames(new Def.Sort("=Fields!Amount.Value", Def.SortDirection.Ascending)));
			Assert.Equal(new[] { "Dee", "Cid", "Ann", "Bob", "Eve" }, SortedNames(
				new Def.Sort("=Fields!Region.Value", Def.SortDirection.Ascending), new Def.Sort("=Fields!Amount.Value", Def.SortDirection.Descending)));
		}

		private static string[] Filtered(string expression, Def.FilterOperator op, params ExpressionInfo[] values)
		{
			ExecutionContext sales = Sales();
			FilterFn<ExecutionContext> filter = Filters.Make<ExecutionContext>(new[] { new Def.Filter(expression, op, values) }, fields => Filters.MakeFieldsFn(fields, null, null));
			// Each record becomes a one-record context, so the filter sees one scope per record.
			return filter(sales.Data.Records.Select(r => sales.MakeContext(new RecordSet(new[] { r })))).Select(c => (string)c.Data.Records[0][0]).ToArray();
		}

		[Fact]
		public void FiltersApplyTheReportOperators()
		{
			Assert.Equal(new[] { "Ann", "Cid" }, Filtered("=Fields!Region.Value", Def.FilterOperator.Equal, "North"));
			// Filter values may be expressions such as =12 or plain text such as North.
			Assert.Equal(new[] { "Bob", "Dee" }, Filtered("=Fields!Amount.Value", Def.FilterOperator.Equal, "=12"));
			// ? matches one character and [en] one of e or n, so Ann and Dee match while Bob, Cid
			// and Eve do not.
			Assert.Equal(new[] { "Ann", "Dee" }, Filtered("=Fields!Name.Value", Def.FilterOperator.Like, "?[en]?"));
			Assert.Equal(new[] { "Bob", "Dee", "Eve" }, Filtered("=Fields!Region.Value", Def.FilterOperator.In, "South", "East"));
			// Ann's 5 passes, so the lower bound is inclusive.
			Assert.Equal(new[] { "Ann", "Cid" }, Filtered("=Fields!Amount.Value", Def.FilterOperator.Between, "=5", "=10"));
			// The two tied for the first place both pass.
			Assert.Equal(new[] { "Bob", "Dee" }, Filtered("=Fields!Amount.Value", Def.FilterOperator.TopN, "=1"));
			// Amounts 12, 12 and 7 are the top three, and the survivors keep record order rather
			// than rank order.
			Assert.Equal(new[] { "Bob", "Cid", "Dee" }, Filtered("=Fields!Amount.Value", Def.FilterOperator.TopN, "=3"));
		}

		[Fact]
		public void ValidateRejectsAWrongNumberOfValues()
		{
			var between = new Def.Filter("=Fields!Amount.Value", Def.FilterOperator.Between, new ExpressionInfo[] { "=1" });
			// Validate checks the definition alone, with no data, and rejects Between given only
			// one value.
			Assert.Throws<InvalidDefinitionException>(() => Filters.Validate(new[] { between }, Filters.Scope.Group));
		}
	}
}
