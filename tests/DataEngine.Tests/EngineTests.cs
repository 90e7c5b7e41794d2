/*
 * Runs whole reports through ReportProcessor.Run and checks the data trees they give. The tests
 * cover group values with nested details, group filters and sorts on aggregates, empty-group
 * handling, data set filters, aggregates scoped to the data set, and subreports fed by parameters.
 * Run wraps its regions in a report over the Sales data set and serves the shared Sales records.
 * The statically imported Reports helpers build the definitions and read group values back. In
 * record order, the Sales amounts are 5 (North), 12 (South), 7 (North), 3 (East) and 1 (South).
 */
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Xunit;
using static DataEngine.Tests.Reports;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;

namespace DataEngine.Tests
{
	public class EngineTests
	{
		private static DataTree<object>.DataRegion Run(params Def.Region[] regions) => ReportProcessor.Run(Report("Sales", regions), Context(("Sales", Sales)));

		[Fact]
		public void GroupsHoldTheirAggregatesAndTheirDetails()
		{
			var details = Grouped("Details", null, Fields("=Fields!Product.Value"));
			// Groups come in first-appearance order. North's 5 + 7 gives 12 with a count of 2.
			var regions = Grouped("Region", "=Fields!Region.Value", new Def.Content(new ExpressionInfo[] { "=Fields!Region.Value", "=Sum(Fields!Amount.Value)", "=Count(Fields!Amount.Value)" }, new[] { details }));

			var list = (DataTree<object>.List)Top(Run(regions))[0];
			Assert.Equal(new[] { new object[] { "North", 12m, 2 }, new object[] { "South", 13m, 2 }, new object[] { "East", 3m, 1 } }, Groups(list));
			// The first group's first region is its detail list, with one group per record.
			Assert.Equal(new[] { new object[] { "Bolt" }, new object[] { "Nut" } }, Groups(list.Groups[0].Regions[0]));
		}
	
		private static readonly ExpressionInfo[] RegionAndSum = { "=Fields!Region.Value", "=Sum(Fields!Amount.Value)" };

