/*
 * Extension helpers for arrays: a null-or-empty test, and a concatenation that returns an array
 * with the first array's elements followed by the second's.
 */
using System;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class ArrayExtensions
    {
        public static bool IsNullOrEmpty(this Array array)
        {
            return (array == null || array.Length <= 0);
        }

        public static T[] ConcatArray<T>(this T[] firstArray, T[] secondArray)
        {
            if (firstArray == null)
            {
                throw new ArgumentNullException("firstArray");
            }
            if (secondArray == null)
            {
                throw new ArgumentNullException("secondArray");
            }
            int originalFirstArrayLength = firstArray.Length;
            // Array.Resize allocates a larger copy and rebinds only the local parameter, so the
            // caller's first array is unchanged; [1, 2] with [3] yields [1, 2, 3]. If the second
            // array is empty the size does not change and the first array itself is returned.
            Array.Resize<T>(ref firstArray, originalFirstArrayLength + secondArray.Length);
            Array.Copy(secondArray, secondArray.GetLowerBound(0), firstArray, originalFirstArrayLength, secondArray.Length);
            return firstArray;
        }
    }
}
