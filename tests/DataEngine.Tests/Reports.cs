using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;
using Record = GrapeCity.Enterprise.Data.Expressions.Evaluation.Record;

namespace DataEngine.Tests
{
	/// <summary>
	/// Builds report definitions and record sets for the tests that run whole reports.
	/// </summary>
	internal static class Reports
	{
		/// <summary>
		/// Sales of three regions, in an order that mixes the regions.
		/// </summary>
		public static readonly RecordSet Sales = Records(new[] { "Region", "Product", "Amount" },
			new object[] { "North", "Bolt", 5 }, new object[] { "South", "Nut", 12 }, new object[] { "North", "Nut", 7 },
			new object[] { "East", "Bolt", 3 }, new object[] { "South", "Washer", 1 });

		public static RecordSet Records(string[] fields, params object[][] rows) =>
			new RecordSet(rows.Select((row, i) => new Record(i, fields, row)));

		public static ReportContextFn Context(params (string Name, RecordSet Records)[] dataSets) =>
			(report, parameters) => new ReportContext(new RecordSetProvider(dataSets.Select(d => new KeyValuePair<string, RecordSet>(d.Name, d.Records))));

		public static Def.Content Fields(params ExpressionInfo[] fields) => new Def.Content(fields);

		public static Def.Content Regions(params Def.Region[] regions) => new Def.Content(null, regions);

		/// <summary>
		/// A report over one data set that holds the given regions.
		/// </summary>
		public static Def.Report Report(string dataSet, params Def.Region[] regions) =>
			new Def.Report("Report", Regions(new Def.DataSet(dataSet, null, Regions(regions))));

		public static Def.List Grouped(string name, ExpressionInfo groupBy, Def.Content groupContent, Def.Filter[] filters = null, Def.Sort[] sort = null, ExpressionInfo parent = null) =>
			new Def.List(name, null, null, new Def.Group(name, groupBy == null ? null : new[] { groupBy }, filters, parent), sort, groupContent, false);

		/// <summary>
		/// The regions of the report's data set.
		/// </summary>
		public static DataTree<object>.DataRegion[] Top(DataTree<object>.DataRegion report) => report.Scope.Regions[0].Scope.Regions;

		public static object[][] Groups(DataTree<object>.DataRegion list) => ((DataTree<object>.List)list).Groups.Select(g => g.Values).ToArray();
	}
}
