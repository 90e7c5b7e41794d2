/*
 * Runs whole reports over a six-record Sales set and reads the resulting tablix. The tests cover
 * dynamic and static member headers, body cells, and the scopes that CrossAggregate, RunningValue,
 * RowNumber and Previous use. Run wraps the definition in a report on Sales through the shared
 * Reports helpers and takes the first top-level region. Cells and Headers read the first value of
 * each scope, and expected sums come out as decimals.
 */
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Xunit;
using static DataEngine.Tests.Reports;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;

namespace DataEngine.Tests
{
	public class TablixTests
	{
		private static readonly RecordSet Sales = Records(new[] { "Region", "City", "Year", "Amount" },
			new object[] { "North", "Oslo", 2023, 5 }, new object[] { "South", "Rome", 2023, 12 }, new object[] { "North", "Oslo", 2024, 7 },
			new object[] { "North", "Bergen", 2023, 3 }, new object[] { "South", "Rome", 2024, 1 }, new object[] { "South", "Nice", 2024, 2 });

		/// <summary>
		/// A null group gives a static member shown once, such as a total. Otherwise the member
		/// groups on the field of the same name.
		/// </summary>
		private static Def.TablixMember Member(string group, ExpressionInfo header, params Def.TablixMember[] members) =>
			new Def.TablixMember(group == null ? null : new Def.Group(group, new ExpressionInfo[] { "=Fields!" + group + ".Value" }, null), null, Fields(header), members);

		private static Def.TablixRow Row(params ExpressionInfo[] cells) => new Def.TablixRow(cells.Select(c => Fields(c)));

		private static DataTree<object>.Tablix Run(Def.TablixMember[] columns, Def.TablixMember[] rows, params Def.TablixRow[] body) =>
			(DataTree<object>.Tablix)Top(ReportProcessor.Run(Report("Sales", new Def.Tablix("Grid", null, columns, rows, null, body)), Context(("Sales", Sales))))[0];

		private static object[][] Cells(DataTree<object>.Tablix tablix) => tablix.Body.Select(r => r.Cells.Select(c => c.Values[0]).ToArray()).ToArray();

		private static object[] Headers(DataTree<object>.TablixMember member) => member.Members.Select(m => m.Header.Values[0]).ToArray();

		private static readonly ExpressionInfo Sum = "=Sum(Fields!Amount.Value)";

		[Fact]
		public void RowAndColumnGroupsGiveHeadersAndCellsWithStaticTotals()
		{
			var tablix = Run(new[] { Member("Year", "=Fields!Year.Value"), Member(null, "Total") }, new[] { Member("Region", "=Fields!Region.Value"), Member(null, "Total") },
				Row(Sum, Sum), Row(Sum, Sum));

			Assert.Equal(new object[] { 2023, 2024 }, Headers(tablix.ColumnMembers[0]));
			Assert.Equal(new object[] { "North", "South" }, Headers(tablix.RowMembers[0]));
			Assert.Equal("Total", tablix.RowMembers[1].Header.Values[0]);
			// North is 5+3=8 in 2023 and 7 in 2024, while South is 12 and 1+2=3. Two body row
			// definitions give three rows because the Region row expands once per region and the
			// static Total row appears once. Columns expand the same way.
			Assert.Equal(new[] { new object[] { 8m, 7m, 15m }, new object[] { 12m, 3m, 15m }, new object[] { 20m, 10m, 30m } }, Cells(tablix));
		}
	
		private static readonly Def.TablixMember[] Years = { Member("Year", "=Fields!Year.Value") };

		[Fact]
		public void CrossAggregateGivesTheOuterGroupsTotalInTheInnerRows()
		{
			var tablix = Run(Years, new[] { Member("Region", "=Fields!Region.Value", Member("City", "=Fields!City.Value")) },
				Row("=CrossAggregate(Fields!Amount.Value, \"Sum\", \"Year\", \"Region\")"));

			// Each city row shows its region's yearly total, so Oslo and Bergen both show 8 and 7,
			// and Rome and Nice both show 12 and 3.
			Assert.Equal(new[] { new object[] { 8m, 7m }, new object[] { 8m, 7m }, new object[] { 12m, 3m }, new object[] { 12m, 3m } }, Cells(tablix));
		}

