/*
 * Exposes the library's VB-style string and random-number routines to the data engine as functions
 * that take and return Variant values. Each wrapper casts its Variant arguments to string, int,
 * float or an enum, calls the matching Strings or VBMath method, and wraps the result in a
 * Variant. Overloads that take a Variant array handle optional trailing parameters: they demand a
 * minimum count, then pass on as many of the later arguments as were supplied. Array results from
 * Split, and StrDup results of no fixed type, go through Variant.FromObject rather than the
 * constructor.
 */
using System;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;
using GrapeCity.Enterprise.Data.VisualBasicReplacement;

namespace Fennetix.Data.DataEngine.Functions
{
    internal partial class FunctionRegistry
    {
        private static partial class StringFunctions
        {
            /// <summary>
            /// Takes three to six arguments, and each extra length adds the next optional
            /// parameter. For example, four arguments stop at the start overload without reading
            /// v[4], and anything past the sixth is never read.
            /// </summary>
            public static Variant Replace(Variant[] v)
            {
                // With fewer than three there is no expression, find and replacement to pass, so
                // the call fails before any cast.
                if (v.Length < 3) throw new ArgumentException($"Wrong arguments count");
                var expression = (string)v[0];
                var find = (string)v[1];
                var replacement = (string)v[2];
                if (v.Length == 3) return new Variant(Strings.Replace(expression, find, replacement));
                var start = (int)v[3];
                if (v.Length == 4) return new Variant(Strings.Replace(expression, find, replacement, start));
                var count = (int)v[4];
                if (v.Length == 5) return new Variant(Strings.Replace(expression, find, replacement, start, count));
                // The compare mode is taken from the raw object and cast to CompareMethod, not
                // converted by a Variant cast operator like the other arguments.
                var compare = (CompareMethod)v[5].ToObject();
                return new Variant(Strings.Replace(expression, find, replacement, start, count, compare));
            }

            public static Variant Right(Variant v0, Variant v1)
            {
                return new Variant(Strings.Right((string)v0, (int)v1));
            }

            public static Variant RSet(Variant v0, Variant v1)
            {
                return new Variant(Strings.RSet((string)v0, (int)v1));
            }

            public static Variant RTrim(Variant v0)
            {
                return new Variant(Strings.RTrim((string)v0));
            }

            public static Variant Space(Variant v0)
            {
                return new Variant(Strings.Space((int)v0));
            }

            public static Variant Split(Variant v0)
            {
                // Split yields an array, so the result is wrapped with FromObject instead of a
                // typed constructor.
                return Variant.FromObject(Strings.Split((string)v0));
            }

            public static Variant Split(Variant v0, Variant v1)
            {
                return Variant.FromObject(Strings.Split((string)v0, (string)v1));
            }

            /// <summary>
            /// Here the limit is required, so three or four arguments are used; a fourth adds the
            /// compare mode.
            /// </summary>
            public static Variant Split(Variant[] v)
            {
                if (v.Length < 3) throw new ArgumentException($"Wrong arguments count");
                var expression = (string)v[0];
                var delimiter = (string)v[1];
                var limit = (int)v[2];
                if (v.Length == 3) return Variant.FromObject(Strings.Split(expression, delimiter, limit));
                var compare = (CompareMethod)v[3].ToObject();
                return Variant.FromObject(Strings.Split(expression, delimiter, limit, compare));
            }

            public static Variant StrComp(Variant v0, Variant v1)
            {
                return new Variant(Strings.StrComp((string)v0, (string)v1));
            }

            /// <summary>
            /// Needs at least three arguments, and the third is the compare mode; arguments past
            /// the third are ignored.
            /// </summary>
            public static Variant StrComp(Variant[] v)
            {
                if (v.Length < 3) throw new ArgumentException($"Wrong arguments count");
                var cb = (string)v[0];
                var ca = (string)v[1];
                var compare = (CompareMethod)v[2].ToObject();
                return new Variant(Strings.StrComp(cb, ca, compare));
            }

            public static Variant StrConv(Variant v0, Variant v1)
            {
                return new Variant(Strings.StrConv((string)v0, (VbStrConv)v1.ToObject()));
            }

            /// <summary>
            /// The third argument is passed on as a locale ID; arguments past the third are
            /// ignored.
            /// </summary>
            public static Variant StrConv(Variant[] v)
            {
                if (v.Length < 3) throw new ArgumentException($"Wrong arguments count");
                var ca = (string)v[0];
                var conversion = (VbStrConv)v[1].ToObject();
                var LocaleID = (int)v[2];
                return new Variant(Strings.StrConv(ca, conversion, LocaleID));
            }

            /// <summary>
            /// A whole-number count with a string argument takes the string overload. Any other mix
            /// passes the second argument as an object and wraps the result with FromObject, since
            /// its type is not fixed; both paths cast the count to int.
            /// </summary>
            public static Variant StrDup(Variant v0, Variant v1)
            {
                if (v0.Type == VariantType.Integer && v1.Type == VariantType.String)
                    return new Variant(Strings.StrDup((int)v0, (string)v1));
                else return Variant.FromObject(Strings.StrDup((int)v0, v1.ToObject()));
            }

            public static Variant StrReverse(Variant v0)
            {
                return new Variant(Strings.StrReverse((string)v0));
            }

            public static Variant Trim(Variant v0)
            {
                return new Variant(Strings.Trim((string)v0));
            }

            public static Variant UCase(Variant v0)
            {
                return new Variant(Strings.UCase((string)v0));
            }

            /// <summary>
            /// Pattern matching with an explicit compare mode as the third argument; extra
            /// arguments are ignored.
            /// </summary>
            public static Variant StrLike(Variant[] v)
            {
                if (v.Length < 3) throw new ArgumentException($"Wrong arguments count");
                var cb = (string)v[0];
                var ca = (string)v[1];
                var compare = (CompareMethod)v[2].ToObject();
                return new Variant(Strings.StrLike(cb, ca, compare));
            }

            /// <summary>
            /// Two-argument form whose comparison mode is fixed by the called method rather than
            /// passed in.
            /// </summary>
            public static Variant StrLikeBinary(Variant v0, Variant v1)
            {
                return new Variant(Strings.StrLikeBinary((string)v0, (string)v1));
            }

            public static Variant StrLikeText(Variant v0, Variant v1)
            {
                return new Variant(Strings.StrLikeText((string)v0, (string)v1));
            }
        }

        private static class VbMathFunctions
        {
            public static Variant Rnd()
            {
                return new Variant(VBMath.Rnd());
            }

            /// <summary>
            /// The argument is narrowed to float before it reaches VBMath.Rnd.
            /// </summary>
            public static Variant Rnd(Variant v) => new Variant(VBMath.Rnd((float)v));
        }
    }
}
