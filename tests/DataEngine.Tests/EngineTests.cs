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
		private static readonly RecordSet Sales = Records(new[] { "Region", "Product", "Amount" },
			new object[] { "North", "Bolt", 5 }, new object[] { "South", "Nut", 12 }, new object[] { "North", "Nut", 7 },
			new object[] { "East", "Bolt", 3 }, new object[] { "South", "Washer", 1 });

		private static DataTree<object>.DataRegion Run(params Def.Region[] regions) => ReportProcessor.Run(Report("Sales", regions), Context(("Sales", Sales)));

		[Fact]
		public void GroupsHoldTheirAggregatesAndTheirDetails()
		{
			var details = Grouped("Details", null, Fields("=Fields!Product.Value"));
			var regions = Grouped("Region", "=Fields!Region.Value", new Def.Content(new ExpressionInfo[] { "=Fields!Region.Value", "=Sum(Fields!Amount.Value)", "=Count(Fields!Amount.Value)" }, new[] { details }));

			var list = (DataTree<object>.List)Top(Run(regions))[0];
			Assert.Equal(new[] { new object[] { "North", 12m, 2 }, new object[] { "South", 13m, 2 }, new object[] { "East", 3m, 1 } }, Groups(list));
			Assert.Equal(new[] { new object[] { "Bolt" }, new object[] { "Nut" } }, Groups(list.Groups[0].Regions[0]));
		}
	}
}
