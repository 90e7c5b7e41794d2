/*
 * Holds what a scope shows, as arrays built once from the sequences given; a null sequence becomes
 * an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// What a scope shows: field expressions and nested regions.
	/// </summary>
	internal sealed class Content
	{
		/// <summary>
		/// Both sequences are null here, so both arrays are empty and IsEmpty is true.
		/// </summary>
		public static readonly Content Empty = new Content(null);

		public readonly ExpressionInfo[] Fields;
		public readonly Region[] Regions;

		public Content(IEnumerable<ExpressionInfo> fields, IEnumerable<Region> regions = null)
		{
			Fields = fields?.ToArray() ?? new ExpressionInfo[0];
			Regions = regions?.ToArray() ?? new Region[0];
		}

		public bool IsEmpty => Fields.Length == 0 && Regions.Length == 0;
	}
}
