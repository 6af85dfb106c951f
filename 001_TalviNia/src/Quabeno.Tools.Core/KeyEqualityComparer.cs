using System;
using System.Collections.Generic;

namespace Quabeno.Tools.Core
{
    /// <summary>
    /// Compares two objects by a specific key.
    /// </summary>
    /// <remarks>This class can be used to efficiently find
    /// all distinct objects by a given property on an array:
    /// <pre>
    /// var uniques = myArray.Distinct( new KeyEqualityComparer&lt;MyObject, string&gt;( o =&gt; o.Name ) );
    /// </pre>
    /// </remarks>
    /// <typeparam name="T">Contained object in the IEnumerable</typeparam>
    /// <typeparam name="TKey">Key type to adress distinct objects in the IEnumerable</typeparam>
    internal class KeyEqualityComparer<T, TKey> : IEqualityComparer<T>
    {
        protected readonly Func<T, TKey> KeyExtractor;

        public KeyEqualityComparer( Func<T, TKey> keyExtractor )
        {
            KeyExtractor = keyExtractor;
        }

        public virtual bool Equals( T x, T y )
        {
            // Keys are compared with their own Equals, so the key taken from x must not be null;
            // the key from y may be.
            return KeyExtractor( x ).Equals( KeyExtractor( y ) );
        }

        public int GetHashCode( T obj )
        {
            // Must hash the same key that Equals compares, or lookups such as Distinct would treat
            // equal items as different.
            return KeyExtractor( obj ).GetHashCode();
        }
    }
}