		[Fact]
		public void RunningValueRunsAlongTheCellsOfItsGroup()
		{
			var tablix = Run(Years, new[] { Member("Region", "=Fields!Region.Value") }, Row("=RunningValue(Fields!Amount.Value, Sum, \"Region\")"));

			// The sum runs across the year columns and restarts for each region, so North shows 8
			// and then 8+7=15.
			Assert.Equal(new[] { new object[] { 8m, 15m }, new object[] { 12m, 15m } }, Cells(tablix));
		}

		[Fact]
		public void RowNumbersInAFilteredRowGroupRunOnOrRestartInTheirScope()
		{
			var filter = new Def.Filter("=Sum(Fields!Amount.Value, \"Region\")", Def.FilterOperator.GreaterThan, new ExpressionInfo[] { "=0" });
			var regions = new Def.TablixMember(new Def.Group("Region", new ExpressionInfo[] { "=Fields!Region.Value" }, new[] { filter }), null,
				Fields("=Fields!Region.Value", "=RowNumber(Nothing)", "=RowNumber(\"Region\")"), null);
			var tablix = Run(Years, new[] { regions }, Row(Sum));

			// Both regions pass the filter. RowNumber(Nothing) counts North's three records and
			// then runs on to 6, while the Region scope restarts in each group.
			Assert.Equal(new[] { new object[] { "North", 3, 3 }, new object[] { "South", 6, 3 } }, tablix.RowMembers[0].Members.Select(m => m.Header.Values));
		}

		[Fact]
		public void AnUnscopedRunningValueInACellRunsOnAcrossTheGroupsAndTablixesAroundIt()
		{
			var running = Fields("=RunningValue(Fields!Amount.Value, Sum, Nothing)");
			Def.Tablix Grid(string name, Def.Content cell) => new Def.Tablix(name, null, new[] { Member(null, "x") }, new[] { Member(null, "y") }, null, new[] { new Def.TablixRow(new[] { cell }) });
			DataTree<object>.List RunRegions(Def.Region region) =>
				(DataTree<object>.List)Top(ReportProcessor.Run(Report("Sales", Grouped("Region", "=Fields!Region.Value", Regions(region))), Context(("Sales", Sales))))[0];
			DataTree<object>.Scope Cell(DataTree<object>.DataRegion grid) => ((DataTree<object>.Tablix)grid).Body[0].Cells[0];

			var cities = RunRegions(Grouped("City", "=Fields!City.Value", Regions(Grid("Grid", running))));
			// Cities come in first-appearance order: Oslo 12, Bergen 3 gives 15, Rome 13 gives 28,
			// Nice 2 gives 30. The sum never restarts at a region or a city.
			Assert.Equal(new object[] { 12m, 15m, 28m, 30m }, cities.Groups.SelectMany(g => ((DataTree<object>.List)g.Regions[0]).Groups).Select(c => Cell(c.Regions[0]).Values[0]));

			var nested = RunRegions(Grid("Outer", Regions(Grid("Inner", running))));
			// Through two nested grids the sum still runs on, reaching 15 after North and 30 after
			// South.
			Assert.Equal(new object[] { 15m, 30m }, nested.Groups.Select(g => Cell(Cell(g.Regions[0]).Regions[0]).Values[0]));
		}

		[Fact]
		public void ALeafAskedForTwiceKeepsItsId()
		{
			var leaves = new[] { new object(), new object(), new object() };
			var id = TablixImpl.MakeIdFn(() => leaves);

			// Here each id equals the leaf's position in the list, and a repeated request returns
			// the same id.
			Assert.Equal(new[] { 1, 1, 0, 2 }, new[] { id(leaves[1]), id(leaves[1]), id(leaves[0]), id(leaves[2]) });
		}

		[Fact]
		public void PreviousGivesTheSameColumnOfThePreviousRowGroup()
		{
			var tablix = Run(Years, new[] { Member("Region", "=Fields!Region.Value") }, Row("=Previous(Sum(Fields!Amount.Value))"));

			// The first region has no previous row group, so both its cells are null. South's
			// cells hold North's 8 and 7, column by column.
			Assert.Equal(new[] { new object[] { null, null }, new object[] { 8m, 7m } }, Cells(tablix));
		}
	}
}
