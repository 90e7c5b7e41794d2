namespace GrapeCity.Enterprise.Data.Expressions
{
	/// <summary>
	/// The VB operators. Not, Negate and Plus are unary, with the left operand null.
	/// </summary>
	public enum OperatorType
	{
		Add, Subtract, Multiply, Divide, IntegerDivide, Modulus, Power, Concatenate,
		Equal, NotEqual, LessThan, LessThanOrEqual, GreaterThan, GreaterThanOrEqual, Like, Is, IsNot,
		And, Or, Xor, AndAlso, OrElse, Not, Negate, Plus
	}
}
