/*
 * Exposes System.Math functions to expression evaluation on Variant arguments. Each method casts
 * its arguments to double (int for BigMul), calls the matching Math method and wraps the result in
 * a new Variant.
 */
namespace Fennetix.Data.DataEngine.Functions
{
	using System;
	using Variant = GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant;
	using VariantType = GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType;

	partial class FunctionRegistry
	{
		static partial class MathFunctions
		{
			public static Variant Log(Variant v0)
			{
				return new Variant(Math.Log((double)v0));
			}
			/// <summary>
			/// Math.Log with two arguments takes the second as the base, so Log(8, 2) gives 3.
			/// </summary>
			public static Variant Log(Variant v0, Variant v1)
			{
				return new Variant(Math.Log((double)v0, (double)v1));
			}
			public static Variant Log10(Variant v0)
			{
				return new Variant(Math.Log10((double)v0));
			}
			public static Variant Pow(Variant v0, Variant v1)
			{
				return new Variant(Math.Pow((double)v0, (double)v1));
			}
			public static Variant Sin(Variant v0)
			{
				return new Variant(Math.Sin((double)v0));
			}
			public static Variant Sinh(Variant v0)
			{
				return new Variant(Math.Sinh((double)v0));
			}
			public static Variant Sqrt(Variant v0)
			{
				return new Variant(Math.Sqrt((double)v0));
			}
			public static Variant Tan(Variant v0)
			{
				return new Variant(Math.Tan((double)v0));
			}
			public static Variant Tanh(Variant v0)
			{
				return new Variant(Math.Tanh((double)v0));
			}
			/// <summary>
			/// Both arguments are cast to int, but Math.BigMul returns a long, so 2147483647 times
			/// 2 gives 4294967294 without int overflow.
			/// </summary>
			public static Variant BigMul(Variant v0, Variant v1)
			{
				return new Variant(Math.BigMul((int)v0, (int)v1));
			}
			/// <summary>
			/// The quotient is rounded to the nearest integer, with ties going to even, before
			/// subtracting. So (3, 2) gives 3 - 2*2 = -1, where the % operator would give 1.
			/// </summary>
			public static Variant IEEERemainder(Variant v0, Variant v1)
			{
				return new Variant(Math.IEEERemainder((double)v0, (double)v1));
			}
		}
	}
}
