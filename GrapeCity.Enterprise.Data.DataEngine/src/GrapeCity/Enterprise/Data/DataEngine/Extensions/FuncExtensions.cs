using System;
using System.Collections.Generic;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
    /// <summary>
    /// Provides Func extensions.
    /// </summary>
    static class FuncExtensions
    {
        /// <summary>
        /// Creates a new func that will cache return values. The original func
        /// is not evaluated again when you call it with the same arguments.
        /// The returned func is thread safe if threadSafe is set and the original func is.
        /// May raise the same exceptions as the original function.
        /// </summary>
        /// <typeparam name="T">Function argument type.</typeparam>
        /// <typeparam name="TResult">Function return type.</typeparam>
        /// <param name="func">The Func to memoize.</param>
        /// <param name="threadSafe">If set to true, the returned function will be thread-safe.</param>
        /// <returns>The memoized function.</returns>
        public static Func<T, TResult> Memoize<T, TResult>(this Func<T, TResult> func, bool threadSafe = false)
        {
            // One dictionary per returned func, captured by the closure; it gains an entry for
            // each distinct argument and is never cleared. A null argument makes the dictionary
            // throw ArgumentNullException.
            var mem = new Dictionary<T, TResult>();
            if (threadSafe)
            {
                return (T x) =>
                {
                    TResult val;
                    lock (mem)
                    {
                        if (mem.TryGetValue(x, out val))
                            return val;
                    }

                    // func runs outside the lock so that one slow call does not block the others;
                    // two threads given the same new argument may both run it, and the last result
                    // stored wins.
                    val = func(x);
                    lock (mem)
                    {
                        mem[x] = val;
                    }
                    return val;
                };
            }

            return (T x) =>
            {
                TResult val;
                if (mem.TryGetValue(x, out val))
                    return val;

                val = func(x);
                // Without threadSafe, this func must not be shared across threads.
                mem.Add(x, val);
                return val;
            };
        }
    }
}
