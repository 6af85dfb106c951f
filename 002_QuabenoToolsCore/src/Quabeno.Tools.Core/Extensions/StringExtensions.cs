using System;
using System.Text.RegularExpressions;

namespace Quabeno.Tools.Core.Extensions
{
    /// <summary>
    /// String helpers. Most throw ArgumentNullException on a null receiver. The URL and email
    /// checks and Format leave that to the framework call. The StringBefore/After helpers return a
    /// null str as is.
    /// </summary>
    internal static class StringExtensions
    {
        #region Public Methods

        /// <summary>
        /// Capitalizes the first character of a string
        /// </summary>
        /// <param name="str">The string to capitalize</param>
        /// <returns>The string with the first character capitalized</returns>
        public static string CapitalizeFirst(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            // return immediately if empty
            if (str == string.Empty)
                return str;

            // Only the first char changes, using the current culture's casing rules. The rest is
            // copied unchanged.
            var charArray = str.ToCharArray();
            charArray[0] = Char.ToUpper(charArray[0]);
            return new string(charArray);
        }

        /// <summary>
        /// Truncates a string with a given length and optionally it avoids truncating the last word
        /// </summary>
        /// <param name="str">The string to truncate</param>
        /// <param name="length">The maximum length of the string</param>
        /// <param name="avoidWordSplit">Specifies if the truncation should not split a word in half</param>
        /// <returns>The truncated string</returns>
        public static string Truncate(this string str, int length, bool avoidWordSplit)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            const string suffix = "...";

            // Strings no longer than length, or no longer than the suffix, come back unchanged, so
            // "abc" with length 1 stays "abc".
            if ((str.Length <= length) || (str.Length <= suffix.Length))
            {
                // no need to truncate
                return str;
            }

            // Leaves room for the suffix, clamped at zero. E.g. "Hello world again" (17 chars)
            // with length 10 keeps "Hello w".
            var truncatedStr = str.Substring(0, Math.Max(length - suffix.Length, 0));

            if (avoidWordSplit)
            {
                // Cuts back to the last space so the partial word is dropped: "Hello w" becomes
                // "Hello". With no space the cut stays mid-word. A space at index 0 leaves nothing
                // before the suffix.
                var lastSpace = truncatedStr.LastIndexOf(' ');
                if (lastSpace >= 0)
                {
                    truncatedStr = truncatedStr.Substring(0, lastSpace);
                }
            }

            // Below length 3 the suffix is shortened to fit: length 2 gives "..", length 0 gives
            // "". The result is therefore never longer than length, e.g. "Hello..." or "Hello
            // w...".
            truncatedStr += suffix.Substring(0, Math.Min(length, suffix.Length));
            return truncatedStr;
        }

        public static bool IsValidV4Ip(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            const string pattern = @"^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"; ;
            return Regex.IsMatch(str, pattern);
        }

        public static bool IsValidUrl(this string str)
        {
            // Accepts only http or https, a host with at least one dot, and an optional path
            // starting with "/". A port such as ":8080" does not match. Null input makes
            // Regex.IsMatch throw.
            const string pattern = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
            return Regex.IsMatch(str, pattern);
        }

        public static bool IsValidEmail(this string str)
        {
            const string pattern = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";
            return Regex.IsMatch(str, pattern);
        }

        /// <summary>
        /// Determines whether a string contains another string
        /// using the specified comparison type.
        /// </summary>
        /// <param name="str">The string to test</param>
        /// <param name="value">The string to search for</param>
        /// <param name="comparisonType">The string comparison type</param>
        /// <returns>true if the input string contains the input value,
        /// otherwise false.</returns>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ArgumentException" />
        public static bool Contains(this string str, string value, StringComparison comparisonType)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            // A null value makes IndexOf throw ArgumentNullException, and an undefined
            // comparisonType throws ArgumentException. An empty value is found at index 0, so the
            // result is true.
            return str.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Strips html markup in string
        /// </summary>
        /// <param name="str">The string to strip html from</param>
        /// <returns>A string without html markup</returns>
        public static string StripHtml(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            // Removes each shortest run from "<" to the next ">", so "a<b>c" gives "ac". "." does
            // not match newlines, so a tag broken across lines is kept. A new Regex is built on
            // every call.
            return new Regex("</?.+?>").Replace(str, string.Empty);
        }

        /// <summary>
        /// Ensures that a string starts with a specific value
        /// </summary>
        /// <param name="str">The string to be tested</param>
        /// <param name="value">The starting value to check for and add</param>
        /// <returns>The string with the value preceding it</returns>
        public static string EnsureStartsWith(this string str, string value)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // StartsWith(string) compares using the current culture. An empty value always counts
            // as present, so str comes back unchanged.
            if (!str.StartsWith(value))
            {
                return value + str;
            }

