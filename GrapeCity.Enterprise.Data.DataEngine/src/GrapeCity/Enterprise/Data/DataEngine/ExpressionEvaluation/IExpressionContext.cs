using System.Globalization;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	/// <summary>
	/// What the caller gives expressions beyond the data: values and functions by name (custom code
	/// is reached as the value "Code"), and the culture.
	/// </summary>
	public interface IExpressionContext : IDynamicObject
	{
		CultureInfo Culture { get; }
	}
}
