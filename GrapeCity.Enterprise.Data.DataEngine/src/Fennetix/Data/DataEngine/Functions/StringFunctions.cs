/*
 * Exposes string and formatting routines to expression evaluation on Variant arguments, delegating
 * each call to the Strings helper from the VisualBasicReplacement namespace. Fixed-arity overloads
 * cast each Variant to the parameter type and fill the remaining parameters with fixed values such
 * as CompareMethod.Binary, -1 or TriState.UseDefault. Each Variant[] overload takes a variable
 * argument list and throws ArgumentException for fewer than three arguments. It reads optional
 * trailing arguments only when the array is long enough and ignores any beyond those it reads.
 * Enum-typed arguments are obtained by casting the result of ToObject() to the enum type.
 */
namespace Fennetix.Data.DataEngine.Functions
{
	using System;
	using System.Linq;
	using GrapeCity.Enterprise.Data.VisualBasicReplacement;
	using Variant = GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant;
	using VariantType = GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType;

	partial class FunctionRegistry
	{
		static partial class StringFunctions
		{
			public static Variant Asc(Variant v0)
			{
				return new Variant(Strings.Asc((string)v0));
			}
			public static Variant AscW(Variant v0)
			{
				return new Variant(Strings.AscW((string)v0));
			}
			public static Variant Chr(Variant v0)
			{
				return new Variant(Strings.Chr((int)v0));
			}
			public static Variant ChrW(Variant v0)
			{
				return new Variant(Strings.ChrW((int)v0));
			}
			/// <summary>
			/// A String[] value goes to the String[] overload of Strings.Filter; any other value is
			/// cast to Object[]. The include flag is always true and comparison is always Binary.
			/// </summary>
			public static Variant Filter(Variant v0, Variant v1)
			{
				if (v0.ToObject() is String[])
					return Variant.FromObject(Strings.Filter((String[])v0.ToObject(), (String)v1, true, CompareMethod.Binary));
				else
					return Variant.FromObject(Strings.Filter((Object[])v0.ToObject(), (String)v1, true, CompareMethod.Binary));
			}
			/// <summary>
			/// Arguments are source array, match string, include flag and an optional
			/// CompareMethod. With exactly three arguments, comparison falls back to Binary.
			/// </summary>
			public static Variant Filter(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				if (v[0].ToObject() is String[])
				{
					var v1 = (String)v[1];
					var v2 = (Boolean)v[2];
					if (v.Length == 3)
						return Variant.FromObject(Strings.Filter((String[])v[0].ToObject(), v1, v2, CompareMethod.Binary));
					else
					{
						var v3 = (CompareMethod)v[3].ToObject();
						return Variant.FromObject(Strings.Filter((String[])v[0].ToObject(), v1, v2, v3));
					}
				}
				else
				{
					var v1 = (String)v[1];
					var v2 = (Boolean)v[2];
					if (v.Length == 3)
						return Variant.FromObject(Strings.Filter((Object[])v[0].ToObject(), v1, v2, CompareMethod.Binary));
					else
					{
						var v3 = (CompareMethod)v[3].ToObject();
						return Variant.FromObject(Strings.Filter((Object[])v[0].ToObject(), v1, v2, v3));
					}
				}
			}

