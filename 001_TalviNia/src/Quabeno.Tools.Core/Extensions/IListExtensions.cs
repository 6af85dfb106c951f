/*
 * Copies a list by calling Clone on each element and collecting the results into a new List<T> in
 * the same order. How deep each copy goes depends on the element's own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class IListExtensions
    {
        public static IList<T> Clone<T>(this IList<T> list) where T : ICloneable
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            return (from n in list
                    select (T)n.Clone()).ToList<T>();
        }
    }
}
