namespace Quabeno.Tools.Core.Extensions {
    using System;
    using System.Data.SqlTypes;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using JetBrains.Annotations;

    /// <summary>
    /// Various <see cref="object"/> extension methods.
    /// </summary>
    internal static class ObjectExtensions {
        /// <summary>
        /// Determines whether the specified object is equal to its null equivalent.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// <c>true</c> if the specified object is null equivalents; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNull<T>(this T obj) {
            var s = obj as INullable;
            if (s != null && s.IsNull)
                return true;

            var type = typeof(T);
            if (type.IsValueType) {
                // check if struct Nullable
                if (!ReferenceEquals(Nullable.GetUnderlyingType(type), null)) {
                    // it IS nullable
                    if (ReferenceEquals(obj, null))
                        return true;
                }
            } else {
                // check if reference type null or IS DBNull
                if (ReferenceEquals(obj, null))
                    return true;
                if (Convert.IsDBNull(obj))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Nullable{T}"/> is null.
        /// </summary>
        /// <typeparam name="T">The type of the underlying structure.</typeparam>
        /// <param name="obj">The <see cref="Nullable{T}"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified struct is null; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNull<T>(this Nullable<T> obj) where T : struct {
            return !obj.HasValue || !obj.HasValue;
        }

        /// <summary>
        /// Returns a copy of the object. 
        /// </summary>
        /// <typeparam name="T">The return type.</typeparam>
        /// <param name="obj">The object.</param>
        /// <returns>An instance of object that was deep-copied.</returns>
        public static T Clone<T>(this Object obj) {
            if (obj == null)
                return default(T);

            var bin = new BinaryFormatter();
            var ms = new MemoryStream();

            bin.Serialize(ms, obj);
            ms.Seek(0, SeekOrigin.Begin);

            var clone = (T)bin.Deserialize(ms);
            ms.Close();

            return clone;
        }

        /// <summary>
        /// Determines whether the specified object is equal to another..
        /// </summary>
        /// <typeparam name="T">The type of the object to compare this one to.</typeparam>
        /// <typeparam name="TResult">The type of the objects to select.</typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="value">The value to compare this one to.</param>
        /// <param name="selector">The selector defining the specific values.</param>
        /// <returns>
        /// <c>true</c> if object is equal to other; otherwise, <c>false</c>
        /// </returns>
        public static bool Equals<T, TResult>(this T obj, Object value, Func<T, TResult> selector) {
            if (value is T)
                return selector(obj).Equals(selector((T)value));

            return false;
        }

        /// <summary>
        /// Determines whether the object exists within a list of values.
        /// </summary>
        /// <typeparam name="T">The type of the objects to match.</typeparam>
        /// <param name="obj">The object to find.</param>
        /// <param name="list">The values to match the object against.</param>
        /// <returns>
        /// true if object is contained in list; otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// obj
        /// or
        /// list
        /// </exception>
        public static bool EqualsAny<T>([NotNull]this T obj, params T[] list) {
            if (obj == null)
                throw new ArgumentNullException("obj");
            
            return list.Contains(obj);
        }
    }
}
