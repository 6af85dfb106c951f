namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Various <see cref="ICollection{T}"/> extension methods.
    /// </summary>
    internal static class ICollectionExtensions {
        /// <summary>
        /// Adds a range of item to the specified collection.
        /// </summary>
        /// <typeparam name="T">The type of the collection.</typeparam>
        /// <typeparam name="U">The type of the values.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="values">Values to add.</param>
        /// <returns>The collection with the added values.</returns>
        /// <exception cref="ArgumentNullException">
        /// collection
        /// or
        /// values
        /// </exception>
        public static IEnumerable<T> AddRange<T, U>(this ICollection<T> collection, params U[] values) where U : T {
            // Both arguments are checked before anything is added, so a null argument leaves the
            // collection unchanged.
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (values == null)
                throw new ArgumentNullException("values");

            // Values are added in array order, and duplicates are added again. A call with no
            // values adds nothing and still returns the collection.
            foreach (var value in values)
                collection.Add(value);

            // This returns the same instance, typed as IEnumerable<T>, so calls can be chained,
            // but ICollection members need a cast.
            return collection;
        }

        /// <summary>
        /// Adds a range of item to the specified collection.
        /// </summary>
        /// <typeparam name="T">The type of the collection.</typeparam>
        /// <typeparam name="U">The type of the values.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="values">Values to add.</param>
        /// <returns>The collection with the added values.</returns>
        /// <exception cref="ArgumentNullException">
        /// collection
        /// or
        /// values
        /// </exception>
        public static IEnumerable<T> AddRange<T, U>(this ICollection<T> collection, IEnumerable<U> values) where U : T
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (values == null)
                throw new ArgumentNullException("values");

            // Values is enumerated once, as it is added, so it must not be a live query over the
            // collection itself.
            foreach (var value in values)
                collection.Add(value);

            return collection;
        }

        /// <summary>
        /// Removes all items from the collection matching the specified predicate.
        /// </summary>
        /// <typeparam name="T">The type of the collection.</typeparam>
        /// <param name="collection">The collection to instert the values into.</param>
        /// <param name="predicate">The predicate which matches for values to be removed.</param>
        /// <exception cref="ArgumentNullException">collection</exception>
        public static IEnumerable<T> RemoveAll<T>(this ICollection<T> collection, Predicate<T> predicate) {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // ToArray takes a snapshot of the matches before any removal, because removing from
            // the collection while enumerating it would break the enumerator.
            foreach (var item in collection.Where(n => predicate(n)).ToArray())
                collection.Remove(item);

            return collection;
        }
    }
}
