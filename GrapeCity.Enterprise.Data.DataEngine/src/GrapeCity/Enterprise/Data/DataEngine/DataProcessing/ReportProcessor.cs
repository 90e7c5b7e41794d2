using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.DataEngine.DataProcessing.Preprocessing;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// Runs a report: splits it into an aggregate half and a result half, computes the aggregates
	/// over the records that makeContext gives, and evaluates the result half into the data tree.
	/// </summary>
	internal static class ReportProcessor
	{
		public static DataTree<object>.DataRegion Run(Def.Report report, ReportContextFn makeContext, InteractiveSortState interactiveSort = null)
		{
			ReportContext context = makeContext(report, new DataParameter[0]);
			Preprocessor.Pair<Def.Report> pair = Preprocessor.Process(report, context.DataSets);
			DataTree<Aggregate>.DataRegion tree = AggregateTreeGenerator.Generate(pair.Aggregate, context, makeContext);
			return DataTreeGenerator.Generate(pair.Result, report, tree, interactiveSort, context.ExpressionContext, makeContext);
		}
	}
}
