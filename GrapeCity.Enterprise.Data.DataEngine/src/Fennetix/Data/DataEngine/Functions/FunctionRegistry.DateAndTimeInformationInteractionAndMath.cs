/*
 * Exposes date and time, type-test, choice and math functions to the expression evaluator as
 * static methods that take and return Variant values. Each method converts its arguments to CLR
 * types, either through Variant's explicit conversions or through ToObject followed by a cast,
 * then calls a VisualBasicReplacement helper or System.Math and wraps the result in a new Variant.
 * Fixed-arity overloads cover the short forms. The Variant[] overloads require a minimum count,
 * throw ArgumentException below it, ignore extra trailing elements, and fill omitted trailing
 * options with defaults. Date and math methods switch on VariantType to choose a helper or Math
 * overload, so the argument's runtime type decides both the code path and the result type.
 */
using System;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace Fennetix.Data.DataEngine.Functions
{
    partial class FunctionRegistry
    {
        private static partial class DateAndTimeFunctions
        {
            /// <summary>
            /// One-argument form: the day number goes to the helper with abbreviation off and
            /// FirstDayOfWeek.System as the week start.
            /// </summary>
            public static Variant WeekdayName(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.WeekdayName((int)v0, false, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.System));
            }

            /// <summary>
            /// The second Variant is converted to bool and passed as the abbreviation flag. The
            /// week start stays FirstDayOfWeek.System, as in the one-argument form.
            /// </summary>
            public static Variant WeekdayName(Variant v0, Variant v1)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.WeekdayName((int)v0, (bool)v1, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.System));
            }

            /// <summary>
            /// Array form for a call that also names the week start. Elements 0 to 2 are day
            /// number, abbreviation flag and first day of week, and any element after index 2 is
            /// ignored. The third element is taken through ToObject and unboxed to FirstDayOfWeek,
            /// so a boxed value of an incompatible type throws InvalidCastException here rather
            /// than in the helper.
            /// </summary>
            public static Variant WeekdayName(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                int arg_0 = (int)v[0];
                bool arg_1 = (bool)v[1];
                GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek arg_2 = 
                    (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v[2].ToObject();
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.WeekdayName(arg_0, arg_1, arg_2));
            }

            /// <summary>
            /// Converts the argument to DateTime before the call, so a non-date Variant fails at
            /// that conversion.
            /// </summary>
            public static Variant Year(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.Year((DateTime)v0));
            }

            /// <summary>
            /// Needs at least interval, number and date, and ignores any element after index 2. The
            /// first element's VariantType picks the helper overload: Char selects the typed
            /// DateInterval and DateTime path, and any other type is treated as an interval string
            /// whose date is passed as a plain object.
            /// </summary>
            public static Variant DateAdd(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                double arg_1;
                DateTime arg_2;
                // A Char-typed first argument is unboxed to DateInterval, and the date must
                // convert to DateTime here.
                if (v[0].Type == VariantType.Char)
                {
                    GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval arg_0 = 
                        (GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval)v[0].ToObject();
                    arg_1 = (double)v[1];
                    arg_2 = (DateTime)v[2];
                    return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateAdd(arg_0, arg_1, arg_2));
                }
                else
                {
                    // In this branch the date is handed over untyped through ToObject, so
                    // converting it is left to the string overload of the helper.
                    string arg_0 = (string)v[0];
                    double arg_1b = (double)v[1];
                    object arg_2b = v[2].ToObject();
                    return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateAdd(arg_0, arg_1b, arg_2b));
                }
            }

            /// <summary>
            /// Accepts three, four or five or more elements, and ignores anything after index 4.
            /// For example, [interval, d1, d2] with length 3 calls the helper with Sunday and Jan1,
            /// [interval, d1, d2, dow] keeps Jan1 for the week-of-year rule, and length 5 passes
            /// all five arguments. The same length ladder is repeated for the Char path and the
            /// string path.
            /// </summary>
            public static Variant DateDiff(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval arg_0;
                DateTime arg_1;
                DateTime arg_2;
                GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek arg_3;
                GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear arg_4;
                // As in DateAdd, a Char first argument means a typed DateInterval, and both dates
                // must then convert to DateTime.
                if (v[0].Type == VariantType.Char)
                {
                    arg_0 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval)v[0].ToObject();
                    arg_1 = (DateTime)v[1];
                    arg_2 = (DateTime)v[2];
                    // Length 3 means neither week option was supplied, so both defaults apply:
                    // Sunday as the first day of the week and Jan1 as the first week of the year.
                    if (v.Length == 3)
                    {
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0, arg_1, arg_2, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.Sunday, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                    }
                    else
                    {
                        // Read only when at least four elements exist. Unboxing to FirstDayOfWeek
                        // throws InvalidCastException for an incompatible boxed type.
                        arg_3 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v[3].ToObject();
                        if (v.Length == 4)
                        {
                            return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0, arg_1, arg_2, arg_3, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                        }
                        else
                        {
                            arg_4 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear)v[4].ToObject();
                            return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0, arg_1, arg_2, arg_3, arg_4));
                        }
                    }                                        
                }
                else
                {
                    // In the string-interval path both dates stay untyped objects from ToObject,
                    // so a value that is not a DateTime can still reach the helper.
                    string arg_0b = (string)v[0];
                    object arg_1b = v[1].ToObject();
                    object arg_2b = v[2].ToObject();
                    if (v.Length == 3)
                    {
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0b, arg_1b, arg_2b, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.Sunday, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                    }
                    else
                    {
                        GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek arg_3b = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v[3].ToObject();
                        if (v.Length == 4)
                        {
                            return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0b, arg_1b, arg_2b, arg_3b, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                        }
                        else
                        {
                            GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear arg_4b = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear)v[4].ToObject();
                            return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DateDiff(arg_0b, arg_1b, arg_2b, arg_3b, arg_4b));
                        }
                    }
                }
            }

            /// <summary>
            /// Two-argument form with Sunday and Jan1 as fixed defaults. Unlike DateAdd and
            /// DateDiff, this method tests for String: a String first argument selects the
            /// interval-string overload with an untyped date, and every other type is unboxed to
            /// DateInterval with the date converted to DateTime.
            /// </summary>
            public static Variant DatePart(Variant v0, Variant v1)
            {
                if (v0.Type == VariantType.String)
                {
                    return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart((string)v0, v1.ToObject(), GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.Sunday, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                }
                else
                {
                    GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval arg_0 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval)v0.ToObject();
                    DateTime arg_1 = (DateTime)v1;
                    return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart(arg_0, arg_1, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek.Sunday, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                }
            }

            /// <summary>
            /// Requires at least three elements, so an interval and a date alone must use the
            /// two-argument overload. Element 2 is the first day of the week, and element 3, when
            /// present, replaces the Jan1 default. Elements after index 3 are ignored.
            /// </summary>
            public static Variant DatePart(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                string arg_0;
                object arg_1;
                GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek arg_2;
                GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear arg_3;
                // Same String test as the two-argument form. Both branches read element 2 before
                // checking the length, because the count check above guarantees that element
                // exists.
                if (v[0].Type == VariantType.String)
                {
                    arg_0 = (string)v[0];
                    arg_1 = v[1].ToObject();
                    arg_2 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v[2].ToObject();
                    if (v.Length == 3)
                    {
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart(arg_0, arg_1, arg_2, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                    }
                    else
                    {
                        arg_3 = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear)v[3].ToObject();
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart(arg_0, arg_1, arg_2, arg_3));
                    }
                }
                else
                {
                    GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval arg_0b = (GrapeCity.Enterprise.Data.VisualBasicReplacement.DateInterval)v[0].ToObject();
                    DateTime arg_1b = (DateTime)v[1];
                    GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek arg_2b = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstDayOfWeek)v[2].ToObject();
                    if (v.Length == 3)
                    {
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart(arg_0b, arg_1b, arg_2b, GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear.Jan1));
                    }
                    else
                    {
                        GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear arg_3b = (GrapeCity.Enterprise.Data.VisualBasicReplacement.FirstWeekOfYear)v[3].ToObject();
                        return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.DateAndTime.DatePart(arg_0b, arg_1b, arg_2b, arg_3b));
                    }
                }
            }
        }

        /// <summary>
        /// Each test passes the raw object from ToObject to the matching helper and wraps the
        /// result in a Variant. Whether a value counts as a date, a number, an error or DBNull is
        /// decided entirely by that helper.
        /// </summary>
        private static class InformationFunctions
        {
            public static Variant IsArray(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsArray(v0.ToObject()));
            }

            public static Variant IsDate(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsDate(v0.ToObject()));
            }

            public static Variant IsNothing(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsNothing(v0.ToObject()));
            }

            public static Variant IsNumeric(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsNumeric(v0.ToObject()));
            }

            public static Variant IsError(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsError(v0.ToObject()));
            }

            public static Variant IsDBNull(Variant v0)
            {
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Information.IsDBNull(v0.ToObject()));
            }
        }

        private static class InteractionFunctions
        {
            /// <summary>
            /// Two-argument form: the index is converted to double, and the single candidate is
            /// wrapped in a one-element array. Variant.FromObject wraps the result because the
            /// helper returns whatever object it chose.
            /// </summary>
            public static Variant Choose(Variant v0, Variant v1)
            {
                return Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Interaction.Choose((double)v0, new object[] { v1.ToObject() }));
            }

            /// <summary>
            /// Element 0 is the index, and every later element is a candidate, so three elements is
            /// the minimum: an index plus two choices. With skipCount 1, v = [2, a, b] gives arg_0
            /// = 2.0 and arg_1 = [a, b], an array of length v.Length - 1.
            /// </summary>
            public static Variant Choose(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                double arg_0 = (double)v[0];
                int skipCount = 1;
                object[] arg_1 = new object[v.Length - skipCount];
                for (int i = 0; i < arg_1.Length; i++)
                {
                    arg_1[i] = v[i + skipCount].ToObject();
                }
                return Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Interaction.Choose(arg_0, arg_1));
            }

            /// <summary>
            /// Both branch values are unwrapped before the helper runs, so each was already a
            /// computed Variant when this method was called. Elements after index 2 are ignored.
            /// </summary>
            public static Variant IIf(Variant[] v)
            {
                if (v.Length < 3)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                bool arg_0 = (bool)v[0];
                object arg_1 = v[1].ToObject();
                object arg_2 = v[2].ToObject();
                return Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Interaction.IIf(arg_0, arg_1, arg_2));

            }

            /// <summary>
            /// The single argument must unwrap to an object[] holding the condition and value list.
            /// Any other object makes the cast throw InvalidCastException before the helper is
            /// called.
            /// </summary>
            public static Variant Switch(Variant v0)
            {
                return Variant.FromObject(GrapeCity.Enterprise.Data.VisualBasicReplacement.Interaction.Switch((object[])v0.ToObject()));
            }

            /// <summary>
            /// Needs four elements: number, start, stop and interval, each converted to int. Any
            /// fifth or later element is ignored, and the helper's string result is wrapped in a
            /// Variant.
            /// </summary>
            public static Variant Partition(Variant[] v)
            {
                if (v.Length < 4)
                {
                    throw new ArgumentException("Wrong arguments count");
                }
                int arg_0 = (int)v[0];
                int arg_1 = (int)v[1];
                int arg_2 = (int)v[2];
                int arg_3 = (int)v[3];
                return new Variant(GrapeCity.Enterprise.Data.VisualBasicReplacement.Interaction.Partition(arg_0, arg_1, arg_2, arg_3));
            }
        }

        private static partial class MathFunctions
        {
            /// <summary>
            /// Keeps the input's numeric type where a matching Math.Abs overload exists. UInt64 is
            /// returned unchanged because it cannot be negative. Math.Abs throws OverflowException
            /// for int.MinValue and long.MinValue, since their positive values do not fit. Any
            /// unlisted type is converted to double.
            /// </summary>
            public static Variant Abs(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Int32: return new Variant(Math.Abs((int)v0));
                    case VariantType.Int64: return new Variant(Math.Abs((long)v0));
                    case VariantType.UInt64: return v0;
                    case VariantType.Single: return new Variant(Math.Abs((float)v0));  
                    case VariantType.Double: return new Variant(Math.Abs((double)v0));  
                    case VariantType.Decimal: return new Variant(Math.Abs((decimal)v0));
                    default: return new Variant(Math.Abs((double)v0));    
                }

            }

            /// <summary>
            /// Integer types are already whole numbers and are returned as they are. Single is
            /// widened to double, so the result comes back as a Double Variant. For example, Single
            /// 2.5 gives Double 2.0, while Decimal stays Decimal through its own overload.
            /// </summary>
            public static Variant Floor(Variant v)
            {
                switch (v.Type)
                {
                    case VariantType.Int32:
                    case VariantType.Int64:
                    case VariantType.UInt64:
                        return v;
                    case VariantType.Single:
                    case VariantType.Double:
                        return new Variant(Math.Floor((double)v)); 
                    case VariantType.Decimal:
                        return new Variant(Math.Floor((decimal)v));
                    default:
                        return new Variant(Math.Floor((double)v)); 
                }
            }

            /// <summary>
            /// Returns an int Variant of -1, 0 or 1. Math.Sign has no ulong overload, so UInt64 is
            /// mapped by hand to 0 or 1. Math.Sign throws ArithmeticException when given a NaN
            /// Single or Double.
            /// </summary>
            public static Variant Sign(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Int32: return new Variant(Math.Sign((int)v0));
                    case VariantType.Int64: return new Variant(Math.Sign((long)v0));
                    case VariantType.UInt64: return new Variant((ulong)v0 == 0 ? 0 : 1);
                    case VariantType.Single: return new Variant(Math.Sign((float)v0));  
                    case VariantType.Double: return new Variant(Math.Sign((double)v0));  
                    case VariantType.Decimal: return new Variant(Math.Sign((decimal) v0));
                    default: return new Variant(Math.Sign((double)v0));    
                }
            }

            /// <summary>
            /// Unlike Floor, this method has no integer case, so Int32, Int64 and UInt64 fall into
            /// the default and come back as Double. For example, Int32 3 gives 3.0.
            /// </summary>
            public static Variant Ceiling(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Single:
                    case VariantType.Double:
                        return new Variant(Math.Ceiling((double)v0)); 
                    case VariantType.Decimal:
                        return new Variant(Math.Ceiling((decimal)v0));  
                    default:
                        return new Variant(Math.Ceiling((double)v0));    
                }
            }

            /// <summary>
            /// Math.Round without a mode rounds midpoints to even, so 2.5 gives 2 and 3.5 gives 4.
            /// Single and unlisted types are rounded as double.
            /// </summary>
            public static Variant Round(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Single:
                    case VariantType.Double:
                        return new Variant(Math.Round((double)v0)); 
                    case VariantType.Decimal:
                        return new Variant(Math.Round((decimal)v0));  
                    default:
                        return new Variant(Math.Round((double)v0));    
                }
            }

            /// <summary>
            /// The decimal overload is used only when the value is Decimal and the digit count is
            /// Int32. Every other pairing, including Decimal with a non-Int32 digit count, goes
            /// through double. Math.Round throws ArgumentOutOfRangeException for digits outside 0
            /// to 15 with double, and outside 0 to 28 with decimal.
            /// </summary>
            public static Variant Round(Variant v0, Variant v1)
            {            
                if (v0.Type == VariantType.Double && v1.Type == VariantType.Int32)
                {
                    return new Variant(Math.Round((double)v0, (int)v1));   
                }
                if (v0.Type == VariantType.Decimal)
                {
                    if (v1.Type == VariantType.Int32)
                    {
                        return new Variant(Math.Round((decimal)v0, (int)v1));
                    }
                }
                return new Variant(Math.Round((double)v0, (int)v1));         
            }

            /// <summary>
            /// Drops the fractional part toward zero, so -2.7 gives -2 and 2.7 gives 2. Decimal
            /// keeps its type, and every other type comes back as Double.
            /// </summary>
            public static Variant Truncate(Variant v0)
            {
                switch (v0.Type)
                {
                    case VariantType.Single:
                    case VariantType.Double:
                        return new Variant(Math.Truncate((double)v0)); 
                    case VariantType.Decimal:
                        return new Variant(Math.Truncate((decimal)v0));  
                    default:
                        return new Variant(Math.Truncate((double)v0));    
                }
            }

            /// <summary>
            /// The types are tested in a fixed order: Int32, Int64, UInt64, Single, Double, then
            /// Decimal. The first type found on either operand sets the comparison type for both.
            /// For example, Int32 paired with Double converts the Double to int, so the result is
            /// an int and the fractional part is lost. Keep this order identical to Min's.
            /// </summary>
            public static Variant Max(Variant v0, Variant v1)
            {
                if (v0.Type == VariantType.Int32 || v1.Type == VariantType.Int32)
                {
                    return new Variant(Math.Max((int)v0, (int)v1));
                }

                if (v0.Type == VariantType.Int64 || v1.Type == VariantType.Int64)
                {
                    return new Variant(Math.Max((long)v0, (long)v1));
                }

                if (v0.Type == VariantType.UInt64 || v1.Type == VariantType.UInt64)
                {
                    return new Variant(Math.Max((ulong)v0, (ulong)v1));
                }

                if (v0.Type == VariantType.Single || v1.Type == VariantType.Single)
                {
                    return new Variant(Math.Max((float)v0, (float)v1));
                }

                if (v0.Type == VariantType.Double || v1.Type == VariantType.Double)
                {
                    return new Variant(Math.Max((double)v0, (double)v1));
                }

                if (v0.Type == VariantType.Decimal || v1.Type == VariantType.Decimal)
                {
                    return new Variant(Math.Max((decimal)v0, (decimal)v1));
                }
                return new Variant(Math.Max((double)v0, (double)v1));                
            }

            /// <summary>
            /// Uses the same type order and either-operand rule as Max, so Min and Max of the same
            /// pair are always compared in the same type.
            /// </summary>
            public static Variant Min(Variant v0, Variant v1)
            {
                if (v0.Type == VariantType.Int32 || v1.Type == VariantType.Int32)
                {
                    return new Variant(Math.Min((int)v0, (int)v1));
                }

                if (v0.Type == VariantType.Int64 || v1.Type == VariantType.Int64)
                {
                    return new Variant(Math.Min((long)v0, (long)v1));
                }

                if (v0.Type == VariantType.UInt64 || v1.Type == VariantType.UInt64)
                {
                    return new Variant(Math.Min((ulong)v0, (ulong)v1));
                }

                if (v0.Type == VariantType.Single || v1.Type == VariantType.Single)
                {
                    return new Variant(Math.Min((float)v0, (float)v1));
                }

                if (v0.Type == VariantType.Double || v1.Type == VariantType.Double)
                {
                    return new Variant(Math.Min((double)v0, (double)v1));
                }

                if (v0.Type == VariantType.Decimal || v1.Type == VariantType.Decimal)
                {
                    return new Variant(Math.Min((decimal)v0, (decimal)v1));
                }
                return new Variant(Math.Min((double)v0, (double)v1));
            } 

            /// <summary>
            /// The argument is converted to double, and Math.Acos returns NaN for inputs outside -1
            /// to 1.
            /// </summary>
            public static Variant Acos(Variant v0)
            {
                return new Variant(Math.Acos((double)v0));
            }
            
            /// <summary>
            /// As with Acos, Math.Asin returns NaN for inputs outside -1 to 1. The result is an
            /// angle in radians.
            /// </summary>
            public static Variant Asin(Variant v0)
            {
                return new Variant(Math.Asin((double)v0));
            }

            public static Variant Atan(Variant v0)
            {
                return new Variant(Math.Atan((double)v0)); 
            }          

            /// <summary>
            /// Argument order is y then x, which lets Math.Atan2 place the angle in the correct
            /// quadrant between -pi and pi.
            /// </summary>
            public static Variant Atan2(Variant v0, Variant v1)
            {
                return new Variant(Math.Atan2((double)v0, (double)v1)); 
            } 

            public static Variant Cos(Variant v0)
            {
                return new Variant(Math.Cos((double)v0)); 
            }

            /// <summary>
            /// The result can grow past double range, in which case Math.Cosh returns
            /// PositiveInfinity rather than throwing.
            /// </summary>
            public static Variant Cosh(Variant v0)
            {
                return new Variant(Math.Cosh((double)v0));
            }

            /// <summary>
            /// Large inputs make Math.Exp return PositiveInfinity, and very negative inputs return
            /// 0.
            /// </summary>
            public static Variant Exp(Variant v0)
            {
                return new Variant(Math.Exp((double)v0));
            }
        }        
    }
}
