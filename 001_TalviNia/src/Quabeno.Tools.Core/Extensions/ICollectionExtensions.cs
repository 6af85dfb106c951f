/*
 * Extensions on ICollection<T> that add several items at once or remove every item matching a
 * predicate. Each method changes the collection in place and returns the same instance so calls
 * can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class ICollectionExtensions
    {
        /// <summary>
        /// The constraint U : T lets a collection of a base type take values of a derived type.
        /// Items are added in array order.
        /// </summary>
        public static IEnumerable<T> AddRange<T, U>(this ICollection<T> collection, params U[] values) where U : T
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            foreach (U value in values)
            {
                collection.Add(value);
            }
            return collection;
        }

        public static IEnumerable<T> AddRange<T, U>(this ICollection<T> collection, IEnumerable<U> values) where U : T
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            foreach (U value in values)
            {
                collection.Add(value);
            }
            return collection;
        }

        /// <summary>
        /// The ICollection overload is picked over the IEnumerable RemoveAll for any ICollection
        /// receiver, so this one mutates the collection instead of returning a copy.
        /// </summary>
        public static IEnumerable<T> RemoveAll<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            // The matches are copied with ToArray before any removal, because removing while Where
            // is still enumerating the collection would break the enumerator.
            foreach (T item in collection.Where(n => predicate(n)).ToArray())
            {
                collection.Remove(item);
            }
            return collection;
        }
    }
}
