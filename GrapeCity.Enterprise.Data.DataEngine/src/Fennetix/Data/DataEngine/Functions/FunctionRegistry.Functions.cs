/*
 * Collects functions for an expression engine that take and return Variant values, plus a name
 * lookup for functions that take an argument array. Each single-argument conversion wrapper reads
 * the Variant's type tag and unwraps the value to a matching CLR type with an explicit cast. It
 * then calls the Conversion overload of the same name and wraps the result back into a Variant.
 * Tags without their own branch go through ToObject and the object overload.
 * FindMultipleArgumentsFunction maps a case-insensitive name, bare or qualified, to a delegate
 * over Variant[], and ArrayFunctions.IndexOf is one of its targets. Instance holds one registry
 * created during static initialization.
 */
namespace Fennetix.Data.DataEngine.Functions
{
    internal partial class FunctionRegistry
    {
        #region Convert.cs

        private static partial class ConversionFunctions
        {
            /// <summary>
            /// CChar, CByte, CBool, CDate, CDbl, CInt, CLng and CSng share this shape: one test of
            /// the type tag picks between two Conversion overloads. The result goes to the Variant
            /// constructor whose parameter type matches that overload's return type, so changing a
            /// Conversion return type changes which Variant constructor is bound.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CShort(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                // Only the String tag gets the string overload, and the explicit (string) cast
                // unwraps the stored text. Every other tag, including numeric ones such as an
                // Int32 holding 5, is boxed by ToObject and handed to the object overload, so any
                // failure for an unsupported value surfaces from that overload.
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CShort((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CShort(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CChar(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CChar((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CChar(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CByte(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CByte((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CByte(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CBool(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CBool((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CBool(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CDate(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDate((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDate(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CDbl(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDbl((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDbl(v0.ToObject()));
            }

            /// <summary>
            /// Unlike the other numeric wrappers, Boolean gets its own branch here, so true or
            /// false reaches the bool overload instead of being boxed. Every remaining tag except
            /// String, such as Double or DateTime, falls to the object overload.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CDec(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                switch (v0.Type)
                {
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Boolean: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDec((bool)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDec((string)v0));
                }

                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CDec(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CInt(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CInt((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CInt(v0.ToObject()));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CLng(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CLng((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CLng(v0.ToObject()));
            }

            /// <summary>
            /// The Variant itself is passed, not ToObject's result, so the Conversion overload
            /// receives the wrapper. Whatever comes back is rewrapped through FromObject rather
            /// than through a typed constructor.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CObj(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                return GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CObj(v0));
            }

            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CSng(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                if (v0.Type == GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.String)
                    return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CSng((string)v0));
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CSng(v0.ToObject()));
            }

            /// <summary>
            /// CStr has the widest dispatch. Eight tags (Boolean, Int32, Int64, UInt64, Float,
            /// Double, DateTime, Decimal) are unwrapped to their exact CLR type so that the
            /// matching typed overload is bound. String and every other tag drop through to the
            /// object overload, so a String input is not special-cased here the way the other
            /// wrappers special-case it.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant CStr(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                switch (v0.Type)
                {
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Boolean: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((bool)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int32: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((int)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int64: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((long)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.UInt64: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((ulong)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Float: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((float)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Double: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((double)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.DateTime: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((System.DateTime)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Decimal: return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr((decimal)v0));
                }
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.CStr(v0.ToObject()));
            }

            /// <summary>
            /// Double, Float and Decimal keep their own type by binding typed overloads. UInt64,
            /// String and every other unlisted tag go through the object overload and FromObject,
            /// so the tag of the result depends on what that overload returns.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant Fix(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                switch (v0.Type)
                {
                    // Integer tags carry no fraction, so the same Variant is returned without any
                    // call; for example, an Int64 holding 7 comes back as-is.
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int32:
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int64:
                        return v0;
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Double:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Fix((double)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Float:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Fix((float)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Decimal:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Fix((decimal)v0));
                    default:
                        return GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Fix(v0.ToObject()));
                }
            }

            /// <summary>
            /// Only the three integer tags are unwrapped, to int, long and ulong, to bind typed
            /// overloads. Float, Double, Decimal, String and the rest are boxed and handled by the
            /// object overload. Every path wraps the result with the Variant constructor.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant Hex(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant v0)
            {
                switch (v0.Type)
                {
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int32:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Hex((int)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.Int64:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Hex((long)v0));
                    case GrapeCity.Enterprise.Data.Expressions.Evaluation.VariantType.UInt64:
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Hex((ulong)v0));
                }
                return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Conversion.Hex(v0.ToObject()));
            }

        }

        #endregion

        #region Array.cs

        /// <summary>
        /// Holds functions bound through FindMultipleArgumentsFunction, and its member takes the
        /// whole argument array instead of fixed parameters.
        /// </summary>
        private static class ArrayFunctions
        {
            /// <summary>
            /// Index 0 must box to a System.Array, index 1 is the value sought, and the optional
            /// indices 2 and 3 are an int start index and a count. The result is Array.IndexOf's
            /// position wrapped as a Variant: items {10, 20, 30} with value 20 give 1, and a miss
            /// in a zero-based array gives -1. A non-array first argument throws
            /// InvalidCastException at the cast.
            /// </summary>
            public static GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant IndexOf(GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant[] arguments)
            {
                // An empty or one-element argument array throws ArgumentException before anything
                // is unwrapped, and a null array fails on Length with NullReferenceException.
                if (arguments.Length < 2)
                    throw new System.ArgumentException("Wrong arguments count");
                switch (arguments.Length)
                {
                    // Array.IndexOf on object compares with Equals, so the boxed value must have
                    // the element's runtime type: a boxed long 20 does not match an int element
                    // 20.
                    case 2:
                        var items = (System.Array)arguments[0].ToObject();
                        var value = arguments[1].ToObject();
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(System.Array.IndexOf(items, value));
                    case 3:
                        var array = (System.Array)arguments[0].ToObject();
                        var value1 = arguments[1].ToObject();
                        // The start index comes from an explicit cast to int. With items {10, 20,
                        // 30}, value 20 and start 2, the search begins at 30 and returns -1. A
                        // start outside the array's bounds makes Array.IndexOf throw
                        // ArgumentOutOfRangeException.
                        var startIndex = (int)arguments[2];
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(System.Array.IndexOf(array, value1, startIndex));
                    // Four or more arguments all land here, but only the first four are read and
                    // any extra ones are ignored. Start plus count must stay within the array, or
                    // Array.IndexOf throws.
                    default:
                        var array1 = (System.Array)arguments[0].ToObject();
                        var value2 = arguments[1].ToObject();
                        var startIndex1 = (int)arguments[2];
                        var count = (int)arguments[3];
                        return new GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant(System.Array.IndexOf(array1, value2, startIndex1, count));
                }
            }
        }

        #endregion

        /// <summary>
        /// The single shared registry is created once when the type initializes; the static lookup
        /// below does not touch it.
        /// </summary>
        public static readonly FunctionRegistry Instance = new FunctionRegistry();

        /// <summary>
        /// Resolves a name to a delegate that receives the whole Variant[] argument list and leaves
        /// argument-count checks to the target, as IndexOf does with its own guard. Unknown names
        /// return null rather than throwing, so callers must test the result. A null name throws
        /// NullReferenceException at ToUpperInvariant.
        /// </summary>
        public static System.Func<GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant[], GrapeCity.Enterprise.Data.Expressions.Evaluation.Variant> FindMultipleArgumentsFunction(string fn)
        {
            // ToUpperInvariant makes matching case-insensitive and independent of culture, so
            // "Strings.Mid" and "strings.mid" both become "STRINGS.MID". Names are not trimmed, so
            // surrounding spaces prevent a match.
            switch (fn.ToUpperInvariant())
            {
                // Each group of labels is a set of aliases for one delegate: the bare name and the
                // module-qualified form. A new alias needs another label in its group, written in
                // upper case because the comparison is against the upper-cased input.
                case "ARRAY.INDEXOF":
                case "INDEXOF":
                    return ArrayFunctions.IndexOf;
                // Only the Convert groups also accept a System. prefix, so
                // "SYSTEM.CONVERT.CHANGETYPE" resolves while a System-qualified string or date
                // name does not.
                case "CHANGETYPE":
                case "CONVERT.CHANGETYPE":
                case "SYSTEM.CONVERT.CHANGETYPE":
                    return ConvertFunctions.ChangeType;
                case "TOBASE64STRING":
                case "CONVERT.TOBASE64STRING":
                case "SYSTEM.CONVERT.TOBASE64STRING":
                    return ConvertFunctions.ToBase64String;
                case "TOBASE64CHARARRAY":
                case "CONVERT.TOBASE64CHARARRAY":
                case "SYSTEM.CONVERT.TOBASE64CHARARRAY":
                    return ConvertFunctions.ToBase64CharArray;
                case "FROMBASE64CHARARRAY":
                case "CONVERT.FROMBASE64CHARARRAY":
                case "SYSTEM.CONVERT.FROMBASE64CHARARRAY":
                    return ConvertFunctions.FromBase64CharArray;
                // The DateAndTime names accept exactly one qualifier level: "DATEANDTIME.DATEADD"
                // matches, but any longer prefix falls through to null.
                case "DATESERIAL":
                case "DATEANDTIME.DATESERIAL":
                    return DateAndTimeFunctions.DateSerial;
                case "DATEADD":
                case "DATEANDTIME.DATEADD":
                    return DateAndTimeFunctions.DateAdd;
                case "DATEDIFF":
                case "DATEANDTIME.DATEDIFF":
                    return DateAndTimeFunctions.DateDiff;
                case "DATEPART":
                case "DATEANDTIME.DATEPART":
                    return DateAndTimeFunctions.DatePart;
                case "WEEKDAYNAME":
                case "DATEANDTIME.WEEKDAYNAME":
                    return DateAndTimeFunctions.WeekdayName;
                case "TIMESERIAL":
                case "DATEANDTIME.TIMESERIAL":
                    return DateAndTimeFunctions.TimeSerial;

                // The Interaction and Strings names follow the same bare-or-one-qualifier rule,
                // and all of them resolve to delegates over the full argument array.
                case "IIF":
                case "INTERACTION.IIF":
                    return InteractionFunctions.IIf;
                case "PARTITION":
                case "INTERACTION.PARTITION":
                    return InteractionFunctions.Partition;
                case "FILTER":
                case "STRINGS.FILTER":
                    return StringFunctions.Filter;
                case "INSTR":
                case "STRINGS.INSTR":
                    return StringFunctions.InStr;
                case "INSTRREV":
                case "STRINGS.INSTRREV":
                    return StringFunctions.InStrRev;
                case "MID":
                case "STRINGS.MID":
                    return StringFunctions.Mid;
                case "REPLACE":
                case "STRINGS.REPLACE":
                    return StringFunctions.Replace;
                case "SPLIT":
                case "STRINGS.SPLIT":
                    return StringFunctions.Split;
                case "FORMATCURRENCY":
                case "STRINGS.FORMATCURRENCY":
                    return StringFunctions.FormatCurrency;
                case "FORMATNUMBER":
                case "STRINGS.FORMATNUMBER":
                    return StringFunctions.FormatNumber;
                case "FORMATPERCENT":
                case "STRINGS.FORMATPERCENT":
                    return StringFunctions.FormatPercent;
                case "STRCOMP":
                case "STRINGS.STRCOMP":
                    return StringFunctions.StrComp;
                case "STRCONV":
                case "STRINGS.STRCONV":
                    return StringFunctions.StrConv;
                case "STRLIKE":
                case "STRINGS.STRLIKE":
                    return StringFunctions.StrLike;
            }

            // Reached for every unlisted name, including the single-argument wrappers above such
            // as CSTR or HEX, which this lookup does not resolve.
            return null;
        }
    }
}
