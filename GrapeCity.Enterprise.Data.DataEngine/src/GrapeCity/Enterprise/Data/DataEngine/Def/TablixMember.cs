using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A row or column of a tablix: static without a group, repeated per group instance with one.
	/// </summary>
	internal sealed class TablixMember
	{
		public readonly Group Group;
		public readonly Sort[] Sort;
		public readonly Content Header;
		public readonly TablixMember[] Members;

		public TablixMember(Group group, IEnumerable<Sort> sort, Content header, IEnumerable<TablixMember> members)
		{
			Group = group;
			Sort = sort?.ToArray() ?? new Sort[0];
			Header = header ?? Content.Empty;
			Members = members?.ToArray() ?? new TablixMember[0];
		}
	}
}
