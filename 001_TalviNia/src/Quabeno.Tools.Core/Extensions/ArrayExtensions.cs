using System;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class ArrayExtensions
    {
        /// <summary>
        /// Returns whether the array is null or is of length 0.
        /// </summary>
        /// <param name="array">Array to check</param>
        /// <returns>True is <paramref name="array"/> is null or is empty</returns>
        public static bool IsNullOrEmpty( this Array array )
        {
            return array == null || ( !( array.Length  > 0 ) );
        }

        public static T[] ConcatArray<T>( this T[] firstArray, T[] secondArray )
        {
            if ( firstArray == null )
            {
                throw new ArgumentNullException( "firstArray" );
            }

            if ( secondArray == null )
            {
                throw new ArgumentNullException( "secondArray" );
            }

            var originalFirstArrayLength = firstArray.Length;
            Array.Resize( ref firstArray, originalFirstArrayLength + secondArray.Length );
            Array.Copy( secondArray, secondArray.GetLowerBound( 0 ), firstArray, originalFirstArrayLength, secondArray.Length );

            return firstArray;
        }
    }
}
