namespace Quabeno.Tools.Core.Extensions {
    using System;

    /// <summary>
    /// Various <see cref="IConvertible"/> extension methods.
    /// </summary>
    internal static class IConvertibleExtensions {
        /// <summary>
        /// Converts an object into another object. If the value is null, the result will be null as well.
        /// </summary>
        /// <typeparam name="T">The conversion type.</typeparam>
        /// <param name="obj">The original object.</param>
        /// <returns>The converted object.</returns>
        /// <exception cref="System.Exception">It's possible that an exception is thrown by the <see cref="Convert.ChangeType(object,Type)"/> method.</exception>
        public static T To<T>(this IConvertible obj) where T : IConvertible {
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        /// <summary>
        /// Converts an object into another object. If the value is null, the result will be null as well.
        /// </summary>
        /// <typeparam name="T">The conversion type.</typeparam>
        /// <param name="obj">The original object.</param>
        /// <param name="preventException">Whether to throw away potential exceptions and return <c>default</c>.</param>
        /// <returns>The converted object.</returns>
        public static T To<T>(this IConvertible obj, bool preventException) where T : IConvertible {
            if (preventException) {
                try {
                    return obj.To<T>();
                } catch {
                    return default(T);
                }
            }

            return obj.To<T>();
        }

        /// <summary>
        /// Converts an object into another object. If the value is null, the result will be null as well.
        /// </summary>
        /// <typeparam name="T">The conversion type.</typeparam>
        /// <param name="obj">The original object.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The converted object.</returns>
        public static T To<T>(this IConvertible obj, T defaultValue) where T : IConvertible {
            try {
                return obj.To<T>();
            } catch {
                return defaultValue;
            }
        }
    }
}
