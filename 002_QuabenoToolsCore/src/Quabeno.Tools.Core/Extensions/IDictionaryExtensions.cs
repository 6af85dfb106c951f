namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using JetBrains.Annotations;

    /// <summary>
    /// Various <see cref="IDictionary{TKey,TValue}"/> extension methods.
    /// </summary>
    internal static class IDictionaryExtensions {
        /// <summary>
        /// Converts the IDictionary to a HashTable.
        /// </summary>
        /// <typeparam name="TKey">The types of the keys.</typeparam>
        /// <typeparam name="TValue">The type of the values.</typeparam>
        /// <param name="dictionary">The original dictionary.</param>
        /// <returns>A copy of the dictionary as a Hashtable.</returns>
        /// <exception cref="System.ArgumentNullException">dictionary</exception>
        public static Hashtable ToHashTable<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            var table = new Hashtable();
            foreach (var kvp in dictionary)
                table.Add(kvp.Key, kvp.Value);

            return table;
        }
    }
}
