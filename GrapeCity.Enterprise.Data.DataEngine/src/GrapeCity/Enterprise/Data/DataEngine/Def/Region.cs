using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// A part of a report that has its own scope of data. Definitions are immutable; a missing
	/// sequence becomes an empty array and missing content Content.Empty.
	/// </summary>
	internal abstract class Region
	{
		public readonly string Name;
		public readonly Filter[] Filters;
		public readonly Content Content;

		protected Region(string name, IEnumerable<Filter> filters, Content content)
		{
			Name = name;
			Filters = filters?.ToArray() ?? new Filter[0];
			Content = content ?? Content.Empty;
		}
	}
}
