using MV = Microsoft.VisualBasic;

namespace GrapeCity.Enterprise.Data.VisualBasicReplacement
{
	/// <summary>
	/// The VB random numbers, handed on to Microsoft.VisualBasic.
	/// </summary>
	public static class VBMath
	{
		public static float Rnd() => MV.VBMath.Rnd();
		public static float Rnd(float number) => MV.VBMath.Rnd(number);
	}
}
