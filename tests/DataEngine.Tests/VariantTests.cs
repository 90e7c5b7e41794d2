/*
 * Checks Variant's conversions, its type detection from objects, its ordering, and its equality
 * across numeric kinds.
 */
using System;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using Xunit;

namespace DataEngine.Tests
{
	public class VariantTests
	{
		[Fact]
		public void ConvertsAcrossTypesAsVbDoes()
		{
			Assert.Equal(42, (int)new Variant("42"));
			Assert.Equal(2.5, (double)new Variant("2.5"));
			Assert.Equal("7", (string)new Variant(7L));
			Assert.True((bool)new Variant(1));
			// An integer of another kind converts without an overflow check.
			Assert.Equal(1, (int)new Variant(0x1_0000_0001L));
			// A short is reported as Integer.
			Assert.Equal(VariantType.Integer, Variant.FromObject((short)3).Type);
			Assert.Equal(VariantType.Array, Variant.FromObject(new[] { "a" }).Type);
			Assert.True(Variant.FromObject(null).IsNull);
		}

		[Fact]
		public void ComparerOrdersNullFirstAndNumbersAcrossKinds()
		{
			var values = new[] { new Variant(3.5), Variant.Null, new Variant(2L), new Variant(10) };
			var sorted = values.OrderBy(v => v, Variant.Comparer).ToArray();
			// Null sorts first, and long, double and int compare by value, giving 2, 3.5, 10.
			Assert.Equal(new[] { Variant.Null, new Variant(2L), new Variant(3.5), new Variant(10) }, sorted);
			Assert.True(new Variant("a").CompareTo(new Variant("b")) < 0);
		}

		[Fact]
		public void EqualValuesAreEqualAndHashAlike()
		{
			var a = new Variant("x");
			var b = Variant.FromObject("x");
			Assert.Equal(a, b);
			Assert.Equal(a.GetHashCode(), b.GetHashCode());
			Assert.Equal(new Variant(1), new Variant(1L));
			// Numbers of different kinds hash alike when their values match.
			Assert.Equal(new Variant(1).GetHashCode(), new Variant(1m).GetHashCode());
			// Equality does not convert text, although a cast from a numeric string does.
			Assert.NotEqual(new Variant(1), new Variant("1"));
		}
	}
}