			public static Variant Format(Variant v0, Variant v1)
			{
				return new Variant(Strings.Format(v0.ToObject(), (String)v1));
			}
			/// <summary>
			/// Passes -1 for the digit count and UseDefault for all three TriState options; the
			/// two-argument form differs only by taking the digit count from v1.
			/// </summary>
			public static Variant FormatCurrency(Variant v0)
			{
				return new Variant(Strings.FormatCurrency(v0.ToObject(), -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			public static Variant FormatCurrency(Variant v0, Variant v1)
			{
				return new Variant(Strings.FormatCurrency(v0.ToObject(), (int)v1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			/// <summary>
			/// Arguments are value, digit count, then up to three TriState options. Each option not
			/// supplied becomes UseDefault, so four arguments fill only the last option with
			/// UseDefault. Fewer than three arguments are left to the fixed overloads.
			/// </summary>
			public static Variant FormatCurrency(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				var a0 = v[0].ToObject();
				var v1 = (int)v[1];
				var v2 = (TriState)v[2].ToObject();
				if (v.Length == 3)
					return new Variant(Strings.FormatCurrency(a0, v1, v2, TriState.UseDefault, TriState.UseDefault));
				else
				{
					var v3 = (TriState)v[3].ToObject();
					if (v.Length == 4)
						return new Variant(Strings.FormatCurrency(a0, v1, v2, v3, TriState.UseDefault));
					else
					{
						var v4 = (TriState)v[4].ToObject();
						return new Variant(Strings.FormatCurrency(a0, v1, v2, v3, v4));
					}
				}
			}
			/// <summary>
			/// Without a format argument, DateFormat.GeneralDate is used.
			/// </summary>
			public static Variant FormatDateTime(Variant v0)
			{
				return new Variant(Strings.FormatDateTime((DateTime)v0, DateFormat.GeneralDate));
			}
			public static Variant FormatDateTime(Variant v0, Variant v1)
			{
				return new Variant(Strings.FormatDateTime((DateTime)v0, (DateFormat)v1.ToObject()));
			}
			public static Variant FormatNumber(Variant v0)
			{
				return new Variant(Strings.FormatNumber(v0.ToObject(), -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			public static Variant FormatNumber(Variant v0, Variant v1)
			{
				return new Variant(Strings.FormatNumber(v0.ToObject(), (int)v1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			/// <summary>
			/// Same argument layout and defaulting as the FormatCurrency list overload: a fourth or
			/// fifth argument is read only if present.
			/// </summary>
			public static Variant FormatNumber(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				var a0 = v[0].ToObject();
				var v1 = (int)v[1];
				var v2 = (TriState)v[2].ToObject();
				if (v.Length == 3)
					return new Variant(Strings.FormatNumber(a0, v1, v2, TriState.UseDefault, TriState.UseDefault));
				else
				{
					var v3 = (TriState)v[3].ToObject();
					if (v.Length == 4)
						return new Variant(Strings.FormatNumber(a0, v1, v2, v3, TriState.UseDefault));
					else
					{
						var v4 = (TriState)v[4].ToObject();
						return new Variant(Strings.FormatNumber(a0, v1, v2, v3, v4));
					}
				}
			}
			public static Variant FormatPercent(Variant v0)
			{
				return new Variant(Strings.FormatPercent(v0.ToObject(), -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			public static Variant FormatPercent(Variant v0, Variant v1)
			{
				return new Variant(Strings.FormatPercent(v0.ToObject(), (int)v1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
			}
			/// <summary>
			/// Mirrors the FormatNumber list overload, with the same three-argument minimum and the
			/// same UseDefault filling.
			/// </summary>
			public static Variant FormatPercent(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				var a0 = v[0].ToObject();
				var v1 = (int)v[1];
				var v2 = (TriState)v[2].ToObject();
				if (v.Length == 3)
					return new Variant(Strings.FormatPercent(a0, v1, v2, TriState.UseDefault, TriState.UseDefault));
				else
				{
					var v3 = (TriState)v[3].ToObject();
					if (v.Length == 4)
						return new Variant(Strings.FormatPercent(a0, v1, v2, v3, TriState.UseDefault));
					else
					{
						var v4 = (TriState)v[4].ToObject();
						return new Variant(Strings.FormatPercent(a0, v1, v2, v3, v4));
					}
				}
			}
			public static Variant GetChar(Variant v0, Variant v1)
			{
				return new Variant(Strings.GetChar((String)v0, (int)v1));
			}
			public static Variant InStr(Variant v0, Variant v1)
			{
				return new Variant(Strings.InStr((String)v0, (String)v1, CompareMethod.Binary));
			}
			/// <summary>
			/// Three arguments have two possible layouts, so the type of the first decides which
			/// applies. Four or more always mean start, string, search, compare.
			/// </summary>
			public static Variant InStr(Variant[] v)
			{
				var n = v.Length;

				if (n < 3)
					throw new ArgumentException("Wrong arguments count");
				else if (n == 3)
				{
					// Only VariantType.Integer selects the start-position form, as in (3,
					// "abcabc", "c"). A first argument of any other type, including Long, is read
					// as the string to search, and the third argument becomes the CompareMethod.
					if (v[0].Type == VariantType.Integer)
					{
						var a0 = (int)v[0];
						var v1 = (String)v[1];
						var v2 = (String)v[2];
						return new Variant(Strings.InStr(a0, v1, v2, CompareMethod.Binary));
					}
					else
					{
						var v0 = (string)v[0];
						var v1 = (String)v[1];
						var v2 = (CompareMethod)v[2].ToObject();
						return new Variant(Strings.InStr(v0, v1, v2));
					}
				}
				else
				{
					var a0 = (int)v[0];
					var v1 = (String)v[1];
					var v2 = (String)v[2];
					var v3 = (CompareMethod)v[3].ToObject();
					return new Variant(Strings.InStr(a0, v1, v2, v3));
				}
			}
			/// <summary>
			/// Passes -1 as the start position, together with Binary comparison.
			/// </summary>
			public static Variant InStrRev(Variant v0, Variant v1)
			{
				return new Variant(Strings.InStrRev((String)v0, (String)v1, -1, CompareMethod.Binary));
			}
			/// <summary>
			/// Arguments are string, search string, start position and an optional CompareMethod,
			/// which defaults to Binary when only three are given.
			/// </summary>
			public static Variant InStrRev(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				var v0 = (String)v[0];
				var v1 = (String)v[1];
				var v2 = (int)v[2];
				if (v.Length == 3)
					return new Variant(Strings.InStrRev(v0, v1, v2, CompareMethod.Binary));
				else
				{
					var v3 = (CompareMethod)v[3].ToObject();
					return new Variant(Strings.InStrRev(v0, v1, v2, v3));
				}
			}

			/// <summary>
			/// Through array covariance, a String[] also passes the Object[] cast. It is then
			/// routed to the String[] overload of Join, and the parts are joined with a single
			/// space.
			/// </summary>
			public static Variant Join(Variant v0)
			{
				var a = (Object[])v0.ToObject();
				if (v0.Type == VariantType.Array && a is String[])
					return new Variant(Strings.Join((String[])a, " "));
				else
					return new Variant(Strings.Join(a, " "));
			}
			/// <summary>
			/// The String[] overload is used only when the value has Type Array, the separator has
			/// Type String and the array really is a String[]. Otherwise the Object[] overload is
			/// used.
			/// </summary>
			public static Variant Join(Variant v0, Variant v1)
			{
				var a = (Object[])v0.ToObject();
				if (v0.Type == VariantType.Array && v1.Type == VariantType.String && a is String[])
					return new Variant(Strings.Join((String[])a, (String)v1));
				else
					return new Variant(Strings.Join(a, (String)v1));
			}
			public static Variant LCase(Variant v0)
			{
				return new Variant(Strings.LCase((String)v0));
			}
			public static Variant Left(Variant v0, Variant v1)
			{
				return new Variant(Strings.Left((String)v0, (Int32)v1));
			}
			/// <summary>
			/// Switching on the Variant type passes Strings.Len a value of its own type rather than
			/// a boxed object. Types not listed fall to the object overload.
			/// </summary>
			public static Variant Len(Variant v0)
			{
				switch (v0.Type)
				{
					case VariantType.Boolean: return new Variant(Strings.Len((bool)v0));
					case VariantType.Integer: return new Variant(Strings.Len((int)v0));
					case VariantType.Long: return new Variant(Strings.Len((long)v0));
					case VariantType.ULong: return new Variant(Strings.Len((ulong)v0));
					case VariantType.Decimal: return new Variant(Strings.Len((decimal)v0));
					case VariantType.Single: return new Variant(Strings.Len((float)v0));
					case VariantType.Double: return new Variant(Strings.Len((double)v0));
					case VariantType.DateTime: return new Variant(Strings.Len((DateTime)v0));
					case VariantType.String: return new Variant(Strings.Len((String)v0));
					default: return new Variant(Strings.Len(v0.ToObject()));
				}
			}
			/// <summary>
			/// Casts the string and the Int32 length and passes them straight to Strings.LSet.
			/// </summary>
			public static Variant LSet(Variant v0, Variant v1)
			{
				return new Variant(Strings.LSet((string)v0, (Int32)v1));
			}
			public static Variant LTrim(Variant v0)
			{
				return new Variant(Strings.LTrim((string)v0));
			}
			/// <summary>
			/// Two arguments give string and start only; the three-argument list form below adds a
			/// length.
			/// </summary>
			public static Variant Mid(Variant v0, Variant v1)
			{
				return new Variant(Strings.Mid((string)v0, (int)v1));
			}
			public static Variant Mid(Variant[] v)
			{
				if (v.Length < 3)
					throw new ArgumentException("Wrong arguments count");

				// Only the first three elements are read; any further arguments are ignored.
				return new Variant(Strings.Mid((string)v[0], (int)v[1], (int)v[2]));
			}
		}
	}
}
