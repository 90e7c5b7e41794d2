using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	/// <summary>
	/// The scope of the result pass, which the rewritten calls such as GetAggregate read.
	/// </summary>
	internal interface IAggregateContext
	{
		IAggregateContext Parent { get; }

		IAggregateContext Previous { get; }

		IAggregateContext FindPrevious(PathItem[] path);

		Variant GetLevel(int parent, int axis);

		Variant GetAggregate(int index, int parent, int axis, bool recursive);

		Variant GetRegionAggregate(int index, int parent, int region);

		Variant GetRunningValue(int[] aggregates);

		Variant GetCellRunningValue(int[] data);

		Variant GetCrossAggregate(int rowMemberId, int rowDistance, int colMemberId, int colDistance, int exprIndex);
	}
}
