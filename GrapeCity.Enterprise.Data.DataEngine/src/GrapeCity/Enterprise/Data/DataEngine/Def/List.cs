using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A region repeated once per group of its records; Content is shown once for the list and
	/// GroupContent once per group.
	/// </summary>
	internal sealed class List : Region
	{
		public readonly Group Group;
		public readonly Sort[] Sort;
		public readonly Content GroupContent;
		public readonly bool HandleEmptyGroups;

		public List(string name, Content content, IEnumerable<Filter> filters, Group group, IEnumerable<Sort> sort, Content groupContent, bool handleEmptyGroups)
			: base(name, filters, content)
		{
			Group = group;
			Sort = sort?.ToArray() ?? new Sort[0];
			GroupContent = groupContent;
			HandleEmptyGroups = handleEmptyGroups;
		}
	}
}
