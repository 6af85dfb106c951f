/*
 * Generic object helpers: a null test that also treats SQL null types and DBNull as null, a deep
 * copy through binary serialization, equality by a projected value, and membership in a list of
 * candidates.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class ObjectExtensions
    {
        /// <summary>
        /// The INullable check runs first, so a SqlInt32.Null counts as null. A non-nullable value
        /// type never counts as null, and a reference type counts as null when it is null or
        /// DBNull.Value.
        /// </summary>
        public static bool IsNull<T>(this T obj)
        {
            var nullable = obj as INullable;
            if (nullable != null && nullable.IsNull)
            {
                return true;
            }
            var type = typeof(T);
            if (type.IsValueType)
            {
                return Nullable.GetUnderlyingType(type) != null && obj == null;
            }
            return obj == null || Convert.IsDBNull(obj);
        }

        public static bool IsNull<T>(this Nullable<T> obj) where T : struct
        {
            return !obj.HasValue || !obj.HasValue;
        }

        /// <summary>
        /// The object graph is serialized into memory and read back, so the copy shares no
        /// references with the original. Every object in the graph has to be serializable for this
        /// to work.
        /// </summary>
        public static T Clone<T>(this object obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            var binaryFormatter = new BinaryFormatter();
            var memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, obj);
            memoryStream.Seek(0L, SeekOrigin.Begin);
            var result = (T)binaryFormatter.Deserialize(memoryStream);
            memoryStream.Close();
            return result;
        }

        public static bool Equals<T, TResult>(this T obj, object value, Func<T, TResult> selector)
        {
            // Returns false when value is not a T, and otherwise compares the two selector results
            // with Equals. For example, two people compared by their Id are equal when their Ids
            // match.
            return value is T && selector(obj).Equals(selector((T)value));
        }

        public static bool EqualsAny<T>(this T obj, params T[] list)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // Uses the default equality comparer to check for a match anywhere in the argument
            // list.
            return list.Contains(obj);
        }
    }
}
