/*
 * Checks that Preprocessor.Process splits one report into an aggregate half and a result half. The
 * aggregate half computes group and data set aggregates, and the result half reads them back
 * through GetAggregate calls. Every test builds the same one-list report with SalesReport and
 * inspects both halves through List.
 */
using System;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing;
using GrapeCity.Enterprise.Data.Expressions;
using Xunit;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;

namespace DataEngine.Tests
{
	public class PreprocessorTests
	{
		/// <summary>
		/// Builds a report with one data set, Sales, holding one list grouped by Region.
		/// groupFilters may be null, and groupFields become the group's content.
		/// </summary>
		private static Def.Report SalesReport(Def.Filter[] groupFilters, params ExpressionInfo[] groupFields)
		{
			var list = new Def.List("Regions", null, null, new Def.Group("Region", new ExpressionInfo[] { "=Fields!Region.Value" }, groupFilters), null, new Def.Content(groupFields), false);
			return new Def.Report("Report", new Def.Content(null, new[] { new Def.DataSet("Sales", null, new Def.Content(null, new[] { list })) }));
		}

		/// <summary>
		/// Relies on SalesReport's shape, where the list is the first region of the first data set.
		/// </summary>
		private static Def.List List(Def.Report report) => (Def.List)((Def.DataSet)report.Content.Regions[0]).Content.Regions[0];

		private static string[] Texts(ExpressionInfo[] fields) => fields.Select(f => f.ToString()).ToArray();

		[Fact]
		public void SplitsGroupFieldsIntoAggregatesAndReadsOfThem()
		{
			var pair = Preprocessor.Process(SalesReport(null, "=Fields!Region.Value", "=Sum(Fields!Amount.Value)", "=Sum(Fields!Amount.Value, \"Sales\")"));

			// The plain field read is wrapped in First so the aggregate pass yields one value per
			// group. The data-set-scoped Sum is kept out of the group's list.
			Assert.Equal(new[] { "=First(Fields!Region.Value)", "=Sum(Fields!Amount.Value)" }, Texts(List(pair.Aggregate).GroupContent.Fields));
			// The data-set-scoped Sum reads index 0 with an extra argument, matching the data
			// set's own list checked next, whose only entry is that Sum.
			Assert.Equal(new[] { "=GetAggregate(0)", "=GetAggregate(1)", "=GetAggregate(0,2)" }, Texts(List(pair.Result).GroupContent.Fields));
			Assert.Equal(new[] { "=Sum(Fields!Amount.Value)" }, Texts(((Def.DataSet)pair.Aggregate.Content.Regions[0]).Content.Fields));
		}

		[Fact]
		public void MovesGroupFiltersOnAggregatesToTheResultHalf()
		{
			// A share of the data set's total needs the data set's aggregate, which only the result pass has.
			var onSum = new Def.Filter("=Sum(Fields!Amount.Value) / Sum(Fields!Amount.Value, \"Sales\")", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=0.3" });
			var onField = new Def.Filter("=Fields!Region.Value", Def.FilterOperator.NotEqual, new ExpressionInfo[] { "North" });
			var pair = Preprocessor.Process(SalesReport(new[] { onSum, onField }, "=Fields!Region.Value"));

			// The filter on a plain field stays in the aggregate half as the very same instance.
			Assert.Same(onField, Assert.Single(List(pair.Aggregate).Group.Filters));
			Assert.Equal("=(GetAggregate(0) / GetAggregate(0,2))", Assert.Single(List(pair.Result).Group.Filters).Expression.ToString());
		}

		[Fact]
		public void RejectsPreviousOfPrevious()
		{
			// Nesting Previous inside Previous makes the whole definition invalid.
			Assert.Throws<InvalidDefinitionException>(() => Preprocessor.Process(SalesReport(null, "=Previous(Previous(Fields!Amount.Value))")));
		}
	}
}
