/*
 * String helpers for casing, truncation, pattern checks for IPv4 addresses, URLs and e-mail
 * addresses, HTML tag stripping, prefix and suffix enforcement, text before or after a delimiter,
 * safe substrings, URL joining, and pulling URLs and hashtags out of text. Each method is
 * independent and returns a new string or array. Some throw on a null input, while others pass
 * null or empty strings back unchanged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class StringExtensions
    {
        public static string CapitalizeFirst(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (str.Equals(string.Empty))
            {
                return str;
            }
            var chars = str.ToCharArray();
            // Only the first character changes, and char.ToUpper uses the current culture.
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }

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
            var ellipsis = "...";
            // Strings no longer than length, or no longer than the three-character ellipsis, are
            // returned whole, so "abc" with length 1 stays "abc".
            if (str.Length <= length || str.Length <= ellipsis.Length)
            {
                return str;
            }
            // Room is kept for the ellipsis. For "hello world foo" with length 10, this takes
            // "hello w", the word-split step cuts it to "hello", and the result is "hello...".
            var truncated = str.Substring(0, Math.Max(length - ellipsis.Length, 0));
            if (avoidWordSplit)
            {
                var lastSpaceIndex = truncated.LastIndexOf(' ');
                if (lastSpaceIndex >= 0)
                {
                    truncated = truncated.Substring(0, lastSpaceIndex);
                }
            }
            // When length is below 3, the ellipsis itself is shortened, so "abcdef" with length 2
            // gives "..".
            truncated += ellipsis.Substring(0, Math.Min(length, ellipsis.Length));
            return truncated;
        }

        public static bool IsValidV4Ip(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            // Each octet accepts 0 to 255 with up to three digits, so leading-zero forms such as
            // 001 also pass.
            return Regex.IsMatch(str, "^(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
        }

        public static bool IsValidUrl(this string str)
        {
            return Regex.IsMatch(str, "^http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?$");
        }

        public static bool IsValidEmail(this string str)
        {
            return Regex.IsMatch(str, "^[\\w-\\.]+@([\\w-]+\\.)+[\\w-]{2,4}$");
        }

        public static bool Contains(this string str, string value, StringComparison comparisonType)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            // An empty value is found at index 0, so the result is true.
            return str.IndexOf(value, comparisonType) >= 0;
        }

        public static string StripHtml(this string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            // The lazy pattern removes everything from a '<' to the next '>'. Since '.' does not
            // match a newline, a tag that spans lines is left in place.
            var regex = new Regex("</?.+?>");
            return regex.Replace(str, string.Empty);
        }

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
            // StartsWith(string) without a comparison type compares using the current culture.
            return !str.StartsWith(value) ? (value + str) : str;
        }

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
            return !str.EndsWith(value) ? (str + value) : str;
        }

        public static string EnsureEndsWith(this string str, string value, StringComparison compareType)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            return !str.EndsWith(value, compareType) ? (str + value) : str;
        }

        public static string Format(this string str, object arg0)
        {
            return string.Format(str, arg0);
        }

        public static string Format(this string str, params object[] args)
        {
            return string.Format(str, args);
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool IsNullOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        public static string StringBeforeFirst(this string str, char delimiter)
        {
            return str.StringBeforeFirst(delimiter.ToString());
        }

        /// <summary>
        /// Returns str unchanged when it is null or empty or the delimiter is missing. For "a.b.c"
        /// with ".", First gives "a" and Last gives "a.b".
        /// </summary>
        public static string StringBeforeFirst(this string str, string delimiter)
        {
            int index = -1;
            return (string.IsNullOrEmpty(str) || (index = str.IndexOf(delimiter)) < 0) ? str : str.Substring(0, index);
        }

        public static string StringBeforeLast(this string str, char delimiter)
        {
            return str.StringBeforeLast(delimiter.ToString());
        }

        public static string StringBeforeLast(this string str, string delimiter)
        {
            int index = -1;
            return (string.IsNullOrEmpty(str) || (index = str.LastIndexOf(delimiter)) < 0) ? str : str.Substring(0, index);
        }

        public static string StringAfterFirst(this string str, char delimiter)
        {
            return str.StringAfterFirst(delimiter.ToString());
        }

        public static string StringAfterFirst(this string str, string delimiter)
        {
            int index = -1;
            // Removes up to the end of the delimiter. For "a.b.c" with ".", AfterFirst gives "b.c"
            // and AfterLast gives "c".
            return (string.IsNullOrEmpty(str) || (index = str.IndexOf(delimiter)) < 0) ? str : str.Remove(0, index + delimiter.Length);
        }

        public static string StringAfterLast(this string str, char delimiter)
        {
            return str.StringAfterLast(delimiter.ToString());
        }

        public static string StringAfterLast(this string str, string delimiter)
        {
            int index = -1;
            return (string.IsNullOrEmpty(str) || (index = str.LastIndexOf(delimiter)) < 0) ? str : str.Remove(0, index + delimiter.Length);
        }

        public static string[] Split(this string str, string separator, StringSplitOptions option)
        {
            // A null or empty input gives a one-element array that holds the input itself.
            return string.IsNullOrEmpty(str) ? new string[]
            {
                str
            } : str.Split(new string[]
            {
                separator
            }, option);
        }

        public static string SafeSubstring(this string value, int startIndex, int length)
        {
            // Skip and Take clamp at both ends instead of throwing, so ("abc", 2, 10) gives "c"
            // and a null value gives an empty string.
            return new string((from c in (value ?? string.Empty).Skip(startIndex).Take(length)
                               select c).ToArray<char>());
        }

        public static string AppendUrl(this string value, string appendStr)
        {
            // All trailing slashes of the base and all leading slashes of the appended part are
            // removed before one slash is placed between them, so "a//" and "/b" become "a/b".
            return string.Format("{0}/{1}", value.TrimEnd(new char[]
            {
                '/'
            }), appendStr.TrimStart(new char[]
            {
                '/'
            }));
        }

        public static string Limit(this string value, int limit)
        {
            // Whitespace-only and null values come back unchanged.
            if (IsNullOrWhitespace(value) || value.Length <= limit)
            {
                return value;
            }
            // The result is exactly limit characters long, counting the "...". For example, limit
            // 10 keeps 7 characters plus "...". A limit below 3 leaves only "...".
            return string.Format("{0}{1}", SafeSubstring(value, 0, limit - 3), "...");
        }

        public static string[] GetUrls(this string value)
        {
            var regex = new Regex("(?:(?:https?|ftp|file):\\/\\/|www\\.|ftp\\.)(?:\\([-A-Z0-9+&@#/%=~_|$?!:,.]*\\)|[-A-Z0-9+&@#/%=~_|$?!:,.])*(?:\\([-A-Z0-9+&@#/%=~_|$?!:,.]*\\)|[A-Z0-9+&@#/%=~_|$])", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return (from m in regex.Matches(value).Cast<Match>()
                    select m.Value).ToArray<string>();
        }

        public static string[] GetHashtags(this string value)
        {
            var regex = new Regex("\\B(#\\S*\\w)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // \B allows a match only when the '#' does not follow a word character. The filter
            // then drops matches that contain another '#', such as "#a#b".
            return (from m in from m in regex.Matches(value).Cast<Match>()
                              select m.Value
                    where m.LastIndexOf('#') == 0
                    select m).ToArray<string>();
        }
    }
}
