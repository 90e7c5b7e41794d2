/*
 * Wraps numeric, text, date and Base64 conversions as expression functions that take and return
 * Variant values, with one nested class forwarding to a Conversion helper and the other to
 * System.Convert. Most single-argument methods switch on the Variant's Type tag and cast the
 * Variant to the matching CLR type so that the strongly typed overload is chosen. When the input
 * already has the target type, the method returns it unchanged. The Object tag and any tag without
 * its own case go through ToObject and the object overload. The Variant[] overloads check the
 * argument count first, then read positional arguments in a fixed order, and no method catches
 * exceptions, so library failures reach the caller.
 */
namespace Fennetix.Data.DataEngine.Functions
{
    using System;
    using GrapeCity.Enterprise.Data.Expressions;
    using GrapeCity.Enterprise.Data.Expressions.Evaluation;
    using GrapeCity.Enterprise.Data.VisualBasicReplacement;

    internal partial class FunctionRegistry
    {
        private static partial class ConversionFunctions
        {
            /// <summary>
            /// Integer and Long inputs come back untouched. The Single, Double and Decimal casts
            /// pick the Conversion.Int overload for the stored type, and every other tag, String
            /// included, is boxed and passed to the object overload. Variant.FromObject then builds
            /// the result from whatever runtime type that overload returns.
            /// </summary>
            public static Variant Int(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Integer:
                    case VariantType.Long:
                        return v0;

                    case VariantType.Single:
                        return new Variant(Conversion.Int((float) v0));

                    case VariantType.Double:
                        return new Variant(Conversion.Int((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Conversion.Int((decimal) v0));
                }
                return Variant.FromObject(Conversion.Int(v0.ToObject()));
            }

            /// <summary>
            /// Only the three integer tags get typed overloads. Single, Double, Decimal, String and
            /// every other tag are boxed and passed to the object overload of Conversion.Oct.
            /// </summary>
            public static Variant Oct(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Integer:
                        return new Variant(Conversion.Oct((int) v0));

                    case VariantType.Long:
                        return new Variant(Conversion.Oct((long) v0));

                    case VariantType.ULong:
                        return new Variant(Conversion.Oct((ulong) v0));
                }
                return new Variant(Conversion.Oct(v0.ToObject()));
            }

            /// <summary>
            /// There is no type switch here: every input is boxed through ToObject, and the string
            /// result is wrapped directly in a new Variant.
            /// </summary>
            public static Variant Str(Variant v0)
            {
                return new Variant(Conversion.Str(v0.ToObject()));
            }

            public static Variant Val(Variant v0)
            {
                Variant variant;
                // String inputs are cast to string so that the string overload parses them
                // directly. Any other tag is boxed and handed to the object overload, and both
                // paths wrap the result with the Variant constructor rather than FromObject.
                if (v0.Type == VariantType.String)
                {
                    variant = new Variant(Conversion.Val((string) v0));
                }
                else
                {
                    variant = new Variant(Conversion.Val(v0.ToObject()));
                }
                return variant;
            }
        }

