/*
 * The top-level region, built with no filters of its own.
 */
namespace GrapeCity.Enterprise.Data.DataEngine.Def
{
	internal sealed class Report : Region
	{
		public Report(string name, Content content) : base(name, null, content)
		{
		}
	}
}
