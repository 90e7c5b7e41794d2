using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A grid of row and column members; Body[r].Cells[c] is the cell of the r-th leaf row and the
	/// c-th leaf column.
	/// </summary>
	internal sealed class Tablix : Region
	{
		public readonly TablixMember[] ColumnMembers;
		public readonly TablixMember[] RowMembers;
		public readonly TablixRow[] Body;
		public readonly Sort[] Sorts;

		public Tablix(string name, IEnumerable<Filter> filters, IEnumerable<TablixMember> columnMembers, IEnumerable<TablixMember> rowMembers, Content content, IEnumerable<TablixRow> body, IEnumerable<Sort> sorts = null)
			: base(name, filters, content)
		{
			ColumnMembers = columnMembers?.ToArray() ?? new TablixMember[0];
			RowMembers = rowMembers?.ToArray() ?? new TablixMember[0];
			Body = body?.ToArray() ?? new TablixRow[0];
			Sorts = sorts?.ToArray() ?? new Sort[0];
		}
	}
}