            return str;
        }

        /// <summary>
        /// Ensures that a string ends with a specific value
        /// </summary>
        /// <param name="str">The string to be tested</param>
        /// <param name="value">The ending value to check for and add</param>
        /// <returns>The string with the value appended to it</returns>
        public static string EnsureEndsWith(this string str, string value)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // EndsWith(string) compares using the current culture. An empty value always counts as
            // present, so str comes back unchanged.
            if (!str.EndsWith(value))
            {
                return str + value;
            }

            return str;
        }

        /// <summary>
        /// Formats a string using the specified argument in place of string placeholders
        /// </summary>
        /// <param name="str">The string to Format</param>
        /// <param name="arg0">The object to replace the placeholder</param>
        /// <returns>A formatted string</returns>
        public static string Format(this string str, object arg0)
        {
            // A null str makes string.Format throw ArgumentNullException. A placeholder above {0}
            // throws FormatException.
            return string.Format(str, arg0);
        }

        /// <summary>
        /// Formats a string using the specified arguments in place of string placeholders
        /// </summary>
        /// <param name="str">The string to Format</param>
        /// <param name="args">The params object[] to replace the placeholders</param>
        /// <returns>A formatted string</returns>
        public static string Format(this string str, params object[] args)
        {
            // An object[] spreads over the placeholders. A single non-array argument binds to the
            // arg0 overload instead.
            return string.Format(str, args);
        }

        /// <summary>
        /// Returns true if the string is null or empty.
        /// </summary>
        /// <param name="str">The string to test.</param>
        /// <returns>Returns true if the string is null or empty.</returns>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Returns true if the string is null, empty or made up of whitespace only
        /// </summary>
        /// <param name="str">The string to test</param>
        /// <returns>Returns true if the string is null, empty or whitespace only.</returns>
        public static bool IsNullOrWhitespace(this string str)
        {
            // Trim removes all Unicode whitespace, so a string of tabs and newlines counts as
            // blank.
            return string.IsNullOrEmpty(str) || (str.Trim() == string.Empty);
        }

        /// <summary>
        /// Returns the substring up to the first instance of the specified character
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The character to search for</param>
        /// <returns>The substring up to the specified character</returns>
        public static string StringBeforeFirst(this string str, char delimiter)
        {
            return str.StringBeforeFirst(delimiter.ToString());
        }

        /// <summary>
        /// Returns the substring up to the first instance of the specified string
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The string to search for</param>
        /// <returns>The substring up to the specified value</returns>
        public static string StringBeforeFirst(this string str, string delimiter)
        {
            var i = -1;
            // i is assigned only once str is known to be non-empty. "a.b.c" with "." gives "a".
            // With no match, str comes back whole. A null delimiter throws from IndexOf. An empty
            // one matches at 0 and gives "".
            if (string.IsNullOrEmpty(str) || (i = str.IndexOf(delimiter)) < 0)
            {
                return str;
            }

            return str.Substring(0, i);
        }

        /// <summary>
        /// Returns the substring up to the last instance of the specified character
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The character to search for</param>
        /// <returns>The substring up to the specified character</returns>
        public static string StringBeforeLast(this string str, char delimiter)
        {
            return str.StringBeforeLast(delimiter.ToString());
        }

        /// <summary>
        /// Returns the substring up to the last instance of the specified string.
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The string to search for</param>
        /// <returns>The substring up to the specified value.</returns>
        public static string StringBeforeLast(this string str, string delimiter)
        {
            var i = -1;
            // "a.b.c" with "." gives "a.b". With no match, or a null or empty str, str comes back
            // whole.
            if (string.IsNullOrEmpty(str) || (i = str.LastIndexOf(delimiter)) < 0)
            {
                return str;
            }

            return str.Substring(0, i);
        }

        /// <summary>
        /// Returns the substring following the first instance of the specified character
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The character to search for</param>
        /// <returns>The substring following the specified character</returns>
        public static string StringAfterFirst(this string str, char delimiter)
        {
            return str.StringAfterFirst(delimiter.ToString());
        }

        /// <summary>
        /// Returns the substring following the first instance of the specified string
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The string to search for</param>
        /// <returns>The substring following the specified value</returns>
        public static string StringAfterFirst(this string str, string delimiter)
        {
            var i = -1;
            // "a.b.c" with "." gives "b.c", and the delimiter itself is dropped. An empty
            // delimiter returns str whole.
            if (string.IsNullOrEmpty(str) || (i = str.IndexOf(delimiter)) < 0)
            {
                return str;
            }

            return str.Remove(0, i + delimiter.Length);
        }

        /// <summary>
        /// Returns the substring following the last instance of the specified character
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The character to search for</param>
        /// <returns>The substring following the specified character</returns>
        public static string StringAfterLast(this string str, char delimiter)
        {
            return str.StringAfterLast(delimiter.ToString());
        }

        /// <summary>
        /// Returns the substring following the last instance of the specified string
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <param name="delimiter">The string to search for</param>
        /// <returns>The substring following the specified value</returns>
        public static string StringAfterLast(this string str, string delimiter)
        {
            var i = -1;
            // "a.b.c" with "." gives "c". With no match, or a null or empty str, str comes back
            // whole.
            if (string.IsNullOrEmpty(str) || (i = str.LastIndexOf(delimiter)) < 0)
            {
                return str;
            }

            return str.Remove(0, i + delimiter.Length);
        }
        #endregion
    }
}
