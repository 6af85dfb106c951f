using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class ICollectionExtensions
    {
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
            return collection.Concat(from n in values
                                     select (T)((object)n)).ToArray<T>();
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
            return collection.Concat(from n in values
                                     select (T)((object)n)).ToArray<T>();
        }

        public static IEnumerable<T> RemoveAll<T>(this ICollection<T> collection, Predicate<T> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }
            return (from n in collection
                    where !predicate(n)
                    select n).ToArray<T>();
        }
    }
}
