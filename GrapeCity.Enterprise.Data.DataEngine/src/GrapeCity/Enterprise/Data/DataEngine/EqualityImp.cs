/*
 * Compares lists or arrays element by element: two lists match when both are null, or when they
 * have equal counts and every position matches. An element that implements IIsApplicable<T> or
 * IEquatable<T> decides with its own method; otherwise object.Equals decides.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine
{
	internal static class EqualityImp
	{
		public static bool ArrIsApplicable<T>(T[] arr, T[] other)
		{
			return arr.IsApplicable(other);
		}

		public static bool IsApplicable<T>(this IList<T> arr, IList<T> other)
		{
			if (arr == null)
			{
				return other == null;
			}
			if (other == null)
			{
				return false;
			}
			if (arr.Count != other.Count)
			{
				return false;
			}
			for (int i = 0; i < arr.Count; i++)
			{
				// The left-hand element drives the test, so the result depends on argument order
				// when elements implement IIsApplicable<T>.
				IIsApplicable<T> isApplicable = arr[i] as IIsApplicable<T>;
				if (isApplicable != null)
				{
					if (!isApplicable.IsApplicable(other[i]))
					{
						return false;
					}
				}
				else if (!Equals(arr[i], other[i]))
				{
					return false;
				}
			}
			return true;
		}

		public static bool ArrEq<T>(T[] arr, T[] other)
		{
			return arr.Eq(other);
		}

		public static bool Eq<T>(this IList<T> arr, IList<T> other)
		{
			if (arr == null)
			{
				return other == null;
			}
			if (other == null)
			{
				return false;
			}
			if (arr.Count != other.Count)
			{
				return false;
			}
			for (int i = 0; i < arr.Count; i++)
			{
				IEquatable<T> equatable = arr[i] as IEquatable<T>;
				if (equatable != null)
				{
					if (!equatable.Equals(other[i]))
					{
						return false;
					}
				}
				else if (!Equals(arr[i], other[i]))
				{
					return false;
				}
			}
			return true;
		}

		public static int EvalHashCode<T>(IList<T> list)
		{
			// XOR ignores order and skips nulls, so [a, b] and [b, a] hash alike; an empty list
			// hashes to 0.
			int hash = 0;
			foreach (T item in list)
			{
				if (item != null)
				{
					hash ^= item.GetHashCode();
				}
			}
			return hash;
		}
	}
}
