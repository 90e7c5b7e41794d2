/*
 * Builds a six-row sales record set in memory and describes a report over it as definition
 * objects. The report has a list grouped by region with a nested per-record product list, and a
 * tablix that crosses regions with products. Main runs the report through ReportProcessor.Run and
 * prints the data tree it returns. Main must supply the records under the same data set name,
 * Sales, that the report definition uses. The two Print overloads call each other: a region prints
 * its scope and, for a list, each group, while a scope prints its values and then its child
 * regions. A tablix is flattened to its leaf headers before its body rows are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing;
using GrapeCity.Enterprise.Data.Expressions;
using Def = GrapeCity.Enterprise.Data.DataEngine.Def;
using Record = GrapeCity.Enterprise.Data.Expressions.Evaluation.Record;

namespace DataEngine.Example
{
	/// <summary>
	/// Builds a small sales report in code, runs it and prints the data tree it gives.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			// Record pairs these names with each row's values by position, so every row must list
			// region, product and amount in this order.
			string[] fields = { "Region", "Product", "Amount" };
			object[][] rows =
			{
				new object[] { "North", "Bolt", 5 }, new object[] { "South", "Nut", 12 }, new object[] { "North", "Nut", 7 },
				new object[] { "East", "Bolt", 3 }, new object[] { "South", "Washer", 1 }, new object[] { "North", "Washer", 4 }
			};
			// The row's index becomes the record's first constructor argument.
			var sales = new RecordSet(rows.Select((row, i) => new Record(i, fields, row)));

			// The group named Details has no group expressions, so, as the engine tests show, it
			// yields one group per record. Because this list sits inside the Regions content, it
			// runs once per region on that region's records.
			var products = new Def.List("Products", null, null, new Def.Group("Details", null, null), null,
				new Def.Content(new ExpressionInfo[] { "=Fields!Product.Value", "=Fields!Amount.Value" }), false);
			// For example, North's rows 5, 7 and 4 give that group a Sum of 16 and a Count of 3.
			var regions = new Def.List("Regions", null, null, new Def.Group("Region", new ExpressionInfo[] { "=Fields!Region.Value" }, null), null,
				new Def.Content(new ExpressionInfo[] { "=Fields!Region.Value", "=Sum(Fields!Amount.Value)", "=Count(Fields!Amount.Value)" }, new[] { products }), false);
			// Region rows by Product columns, with a total column.
			ExpressionInfo sum = "=Sum(Fields!Amount.Value)";
			// The single body row holds one cell per leaf column, in column order: the Product
			// columns take the first cell and the static Total member, which has no group, takes
			// the second.
			var grid = new Def.Tablix("Grid", null,
				new[] { Member("Product"), new Def.TablixMember(null, null, new Def.Content(new ExpressionInfo[] { "Total" }), null) },
				new[] { Member("Region") }, null, new[] { new Def.TablixRow(new[] { new Def.Content(new[] { sum }), new Def.Content(new[] { sum }) }) });
			var report = new Def.Report("Sales report", new Def.Content(null, new[] { new Def.DataSet("Sales", null, new Def.Content(null, new Def.Region[] { regions, grid })) }));

			// The context function ignores the report and its parameters and always serves this
			// one record set, keyed by the name the DataSet definition looks up.
			DataTree<object>.DataRegion tree = ReportProcessor.Run(report,
				(r, parameters) => new ReportContext(new RecordSetProvider(new[] { new KeyValuePair<string, RecordSet>("Sales", sales) })));
			Print(tree, "");
		}

		/// <summary>
		/// Groups on the field and shows the same field as the member's header.
		/// </summary>
		private static Def.TablixMember Member(string field) =>
			new Def.TablixMember(new Def.Group(field, new ExpressionInfo[] { "=Fields!" + field + ".Value" }, null), null, new Def.Content(new ExpressionInfo[] { "=Fields!" + field + ".Value" }), null);

		private static void Print(DataTree<object>.DataRegion region, string indent)
		{
			// A tablix returns early, so its Scope is never printed by the general path below.
			if (region is DataTree<object>.Tablix tablix)
			{
				// One line a row: its header, then its cells, under a line of the column headers.
				Console.WriteLine(indent + region.Name + ":");
				Console.WriteLine(indent + "  \t" + string.Join("\t", Leaves(tablix.ColumnMembers).Select(m => m.Header.Values[0])));
				// Zip pairs leaf row headers with body rows in order and stops at the shorter
				// sequence.
				foreach (var (row, cells) in Leaves(tablix.RowMembers).Zip(tablix.Body))
				{
					Console.WriteLine(indent + "  " + row.Header.Values[0] + "\t" + string.Join("\t", cells.Cells.Select(c => c.Values[0])));
				}
				return;
			}
			Console.WriteLine(indent + region.Name + ":");
			Print(region.Scope, indent + "  ");
			if (region is DataTree<object>.List list)
			{
				foreach (DataTree<object>.Scope group in list.Groups)
				{
					Console.WriteLine(indent + "  -");
					Print(group, indent + "    ");
				}
			}
		}

		/// <summary>
		/// Recursively replaces any member that is a collection or has children with its own
		/// leaves, so only childless, non-collection members are printed as headers.
		/// </summary>
		private static IEnumerable<DataTree<object>.TablixMember> Leaves(IEnumerable<DataTree<object>.TablixMember> members) =>
			members.SelectMany(m => m.IsCollection || m.Members.Count > 0 ? Leaves(m.Members) : new[] { m });

		private static void Print(DataTree<object>.Scope scope, string indent)
		{
			// A scope whose content has no expressions, such as the data set's scope here, prints
			// no line.
			if (scope.Values.Length > 0)
			{
				Console.WriteLine(indent + string.Join(" | ", scope.Values));
			}
			foreach (DataTree<object>.DataRegion region in scope.Regions)
			{
				Print(region, indent);
			}
		}
	}
}
