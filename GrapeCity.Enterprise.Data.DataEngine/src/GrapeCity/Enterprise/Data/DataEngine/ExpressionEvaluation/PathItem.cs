/*
 * Represents one step of a path as a type plus an index list, parsed from text made of a letter
 * prefix, an underscore and comma-separated numbers.
 */
using System;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	internal struct PathItem
	{
		internal PathItemType Type;

		internal int[] Indexes;

		internal static PathItem Parse(string text)
		{
			string[] parts = text.Split('_');
			PathItemType type = parts[0].Equals("R") ? PathItemType.Region
				: parts[0].Equals("C") ? PathItemType.Cell
				: parts[0].Equals("G") ? PathItemType.Group
				: parts[0].Equals("M") ? PathItemType.Member
				: parts[0].Equals("S") ? PathItemType.Static
				: parts[0].Equals("T") ? PathItemType.Total
				: PathItemType.None;
			// Only Region, Group and Member read indexes; "G_1,,3" gives Group with [1, 3] since
			// empty parts are dropped, while "C" gives Cell with none.
			return new PathItem(type, (type == PathItemType.Region || type == PathItemType.Group || type == PathItemType.Member) ? parts[1].Split(',').Where((string a) => a.Length > 0).Select(int.Parse).ToArray() : new int[0]);
		}

		internal bool IsRegion => Type == PathItemType.Region;

		internal PathItem(PathItemType type, int[] indexes)
		{
			Type = type;
			Indexes = indexes;
		}

		public override string ToString()
		{
			return $"{Type}_" + string.Join("_", Indexes ?? new int[0]);
		}
	}
}
