/*
 * Wraps a sequence so that its elements are pulled from the source enumerator only when first
 * needed and kept in a list, which lets repeated enumeration, indexing and counting reuse them.
 * Enumeration, the indexer, Count and BufferizeAll all advance the source through CacheItem, one
 * element per call, under a lock on the enumerator. Once the source reports no more items, the
 * cached flag is set and later reads come straight from the list. A failure from the source is
 * stored and rethrown on later fetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Enterprise.Data.DataEngine.Collections;

namespace GrapeCity.Enterprise.Data.DataEngine.Extensions
{
    /// <summary>
    /// Provides enumerable extensions.
    /// </summary>
    public static class EnumerableExtensions
    {
        private sealed class MemoizedReadOnlyList<T> : IBuffer<T>
        {
            /// <summary>
            /// Holds the elements fetched so far, in source order; it stays null until the first
            /// element arrives, so an empty source never allocates it, and Dispose sets it back to
            /// null.
            /// </summary>
            private IList<T> _list;
            private readonly IEnumerator<T> _enumerator;
            private bool _disposed;
            /// <summary>
            /// Set once MoveNext returns false; after that the list is complete and no further
            /// fetches happen.
            /// </summary>
            private bool _cached;
            /// <summary>
            /// The first exception thrown by the source; once set, every later fetch rethrows it
            /// instead of calling MoveNext again.
            /// </summary>
            private Exception _exception;

            public MemoizedReadOnlyList(IEnumerable<T> source)
            {
                if (source == null)
                    throw new ArgumentNullException("source");

                // Only the enumerator is obtained here; nothing is read from the source until an
                // element is requested.
                _enumerator = source.GetEnumerator();
            }

            public IEnumerator<T> GetEnumerator()
            {
                if (_disposed)
                    throw new ObjectDisposedException("");

                if (_cached)
                {
                    if (_list == null)
                        yield break;

                    foreach (var x in _list)
                        yield return x;
                }
                else
                {
                    // index is this enumeration's own position in the shared list; e.g. with 2
                    // items cached, it yields both, then at index 2 calls CacheItem to fetch a
                    // third and yields it.
                    int index = 0;
                    while (true)
                    {
                        if (_list != null && index < _list.Count)
                        {
                            yield return _list[index++];
                        }
                        else
                        {
                            if (_exception != null)
                                throw _exception;

                            CacheItem();
                            if (_list != null && index < _list.Count)
                                yield return _list[index++];
                            else if (_cached)
                                break;
                        }
                    }
                }
            }

            private void CacheItem()
            {
                if (_cached)
                    return;

                if (_exception == null)
                {
                    // The same lock is taken by Dispose, so disposal cannot interleave with
                    // MoveNext and Current.
                    lock (_enumerator)
                    {
                        try
                        {
                            if (!_enumerator.MoveNext())
                            {
                                _cached = true;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            _exception = ex;
                            // On failure the enumerator is disposed and the exception is rethrown
                            // to the caller whose request triggered the fetch.
                            _enumerator.Dispose();
                            throw;
                        }

                        if (_list == null)
                            _list = new List<T>();
                        _list.Add(_enumerator.Current);
                    }
                }
                else
                    throw _exception;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                if (_disposed)
                    throw new ObjectDisposedException("");

                return GetEnumerator();
            }

            /// <summary>
            /// Gets the number of elements in the sequence, realizing all of them.
            /// May raise the same exceptions as the original sequence provider.
            /// </summary>
            public int Count
            {
                get
                {
                    if (_cached)
                        return _list != null ? _list.Count : 0;

                    // Before the source is exhausted, this enumerates the buffer itself, which
                    // fetches and caches every remaining element.
                    return Enumerable.Count<T>(this);
                }
            }

            /// <summary>
            /// Bufferizes all elements in the buffer.
            /// May raise the same exceptions as the original sequence provider.
            /// </summary>
            public void BufferizeAll()
            {
                while (!_cached)
                    CacheItem();
            }

            /// <summary>
            /// Gets the item at the given index from the buffer.
            /// If the element has not been realized, this call will realize it.
            /// May raise the same exceptions as the original sequence provider.
            /// </summary>
            public T this[int i]
            {
                get
                {
                    // Fetches happen only when i lies beyond the cached prefix; e.g. with 3 cached
                    // items, i = 5 fetches until the list holds 6 items, or throws if the source
                    // ends first.
                    if (!_cached && (_list == null || i >= _list.Count))
                    {
                        do
                        {
                            CacheItem();
                            if (_list != null && i < _list.Count)
                                return _list[i];
                        } while (!_cached);
                        throw new ArgumentOutOfRangeException("index");
                    }

                    // A finished, empty source has no valid index; otherwise List indexing does
                    // its own range check.
                    if (_list == null)
                        throw new ArgumentOutOfRangeException("index");
                    return _list[i];
                }
            }

            public void Dispose()
            {
                // Repeated calls have no effect; after disposal, GetEnumerator throws
                // ObjectDisposedException.
                if (!_disposed)
                {
                    lock (_enumerator)
                    {
                        _enumerator.Dispose();
                        if (_list != null)
                            _list.Clear();
                        _list = null;
                    }
                    _disposed = true;
                }
            }
        }
        
        /// <summary>
        /// Provides realize-on-demand caching of a sequence of objects.
        /// May raise the same exceptions as the original sequence provider.
        /// </summary>
        public static IBuffer<TSource> Memoize<TSource>(this IEnumerable<TSource> source)
        {
            if(source==null)
                throw new ArgumentNullException("source");
	
            // Each call creates a new buffer with its own enumerator of source, so separate calls
            // do not share cached items.
            return new MemoizedReadOnlyList<TSource>(source);
        }
    }
}
