using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions;
using static GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation.Eval;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The record sets of a report by data set name (ignoring case); Data is the default one, the
	/// first unless another is given.
	/// </summary>
	internal sealed class RecordSetProvider
	{
		private readonly Dictionary<string, RecordSet> _dataSets;

		public RecordSetProvider(IEnumerable<KeyValuePair<string, RecordSet>> dataSets, RecordSet data = null)
		{
			_dataSets = dataSets.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
			Data = data ?? dataSets.Select(p => p.Value).FirstOrDefault();
			LookupStore = new LookupStore<ExpressionInfo>(GetDataSet);
		}

		public RecordSet Data { get; }

		public ILookupStore<ExpressionInfo> LookupStore { get; }

		/// <summary>
		/// Null for an unknown name.
		/// </summary>
		public RecordSet GetDataSet(string name) => name != null && _dataSets.TryGetValue(name, out RecordSet records) ? records : null;

		public IAggregateDataProvider GetAggregateDataProvider(string dataSetName) => GetDataSet(dataSetName)?.AggregateDataProvider;
	}
}
