using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A report run once per scope of its container, with parameters evaluated there. Its content
	/// holds the parameter value expressions, so that they are computed in the container's scope.
	/// </summary>
	internal sealed class Subreport : Region
	{
		public readonly Report Report;
		public readonly Parameter[] Parameters;

		public Subreport(string name, Report report, IEnumerable<Parameter> parameters, IEnumerable<ExpressionInfo> subreportParameters)
			: base(name, null, new Content(subreportParameters))
		{
			Report = report;
			Parameters = parameters?.ToArray() ?? new Parameter[0];
		}
	}
}
