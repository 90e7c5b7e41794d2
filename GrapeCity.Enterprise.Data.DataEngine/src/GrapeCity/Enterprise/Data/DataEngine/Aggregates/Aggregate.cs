/*
 * Keeps the running result of each aggregate function over the values it is fed, one Aggregate per
 * function. Create picks the concrete class for a function. Callers feed values through Accumulate
 * and read the result with GetValue. Combine joins two partial results: it copies the receiver
 * with Clone and then lets Merge add the other part into the copy, so neither input changes.
 * Classes that hold a set or list override Clone to copy it, because MemberwiseClone alone would
 * leave the copy and the receiver sharing one collection. NestedAggregate uses Combine to fold
 * together partial results that arrive as values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.Expressions.Evaluation;

namespace GrapeCity.Enterprise.Data.DataEngine.Aggregates
{
	/// <summary>
	/// The running state of one aggregate function over the values it is given. Combine merges two
	/// partial results into a new one, the receiver being the earlier part, and changes neither.
	/// </summary>
	public abstract class Aggregate
	{
		/// <summary>
		/// Min and Max share one class and differ only in the sign that flips its comparison.
		/// StDev, StDevP, Var and VarP share one class through its two flags. Any other value
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public static Aggregate Create(AggregateFunction function)
		{
			switch (function)
			{
				case AggregateFunction.Sum: return new SumAggregate();
				case AggregateFunction.Avg: return new AvgAggregate();
				case AggregateFunction.Count: return new CountAggregate();
				case AggregateFunction.CountDistinct: return new CountDistinctAggregate();
				case AggregateFunction.CountRows: return new CountRowsAggregate();
				case AggregateFunction.Min: return new ExtremeAggregate(-1);
				case AggregateFunction.Max: return new ExtremeAggregate(1);
				case AggregateFunction.First: return new FirstAggregate();
				case AggregateFunction.Last: return new LastAggregate();
				case AggregateFunction.StDev: return new VarianceAggregate(sample: true, root: true);
				case AggregateFunction.StDevP: return new VarianceAggregate(sample: false, root: true);
				case AggregateFunction.Var: return new VarianceAggregate(sample: true, root: false);
				case AggregateFunction.VarP: return new VarianceAggregate(sample: false, root: false);
				case AggregateFunction.Median: return new MedianAggregate();
				case AggregateFunction.Mode: return new ModeAggregate();
				case AggregateFunction.Aggregate: return new NestedAggregate();
			}
			throw new ArgumentOutOfRangeException(nameof(function), function, "Not an aggregate function.");
		}

		public abstract void Accumulate(Variant[] args);

		public abstract Variant GetValue();

		/// <summary>
		/// With a null other the result is a plain copy of the receiver; NestedAggregate relies on
		/// this to take its first part without holding the caller's object. The types must match
		/// exactly before Merge, whose casts depend on it.
		/// </summary>
		public Aggregate Combine(Aggregate other)
		{
			Aggregate result = Clone();
			if (other != null && other.GetType() == GetType())
			{
				result.Merge(other);
			}
			else if (other != null)
			{
				// A partial result of another kind counts as one value.
				result.Accumulate(new[] { other.GetValue() });
			}
			return result;
		}

		/// <summary>
		/// A shallow copy: value fields and Totals are copied, but reference fields stay shared
		/// unless a subclass overrides this.
		/// </summary>
		protected virtual Aggregate Clone() => (Aggregate)MemberwiseClone();

		/// <summary>
		/// Adds a later partial result of the same kind into this one.
		/// </summary>
		protected abstract void Merge(Aggregate other);
	}

	/// <summary>
	/// Aggregates that read only the first argument of a call; args must hold at least one value,
	/// or indexing it throws.
	/// </summary>
	public abstract class SingleArgumentAggregate : Aggregate, ISingleArgumentAggregate
	{
		public override void Accumulate(Variant[] args) => Accumulate(args[0]);

		public abstract void Accumulate(Variant value);
	}

	/// <summary>
	/// A numeric total kept as a decimal until a Single or Double joins it.
	/// </summary>
	internal struct Total
	{
		public bool IsDouble;
		public decimal Decimal;
		public double Double;

		/// <summary>
		/// A Single or Double makes the total a double from then on. Every other kind goes through
		/// the VB decimal conversion, so 1 and 2.5 add exactly to the decimal 3.5.
		/// </summary>
		public Total Add(Variant value) => value.Type == VariantType.Single || value.Type == VariantType.Double
			? Add(new Total { IsDouble = true, Double = (double)value })
			: Add(new Total { Decimal = (decimal)value });

		/// <summary>
		/// Once either side is a double the sum is a double, so the decimal 10 plus the double 0.5
		/// gives the double 10.5.
		/// </summary>
		public Total Add(Total other) => IsDouble || other.IsDouble
			? new Total { IsDouble = true, Double = AsDouble + other.AsDouble }
			: new Total { Decimal = Decimal + other.Decimal };

		public double AsDouble => IsDouble ? Double : (double)Decimal;

		public Variant Value => IsDouble ? new Variant(Double) : new Variant(Decimal);

		/// <summary>
		/// Callers never pass zero: AvgAggregate checks for an empty count first and
		/// MedianAggregate always divides by 2.
		/// </summary>
		public Variant DivideBy(int count) => IsDouble ? new Variant(Double / count) : new Variant(Decimal / count);
	}

	internal sealed class SumAggregate : SingleArgumentAggregate
	{
		private Total _total;
		/// <summary>
		/// Tells an empty sum, which reads as Nothing, from a sum that is zero.
		/// </summary>
		private bool _hasValue;

		public override void Accumulate(Variant value)
		{
			if (value.IsNull)
			{
				return;
			}
			// Nulls are skipped, so the Sum of only Nothing values is Nothing rather than 0.
			_total = _total.Add(value);
			_hasValue = true;
		}

		public override Variant GetValue() => _hasValue ? _total.Value : Variant.Null;

		protected override void Merge(Aggregate other)
		{
			var sum = (SumAggregate)other;
			_total = _total.Add(sum._total);
			_hasValue |= sum._hasValue;
		}
	}

	internal sealed class AvgAggregate : SingleArgumentAggregate
	{
		private Total _total;
		private int _count;

		public override void Accumulate(Variant value)
		{
			if (value.IsNull)
			{
				return;
			}
			_total = _total.Add(value);
			_count++;
		}

		/// <summary>
		/// For 1, 2 and Nothing the total is 3 and the count is 2, so the result is the decimal
		/// 1.5; Nulls count in neither.
		/// </summary>
		public override Variant GetValue() => _count == 0 ? Variant.Null : _total.DivideBy(_count);

		protected override void Merge(Aggregate other)
		{
			var avg = (AvgAggregate)other;
			_total = _total.Add(avg._total);
			// Totals and counts are added rather than averages averaged, so combining parts of
			// unequal size stays exact.
			_count += avg._count;
		}
	}

	internal sealed class CountAggregate : SingleArgumentAggregate
	{
		private int _count;

		public override void Accumulate(Variant value)
		{
			if (!value.IsNull)
			{
				_count++;
			}
		}

		public override Variant GetValue() => new Variant(_count);

		protected override void Merge(Aggregate other) => _count += ((CountAggregate)other)._count;
	}

	internal sealed class CountRowsAggregate : Aggregate
	{
		private int _count;

		/// <summary>
		/// Counts every row, Nothing included, and never reads the arguments.
		/// </summary>
		public override void Accumulate(Variant[] args) => _count++;

		public override Variant GetValue() => new Variant(_count);

		protected override void Merge(Aggregate other) => _count += ((CountRowsAggregate)other)._count;
	}

	internal sealed class CountDistinctAggregate : SingleArgumentAggregate
	{
		/// <summary>
		/// Distinctness follows Variant.Equals and GetHashCode, so the Integer 1 and the Decimal 1
		/// count once.
		/// </summary>
		private HashSet<Variant> _values = new HashSet<Variant>();

		public override void Accumulate(Variant value)
		{
			if (!value.IsNull)
			{
				_values.Add(value);
			}
		}

		public override Variant GetValue() => new Variant(_values.Count);

		protected override Aggregate Clone()
		{
			var copy = (CountDistinctAggregate)base.Clone();
			// Without a new set the copy and the receiver would share one set, and Merge on the
			// copy would change the receiver.
			copy._values = new HashSet<Variant>(_values);
			return copy;
		}

		protected override void Merge(Aggregate other) => _values.UnionWith(((CountDistinctAggregate)other)._values);
	}

	/// <summary>
	/// Min for a sign of -1, Max for 1.
	/// </summary>
	internal sealed class ExtremeAggregate : SingleArgumentAggregate
	{
		private readonly int _sign;
		private Variant _best;

		public ExtremeAggregate(int sign)
		{
			_sign = sign;
		}

		public override void Accumulate(Variant value)
		{
			// For Max (sign 1) a value replaces the best only when it compares greater; for Min
			// (sign -1) only when it compares smaller, because the product turns a negative
			// comparison positive. Ties keep the earlier value, and Nothing never becomes the
			// best.
			if (!value.IsNull && (_best.IsNull || Variant.Comparer.Compare(value, _best) * _sign > 0))
			{
				_best = value;
			}
		}

		public override Variant GetValue() => _best;

		/// <summary>
		/// A null best in the other part is skipped by Accumulate, so merging an empty part changes
		/// nothing.
		/// </summary>
		protected override void Merge(Aggregate other) => Accumulate(((ExtremeAggregate)other)._best);
	}

	/// <summary>
	/// Keeps the first value it is given, Nothing included.
	/// </summary>
	internal sealed class FirstAggregate : SingleArgumentAggregate
	{
		private Variant _value;
		private bool _hasValue;

		public override void Accumulate(Variant value)
		{
			// Only the first call counts, even when its value is Nothing.
			if (!_hasValue)
			{
				_value = value;
				_hasValue = true;
			}
		}

		public override Variant GetValue() => _value;

		protected override void Merge(Aggregate other)
		{
			var first = (FirstAggregate)other;
			// The receiver is the earlier part, so its own first value wins; the other part's
			// first value is taken only when the receiver has seen none.
			if (first._hasValue)
			{
				Accumulate(first._value);
			}
		}
	}

	internal sealed class LastAggregate : SingleArgumentAggregate
	{
		private Variant _value;
		private bool _hasValue;

		public override void Accumulate(Variant value)
		{
			// Every call overwrites the value, Nothing included.
			_value = value;
			_hasValue = true;
		}

		public override Variant GetValue() => _value;

		protected override void Merge(Aggregate other)
		{
			var last = (LastAggregate)other;
			// The other part is the later one, so its last value replaces this one unless the
			// other part saw nothing.
			if (last._hasValue)
			{
				Accumulate(last._value);
			}
		}
	}

	/// <summary>
	/// Var, VarP, StDev and StDevP, from the count, the mean and the sum of squared deviations.
	/// </summary>
	internal sealed class VarianceAggregate : SingleArgumentAggregate
	{
		private readonly bool _sample;
		private readonly bool _root;
		private int _count;
		private double _mean;
		private double _squares;

		public VarianceAggregate(bool sample, bool root)
		{
			_sample = sample;
			_root = root;
		}

		public override void Accumulate(Variant value)
		{
			if (value.IsNull)
			{
				return;
			}
			// Updates the mean and the squared deviations without storing values. For 2 then 4,
			// the second step has delta 2, the mean becomes 3, and _squares grows by 2 × (4 − 3) =
			// 2.
			double x = (double)value;
			_count++;
			double delta = x - _mean;
			_mean += delta / _count;
			_squares += delta * (x - _mean);
		}

		public override Variant GetValue()
		{
			// Var divides by count − 1 and VarP by count, so 2 and 4 give Var 2 and VarP 1. A
			// single value gives Var Nothing, and no values give Nothing for all four.
			int divisor = _sample ? _count - 1 : _count;
			if (divisor <= 0)
			{
				return Variant.Null;
			}
			double variance = _squares / divisor;
			return new Variant(_root ? Math.Sqrt(variance) : variance);
		}

		protected override void Merge(Aggregate other)
		{
			var part = (VarianceAggregate)other;
			if (part._count == 0)
			{
				return;
			}
			// Joins the parts' counts, means and squares without their values. For parts {2} and
			// {4}, delta is 2, _squares gains 0 + 2·2·1·1/2 = 2, and the mean moves to 2 + 2·1/2 =
			// 3, the same as accumulating both. Both lines need the old _count, so it is updated
			// last.
			int count = _count + part._count;
			double delta = part._mean - _mean;
			_squares += part._squares + delta * delta * _count * part._count / count;
			_mean += delta * part._count / count;
			_count = count;
		}
	}

	internal sealed class MedianAggregate : SingleArgumentAggregate
	{
		private List<Variant> _values = new List<Variant>();

		public override void Accumulate(Variant value)
		{
			if (!value.IsNull)
			{
				_values.Add(value);
			}
		}

		/// <summary>
		/// An even count gives the mean of the two middle values.
		/// </summary>
		public override Variant GetValue()
		{
			if (_values.Count == 0)
			{
				return Variant.Null;
			}
			// The sort uses Variant's total order, so numbers of different kinds sort by value.
			// For 1, 3, 5, 7 middle is 2 and the result is (3 + 5) / 2 = 4; for 1, 3, 5 it is
			// sorted[1] = 3 unchanged.
			Variant[] sorted = _values.OrderBy(v => v, Variant.Comparer).ToArray();
			int middle = sorted.Length / 2;
			return sorted.Length % 2 == 1 ? sorted[middle] : new Total().Add(sorted[middle - 1]).Add(sorted[middle]).DivideBy(2);
		}

		protected override Aggregate Clone()
		{
			var copy = (MedianAggregate)base.Clone();
			copy._values = new List<Variant>(_values);
			return copy;
		}

		protected override void Merge(Aggregate other) => _values.AddRange(((MedianAggregate)other)._values);
	}

	/// <summary>
	/// The most frequent value; of equally frequent values, the one seen first.
	/// </summary>
	internal sealed class ModeAggregate : SingleArgumentAggregate
	{
		/// <summary>
		/// A list keeps the order in which values were first seen, which decides ties; lookups
		/// compare entries with Variant.Equals one by one.
		/// </summary>
		private List<KeyValuePair<Variant, int>> _counts = new List<KeyValuePair<Variant, int>>();

		public override void Accumulate(Variant value)
		{
			if (!value.IsNull)
			{
				Add(value, 1);
			}
		}

		private void Add(Variant value, int count)
		{
			int index = _counts.FindIndex(p => p.Key.Equals(value));
			if (index < 0)
			{
				_counts.Add(new KeyValuePair<Variant, int>(value, count));
			}
			else
			{
				_counts[index] = new KeyValuePair<Variant, int>(value, _counts[index].Value + count);
			}
		}

		/// <summary>
		/// A later entry replaces the best only with a strictly greater count, so the earliest of
		/// equally frequent values wins.
		/// </summary>
		public override Variant GetValue() => _counts.Count == 0 ? Variant.Null : _counts.Aggregate((best, p) => p.Value > best.Value ? p : best).Key;

		protected override Aggregate Clone()
		{
			var copy = (ModeAggregate)base.Clone();
			copy._counts = new List<KeyValuePair<Variant, int>>(_counts);
			return copy;
		}

		/// <summary>
		/// Counts for values already seen are added in place, and new values are appended after
		/// this part's, so the earlier part's values still come first for ties.
		/// </summary>
		protected override void Merge(Aggregate other)
		{
			foreach (var pair in ((ModeAggregate)other)._counts)
			{
				Add(pair.Key, pair.Value);
			}
		}
	}

	/// <summary>
	/// The Aggregate function: merges the partial results a data source hands in; plain values are ignored.
	/// </summary>
	internal sealed class NestedAggregate : Aggregate
	{
		private Aggregate _inner;

		public override void Accumulate(Variant[] args)
		{
			// Plain values and empty calls change nothing. The first part is copied through
			// Combine(null), so later combining never changes the part handed in.
			if (args.Length > 0 && args[0].ToObject() is Aggregate part)
			{
				_inner = _inner == null ? part.Combine(null) : _inner.Combine(part);
			}
		}

		public override Variant GetValue() => _inner == null ? Variant.Null : _inner.GetValue();

		protected override void Merge(Aggregate other)
		{
			Aggregate part = ((NestedAggregate)other)._inner;
			// Inner parts of the same type merge. An inner part of another kind is added as one
			// value by Combine, and a null other part leaves a null _inner as it is.
			_inner = _inner == null ? part?.Combine(null) : _inner.Combine(part);
		}
	}
}
