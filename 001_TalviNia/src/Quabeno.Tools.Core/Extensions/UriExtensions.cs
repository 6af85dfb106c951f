/*
 * Adds or replaces query string parameters on a Uri and rebuilds it with the original absolute or
 * relative kind.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class UriExtensions
    {
        public static Uri ExtendQuery(this Uri uri, IDictionary<string, string> values)
        {
            var uriStr = uri.ToString();
            var arg = string.Empty;
            if (uriStr.Contains("?"))
            {
                // The text before the first '?' becomes the base. The text after it is parsed as
                // the existing query.
                var fragments = uriStr.Split(new char[] { '?' });
                uriStr = fragments[0];
                arg = (fragments.Length > 1 ? fragments[1] : string.Empty);
            }
            // The collection from ParseQueryString URL-encodes its contents when turned into a
            // string, which the format call below relies on.
            var queryStr = HttpUtility.ParseQueryString(arg);
            foreach (var value in values ?? new Dictionary<string, string>())
            {
                // The indexer overwrites an existing parameter of the same name instead of adding
                // a second value.
                queryStr[value.Key] = value.Value;
            }
            var ukind = uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative;
            // With no parameters at all, the Uri is rebuilt without a trailing '?'.
            if (queryStr.Count == 0)
            {
                return new Uri(uriStr, ukind);
            }
            return new Uri(string.Format("{0}?{1}", uriStr, queryStr), ukind);
        }
    }
}
