using GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// What a report runs on: its record sets and, if any, the values and functions its expressions
	/// reach beyond the data.
	/// </summary>
	internal sealed class ReportContext
	{
		public readonly RecordSetProvider DataSets;
		public readonly IExpressionContext ExpressionContext;

		public ReportContext(RecordSetProvider dataSets, IExpressionContext expressionContext = null)
		{
			DataSets = dataSets;
			ExpressionContext = expressionContext;
		}
	}

	/// <summary>
	/// Gives the context of a report, the main one with no parameters or a subreport with the
	/// parameter values of the scope it stands in.
	/// </summary>
	internal delegate ReportContext ReportContextFn(Def.Report report, DataParameter[] parameters);

	internal readonly struct DataParameter
	{
		public readonly string Name;
		public readonly object Value;

		public DataParameter(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}
}
