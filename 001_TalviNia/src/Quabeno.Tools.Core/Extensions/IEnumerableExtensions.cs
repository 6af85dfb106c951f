/*
 * LINQ-style helpers over IEnumerable<T>: run an action per item, build a set, return a filtered
 * copy, find an item's zero-based index, and keep the first item for each distinct key. Null
 * sources are handled in two ways: ForEach and ToHashSet throw, while RemoveAll, IndexOf and
 * Distinct return an empty result or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class IEnumerableExtensions
    {
        /// <summary>
        /// Runs eagerly and returns the same sequence. A lazy source enumerated again later reruns
        /// its producer.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            foreach (var item in collection)
            {
                action(item);
            }
            return collection;
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            // Uses the default equality comparer, so duplicates collapse and only the first copy
            // of each equal item is kept.
            var hashSet = new HashSet<T>();
            foreach (var item in collection)
            {
                hashSet.Add(item);
            }
            return hashSet;
        }

        /// <summary>
        /// Copies the source into a new List and removes matches from the copy only, so the source
        /// is never changed.
        /// </summary>
        public static IEnumerable<T> RemoveAll<T>(this IEnumerable<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
            {
                return Enumerable.Empty<T>();
            }
            var list = collection.ToList();
            list.RemoveAll(predicate);
            return list;
        }

        public static int IndexOf<T>(this IEnumerable<T> collection, T value) where T : IEquatable<T>
        {
            if (collection == null)
            {
                return -1;
            }
            // Delegates to the comparer overload with EqualityComparer<T>.Default, which uses
            // IEquatable<T>.Equals.
            return collection.IndexOf(value, EqualityComparer<T>.Default);
        }

        public static int IndexOf<T>(this IEnumerable<T> coll, T value, IEqualityComparer<T> comparer)
        {
            if (coll == null)
            {
                return -1;
            }
            var index = 0;
            // The index counts items in enumeration order, and the search stops at the first
            // match. For [a, b, b] and b the result is 1.
            foreach (var item in coll)
            {
                if (comparer.Equals(item, value))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Returns the position of the first item the predicate accepts, or -1 when none does.
        /// </summary>
        public static int IndexOf<T, TKey>(this IEnumerable<T> collection, T value, Func<T, bool> predicate)
        {
            if (collection == null)
            {
                return -1;
            }
            var index = 0;
            foreach (var item in collection)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector)
        {
            if (collection == null)
            {
                return Enumerable.Empty<T>();
            }
            // GroupBy keeps groups in the order their keys first appear, so the result holds, in
            // source order, the first item seen for each key. Execution is deferred until the
            // result is enumerated.
            return from e in collection.GroupBy(selector)
                   select e.First<T>();
        }
    }
}
