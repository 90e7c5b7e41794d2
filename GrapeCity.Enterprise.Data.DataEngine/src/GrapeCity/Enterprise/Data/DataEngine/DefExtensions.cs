using System;
using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine
{
	internal static class DefExtensions
	{
		public static bool IsLeaf(this Def.TablixMember member) => member.Members.Length == 0;

		/// <summary>
		/// True for a group without group expressions; false for no group.
		/// </summary>
		public static bool IsDetail(this Def.Group group) => group != null && group.GroupExpressions.Length == 0;

		/// <summary>
		/// The index of an equal field, or -1.
		/// </summary>
		public static int IndexOfListField(this Def.Content content, ExpressionInfo field) => Array.IndexOf(content.Fields, field);
	}
}
