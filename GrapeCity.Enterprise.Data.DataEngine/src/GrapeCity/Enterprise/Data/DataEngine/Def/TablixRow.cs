/*
 * A table row whose cells each hold content; a null sequence gives a row with no cells.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	internal sealed class TablixRow
	{
		public readonly Content[] Cells;

		public TablixRow(IEnumerable<Content> cells)
		{
			Cells = cells?.ToArray() ?? new Content[0];
		}
	}
}
