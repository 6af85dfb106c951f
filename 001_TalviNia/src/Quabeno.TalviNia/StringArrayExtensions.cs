namespace Quabeno.TalviNia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// String array extensions.
    /// </summary>
    public static class StringArrayExtensions
    {
        /// <summary>
        /// Safely converts a string array structure to its integer value array representation.
        /// </summary>
        /// <param name="strings">The string array that contains string representations for integers.</param>
        /// <returns>The integer value array representation.</returns>
        public static int[] ToIntegerArray(this string[] strings)
        {
            List<int> slotValues = new List<int>();
            // A null array throws here. An empty array yields an empty result.
            foreach (string slotValueStr in strings)
            {
                int slotValue;
                // Entries that fail to parse are skipped silently, so the result can be shorter
                // than the input. For example, {"1","x","-3"} gives {1,-3}.
                if (int.TryParse(slotValueStr, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out slotValue))
                {
                    slotValues.Add(slotValue);
                }
            }

            return slotValues.ToArray();
        }
    }
}
