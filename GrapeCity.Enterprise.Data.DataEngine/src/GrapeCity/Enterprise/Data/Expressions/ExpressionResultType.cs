/*
 * Coarse kind of value an expression node yields; Unknown, the zero default, means not determined.
 */
namespace GrapeCity.Enterprise.Data.Expressions
{
	public enum ExpressionResultType
	{
		Unknown = 0,
		String,
		Number,
		Boolean
	}
}
