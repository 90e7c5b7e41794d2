namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	/// <summary>
	/// The aggregate functions, named as expressions spell them.
	/// </summary>
	public enum AggregateFunction
	{
		Sum, Avg, Count, CountDistinct, CountRows, Min, Max, First, Last, StDev, StDevP, Var, VarP, Median, Mode, Aggregate
	}
}
