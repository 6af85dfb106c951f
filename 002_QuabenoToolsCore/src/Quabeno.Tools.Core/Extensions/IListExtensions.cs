namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    /// <summary>
    /// Various <see cref="IList{T}"/> extension methods.
    /// </summary>
    internal static class IListExtensions {
        /// <summary>
        /// Clones each item in the IList, not the IList itself.
        /// </summary>
        /// <typeparam name="T">The implied interface type of this method, which describes the type of the objects stored in the list.</typeparam>
        /// <param name="list">The original IList.</param>
        /// <returns>
        /// Deep copy of all the items within the IList.
        /// </returns>
        public static IList<T> Clone<T>([NotNull]this IList<T> list) where T : ICloneable {
            if (list == null) throw new ArgumentNullException("list");

            // Each item's Clone result is cast back to T, so how deep the copy goes depends on
            // each item's Clone. A null item throws NullReferenceException. The result is a new
            // List, independent of the original.
            return list.Select(n => (T)n.Clone()).ToList();
        }
    }
}
