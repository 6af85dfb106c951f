/*
 * Converts IConvertible values to another IConvertible type through Convert.ChangeType. Overloads
 * either let failures throw, fall back to default(T), or fall back to a value the caller supplies.
 */
using System;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class IConvertibleExtensions
    {
        public static T To<T>(this IConvertible obj) where T : IConvertible
        {
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        public static T To<T>(this IConvertible obj, bool preventException) where T : IConvertible
        {
            // With preventException false, conversion errors propagate. With it true, any
            // exception yields default(T), e.g. 0 when "abc" is converted to int.
            T result;
            if (!preventException)
            {
                return obj.To<T>();
            }
            try
            {
                result = obj.To<T>();
            }
            catch
            {
                result = default(T);
            }
            return result;
        }

        public static T To<T>(this IConvertible obj, T defaultValue) where T : IConvertible
        {
            T result;
            // Every exception type is caught, including a null input, so the caller cannot tell a
            // failed conversion from a real value equal to defaultValue.
            try
            {
                result = obj.To<T>();
            }
            catch
            {
                result = defaultValue;
            }
            return result;
        }
    }
}
