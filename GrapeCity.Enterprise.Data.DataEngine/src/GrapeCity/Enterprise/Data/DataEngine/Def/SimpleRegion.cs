/*
 * A region whose filters and content are simply handed to its base.
 */
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	internal sealed class SimpleRegion : Region
	{
		public SimpleRegion(string name, IEnumerable<Filter> filters, Content content) : base(name, filters, content)
		{
		}
	}
}