        private static partial class ConvertFunctions
        {
            /// <summary>
            /// For the numeric tags, Convert.ToBoolean gives false for zero and true for anything
            /// else, so -3 yields true and 0.0 yields false.
            /// </summary>
            public static Variant ToBoolean(Variant v0)
            {
                Variant variant;
                switch (v0.Type)
                {
                    case VariantType.Boolean:
                        return v0;

                    case VariantType.Integer:
                        return new Variant(Convert.ToBoolean((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToBoolean((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToBoolean((ulong) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToBoolean((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToBoolean((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToBoolean((decimal) v0));

                    // Convert.ToBoolean(DateTime) always throws InvalidCastException, so DateTime
                    // inputs never produce a value here.
                    case VariantType.DateTime:
                        return new Variant(Convert.ToBoolean((DateTime) v0));

                    // This path accepts "True" or "False" ignoring case and surrounding white
                    // space, and any other text throws FormatException.
                    case VariantType.String:
                        return new Variant(Convert.ToBoolean((string) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToBoolean(v0.ToObject()));
                }
                // This is reached only for tags without a case above. The boxed value must
                // implement IConvertible, or Convert throws InvalidCastException.
                variant = new Variant(Convert.ToBoolean(v0.ToObject()));
                return variant;
            }

            /// <summary>
            /// A null from ToObject yields TypeCode.Empty, and a value that does not implement
            /// IConvertible yields TypeCode.Object. The enum result is boxed and handed to
            /// Variant.FromObject.
            /// </summary>
            public static Variant GetTypeCode(Variant v0)
            {
                return Variant.FromObject(Convert.GetTypeCode(v0.ToObject()));
            }

            public static Variant IsDBNull(Variant v0)
            {
                // The result is true only when ToObject returns DBNull.Value.
                return new Variant(Convert.IsDBNull(v0.ToObject()));
            }

            /// <summary>
            /// Floating and decimal inputs are rounded to the nearest integer with ties to even, so
            /// 2.5 becomes 2, 3.5 becomes 4 and -2.5 becomes -2. Any value outside the Int32 range
            /// throws OverflowException.
            /// </summary>
            public static Variant ToInt32(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Boolean:
                        return new Variant(Convert.ToInt32((bool) v0));

                    case VariantType.Integer:
                        return v0;

                    case VariantType.Long:
                        return new Variant(Convert.ToInt32((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToInt32((ulong) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToInt32((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToInt32((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToInt32((decimal) v0));

                    // Strings are parsed with the current culture. Non-numeric text throws
                    // FormatException and out-of-range text throws OverflowException.
                    case VariantType.String:
                        return new Variant(Convert.ToInt32((string) v0));

                    // Convert.ToInt32(DateTime) always throws InvalidCastException.
                    case VariantType.DateTime:
                        return new Variant(Convert.ToInt32((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToInt32(v0.ToObject()));
                }
                return new Variant(Convert.ToInt32(v0.ToObject()));
            }

            /// <summary>
            /// Long inputs are returned unchanged. Floating and decimal values use ties-to-even
            /// rounding, as in ToInt32.
            /// </summary>
            public static Variant ToInt64(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Boolean:
                        return new Variant(Convert.ToInt64((bool) v0));

                    case VariantType.Integer:
                        return new Variant(Convert.ToInt64((int) v0));

                    // A ULong above Int64.MaxValue throws OverflowException instead of wrapping
                    // around to a negative number.
                    case VariantType.ULong:
                        return new Variant(Convert.ToInt64((ulong) v0));

                    case VariantType.Long:
                        return v0;

                    case VariantType.Single:
                        return new Variant(Convert.ToInt64((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToInt64((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToInt64((decimal) v0));

                    case VariantType.String:
                        return new Variant(Convert.ToInt64((string) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToInt64((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToInt64(v0.ToObject()));
                }
                return new Variant(Convert.ToInt64(v0.ToObject()));
            }

            /// <summary>
            /// A negative input of any signed tag, for example Integer -1, throws OverflowException
            /// because UInt64 has no negative range.
            /// </summary>
            public static Variant ToUInt64(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Boolean:
                        return new Variant(Convert.ToUInt64((bool) v0));

                    case VariantType.Integer:
                        return new Variant(Convert.ToUInt64((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToUInt64((long) v0));

                    case VariantType.ULong:
                        return v0;

                    case VariantType.Single:
                        return new Variant(Convert.ToUInt64((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToUInt64((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToUInt64((decimal) v0));

                    case VariantType.String:
                        return new Variant(Convert.ToUInt64((string) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToUInt64((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToUInt64(v0.ToObject()));
                }
                return new Variant(Convert.ToUInt64(v0.ToObject()));
            }

            /// <summary>
            /// Apart from the Single tag, which is returned unchanged, each case widens or narrows
            /// into float. Large Long or ULong values lose low-order digits because float carries
            /// about seven significant digits.
            /// </summary>
            public static Variant ToSingle(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Integer:
                        return new Variant(Convert.ToSingle((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToSingle((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToSingle((ulong) v0));

                    case VariantType.Single:
                        return v0;

                    // Narrowing from double does not check range: a Double beyond float's range
                    // becomes infinity rather than throwing.
                    case VariantType.Double:
                        return new Variant(Convert.ToSingle((double) v0));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToSingle((decimal) v0));

                    case VariantType.String:
                        return new Variant(Convert.ToSingle((string) v0));

                    case VariantType.Boolean:
                        return new Variant(Convert.ToSingle((bool) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToSingle((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToSingle(v0.ToObject()));
                }
                return new Variant(Convert.ToSingle(v0.ToObject()));
            }

            /// <summary>
            /// Every tag goes through a Convert overload. Even the Double case is rewrapped in a
            /// new Variant rather than returned as is.
            /// </summary>
            public static Variant ToDouble(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Integer:
                        return new Variant(Convert.ToDouble((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToDouble((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToDouble((ulong) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToDouble((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToDouble((double) v0));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToDouble((decimal) v0));

                    case VariantType.String:
                        return new Variant(Convert.ToDouble((string) v0));

                    case VariantType.Boolean:
                        return new Variant(Convert.ToDouble((bool) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToDouble((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToDouble(v0.ToObject()));
                }
                return new Variant(Convert.ToDouble(v0.ToObject()));
            }

            /// <summary>
            /// Decimal inputs are returned unchanged, and all other tags are converted through the
            /// typed overloads.
            /// </summary>
            public static Variant ToDecimal(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Integer:
                        return new Variant(Convert.ToDecimal((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToDecimal((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToDecimal((ulong) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToDecimal((float) v0));

                    // Convert.ToDecimal(double) keeps at most 15 significant digits. NaN, infinity
                    // and magnitudes beyond decimal's range throw OverflowException.
                    case VariantType.Double:
                        return new Variant(Convert.ToDecimal((double) ((double) v0)));

                    case VariantType.String:
                        return new Variant(Convert.ToDecimal((string) v0));

                    case VariantType.Decimal:
                        return v0;

                    case VariantType.Boolean:
                        return new Variant(Convert.ToDecimal((bool) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToDecimal((DateTime) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToDecimal(v0.ToObject()));
                }
                return new Variant(Convert.ToDecimal(v0.ToObject()));
            }

            /// <summary>
            /// Only the DateTime, String and boxed-object paths can succeed. Convert.ToDateTime
            /// throws InvalidCastException for its numeric and Boolean overloads.
            /// </summary>
            public static Variant ToDateTime(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.DateTime:
                        return v0;

                    case VariantType.String:
                        // The text is parsed with the current culture's date conventions, and
                        // unparsable text throws FormatException.
                        return new Variant(Convert.ToDateTime((string) v0));

                    case VariantType.Integer:
                        return new Variant(Convert.ToDateTime((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToDateTime((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToDateTime((ulong) v0));

                    case VariantType.Boolean:
                        return new Variant(Convert.ToDateTime((bool) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToDateTime((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToDateTime((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToDateTime((decimal) v0));

                    case VariantType.Object:
                        return new Variant(Convert.ToDateTime(v0.ToObject()));
                }
                return new Variant(Convert.ToDateTime(v0.ToObject()));
            }

            /// <summary>
            /// String inputs are returned unchanged. Numbers and dates are formatted with the
            /// current culture, so Double 1.5 becomes "1,5" under a culture whose decimal separator
            /// is a comma, and Boolean becomes "True" or "False".
            /// </summary>
            public static Variant ToString(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Boolean:
                        return new Variant(Convert.ToString((bool) v0));

                    case VariantType.Integer:
                        return new Variant(Convert.ToString((int) v0));

                    case VariantType.Long:
                        return new Variant(Convert.ToString((long) v0));

                    case VariantType.ULong:
                        return new Variant(Convert.ToString((ulong) v0));

                    case VariantType.Single:
                        return new Variant(Convert.ToString((float) v0));

                    case VariantType.Double:
                        return new Variant(Convert.ToString((double) ((double) v0)));

                    case VariantType.Decimal:
                        return new Variant(Convert.ToString((decimal) v0));

                    case VariantType.DateTime:
                        return new Variant(Convert.ToString((DateTime) v0));

                    case VariantType.String:
                        return v0;

                    case VariantType.Object:
                        return new Variant(Convert.ToString(v0.ToObject()));
                }
                return new Variant(Convert.ToString(v0.ToObject()));
            }

            /// <summary>
            /// The first argument is the value and the second is the radix passed to
            /// Convert.ToString. Convert accepts only 2, 8, 10 or 16 as the radix and throws
            /// ArgumentException for anything else; for example, (255, 16) gives "ff".
            /// </summary>
            public static Variant ToString(Variant v0, Variant v1)
            {
                // The int overload is used when the value is Integer, or when the radix is Integer
                // and the value is not Long. For example, Long 255 with Integer 16 fails both
                // tests and drops through to the long branch.
                if ((v0.Type == VariantType.Integer) || (v1.Type == VariantType.Integer && v0.Type != VariantType.Long))
                {
                    return new Variant(Convert.ToString((int) v0, (int) v1));
                }
                if (v0.Type == VariantType.Long)
                {
                    return new Variant(Convert.ToString((long) v0, (int) v1));
                }
                // This is reached for values that are neither Integer nor Long when the radix is
                // not Integer. The value goes through the same long overload as the branch above,
                // so the Variant cast to long decides what is formatted.
                return new Variant(Convert.ToString((long) v0, (int) v1));
            }

            public static Variant ToBase64String(Variant v0)
            {
                // The argument must box a byte[], or the cast throws InvalidCastException. A null
                // array makes Convert throw ArgumentNullException.
                return new Variant(Convert.ToBase64String((byte[]) v0.ToObject()));
            }

            /// <summary>
            /// The arguments are read as the byte array, then the start offset, then the count.
            /// Anything past the third is ignored, and Convert throws ArgumentOutOfRangeException
            /// if offset plus count runs past the array.
            /// </summary>
            public static Variant ToBase64String(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                byte[] inArray = (byte[]) v[0].ToObject();
                int offset = (int) v[1];
                int length = (int) v[2];
                return new Variant(Convert.ToBase64String(inArray, offset, length));
            }

            /// <summary>
            /// The arguments are read as the source byte array, source offset, byte count and
            /// destination offset. The returned char[] is the whole allocated buffer, so slots not
            /// written by Convert stay '\0'.
            /// </summary>
            public static Variant ToBase64CharArray(Variant[] v)
            {
                if (v.Length < 4)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                byte[] inArray = (byte[]) v[0].ToObject();
                int offsetIn = (int) v[1];
                int length = (int) v[2];
                int offsetOut = (int) v[3];
                // The buffer size starts at four thirds of the full source length, not of the
                // count, and the cast truncates. With 5 source bytes this gives 6.66, which
                // becomes 6.
                long outLength = (long) (1.3333333333333333 * inArray.Length);
                // Rounding up to a multiple of four matches Base64's four-character groups. In the
                // 5-byte example, 6 % 4 is 2, so 2 is added and the size becomes 8, exactly the
                // encoded length of 5 bytes.
                if ((outLength % 4) != 0)
                {
                    outLength += 4 - (outLength % 4);
                }
                char[] outArray = new char[outLength];
                // The encoded text is written starting at offsetOut. If offsetOut plus the encoded
                // length exceeds outLength, Convert throws ArgumentOutOfRangeException.
                Convert.ToBase64CharArray(inArray, offsetIn, length, outArray, offsetOut);
                return Variant.FromObject(outArray);
            }

            public static Variant FromBase64String(Variant v0)
            {
                // Text whose length or characters are not valid Base64 throws FormatException. The
                // decoded byte[] is wrapped through FromObject.
                return Variant.FromObject(Convert.FromBase64String((string) v0));
            }

            /// <summary>
            /// The arguments are read as the char array, the offset, and the number of characters
            /// to decode. Extra arguments are ignored.
            /// </summary>
            public static Variant FromBase64CharArray(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                char[] inArray = (char[]) v[0].ToObject();
                int offset = (int) v[1];
                int length = (int) v[2];
                return Variant.FromObject(Convert.FromBase64CharArray(inArray, offset, length));
            }

            public static Variant ChangeType(Variant v0, Variant v1)
            {
                // The second argument must box a System.Type, or the cast throws
                // InvalidCastException. Convert.ChangeType also needs the value to implement
                // IConvertible unless it already has the requested type.
                return Variant.FromObject(Convert.ChangeType(v0.ToObject(), (Type) v1.ToObject()));
            }

            /// <summary>
            /// This works like the two-argument overload, but the third positional argument must
            /// box an IFormatProvider, which is passed on for culture-sensitive conversions.
            /// </summary>
            public static Variant ChangeType(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                object value = v[0].ToObject();
                Type conversionType = (Type) v[1].ToObject();
                IFormatProvider provider = (IFormatProvider) v[2].ToObject();
                return Variant.FromObject(Convert.ChangeType(value, conversionType, provider));
            }
        }
    }
}
