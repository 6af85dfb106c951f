using System;

namespace Quabeno.TalviNia
{
    /// <summary>
    /// Array extensions.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Succeeds if a element within the array is found that equals the search value.
        /// </summary>
        /// <param name="array">Extended array.</param>
        /// <param name="searchFor">Search value.</param>
        /// <typeparam name="T">Type of the contents of the array and the search value.</typeparam>
        /// <returns>True if an element in the array is found that equals the search value, false otherwise.</returns>
        public static bool Contains<T>(this T[] array, T searchFor)
        {
            foreach (T x in array)
            {
                if (Equals(x, searchFor))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
