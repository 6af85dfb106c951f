/*
 * Dictionary helpers: one copies a generic dictionary into a non-generic Hashtable, and the other
 * treats a dictionary of collections as a multi-value map and adds one value under a key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class IDictionaryExtensions
    {
        public static Hashtable ToHashTable<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            var hashTable = new Hashtable();
            foreach (var valuePair in dictionary)
            {
                // Hashtable.Add throws on a key that is already present, but keys coming from one
                // dictionary are distinct.
                hashTable.Add(valuePair.Key, valuePair.Value);
            }
            return hashTable;
        }

        /// <summary>
        /// V is the per-key collection type and needs a parameterless constructor, so the bucket
        /// can be created on first use. IsNull comes from ObjectExtensions.
        /// </summary>
        public static void Add<T, U, V>(this IDictionary<T, V> dictionary, T key, U value) where V : ICollection<U>, new()
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            if (key.IsNull())
            {
                throw new ArgumentNullException("key");
            }
            // A key that is present with a null bucket is treated like a missing key, so the null
            // is replaced by a new V before the value is added.
            if (!dictionary.ContainsKey(key) || dictionary[key].IsNull())
            {
                dictionary[key] = new V();
            }
            dictionary[key].Add(value);
        }
    }
}