		[Fact]
		public void GroupFiltersOnAggregatesKeepPassingGroupsAndSortsOrderThem()
		{
			// The filter drops East, whose sum is 3. The descending sort then puts South's 13
			// before North's 12.
			var filter = new Def.Filter("=Sum(Fields!Amount.Value)", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=10" });
			var sort = new Def.Sort("=Sum(Fields!Amount.Value)", Def.SortDirection.Descending);
			var list = Top(Run(Grouped("Region", "=Fields!Region.Value", Fields(RegionAndSum), new[] { filter }, new[] { sort })))[0];

			Assert.Equal(new[] { new object[] { "South", 13m }, new object[] { "North", 12m } }, Groups(list));
		}

		[Fact]
		public void GroupSortsAndFiltersComputeTheAggregatesInsideLargerExpressions()
		{
			// The filter compares twice the sum with three times the average. North passes (24 >
			// 18) and South passes (26 > 19.5), but East fails (6 > 9 is false). Sorting ascending
			// on the negated sum orders the groups by descending sum.
			var filter = new Def.Filter("=Sum(Fields!Amount.Value) * 2", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=Avg(Fields!Amount.Value) * 3" });
			var sort = new Def.Sort("=-Sum(Fields!Amount.Value)", Def.SortDirection.Ascending);
			var list = Top(Run(Grouped("Region", "=Fields!Region.Value", Fields(RegionAndSum), new[] { filter }, new[] { sort })))[0];

			Assert.Equal(new[] { new object[] { "South", 13m }, new object[] { "North", 12m } }, Groups(list));
		}

		[Fact]
		public void AnEmptyListShowsItsGroupContentOnceOnlyWhenItHandlesEmptyGroups()
		{
			// No amount exceeds 100, so the list's own filter leaves it with no records.
			var none = new[] { new Def.Filter("=Fields!Amount.Value", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=100" }) };
			DataTree<object>.List RunList(bool handleEmptyGroups) => (DataTree<object>.List)Top(Run(new Def.List("Big", null, none,
				new Def.Group("Region", new ExpressionInfo[] { "=Fields!Region.Value" }, null), null, Fields("=Count(Fields!Amount.Value)"), handleEmptyGroups)))[0];

			Assert.Empty(RunList(false).Groups);
			// Handling empty groups yields one group whose Count is 0.
			Assert.Equal(new[] { new object[] { 0 } }, Groups(RunList(true)));
		}

		[Fact]
		public void DataSetFiltersDropRecordsBeforeGrouping()
		{
			// "Nut" has no leading "=", so it is a constant. Dropping the Nut rows removes South's
			// first record (12), so South first appears last, giving North 5, East 3 and South 1.
			var report = new Def.Report("Report", Regions(new Def.DataSet("Sales",
				new[] { new Def.Filter("=Fields!Product.Value", Def.FilterOperator.NotEqual, new ExpressionInfo[] { "Nut" }) },
				Regions(Grouped("Region", "=Fields!Region.Value", Fields(RegionAndSum))))));
			var list = Top(ReportProcessor.Run(report, Context(("Sales", Sales))))[0];

			Assert.Equal(new[] { new object[] { "North", 5m }, new object[] { "East", 3m }, new object[] { "South", 1m } }, Groups(list));
		}

		[Fact]
		public void AnAggregateScopedToTheDataSetGivesItsTotalInEveryGroup()
		{
			// Naming the data set as scope makes the aggregate ignore the group, so every group
			// gets the full 28.
			var list = Top(Run(Grouped("Region", "=Fields!Region.Value", Fields("=Fields!Region.Value", "=Sum(Fields!Amount.Value, \"Sales\")"))))[0];

			Assert.Equal(new[] { new object[] { "North", 28m }, new object[] { "South", 28m }, new object[] { "East", 28m } }, Groups(list));
		}

		[Fact]
		public void SubreportsRunOnTheRecordsTheirParametersSelect()
		{
			var customers = Records(new[] { "Id", "Name" }, new object[] { 1, "Ann" }, new object[] { 2, "Bob" });
			var orders = Records(new[] { "CustomerId", "Total" }, new object[] { 1, 10 }, new object[] { 2, 4 }, new object[] { 1, 5 });
			var inner = new Def.Report("Orders", Regions(new Def.DataSet("Orders", null, Fields("=Sum(Fields!Total.Value)"))));
			var subreport = new Def.Subreport("CustomerOrders", inner, new[] { new Def.Parameter("CustomerId", "=Fields!Id.Value") }, new ExpressionInfo[] { "=Fields!Id.Value" });
			var report = Report("Customers", Grouped("Customer", "=Fields!Id.Value", new Def.Content(new ExpressionInfo[] { "=Fields!Name.Value" }, new[] { subreport })));
			// The outer report is called with no parameters and gets Customers. Each subreport
			// call gets only the orders whose CustomerId equals its first parameter's value, for
			// example Ann's (1) 10 + 5 = 15 and Bob's (2) 4.
			ReportContextFn context = (r, parameters) => parameters.Length == 0
				? Context(("Customers", customers))(r, parameters)
				: Context(("Orders", new RecordSet(orders.Where(o => o[0].Equals(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant.FromObject(parameters[0].Value))))))(r, parameters);

			var groups = ((DataTree<object>.List)Top(ReportProcessor.Run(report, context))[0]).Groups;
			// Walks from each customer group through the subreport's tree down to the inner data
			// set's Sum value.
			var totals = groups.Select(g => ((DataTree<object>.List)g.Regions[0]).Groups[0].Regions[0].Scope.Values[0]).ToArray();
			Assert.Equal(new object[] { 15m, 4m }, totals);
		}
	}
}
