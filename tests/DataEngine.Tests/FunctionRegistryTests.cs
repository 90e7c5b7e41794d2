using System;
using Fennetix.Data.DataEngine.Functions;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using Xunit;

namespace DataEngine.Tests
{
	public class FunctionRegistryTests
	{
		private static Variant Call(string name, Variant arg) => FunctionRegistry.FindSingleArgumentFunction(name)(arg);

		[Fact]
		public void SingleArgumentFunctionsAreFoundByNameInAnyCase()
		{
			Assert.Equal(new Variant(5), Call("len", new Variant("hello")));
			Assert.Equal(new Variant("ABC"), Call("UCase", new Variant("abc")));
			Assert.Equal(new Variant(12), Call("CINT", new Variant("12")));
			// Int rounds down, not toward zero, so -2.5 gives -3.0.
			Assert.Equal(new Variant(-3.0), Call("Int", new Variant(-2.5)));
			Assert.Equal(new Variant(3.0), Call("Math.Sqrt", new Variant(9.0)));
		}

		[Fact]
		public void ToDoubleWidensASingleAndTheSignOfAnUnsignedZeroIsZero()
		{
			Assert.Equal(VariantType.Double, Call("ToDouble", new Variant(1.5f)).Type);
			// Sign of an unsigned value gives an int Variant: 0 for zero and 1 for 7.
			Assert.Equal(new Variant(0), Call("Sign", new Variant(0UL)));
			Assert.Equal(new Variant(1), Call("Sign", new Variant(7UL)));
		}

		[Fact]
		public void MultipleArgumentFunctionsTakeTheirArgumentsInOrder()
		{
			Variant Call3(string name, params Variant[] args) => FunctionRegistry.FindMultipleArgumentsFunction(name)(args);

			Assert.Equal(new Variant("ell"), Call3("MID", new Variant("hello"), new Variant(2), new Variant(3)));
			Assert.Equal(new Variant("no"), Call3("IIf", new Variant(false), new Variant("yes"), new Variant("no")));
			// The arguments are interval, number and date: "d" adds 3 days, taking March 1 to
			// March 4.
			Assert.Equal(new Variant(new DateTime(2024, 3, 4)), Call3("DateAdd", new Variant("d"), new Variant(3), new Variant(new DateTime(2024, 3, 1))));
		}

		[Fact]
		public void UnknownNamesGiveNullAndShortCallsThrow()
		{
			Assert.Null(FunctionRegistry.FindSingleArgumentFunction("NoSuchFunction"));
			Assert.Null(FunctionRegistry.FindMultipleArgumentsFunction("NoSuchFunction"));
			// With only two arguments this Mid throws ArgumentException rather than taking the
			// rest of the string.
			Assert.Throws<ArgumentException>(() => FunctionRegistry.FindMultipleArgumentsFunction("Mid")(new[] { new Variant("hello"), new Variant(2) }));
		}
	}
}
