/*
 * Wraps any value an expression produces together with a kind tag, and gives VB-style conversions,
 * a total order and equality across numeric kinds. FromObject maps runtime values to kinds,
 * widening small integers, and the explicit operators convert back out. CompareTo, Equals and
 * GetHashCode agree for numbers of different kinds, so numeric Variants can key hash sets and be
 * sorted together, as the aggregates do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualBasic.CompilerServices;

namespace GrapeCity.Enterprise.Data.Expressions.Evaluation
{
	/// <summary>
	/// A value of an expression. The explicit conversions convert across types as VB does; the
	/// default value is Null.
	/// </summary>
	public readonly struct Variant : IEquatable<Variant>, IComparable<Variant>
	{
		private readonly VariantType _type;
		private readonly object _value;

		public static readonly Variant Null = default(Variant);
		public static readonly Variant Zero = new Variant(0);
		public static readonly IComparer<Variant> Comparer = Comparer<Variant>.Create((x, y) => x.CompareTo(y));

		private Variant(VariantType type, object value)
		{
			// A null value always gets the Null kind, so new Variant((string)null) is Nothing.
			_type = value == null ? VariantType.Null : type;
			_value = value;
		}

		public Variant(bool value) : this(VariantType.Boolean, value) { }
		public Variant(int value) : this(VariantType.Integer, value) { }
		public Variant(long value) : this(VariantType.Long, value) { }
		public Variant(ulong value) : this(VariantType.ULong, value) { }
		public Variant(float value) : this(VariantType.Single, value) { }
		public Variant(double value) : this(VariantType.Double, value) { }
		public Variant(decimal value) : this(VariantType.Decimal, value) { }
		public Variant(DateTime value) : this(VariantType.DateTime, value) { }
		public Variant(char value) : this(VariantType.Char, value) { }
		public Variant(string value) : this(VariantType.String, value) { }

		public VariantType Type => _type;

		public bool IsNull => _type == VariantType.Null;

		public object ToObject() => _value;

		public static Variant FromObject(object value)
		{
			switch (value)
			{
				case null:
				case DBNull _:
					// DBNull reads as Nothing too, and a boxed Variant is unwrapped rather than
					// nested.
					return Null;
				case Variant v:
					return v;
				case bool _:
					return new Variant(VariantType.Boolean, value);
				case int _:
					return new Variant(VariantType.Integer, value);
				case short _:
				case byte _:
				case sbyte _:
				case ushort _:
					// Short, byte, sbyte and ushort widen to Integer, so they compare and hash
					// like int.
					return new Variant(Convert.ToInt32(value, CultureInfo.InvariantCulture));
				case long _:
					return new Variant(VariantType.Long, value);
				case uint _:
					return new Variant(VariantType.UInt32, value);
				case ulong _:
					return new Variant(VariantType.ULong, value);
				case float _:
					return new Variant(VariantType.Single, value);
				case double _:
					return new Variant(VariantType.Double, value);
				case decimal _:
					return new Variant(VariantType.Decimal, value);
				case DateTime _:
					return new Variant(VariantType.DateTime, value);
				case string _:
					return new Variant(VariantType.String, value);
				case char _:
					return new Variant(VariantType.Char, value);
				case Array _:
					return new Variant(VariantType.Array, value);
				case DataEngine.Aggregates.Aggregate _:
					return new Variant(VariantType.Aggregate, value);
			}
			// Any other value keeps its reference under the Object kind.
			return new Variant(VariantType.Object, value);
		}

		private bool IsIntegral => _type == VariantType.Integer || _type == VariantType.Long || _type == VariantType.UInt32 || _type == VariantType.ULong;

		private bool IsNumeric => IsIntegral || _type == VariantType.Single || _type == VariantType.Double || _type == VariantType.Decimal;

		/// <summary>
		/// A string is returned as is, Nothing becomes null, and any other value goes through VB's
		/// string conversion.
		/// </summary>
		public static explicit operator string(Variant v) => v._type == VariantType.String ? (string)v._value : v.IsNull ? null : Conversions.ToString(v._value);
		public static explicit operator bool(Variant v) => Conversions.ToBoolean(v._value);
		public static explicit operator double(Variant v) => Conversions.ToDouble(v._value);
		public static explicit operator float(Variant v) => Conversions.ToSingle(v._value);
		public static explicit operator decimal(Variant v) => Conversions.ToDecimal(v._value);
		public static explicit operator DateTime(Variant v) => Conversions.ToDate(v._value);
		public static explicit operator char(Variant v) => Conversions.ToChar(v._value);

		// Integral values convert without overflow checks, so a hash of any integer kind never throws.
		public static explicit operator int(Variant v) => v.IsIntegral ? unchecked((int)(long)v) : Conversions.ToInteger(v._value);
		/// <summary>
		/// A ULong is reinterpreted bit for bit, so its maximum becomes -1; other integer kinds
		/// convert exactly, and other values go through VB's conversion.
		/// </summary>
		public static explicit operator long(Variant v) => v._value is ulong u ? unchecked((long)u) : v.IsIntegral ? Convert.ToInt64(v._value, CultureInfo.InvariantCulture) : Conversions.ToLong(v._value);
		/// <summary>
		/// Goes through long unchecked, so a Long of -1 becomes ulong's maximum.
		/// </summary>
		public static explicit operator ulong(Variant v) => v.IsIntegral ? unchecked((ulong)(long)v) : Conversions.ToULong(v._value);

		/// <summary>
		/// A total order: Null first, numbers by value across their kinds, strings ordinally, values of
		/// other kinds by kind.
		/// </summary>
		public int CompareTo(Variant other)
		{
			if (IsNull || other.IsNull)
			{
				// bool.CompareTo puts true after false, and negating the result puts Nothing
				// first; two Nothings compare equal.
				return IsNull.CompareTo(other.IsNull) * -1;
			}
			if (IsNumeric && other.IsNumeric)
			{
				// Any Single or Double makes both sides compare as double; otherwise both compare
				// as decimal, so the Integer 2 and the Decimal 2.0 compare equal.
				if (_type == VariantType.Single || _type == VariantType.Double || other._type == VariantType.Single || other._type == VariantType.Double)
				{
					return ((double)this).CompareTo((double)other);
				}
				return ((decimal)this).CompareTo((decimal)other);
			}
			if (_type != other._type)
			{
				// Different non-numeric kinds order by their VariantType values, not by content.
				return _type.CompareTo(other._type);
			}
			switch (_value)
			{
				case string s:
					return string.CompareOrdinal(s, (string)other._value);
				case IComparable c:
					return c.CompareTo(other._value);
			}
			// Values that are not comparable order as equal.
			return 0;
		}

		/// <summary>
		/// Numbers of any kind are equal by value, as VB's = compares them; other values by kind and value.
		/// </summary>
		public bool Equals(Variant other) => IsNumeric && other.IsNumeric ? CompareTo(other) == 0 : _type == other._type && Equals(_value, other._value);

		public override bool Equals(object obj) => obj is Variant v && Equals(v);

		/// <summary>
		/// Numbers hash through double, so every numeric kind holding the same number hashes alike,
		/// as Equals needs; the Integer 3 and the Decimal 3 both hash as 3.0.
		/// </summary>
		public override int GetHashCode() => IsNumeric ? ((double)this).GetHashCode() : _value == null ? 0 : _value.GetHashCode();

		/// <summary>
		/// Prints the kind and the value, as in Integer: 5.
		/// </summary>
		public override string ToString() => _type + ": " + Convert.ToString(_value, CultureInfo.InvariantCulture);
	}
}
