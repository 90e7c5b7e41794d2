/*
 * Tests group-aware functions in full report runs. The functions covered are RunningValue,
 * RowNumber, Previous, Level, recursive sums, aggregates over named child regions and tablixes,
 * interactive sorts, and fields whose values arrive already aggregated. RunRegions builds a
 * Region-grouped list with a per-record Details list inside each group and runs it over Sales.
 * Details then flattens the detail values of all groups in group order. In record order, the Sales
 * amounts are 5 (North), 12 (South), 7 (North), 3 (East) and 1 (South), so the shown details run
 * North 5, 7, then South 12, 1, then East 3.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Xunit;
using static DataEngine.Tests.Reports;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;

namespace DataEngine.Tests
{
	public class GroupFunctionTests
	{
		private static DataTree<object>.List RunRegions(ExpressionInfo[] groupFields, params ExpressionInfo[] detailFields)
		{
			var details = Grouped("Details", null, Fields(detailFields));
			var regions = Grouped("Region", "=Fields!Region.Value", new Def.Content(groupFields, new[] { details }));
			return (DataTree<object>.List)Top(ReportProcessor.Run(Report("Sales", regions), Context(("Sales", Sales))))[0];
		}

		private static object[][] Details(DataTree<object>.List regions) => regions.Groups.SelectMany(g => Groups(g.Regions[0])).ToArray();

		[Fact]
		public void RunningValuesRunAcrossGroupsOrRestartInTheirScope()
		{
			// With Nothing as scope, the running sum spans all groups: 5, 12, 24, 25, 28. Scoped
			// to Region, it restarts in each group: 5, 12 | 12, 13 | 3.
			var regions = RunRegions(new ExpressionInfo[] { "=Fields!Region.Value" },
				"=RunningValue(Fields!Amount.Value, Sum, Nothing)", "=RowNumber(Nothing)", "=RunningValue(Fields!Amount.Value, Sum, \"Region\")");

			Assert.Equal(new[] { new object[] { 5m, 1, 5m }, new object[] { 12m, 2, 12m }, new object[] { 24m, 3, 12m }, new object[] { 25m, 4, 13m }, new object[] { 28m, 5, 3m } }, Details(regions));
		}

		[Fact]
		public void RowNumbersKeepTheirRecordsThroughASortOnAScopedAggregate()
		{
			// Sorting by share of the 28 total, descending, shows 12, 7, 5, 3, 1. Each record
			// keeps the row number of its original position, so 12, the second record, still shows
			// 2.
			var sort = new Def.Sort("=Fields!Amount.Value / Sum(Fields!Amount.Value, \"Sales\")", Def.SortDirection.Descending);
			var details = Groups(Top(ReportProcessor.Run(Report("Sales", Grouped("Details", null, Fields("=Fields!Amount.Value", "=RowNumber(Nothing)"), sort: new[] { sort })), Context(("Sales", Sales))))[0]);

			Assert.Equal(new[] { new object[] { 12, 2 }, new object[] { 7, 3 }, new object[] { 5, 1 }, new object[] { 3, 4 }, new object[] { 1, 5 } }, details);
		}

		[Fact]
		public void PreviousGivesThePreviousRowOrGroup()
		{
			// Previous in a detail crosses group boundaries: South's first detail, 12, reads
			// North's last, 7. At group level, it gives the prior group's sum, null then 12 then
			// 13.
			var regions = RunRegions(new ExpressionInfo[] { "=Previous(Sum(Fields!Amount.Value))" }, "=Previous(Fields!Amount.Value)");

			Assert.Equal(new object[] { null, 5, 7, 12, 1 }, Details(regions).Select(d => d[0]));
			Assert.Equal(new object[] { null, 12m, 13m }, Groups(regions).Select(g => g[0]));
		}
	
		[Fact]
		public void RecursiveGroupsComeInHierarchyOrderWithLevelsAndRecursiveTotals()
		{
			// A null Manager marks a top-level row. Ann heads Dee and Bob, in record order, and
			// Bob heads Cid. Groups come depth first: Ann, Dee, Bob, Cid, Eve. The recursive sums
			// add descendants, so Ann has 10 + 7 + 5 + 3 = 25 and Bob has 5 + 3 = 8.
			var employees = Records(new[] { "Id", "Name", "Manager", "Sales" },
				new object[] { 3, "Cid", 2, 3 }, new object[] { 1, "Ann", null, 10 }, new object[] { 4, "Dee", 1, 7 }, new object[] { 2, "Bob", 1, 5 }, new object[] { 5, "Eve", null, 2 });
			var list = Grouped("Employee", "=Fields!Id.Value", Fields("=Fields!Name.Value", "=Level()", "=Sum(Fields!Sales.Value, \"Employee\", Recursive)"), parent: "=Fields!Manager.Value");
			var result = Top(ReportProcessor.Run(Report("Employees", list), Context(("Employees", employees))))[0];

			Assert.Equal(new[] { new object[] { "Ann", 0, 25m }, new object[] { "Dee", 1, 7m }, new object[] { "Bob", 1, 8m }, new object[] { "Cid", 2, 3m }, new object[] { "Eve", 0, 2m } }, Groups(result));
		}

		[Fact]
		public void LevelInANestedGroupReadsTheLevelOfTheNamedOrNearestRecursiveGroup()
		{
			var places = Records(new[] { "Region", "Parent", "Shop" },
				new object[] { "World", null, "A" }, new object[] { "Nordic", "Europe", "B" }, new object[] { "Europe", "World", "C" });
			var shops = Grouped("Shops", "=Fields!Shop.Value", Fields("=Fields!Shop.Value", "=Level(\"Region\")", "=Level()"));
			var regions = Grouped("Region", "=Fields!Region.Value", new Def.Content(null, new[] { shops }), parent: "=Fields!Parent.Value");
			var result = (DataTree<object>.List)Top(ReportProcessor.Run(Report("Places", regions), Context(("Places", places))))[0];

			// Shops is not recursive, so both Level calls read the enclosing Region level.
			Assert.Equal(new[] { new object[] { "A", 0, 0 }, new object[] { "C", 1, 1 }, new object[] { "B", 2, 2 } }, result.Groups.SelectMany(g => Groups(g.Regions[0])).ToArray());
		}

		[Fact]
		public void AnAggregateOverANamedChildRegionReadsThatRegionsRecords()
		{
			// The Details filter keeps amounts above 2, dropping the 1, so summing over Details
			// gives 27 against the data set's 28.
			var details = new Def.List("Details", null, new[] { new Def.Filter("=Fields!Amount.Value", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=2" }) },
				new Def.Group("Detail", null, null), null, Fields("=Fields!Amount.Value"), false);
			var report = new Def.Report("Report", Regions(new Def.DataSet("Sales", null, new Def.Content(new ExpressionInfo[] { "=Sum(Fields!Amount.Value, \"Details\")", "=Sum(Fields!Amount.Value)" }, new[] { details }))));
			var dataSet = ReportProcessor.Run(report, Context(("Sales", Sales))).Scope.Regions[0];

			Assert.Equal(new object[] { 27m, 28m }, dataSet.Scope.Values);
		}

		[Fact]
		public void AnAggregateOverANamedRegionInAGroupOrOverATablixReadsThatRegion()
		{
			// Big keeps amounts above 4 in each region: North has 5 + 7 = 12, South has 12, and
			// East keeps nothing, so its Sum is null.
			var big = new Def.List("Big", null, new[] { new Def.Filter("=Fields!Amount.Value", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=4" }) },
				new Def.Group("Detail", null, null), null, Fields("=Fields!Amount.Value"), false);
			var regions = Grouped("Region", "=Fields!Region.Value", new Def.Content(new ExpressionInfo[] { "=Fields!Region.Value", "=Sum(Fields!Amount.Value, \"Big\")" }, new[] { big }));
			// The Grid filter keeps only North rows, so the data set's Sum over Grid is 12.
			var grid = new Def.Tablix("Grid", new[] { new Def.Filter("=Fields!Region.Value", Def.FilterOperator.Equal, new ExpressionInfo[] { "North" }) },
				new[] { new Def.TablixMember(null, null, null, null) }, new[] { new Def.TablixMember(new Def.Group("Region", new ExpressionInfo[] { "=Fields!Region.Value" }, null), null, null, null) },
				null, new[] { new Def.TablixRow(new[] { Fields("=Sum(Fields!Amount.Value)") }) });
			var report = new Def.Report("Report", Regions(new Def.DataSet("Sales", null, new Def.Content(new ExpressionInfo[] { "=Sum(Fields!Amount.Value, \"Grid\")" }, new Def.Region[] { regions, grid }))));
			var dataSet = ReportProcessor.Run(report, Context(("Sales", Sales))).Scope.Regions[0];

			Assert.Equal(new[] { new object[] { "North", 12m }, new object[] { "South", 12m }, new object[] { "East", null } }, Groups(dataSet.Scope.Regions[0]));
			Assert.Equal(new object[] { 12m }, dataSet.Scope.Values);
		}

		[Fact]
		public void InteractiveSortOrdersTheGroupsOfTheSortedScope()
		{
			// The first value is the constant "Region:", so Sorted reads each group's name from
			// index 1.
			var report = Report("Sales", Grouped("Region", "=Fields!Region.Value", Fields("Region:", "=Fields!Region.Value", "=Sum(Fields!Amount.Value)")));
			// The list's scope Id taken from an unsorted run keys the sort state passed to later
			// runs.
			int listId = Top(ReportProcessor.Run(report, Context(("Sales", Sales))))[0].Scope.Id;
			object[] Sorted(Def.SortDirection direction) => Groups(Top(ReportProcessor.Run(report, Context(("Sales", Sales)),
				new InteractiveSortState { [listId] = new[] { new InteractiveSort("=Sum(Fields!Amount.Value)", "Region", direction) } }))[0]).Select(g => g[1]).ToArray();

			// Sorting on Sum ascending gives East 3, North 12, South 13.
			Assert.Equal(new object[] { "East", "North", "South" }, Sorted(Def.SortDirection.Ascending));
			Assert.Equal(new object[] { "South", "North", "East" }, Sorted(Def.SortDirection.Descending));

			// A list with no group holds one group of all records, which a sort leaves as it is.
			var all = Report("Sales", new Def.List("All", null, null, null, null, Fields("=Sum(Fields!Amount.Value)"), false));
			int allId = Top(ReportProcessor.Run(all, Context(("Sales", Sales))))[0].Scope.Id;
			Assert.Equal(new[] { new object[] { 28m } }, Groups(Top(ReportProcessor.Run(all, Context(("Sales", Sales)),
				new InteractiveSortState { [allId] = new[] { new InteractiveSort("=Sum(Fields!Amount.Value)", "Region", Def.SortDirection.Ascending) } }))[0]));
		}

		private sealed class SummedAmounts : IAggregateDataProvider
		{
			/// <summary>
			/// Reports Amount as arriving summed and marks every other field as not aggregated.
			/// </summary>
			public AggregateFunction GetAggregateFunction(string fieldName) => fieldName == "Amount" ? AggregateFunction.Sum : AggregateDataProviderExtension.NoAggregate;
		}

		[Fact]
		public void AFieldThatArrivesAggregatedGivesTheTotalOfItsGroup()
		{
			// Wrapping Sales with this provider makes a plain Fields!Amount.Value in a group show
			// the group total, for example North's 5 + 7 = 12.
			var summed = new RecordSet(Sales, new SummedAmounts());
			var report = Report("Sales", Grouped("Region", "=Fields!Region.Value", Fields("=Fields!Region.Value", "=Fields!Amount.Value")));

			Assert.Equal(new[] { new object[] { "North", 12m }, new object[] { "South", 13m }, new object[] { "East", 3m } }, Groups(Top(ReportProcessor.Run(report, Context(("Sales", summed))))[0]));
		}
	}
}
