using GrapeCity.Enterprise.Data.Expressions;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	public static class AggregateDataProviderExtension
	{
		public const AggregateFunction NoAggregate = (AggregateFunction)(-1);

		/// <summary>
		/// The function a field expression arrives aggregated with; NoAggregate for anything else, or
		/// without a provider.
		/// </summary>
		public static AggregateFunction ResolveAggregateFunction(this IAggregateDataProvider provider, ExpressionInfo expression) =>
			provider != null && expression is IdentifierExpressionInfo identifier && identifier.FieldName is string field
				? provider.GetAggregateFunction(field)
				: NoAggregate;

		internal static AggregateFunction ResolveAggregateFunction(this CompileContext context, ExpressionInfo expression) =>
			context?.AggregateDataProvider.ResolveAggregateFunction(expression) ?? NoAggregate;
	}
}
