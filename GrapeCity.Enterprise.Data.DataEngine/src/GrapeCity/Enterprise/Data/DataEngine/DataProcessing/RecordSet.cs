using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Aggregates;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// The records of a data set, or of one scope of it, in record order.
	/// </summary>
	internal sealed class RecordSet : Collections.IReadOnlyList<Record>
	{
		public static readonly RecordSet Empty = new RecordSet(new Record[0]);

		private readonly Record[] _records;

		public RecordSet(IEnumerable<Record> records, IAggregateDataProvider aggregateDataProvider = null)
		{
			_records = records.ToArray();
			AggregateDataProvider = aggregateDataProvider;
		}

		/// <summary>
		/// Says which fields arrive already aggregated; null when none do.
		/// </summary>
		public IAggregateDataProvider AggregateDataProvider { get; }

		public Collections.IReadOnlyList<Record> Records => this;

		public int Count => _records.Length;

		public Record this[int index] => _records[index];

		public IEnumerator<Record> GetEnumerator() => ((IEnumerable<Record>)_records).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
