/*
 * Compares items by a key taken from each item, so two items are equal and hash alike exactly when
 * their extracted keys are equal by the key type's own Equals and GetHashCode.
 */
namespace Quabeno.Tools.Core {
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using global::Quabeno.Tools.Core.Extensions;

    internal class KeyEqualityComparer<T, TKey> : IEqualityComparer<T> {
        protected readonly Func<T, TKey> KeyExtractor;

        public KeyEqualityComparer(Func<T, TKey> keyExtractor) {
            KeyExtractor = keyExtractor;
        }

        /// <summary>
        /// Derived classes may override this, but GetHashCode stays key-based, so an override must
        /// keep equal items' keys hashing the same.
        /// </summary>
        public virtual bool Equals(T x, T y) {
            return KeyExtractor(x).Equals(KeyExtractor(y));
        }

        public int GetHashCode(T obj) {
            return KeyExtractor(obj).GetHashCode();
        }
    }
}
