/*
 * Lets a sequence be enumerated many times while the source is read only once, and only as far as
 * anyone has asked. Every enumerator of one wrapper shares a single source enumerator and a
 * growing list of items already read. Later passes replay the list first, then continue pulling
 * from the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExchangeCloudConnector.Models;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Helpers
{
    /// <summary>
    /// Wraps an enumerable object and caches results that have been seen and returns them again.
    /// </summary>
    public class CachingEnumerable<T> : IEnumerable<T>
    {
        /// <summary>
        /// Created once in the constructor and never reset. An item pulled by any enumerator is
        /// appended to cachedItems for all of them.
        /// </summary>
        protected IEnumerator<T> baseEnumerator;
        protected IList<T> cachedItems = new List<T>();

        public CachingEnumerable(IEnumerable<T> enumerable )
        {
            this.baseEnumerator = enumerable.GetEnumerator();
        }

        /// <summary>
        /// Pulls from the source until the cache holds the given index. It returns false once the
        /// source runs out first.
        /// </summary>
        protected virtual bool CacheNextItem(int currentIndex)
        {
            while( currentIndex >= cachedItems.Count )
            {
                if( !baseEnumerator.MoveNext() ) return false;
                cachedItems.Add( baseEnumerator.Current );
            }
            return true;
        }

        /// <summary>
        /// Example: a first pass that stops after two items leaves two cached. A second pass yields
        /// those two from the cache, then pulls the third from the source.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            int currentIndex = 0;
            while(currentIndex < cachedItems.Count || CacheNextItem(currentIndex))
                yield return cachedItems[currentIndex++];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Wraps an ordered enumerable object and caches results that have been seen and returns them again.
    /// </summary>
    public class OrderedCachingEnumerable<T> : CachingEnumerable<T>, IOrderedEnumerable<T> 
    {
        public OrderedCachingEnumerable(IEnumerable<T> enumerable) : base(enumerable) 
        {
            this.baseEnumerator = enumerable.GetEnumerator();
        }

        public IOrderedEnumerable<T> CreateOrderedEnumerable<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer, bool descending) 
        {
            throw new NotImplementedException("Not sure if this is strictly required by our use.");
        }
    }

    /// <summary>
    /// The ordered overload keeps the IOrderedEnumerable type, so callers holding an ordered
    /// sequence still get one back.
    /// </summary>
    public static class CachingEnumerableExtension
    {
        public static IEnumerable<T> ToCachingEnumerable<T>(this IEnumerable<T> source)
        {
            return new CachingEnumerable<T>(source);
        }

        public static IOrderedEnumerable<T> ToCachingEnumerable<T>(this IOrderedEnumerable<T> source)
        {
            return new OrderedCachingEnumerable<T>(source);
        }
    }
}
