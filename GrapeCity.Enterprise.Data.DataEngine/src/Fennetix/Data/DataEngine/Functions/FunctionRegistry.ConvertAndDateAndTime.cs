/*
 * Implements conversion and date/time functions for the expression evaluator, each taking Variant
 * arguments and returning a new Variant. The single-argument converters switch on the runtime
 * VariantType and cast to the matching CLR type, so that the right System.Convert overload is
 * called; Object and unlisted types go through ToObject instead. Narrow integer results are stored
 * widened: signed and unsigned byte and 16-bit values as int, UInt32 as long. The char and parse
 * helpers work only on string input, and the date/time functions cast their arguments and hand
 * them to the DateAndTime class in the VisualBasicReplacement namespace. Nothing here catches
 * exceptions, so format, overflow and cast failures reach the caller.
 */
using System;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace Fennetix.Data.DataEngine.Functions
{
    internal partial class FunctionRegistry
    {
        private static partial class ConvertFunctions
        {
            /// <summary>
            /// Converts one value to a char by dispatching on its VariantType; for example an Int32
            /// of 65 gives 'A', while an integer outside 0 to 65535 makes Convert throw
            /// OverflowException.
            /// </summary>
            public static Variant ToChar(Variant v0)
            {
                // The cast in each case has to match the stored type exactly, because the
                // Variant's explicit conversion decides which typed Convert overload is bound at
                // compile time.
                switch (v0.Type)
                {
                    // If ToObject yields null, Convert.ToChar(object) returns the null character
                    // rather than throwing.
                    case VariantType.Object:
                        return new Variant(Convert.ToChar(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant(Convert.ToChar((bool)v0));
                    case VariantType.Int32:
                        return new Variant(Convert.ToChar((int)v0));
                    case VariantType.Int64:
                        return new Variant(Convert.ToChar((long)v0));
                    case VariantType.UInt64:
                        return new Variant(Convert.ToChar((ulong)v0));
                    // The string overload needs a string of exactly one character: an empty or
                    // longer string throws FormatException, and null throws ArgumentNullException.
                    case VariantType.String:
                        return new Variant(Convert.ToChar((string)v0));
                    case VariantType.Single:
                        return new Variant(Convert.ToChar((float)v0));
                    case VariantType.Double:
                        return new Variant(Convert.ToChar((double)v0));
                    case VariantType.Decimal:
                        return new Variant(Convert.ToChar((decimal)v0));
                    case VariantType.DateTime:
                        return new Variant(Convert.ToChar((DateTime)v0));
                    // Any VariantType not listed above takes the same boxed-object path as Object,
                    // so it relies on the value implementing IConvertible.
                    default:
                        return new Variant(Convert.ToChar(v0.ToObject()));
                }
            }

            /// <summary>
            /// Converts to a signed byte, range -128 to 127, and returns it widened to int; a value
            /// out of range throws OverflowException instead of wrapping.
            /// </summary>
            public static Variant ToSByte(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Object:
                        return new Variant((int)Convert.ToSByte(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant((int)Convert.ToSByte((bool)v0));
                    case VariantType.Int32:
                        return new Variant((int)Convert.ToSByte((int)v0));
                    case VariantType.Int64:
                        return new Variant((int)Convert.ToSByte((long)v0));
                    case VariantType.UInt64:
                        return new Variant((int)Convert.ToSByte((ulong)v0));
                    case VariantType.Single:
                        return new Variant((int)Convert.ToSByte((float)v0));
                    // Convert rounds floating-point input to the nearest integer with ties to
                    // even, so 2.5 gives 2 and 3.5 gives 4.
                    case VariantType.Double:
                        return new Variant((int)Convert.ToSByte((double)v0));
                    case VariantType.Decimal:
                        return new Variant((int)Convert.ToSByte((decimal)v0));
                    // The string is parsed as a base-10 number using the current culture.
                    case VariantType.String:
                        return new Variant((int)Convert.ToSByte((string)v0));
                    case VariantType.DateTime:
                        return new Variant((int)Convert.ToSByte((DateTime)v0));
                    default:
                        return new Variant((int)Convert.ToSByte(v0.ToObject()));
                }
            }

            /// <summary>
            /// Parses v0 as a string in the base given by v1, which Convert limits to 2, 8, 10 or
            /// 16. Hex digits are read as a two's-complement bit pattern, so ("FF", 16) gives -1,
            /// not 255.
            /// </summary>
            public static Variant ToSByte(Variant v0, Variant v1)
            {
                return new Variant((int)Convert.ToSByte((string)v0, (int)v1));
            }

            /// <summary>
            /// Converts to an unsigned byte, range 0 to 255, and returns it widened to int;
            /// negative or larger values throw OverflowException.
            /// </summary>
            public static Variant ToByte(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Object:
                        return new Variant((int)Convert.ToByte(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant((int)Convert.ToByte((bool)v0));
                    case VariantType.Int32:
                        return new Variant((int)Convert.ToByte((int)v0));
                    case VariantType.Int64:
                        return new Variant((int)Convert.ToByte((long)v0));
                    case VariantType.UInt64:
                        return new Variant((int)Convert.ToByte((ulong)v0));
                    case VariantType.Single:
                        return new Variant((int)Convert.ToByte((float)v0));
                    case VariantType.Double:
                        return new Variant((int)Convert.ToByte((double)v0));
                    case VariantType.Decimal:
                        return new Variant((int)Convert.ToByte((decimal)v0));
                    case VariantType.String:
                        return new Variant((int)Convert.ToByte((string)v0));
                    case VariantType.DateTime:
                        return new Variant((int)Convert.ToByte((DateTime)v0));
                    default:
                        return new Variant((int)Convert.ToByte(v0.ToObject()));
                }
            }

            /// <summary>
            /// Base-aware parse of a string; ("FF", 16) gives 255 and ("11111111", 2) also gives
            /// 255.
            /// </summary>
            public static Variant ToByte(Variant v0, Variant v1)
            {
                return new Variant((int)Convert.ToByte((string)v0, (int)v1));
            }

            /// <summary>
            /// Converts to a 16-bit signed integer, range -32768 to 32767, and returns it widened
            /// to int; out-of-range input throws OverflowException.
            /// </summary>
            public static Variant ToInt16(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Object:
                        return new Variant((int)Convert.ToInt16(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant((int)Convert.ToInt16((bool)v0));
                    case VariantType.Int32:
                        return new Variant((int)Convert.ToInt16((int)v0));
                    case VariantType.Int64:
                        return new Variant((int)Convert.ToInt16((long)v0));
                    case VariantType.UInt64:
                        return new Variant((int)Convert.ToInt16((ulong)v0));
                    case VariantType.Single:
                        return new Variant((int)Convert.ToInt16((float)v0));
                    case VariantType.Double:
                        return new Variant((int)Convert.ToInt16((double)v0));
                    case VariantType.Decimal:
                        return new Variant((int)Convert.ToInt16((decimal)v0));
                    case VariantType.String:
                        return new Variant((int)Convert.ToInt16((string)v0));
                    case VariantType.DateTime:
                        return new Variant((int)Convert.ToInt16((DateTime)v0));
                    default:
                        return new Variant((int)Convert.ToInt16(v0.ToObject()));
                }
            }

            /// <summary>
            /// Base-aware parse; like the sbyte case, ("FFFF", 16) is read as two's complement and
            /// gives -1.
            /// </summary>
            public static Variant ToInt16(Variant v0, Variant v1)
            {
                return new Variant((int)Convert.ToInt16((string)v0, (int)v1));
            }

            /// <summary>
            /// Converts to a 16-bit unsigned integer, range 0 to 65535; every value of that range
            /// fits in an int, so int is used for the result.
            /// </summary>
            public static Variant ToUInt16(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Object:
                        return new Variant((int)Convert.ToUInt16(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant((int)Convert.ToUInt16((bool)v0));
                    case VariantType.Int32:
                        return new Variant((int)Convert.ToUInt16((int)v0));
                    case VariantType.Int64:
                        return new Variant((int)Convert.ToUInt16((long)v0));
                    case VariantType.UInt64:
                        return new Variant((int)Convert.ToUInt16((ulong)v0));
                    case VariantType.Single:
                        return new Variant((int)Convert.ToUInt16((float)v0));
                    case VariantType.Double:
                        return new Variant((int)Convert.ToUInt16((double)v0));
                    case VariantType.Decimal:
                        return new Variant((int)Convert.ToUInt16((decimal)v0));
                    case VariantType.String:
                        return new Variant((int)Convert.ToUInt16((string)v0));
                    case VariantType.DateTime:
                        return new Variant((int)Convert.ToUInt16((DateTime)v0));
                    default:
                        return new Variant((int)Convert.ToUInt16(v0.ToObject()));
                }
            }

            public static Variant ToUInt16(Variant v0, Variant v1)
            {
                return new Variant((int)Convert.ToUInt16((string)v0, (int)v1));
            }

            /// <summary>
            /// Converts to a 32-bit unsigned integer and returns it as long, because values above
            /// 2147483647, up to 4294967295, would not fit in an int.
            /// </summary>
            public static Variant ToUInt32(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Object:
                        return new Variant((long)Convert.ToUInt32(v0.ToObject()));
                    case VariantType.Boolean:
                        return new Variant((long)Convert.ToUInt32((bool)v0));
                    case VariantType.Int32:
                        return new Variant((long)Convert.ToUInt32((int)v0));
                    case VariantType.Int64:
                        return new Variant((long)Convert.ToUInt32((long)v0));
                    case VariantType.UInt64:
                        return new Variant((long)Convert.ToUInt32((ulong)v0));
                    case VariantType.Single:
                        return new Variant((long)Convert.ToUInt32((float)v0));
                    case VariantType.Double:
                        return new Variant((long)Convert.ToUInt32((double)v0));
                    case VariantType.Decimal:
                        return new Variant((long)Convert.ToUInt32((decimal)v0));
                    case VariantType.String:
                        return new Variant((long)Convert.ToUInt32((string)v0));
                    case VariantType.DateTime:
                        return new Variant((long)Convert.ToUInt32((DateTime)v0));
                    default:
                        return new Variant((long)Convert.ToUInt32(v0.ToObject()));
                }
            }

            /// <summary>
            /// Base-aware parse widened to long, so ("FFFFFFFF", 16) keeps its value of 4294967295
            /// instead of turning negative.
            /// </summary>
            public static Variant ToUInt32(Variant v0, Variant v1)
            {
                return new Variant((long)Convert.ToUInt32((string)v0, (int)v1));
            }

            /// <summary>
            /// Char helpers, one per char method of the same name, that take a string argument and
            /// pass it through char.Parse, so each needs exactly one character and throws
            /// FormatException otherwise; the parse helpers after them call the CLR Parse of their
            /// type on a string and keep its culture and format rules.
            /// </summary>
            public static class StaticMethods
            {
                /// <summary>
                /// char.ToUpper with no culture argument uses the current culture's casing rules.
                /// </summary>
                public static Variant CharToUpper(Variant v0)
                {
                    return new Variant(char.ToUpper(char.Parse((string)v0)));
                }

                public static Variant CharToLower(Variant v0)
                {
                    return new Variant(char.ToLower(char.Parse((string)v0)));
                }

                public static Variant CharIsWhiteSpace(Variant v0)
                {
                    return new Variant(char.IsWhiteSpace(char.Parse((string)v0)));
                }

                public static Variant CharIsUpper(Variant v0)
                {
                    return new Variant(char.IsUpper(char.Parse((string)v0)));
                }

                public static Variant CharIsLower(Variant v0)
                {
                    return new Variant(char.IsLower(char.Parse((string)v0)));
                }

                public static Variant CharIsLetter(Variant v0)
                {
                    return new Variant(char.IsLetter(char.Parse((string)v0)));
                }

                public static Variant CharIsPunctuation(Variant v0)
                {
                    return new Variant(char.IsPunctuation(char.Parse((string)v0)));
                }

                public static Variant CharIsDigit(Variant v0)
                {
                    return new Variant(char.IsDigit(char.Parse((string)v0)));
                }

                public static Variant CharIsSeparator(Variant v0)
                {
                    return new Variant(char.IsSeparator(char.Parse((string)v0)));
                }

                /// <summary>
                /// Since char.Parse accepts only one character, this is true only when that one
                /// char is a high or low surrogate code unit on its own, not a full surrogate pair.
                /// </summary>
                public static Variant CharIsSurrogate(Variant v0)
                {
                    return new Variant(char.IsSurrogate(char.Parse((string)v0)));
                }

                public static Variant CharIsSymbol(Variant v0)
                {
                    return new Variant(char.IsSymbol(char.Parse((string)v0)));
                }

                /// <summary>
                /// bool.Parse accepts "True" or "False" in any letter case, with surrounding
                /// whitespace ignored; any other text throws FormatException.
                /// </summary>
                public static Variant BooleanParse(Variant v0)
                {
                    return new Variant(bool.Parse((string)v0));
                }

                public static Variant CharParse(Variant v0)
                {
                    return new Variant(char.Parse((string)v0));
                }

                /// <summary>
                /// Parsing uses the current culture, so the same text can give different dates on
                /// machines with different regional settings.
                /// </summary>
                public static Variant DateTimeParse(Variant v0)
                {
                    return new Variant(DateTime.Parse((string)v0));
                }

                /// <summary>
                /// decimal.Parse also uses the current culture, so its decimal and group separators
                /// decide how the text is read; the same applies to the float and double parses
                /// below.
                /// </summary>
                public static Variant DecimalParse(Variant v0)
                {
                    return new Variant(decimal.Parse((string)v0));
                }

                public static Variant SingleParse(Variant v0)
                {
                    return new Variant(float.Parse((string)v0));
                }

                public static Variant DoubleParse(Variant v0)
                {
                    return new Variant(double.Parse((string)v0));
                }

                /// <summary>
                /// The parsed short is stored as int, as the Convert-based ToInt16 does, so both
                /// paths give the same Variant type.
                /// </summary>
                public static Variant Int16Parse(Variant v0)
                {
                    return new Variant((int)short.Parse((string)v0));
                }

                public static Variant Int32Parse(Variant v0)
                {
                    return new Variant(int.Parse((string)v0));
                }

                public static Variant Int64Parse(Variant v0)
                {
                    return new Variant(long.Parse((string)v0));
                }

                public static Variant UInt16Parse(Variant v0)
                {
                    return new Variant((int)ushort.Parse((string)v0));
                }

                public static Variant UInt32Parse(Variant v0)
                {
                    // Stored as long for the same reason as ToUInt32: uint values above int's
                    // range would not fit.
                    return new Variant((long)uint.Parse((string)v0));
                }

                public static Variant UInt64Parse(Variant v0)
                {
                    return new Variant(ulong.Parse((string)v0));
                }
            }
        }

        private static partial class DateAndTimeFunctions
        {
            /// <summary>
            /// Takes its arguments as an array and needs at least three elements, year, month and
            /// day in that order; further elements are ignored, and a null array throws
            /// NullReferenceException on the Length check.
            /// </summary>
            public static Variant DateSerial(Variant[] v)
            {
                // The count check comes before any indexing, so too few arguments give an
                // ArgumentException instead of an IndexOutOfRangeException.
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                // Each element is cast to int through the Variant's explicit conversion, so the
                // result depends on what that conversion does with non-Int32 values.
                int iYear = (int)v[0];
                int iMonth = (int)v[1];
                int iDay = (int)v[2];
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateSerial(iYear, iMonth, iDay));
            }

            /// <summary>
            /// Reads the DateString property again on every call, so nothing is cached between
            /// evaluations; Now, TimeOfDay, Timer and TimeString below work the same way.
            /// </summary>
            public static Variant DateString()
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateString);
            }

            /// <summary>
            /// The argument is cast to string before parsing, so a DateTime Variant is not passed
            /// through unchanged.
            /// </summary>
            public static Variant DateValue(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateValue((string)v0));
            }

            public static Variant Day(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Day((DateTime)v0));
            }

            public static Variant Hour(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Hour((DateTime)v0));
            }

            public static Variant Minute(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Minute((DateTime)v0));
            }

            public static Variant Month(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Month((DateTime)v0));
            }

            /// <summary>
            /// Returns a month name only for the exact pair of an Int32 month and a Boolean flag;
            /// no other argument types are converted.
            /// </summary>
            public static Variant MonthName(Variant v0, Variant v1)

            {
                // The checks test the stored VariantType, so a month held as Int64 or String fails
                // here even if its value is valid.
                if (v0.Type == VariantType.Int32)
                {
                    if (v1.Type == VariantType.Boolean)
                    {
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.MonthName((int)v0, (bool)v1));
                    }
                }

                // Any other pair of types gives Variant.Null instead of throwing, unlike the other
                // functions in this class.
                return Variant.Null;
            }

            public static Variant Now()
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Now);
            }

            public static Variant Second(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Second((DateTime)v0));
            }

            public static Variant TimeOfDay()
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.TimeOfDay);
            }

            public static Variant Timer()
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Timer);
            }

            /// <summary>
            /// Same argument rules as DateSerial: at least three elements, read as hour, minute and
            /// second, with extras ignored.
            /// </summary>
            public static Variant TimeSerial(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                int iHour = (int)v[0];
                int iMinute = (int)v[1];
                int iSecond = (int)v[2];

                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.TimeSerial(iHour, iMinute, iSecond));
            }

            public static Variant TimeString()
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.TimeString);
            }

            /// <summary>
            /// Like DateValue, the argument is cast to string before it is handed to the
            /// DateAndTime helper.
            /// </summary>
            public static Variant TimeValue(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.TimeValue((string)v0));
            }

            /// <summary>
            /// Takes the date in v0 and, in v1, the boxed value that sets the first day of the
            /// week.
            /// </summary>
            public static Variant Weekday(Variant v0, Variant v1)
            {
                // Unboxing the object to the FirstDayOfWeek enum works only when it holds that
                // enum or exactly its underlying integral type; for example, a boxed long against
                // an int-based enum throws InvalidCastException.
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Weekday((DateTime)v0, (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v1.ToObject()));
            }
        }
    }
}
