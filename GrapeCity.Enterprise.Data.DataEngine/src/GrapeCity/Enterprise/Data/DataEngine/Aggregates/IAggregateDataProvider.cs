namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	/// <summary>
	/// A data source whose fields arrive already aggregated: it names the function each field was
	/// aggregated with, or AggregateDataProviderExtension.NoAggregate.
	/// </summary>
	public interface IAggregateDataProvider
	{
		AggregateFunction GetAggregateFunction(string fieldName);
	}
}
