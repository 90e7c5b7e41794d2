/*
 * Exposes VB's Choose, IIf, Switch and Partition. IIf is an ordinary call, so both parts are
 * evaluated before it chooses. Choose is 1-based, so Choose(2, "a", "b") gives "b".
 */
using MV = Microsoft.VisualBasic;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB choice functions, handed on to Microsoft.VisualBasic.
	/// </summary>
	public static class Interaction
	{
		public static object Choose(double index, params object[] choice) => MV.Interaction.Choose(index, choice);
		public static object IIf(bool expression, object truePart, object falsePart) => MV.Interaction.IIf(expression, truePart, falsePart);
		public static object Switch(params object[] varExpr) => MV.Interaction.Switch(varExpr);
		public static string Partition(long number, long start, long stop, long interval) => MV.Interaction.Partition(number, start, stop, interval);
	}
}
