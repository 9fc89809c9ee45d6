/*
 * LINQ-style extension helpers. Each runs an action over a sequence immediately and hands back the
 * same source, Map and Grep are lazy aliases of Select and Where, and the string helpers join
 * elements. WithFirst and WithSingle run an action only when a suitable element exists, and
 * Paginate slices out one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace ExchangeCloudConnector.Helpers
{
    public static class EnumerableUtils
    {
        /// <summary>
        /// Enumerates eagerly, so side effects happen during this call; the returned value is the
        /// original source, and enumerating it again re-runs that source.
        /// </summary>
        public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            foreach (var item in source)
                action(item);

            return source;
        }

        public static IEnumerable<TSource> Each<TSource>(this IEnumerable<TSource> source, Action<TSource, int> action)
        {
            // A zero-based index is passed alongside each item.
            int count = 0;
            foreach (var item in source)
                action(item, count++);

            return source;
        }

        public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return source.Select(selector);
        }

        public static IEnumerable<TResult> Map<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, int, TResult> selector)
        {
            return source.Select(selector);
        }

        public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return source.Where(predicate);
        }

        public static IEnumerable<TSource> Grep<TSource>(this IEnumerable<TSource> source, Func<TSource, int, bool> predicate)
        {
            return source.Where(predicate);
        }

        /// <summary>
        /// Elements become text through their ToString; the default separator concatenates them
        /// with nothing between.
        /// </summary>
        public static string ToStringWith<TSource>(this IEnumerable<TSource> source, string separator = "")
        {
            return string.Join(separator, source);
        }

        public static string ToStringLines<TSource>(this IEnumerable<TSource> source)
        {
            return source.ToStringWith("\n");
        }

        /// <summary>
        /// Does nothing on an empty sequence; any InvalidOperationException thrown by the action
        /// itself is swallowed too.
        /// </summary>
        public static void WithFirst<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            try
            {
                action(source.First());
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Runs the action only when the sequence has exactly one element; zero or several elements
        /// are silently ignored.
        /// </summary>
        public static void WithSingle<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            try
            {
                action(source.Single());
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// pageNumber is one-based: page 3 with size 10 skips 20 items and takes the next 10.
        /// </summary>
        public static IEnumerable<TSource> Paginate<TSource>(this IEnumerable<TSource> source, int pageNumber, int pageSize)
        {
            return source.Skip<TSource>(pageSize * (pageNumber - 1)).Take<TSource>(pageSize);
        }

        public static IQueryable<TSource> Paginate<TSource>(this IQueryable<TSource> source, int pageNumber, int pageSize)
        {
            return source.Skip<TSource>(pageSize * (pageNumber - 1)).Take<TSource>(pageSize);
        }
    }
}
