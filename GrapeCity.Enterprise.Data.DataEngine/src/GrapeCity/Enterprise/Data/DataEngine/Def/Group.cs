using GrapeCity.Enterprise.Data.Expressions;

namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	/// <summary>
	/// Groups records by the values of GroupExpressions; with none, each record is a group (a detail
	/// group). Parent makes the groups a hierarchy: it gives the group value of a group's parent.
	/// </summary>
	internal sealed class Group
	{
		public readonly string Name;
		public readonly ExpressionInfo[] GroupExpressions;
		public readonly Filter[] Filters;
		public readonly ExpressionInfo Parent;

		public Group(string name, ExpressionInfo[] groupExpressions, Filter[] filters, ExpressionInfo parent = null)
		{
			Name = name;
			GroupExpressions = groupExpressions ?? new ExpressionInfo[0];
			Filters = filters ?? new Filter[0];
			Parent = parent;
		}
	}
}
