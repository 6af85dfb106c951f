namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    /// <summary>
    /// Various <see cref="IEnumerable{T}"/> extension methods.
    /// </summary>
    internal static class IEnumerableExtensions {
        /// <summary>
        /// Executes the specified action on every element of the collection.
        /// </summary>
        /// <typeparam name="T">The type of the items in the collection.</typeparam>
        /// <param name="collection">The collection to iterate.</param>
        /// <param name="action">The action to execute on every item.</param>
        /// <returns>The same collection, after the actions have been executed</returns>
        /// <exception cref="ArgumentNullException">
        /// collection
        /// </exception>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> collection, Action<T> action) {
            if (collection == null)
                throw new ArgumentNullException("collection");

            foreach (var item in collection)
                action(item);

            return collection;
        }

        /// <summary>
        /// Converts an enumerable of values to a HashSet.
        /// </summary>
        /// <typeparam name="T">The type of the items in the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <returns>A copy of the collection as a HashSet.</returns>
        public static HashSet<T> ToHashSet<T>([NotNull] this IEnumerable<T> collection) {
            if (collection == null) throw new ArgumentNullException("collection");

            var hashSet = new HashSet<T>();
            foreach (var item in collection)
                hashSet.Add(item);

            return hashSet;
        }

        /// <summary>
        /// Removes all the elements that match the specified conditions.
        /// </summary>
        /// <typeparam name="T">The type of the items in the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="predicate">The predicate which matches items to be removed.</param>
        /// <returns>The original collection with all the matching elements removed.</returns>
        public static IEnumerable<T> RemoveAll<T>(this IEnumerable<T> collection, Predicate<T> predicate) {
            if (collection == null)
                return Enumerable.Empty<T>();

            var list = collection.ToList();
            list.RemoveAll(predicate);

            return list;
        }

        /// <summary>
        /// Gets the index of a value within the specified collection.
        /// </summary>
        /// <typeparam name="T">The type of the values in the collection.</typeparam>
        /// <param name="collection">The collection to search a value in.</param>
        /// <param name="value">The value to search for.</param>
        /// <returns>The index of the specified value if found; otherwise -1.</returns>
        public static int IndexOf<T>(this IEnumerable<T> collection, T value) where T : IEquatable<T> {
            if (collection == null)
                return -1;

            return IndexOf(collection, value, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Gets the index of a value within the specified collection.
        /// </summary>
        /// <typeparam name="T">The type of the values in the collection.</typeparam>
        /// <param name="coll">The collection to search a value in.</param>
        /// <param name="value">The value to search for.</param>
        /// <param name="comparer">The equality comparer used to determine, whether the specified values equal.</param>
        public static int IndexOf<T>(this IEnumerable<T> coll, T value, IEqualityComparer<T> comparer) {
            if (coll == null)
                return -1;

            int i = 0;
            foreach (var element in coll) {
                if (comparer.Equals(element, value))
                    return i;

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of a value within the specified collection.
        /// </summary>
        /// <typeparam name="T">The type of the values in the collection.</typeparam>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <param name="collection">The collection to search a value in.</param>
        /// <param name="value">The value to search for.</param>
        /// <param name="predicate">The predicate which determines, whether the specified value is the value being searched for.</param>
        /// <returns>The index of the specified value if found; otherwise -1.</returns>
        public static int IndexOf<T, TKey>(this IEnumerable<T> collection, T value, Func<T, bool> predicate) {
            if (collection == null)
                return -1;

            int i = 0;
            foreach (var element in collection) {
                if (predicate(element))
                    return i;

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Returns distinct elements from a sequence by using key as distinct criteria. 
        /// This only works with unique object references, so two representations of the same object will not
        /// be identified as duplicates, as is the case with compatible-by-value objects.
        /// </summary>
        /// <typeparam name="T">The type of the items in the collection.</typeparam>
        /// <typeparam name="TKey">The key to differentiate the items based on.</typeparam>
        /// <param name="collection">The collection to filter.</param>
        /// <param name="selector">The selector to use to get the proper value for the compare the items with.</param>
        /// <returns>Enumerable of distinct items.</returns>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> selector) {
            if (collection == null)
                return Enumerable.Empty<T>();

            return collection
                .GroupBy(selector)
                .Select(e => e.First());
        }
    }
}
