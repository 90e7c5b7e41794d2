using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A region over the records of the named data set.
	/// </summary>
	internal sealed class DataSet : Region
	{
		public readonly string[] FieldNames;
		public readonly Parameter[] Parameters;

		public DataSet(string name, IEnumerable<Filter> filters, Content content, string[] fieldNames = null, IEnumerable<Parameter> parameters = null)
			: base(name, filters, content)
		{
			FieldNames = fieldNames;
			Parameters = parameters?.ToArray() ?? new Parameter[0];
		}
	}
}
