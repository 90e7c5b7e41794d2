/*
 * Resolves a function name from an expression to a built-in that takes one Variant and returns one
 * Variant. The single static method upper-cases the name and compares it whole against fixed
 * string labels. Each matching group returns a method from one of the function-holder classes:
 * math, type conversion, Visual Basic style conversion, date and time, information, interaction,
 * string and random-number functions. A name that matches no label yields null, so callers must
 * check the result before invoking it. No state is kept between calls, so the lookup may be
 * repeated in any order.
 */
namespace Fennetix.Data.DataEngine.Functions
{
    using GrapeCity.Enterprise.Data.Expressions.Evaluation;
    using System;

    internal partial class FunctionRegistry
    {
        /// <summary>
        /// Every target below is named through its type and turned into a Func&lt;Variant,
        /// Variant&gt; by method group conversion. A new entry therefore compiles only if the named
        /// static method fits one Variant in and one Variant out. A method that needs two arguments
        /// cannot be registered here.
        /// </summary>
        public static Func<Variant, Variant> FindSingleArgumentFunction(string fn)
        {
            // Maps an expression function name to its one-argument built-in, or returns null when
            // the name is not recognised. Matching ignores letter case because the name is
            // upper-cased with the invariant culture before the switch, so every case label must
            // be written in upper case or it can never match. A null name is not guarded here, and
            // ToUpperInvariant on it throws rather than returning null. Most functions accept a
            // bare name, a short namespace form and, for Math and Convert, a full System-qualified
            // form; all spellings of one function return the same delegate target, so adding a new
            // alias only needs another upper-case label in the matching group.
            // The invariant culture keeps matching stable under any current culture, so that for
            // example "isdigit" still becomes "ISDIGIT" where culture-specific casing rules would
            // change the letter i.
            switch (fn.ToUpperInvariant())
            {
                // Each Math function accepts three spellings: bare, MATH-prefixed and
                // SYSTEM.MATH-prefixed. The name is neither trimmed nor split on dots before
                // comparison. So a spelling with padding such as " ABS", or with another prefix,
                // matches none of them and falls through to the null result.
                case "ACOS":
                case "SYSTEM.MATH.ACOS":
                case "MATH.ACOS":
                    return MathFunctions.Acos;

                case "SYSTEM.MATH.ASIN":
                case "MATH.ASIN":
                case "ASIN":
                    return MathFunctions.Asin;

                case "SYSTEM.MATH.ATAN":
                case "ATAN":
                case "MATH.ATAN":
                    return MathFunctions.Atan;

                case "MATH.COS":
                case "COS":
                case "SYSTEM.MATH.COS":
                    return MathFunctions.Cos;

                case "MATH.COSH":
                case "COSH":
                case "SYSTEM.MATH.COSH":
                    return MathFunctions.Cosh;

                case "SYSTEM.MATH.EXP":
                case "MATH.EXP":
                case "EXP":
                    return MathFunctions.Exp;

                // Labels compare the entire string, not a prefix. So "LOG10" never lands in the
                // LOG group, and each name reaches exactly one MathFunctions member.
                case "SYSTEM.MATH.LOG":
                case "MATH.LOG":
                case "LOG":
                    return MathFunctions.Log;

                case "SYSTEM.MATH.LOG10":
                case "MATH.LOG10":
                case "LOG10":
                    return MathFunctions.Log10;

                case "SYSTEM.MATH.SIN":
                case "MATH.SIN":
                case "SIN":
                    return MathFunctions.Sin;

                case "SINH":
                case "SYSTEM.MATH.SINH":
                case "MATH.SINH":
                    return MathFunctions.Sinh;

                case "SYSTEM.MATH.SQRT":
                case "MATH.SQRT":
                case "SQRT":
                    return MathFunctions.Sqrt;

                case "TAN":
                case "SYSTEM.MATH.TAN":
                case "MATH.TAN":
                    return MathFunctions.Tan;

                case "MATH.TANH":
                case "TANH":
                case "SYSTEM.MATH.TANH":
                    return MathFunctions.Tanh;

                case "SYSTEM.MATH.ROUND":
                case "MATH.ROUND":
                case "ROUND":
                    return MathFunctions.Round;

                case "SYSTEM.MATH.SIGN":
                case "SIGN":
                case "MATH.SIGN":
                    return MathFunctions.Sign;

                // TRUNCATE resolves to MathFunctions.Truncate, while FIX and INT further down
                // resolve to ConversionFunctions members. Names that may look alike in an
                // expression therefore reach different implementations, and changing one does not
                // change the others.
                case "MATH.TRUNCATE":
                case "SYSTEM.MATH.TRUNCATE":
                case "TRUNCATE":
                    return MathFunctions.Truncate;

                case "CEILING":
                case "SYSTEM.MATH.CEILING":
                case "MATH.CEILING":
                    return MathFunctions.Ceiling;

                case "MATH.ABS":
                case "ABS":
                case "SYSTEM.MATH.ABS":
                    return MathFunctions.Abs;

                case "SYSTEM.MATH.FLOOR":
                case "MATH.FLOOR":
                case "FLOOR":
                    return MathFunctions.Floor;

                // The Convert group follows the same three-spelling pattern as Math, with
                // SYSTEM.CONVERT and CONVERT prefixes. Every target is a member of
                // ConvertFunctions itself, not of its nested StaticMethods type.
                case "SYSTEM.CONVERT.TOBOOLEAN":
                case "TOBOOLEAN":
                case "CONVERT.TOBOOLEAN":
                    return ConvertFunctions.ToBoolean;

                case "SYSTEM.CONVERT.TOINT32":
                case "CONVERT.TOINT32":
                case "TOINT32":
                    return ConvertFunctions.ToInt32;

                case "TOINT64":
                case "SYSTEM.CONVERT.TOINT64":
                case "CONVERT.TOINT64":
                    return ConvertFunctions.ToInt64;

                case "CONVERT.TOUINT64":
                case "TOUINT64":
                case "SYSTEM.CONVERT.TOUINT64":
                    return ConvertFunctions.ToUInt64;

                case "CONVERT.TOSINGLE":
                case "TOSINGLE":
                case "SYSTEM.CONVERT.TOSINGLE":
                    return ConvertFunctions.ToSingle;

                case "SYSTEM.CONVERT.TODOUBLE":
                case "CONVERT.TODOUBLE":
                case "TODOUBLE":
                    return ConvertFunctions.ToDouble;

                case "CONVERT.TODECIMAL":
                case "SYSTEM.CONVERT.TODECIMAL":
                case "TODECIMAL":
                    return ConvertFunctions.ToDecimal;

                case "SYSTEM.CONVERT.TODATETIME":
                case "CONVERT.TODATETIME":
                case "TODATETIME":
                    return ConvertFunctions.ToDateTime;

                // TOSTRING, CSTR and STR are three separate labels leading to three different
                // members (ConvertFunctions.ToString, ConversionFunctions.CStr and
                // ConversionFunctions.Str). A change to string conversion may need to be made in
                // each.
                case "SYSTEM.CONVERT.TOSTRING":
                case "CONVERT.TOSTRING":
                case "TOSTRING":
                    return ConvertFunctions.ToString;

                case "CONVERT.GETTYPECODE":
                case "SYSTEM.CONVERT.GETTYPECODE":
                case "GETTYPECODE":
                    return ConvertFunctions.GetTypeCode;

                // The bare ISDBNULL belongs to this Convert group, so an unprefixed call resolves
                // to ConvertFunctions.IsDBNull. Only the INFORMATION.ISDBNULL spelling further
                // down reaches InformationFunctions.IsDBNull. C# rejects duplicate string case
                // labels at compile time, so the bare name cannot be listed in both groups.
                case "CONVERT.ISDBNULL":
                case "ISDBNULL":
                case "SYSTEM.CONVERT.ISDBNULL":
                    return ConvertFunctions.IsDBNull;

                case "CONVERT.TOBASE64STRING":
                case "SYSTEM.CONVERT.TOBASE64STRING":
                case "TOBASE64STRING":
                    return ConvertFunctions.ToBase64String;

                case "SYSTEM.CONVERT.FROMBASE64STRING":
                case "CONVERT.FROMBASE64STRING":
                case "FROMBASE64STRING":
                    return ConvertFunctions.FromBase64String;

                case "SYSTEM.CONVERT.TOCHAR":
                case "CONVERT.TOCHAR":
                case "TOCHAR":
                    return ConvertFunctions.ToChar;

                case "CONVERT.TOSBYTE":
                case "TOSBYTE":
                case "SYSTEM.CONVERT.TOSBYTE":
                    return ConvertFunctions.ToSByte;

                case "SYSTEM.CONVERT.TOBYTE":
                case "CONVERT.TOBYTE":
                case "TOBYTE":
                    return ConvertFunctions.ToByte;

                case "CONVERT.TOINT16":
                case "SYSTEM.CONVERT.TOINT16":
                case "TOINT16":
                    return ConvertFunctions.ToInt16;

                case "SYSTEM.CONVERT.TOUINT16":
                case "CONVERT.TOUINT16":
                case "TOUINT16":
                    return ConvertFunctions.ToUInt16;

                case "SYSTEM.CONVERT.TOUINT32":
                case "CONVERT.TOUINT32":
                case "TOUINT32":
                    return ConvertFunctions.ToUInt32;

                // The Parse groups, and the Char groups after them, have no bare form; only
                // TYPE.METHOD and SYSTEM.TYPE.METHOD are listed. A name such as "PARSE" or
                // "ISDIGIT" on its own returns null. The targets come from
                // ConvertFunctions.StaticMethods.
                case "SYSTEM.BOOLEAN.PARSE":
                case "BOOLEAN.PARSE":
                    return ConvertFunctions.StaticMethods.BooleanParse;

                case "SYSTEM.CHAR.PARSE":
                case "CHAR.PARSE":
                    return ConvertFunctions.StaticMethods.CharParse;

                case "DATETIME.PARSE":
                case "SYSTEM.DATETIME.PARSE":
                    return ConvertFunctions.StaticMethods.DateTimeParse;

                case "DECIMAL.PARSE":
                case "SYSTEM.DECIMAL.PARSE":
                    return ConvertFunctions.StaticMethods.DecimalParse;

                case "SYSTEM.SINGLE.PARSE":
                case "SINGLE.PARSE":
                    return ConvertFunctions.StaticMethods.SingleParse;

                case "SYSTEM.DOUBLE.PARSE":
                case "DOUBLE.PARSE":
                    return ConvertFunctions.StaticMethods.DoubleParse;

                // Keyword aliases sit beside the framework type names. SHORT.PARSE resolves the
                // same as INT16.PARSE, INTEGER.PARSE the same as INT32.PARSE, and LONG.PARSE the
                // same as INT64.PARSE. The unsigned, Single, Double, Decimal, Boolean, Char and
                // DateTime parsers accept only their framework names.
                case "SYSTEM.INT16.PARSE":
                case "INT16.PARSE":
                case "SYSTEM.SHORT.PARSE":
                case "SHORT.PARSE":
                    return ConvertFunctions.StaticMethods.Int16Parse;

                case "SYSTEM.INT32.PARSE":
                case "INTEGER.PARSE":
                case "INT32.PARSE":
                case "SYSTEM.INTEGER.PARSE":
                    return ConvertFunctions.StaticMethods.Int32Parse;

                case "INT64.PARSE":
                case "SYSTEM.LONG.PARSE":
                case "SYSTEM.INT64.PARSE":
                case "LONG.PARSE":
                    return ConvertFunctions.StaticMethods.Int64Parse;

                case "SYSTEM.UINT16.PARSE":
                case "UINT16.PARSE":
                    return ConvertFunctions.StaticMethods.UInt16Parse;

                case "SYSTEM.UINT32.PARSE":
                case "UINT32.PARSE":
                    return ConvertFunctions.StaticMethods.UInt32Parse;

                case "UINT64.PARSE":
                case "SYSTEM.UINT64.PARSE":
                    return ConvertFunctions.StaticMethods.UInt64Parse;

                // CHAR.TOUPPER and CHAR.TOLOWER resolve to ConvertFunctions.StaticMethods members.
                // These are separate from UCASE and LCASE in the Strings group, so character-level
                // and string-level case changes go to different code.
                case "SYSTEM.CHAR.TOUPPER":
                case "CHAR.TOUPPER":
                    return ConvertFunctions.StaticMethods.CharToUpper;

                case "SYSTEM.CHAR.TOLOWER":
                case "CHAR.TOLOWER":
                    return ConvertFunctions.StaticMethods.CharToLower;

                case "SYSTEM.CHAR.ISWHITESPACE":
                case "CHAR.ISWHITESPACE":
                    return ConvertFunctions.StaticMethods.CharIsWhiteSpace;

                case "CHAR.ISUPPER":
                case "SYSTEM.CHAR.ISUPPER":
                    return ConvertFunctions.StaticMethods.CharIsUpper;

                case "CHAR.ISLOWER":
                case "SYSTEM.CHAR.ISLOWER":
                    return ConvertFunctions.StaticMethods.CharIsLower;

                case "SYSTEM.CHAR.ISLETTER":
                case "CHAR.ISLETTER":
                    return ConvertFunctions.StaticMethods.CharIsLetter;

                case "SYSTEM.CHAR.ISPUNCTUATION":
                case "CHAR.ISPUNCTUATION":
                    return ConvertFunctions.StaticMethods.CharIsPunctuation;

                case "SYSTEM.CHAR.ISDIGIT":
                case "CHAR.ISDIGIT":
                    return ConvertFunctions.StaticMethods.CharIsDigit;

                case "SYSTEM.CHAR.ISSEPARATOR":
                case "CHAR.ISSEPARATOR":
                    return ConvertFunctions.StaticMethods.CharIsSeparator;

                case "SYSTEM.CHAR.ISSURROGATE":
                case "CHAR.ISSURROGATE":
                    return ConvertFunctions.StaticMethods.CharIsSurrogate;

                case "CHAR.ISSYMBOL":
                case "SYSTEM.CHAR.ISSYMBOL":
                    return ConvertFunctions.StaticMethods.CharIsSymbol;

                // From here on the groups allow at most one prefix level: CONVERSION, DATEANDTIME,
                // INFORMATION, INTERACTION, STRINGS or VBMATH. None has a SYSTEM form. For
                // example, STRINGS.LEN and LEN both return StringFunctions.Len, while
                // SYSTEM.STRINGS.LEN returns null.
                case "CONVERSION.CBOOL":
                case "CBOOL":
                    return ConversionFunctions.CBool;

                case "CDATE":
                case "CONVERSION.CDATE":
                    return ConversionFunctions.CDate;

                case "CONVERSION.CDBL":
                case "CDBL":
                    return ConversionFunctions.CDbl;

                case "CONVERSION.CDEC":
                case "CDEC":
                    return ConversionFunctions.CDec;

                case "CINT":
                case "CONVERSION.CINT":
                    return ConversionFunctions.CInt;

                case "CONVERSION.CLNG":
                case "CLNG":
                    return ConversionFunctions.CLng;

                case "CONVERSION.COBJ":
                case "COBJ":
                    return ConversionFunctions.CObj;

                case "CSTR":
                case "CONVERSION.CSTR":
                    return ConversionFunctions.CStr;

                case "CONVERSION.FIX":
                case "FIX":
                    return ConversionFunctions.Fix;

                case "CONVERSION.HEX":
                case "HEX":
                    return ConversionFunctions.Hex;

                // INT resolves to ConversionFunctions.Int, a separate target from CINT, TOINT32
                // and INT32.PARSE. Because labels match whole strings, "INT" cannot be caught by
                // any of those groups, nor they by this one.
                case "CONVERSION.INT":
                case "INT":
                    return ConversionFunctions.Int;

                case "CONVERSION.OCT":
                case "OCT":
                    return ConversionFunctions.Oct;

                case "STR":
                case "CONVERSION.STR":
                    return ConversionFunctions.Str;

                case "CONVERSION.CSHORT":
                case "CSHORT":
                    return ConversionFunctions.CShort;

                case "CONVERSION.CCHAR":
                case "CCHAR":
                    return ConversionFunctions.CChar;

                case "CONVERSION.CBYTE":
                case "CBYTE":
                    return ConversionFunctions.CByte;

                case "CONVERSION.CSNG":
                case "CSNG":
                    return ConversionFunctions.CSng;

                case "CONVERSION.VAL":
                case "VAL":
                    return ConversionFunctions.Val;

                // Only these date and time names are resolvable through this one-argument lookup.
                // Any other date function name, prefixed or not, reaches the null result.
                case "DATEVALUE":
                case "DATEANDTIME.DATEVALUE":
                    return DateAndTimeFunctions.DateValue;

                case "DATEANDTIME.DAY":
                case "DAY":
                    return DateAndTimeFunctions.Day;

                case "DATEANDTIME.HOUR":
                case "HOUR":
                    return DateAndTimeFunctions.Hour;

                case "DATEANDTIME.MINUTE":
                case "MINUTE":
                    return DateAndTimeFunctions.Minute;

                case "DATEANDTIME.MONTH":
                case "MONTH":
                    return DateAndTimeFunctions.Month;

                case "SECOND":
                case "DATEANDTIME.SECOND":
                    return DateAndTimeFunctions.Second;

                case "DATEANDTIME.TIMEVALUE":
                case "TIMEVALUE":
                    return DateAndTimeFunctions.TimeValue;

                case "DATEANDTIME.YEAR":
                case "YEAR":
                    return DateAndTimeFunctions.Year;

                case "DATEANDTIME.WEEKDAYNAME":
                case "WEEKDAYNAME":
                    return DateAndTimeFunctions.WeekdayName;

                // The Information group pairs each bare name with an INFORMATION-prefixed one,
                // except IsDBNull, whose bare spelling is taken by the Convert group above.
                case "INFORMATION.ISARRAY":
                case "ISARRAY":
                    return InformationFunctions.IsArray;

                case "INFORMATION.ISDATE":
                case "ISDATE":
                    return InformationFunctions.IsDate;

                case "INFORMATION.ISNOTHING":
                case "ISNOTHING":
                    return InformationFunctions.IsNothing;

                case "INFORMATION.ISNUMERIC":
                case "ISNUMERIC":
                    return InformationFunctions.IsNumeric;

                case "INFORMATION.ISERROR":
                case "ISERROR":
                    return InformationFunctions.IsError;

                // This label is the only way to reach InformationFunctions.IsDBNull. Removing it
                // would leave that member unreachable through this lookup, while the bare name
                // would keep resolving to the Convert version.
                case "INFORMATION.ISDBNULL":
                    return InformationFunctions.IsDBNull;

                // SWITCH is resolved through the same one-argument delegate type. Whatever
                // InteractionFunctions.Switch works on reaches it as a single Variant.
                case "INTERACTION.SWITCH":
                case "SWITCH":
                    return InteractionFunctions.Switch;

                // ASC and ASCW, like CHR and CHRW below, are distinct labels with distinct
                // targets. Whole-string matching keeps "ASCW" from resolving to Asc.
                case "ASC":
                case "STRINGS.ASC":
                    return StringFunctions.Asc;

                case "STRINGS.ASCW":
                case "ASCW":
                    return StringFunctions.AscW;

                case "CHR":
                case "STRINGS.CHR":
                    return StringFunctions.Chr;

                case "STRINGS.CHRW":
                case "CHRW":
                    return StringFunctions.ChrW;

                case "FORMATCURRENCY":
                case "STRINGS.FORMATCURRENCY":
                    return StringFunctions.FormatCurrency;

                case "FORMATDATETIME":
                case "STRINGS.FORMATDATETIME":
                    return StringFunctions.FormatDateTime;

                case "STRINGS.FORMATNUMBER":
                case "FORMATNUMBER":
                    return StringFunctions.FormatNumber;

                case "STRINGS.FORMATPERCENT":
                case "FORMATPERCENT":
                    return StringFunctions.FormatPercent;

                // JOIN and SPLIT are registered as one-argument functions here. Any further inputs
                // they use cannot be passed through this delegate, because it carries exactly one
                // Variant.
                case "JOIN":
                case "STRINGS.JOIN":
                    return StringFunctions.Join;

                case "LCASE":
                case "STRINGS.LCASE":
                    return StringFunctions.LCase;

                case "STRINGS.LEN":
                case "LEN":
                    return StringFunctions.Len;

                case "LTRIM":
                case "STRINGS.LTRIM":
                    return StringFunctions.LTrim;

                case "RTRIM":
                case "STRINGS.RTRIM":
                    return StringFunctions.RTrim;

                case "STRINGS.SPACE":
                case "SPACE":
                    return StringFunctions.Space;

                case "SPLIT":
                case "STRINGS.SPLIT":
                    return StringFunctions.Split;

                case "STRINGS.STRREVERSE":
                case "STRREVERSE":
                    return StringFunctions.StrReverse;

                case "TRIM":
                case "STRINGS.TRIM":
                    return StringFunctions.Trim;

                case "STRINGS.UCASE":
                case "UCASE":
                    return StringFunctions.UCase;

                // RND is the only VBMATH entry. Any other VBMATH-prefixed name returns null, as
                // does "VBMATH" on its own.
                case "VBMATH.RND":
                case "RND":
                    return VbMathFunctions.Rnd;
            }
            // Reached when no label matches: an unknown name, an unlisted prefix, or surrounding
            // whitespace. Nothing is thrown for these, so the caller decides how an unresolved
            // name is reported.
            return null;
        }
    }
}
