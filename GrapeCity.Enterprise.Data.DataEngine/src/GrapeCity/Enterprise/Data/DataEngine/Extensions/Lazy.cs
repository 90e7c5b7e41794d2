/*
 * Defers computing a value until Value is first read, then caches it; clearing the initializer
 * marks the value as created. With threadSafe set, creation runs under a lock with a second check,
 * so concurrent first reads run the initializer once.
 */
using System;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
	internal class Lazy<T>
	{
		private Func<T> _initializer;

		private readonly bool _threadSafe;

		private readonly object _lockObj = new object();

		private T _value;

		public bool IsValueCreated => _initializer == null;

		public T Value
		{
			get
			{
				if (!IsValueCreated)
				{
					if (_threadSafe)
					{
						lock (_lockObj)
						{
							if (!IsValueCreated)
							{
								_value = _initializer();
								_initializer = null;
							}
							return _value;
						}
					}
					_value = _initializer();
					_initializer = null;
				}
				return _value;
			}
		}

		public Lazy(Func<T> initializer, bool threadSafe = false)
		{
			_initializer = initializer ?? throw new ArgumentNullException("initializer");
			_threadSafe = threadSafe;
		}
	}
	internal class Lazy
	{
		public static Lazy<T> New<T>(Func<T> initializer, bool threadSafe = false)
		{
			return new Lazy<T>(initializer, threadSafe);
		}
	}
}
