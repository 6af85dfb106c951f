/*
 * Looks up keys in a NameValueCollection with optional case-insensitive matching, using a linear
 * scan over AllKeys when case must be ignored.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Quabeno.Tools.Core.Extensions
{
    internal static class NameValueCollectionExtensions
    {
        /// <summary>
        /// Both branches compare against AllKeys with an invariant-culture comparer, and only the
        /// case rule differs between them.
        /// </summary>
        public static bool ContainsKey(this NameValueCollection coll, string key, bool caseSensitive = true)
        {
            if (!caseSensitive)
            {
                return coll.AllKeys.Cast<string>().Contains(key, StringComparer.InvariantCultureIgnoreCase);
            }
            return coll.AllKeys.Cast<string>().Contains(key, StringComparer.InvariantCulture);
        }

        public static string Get(this NameValueCollection coll, string key, bool caseSensitive = true)
        {
            if (caseSensitive)
            {
                return coll[key];
            }
            // When several keys differ only in case, the first one in AllKeys is the one read.
            var name = (from k in coll.AllKeys.Cast<string>()
                        where k.Equals(key, StringComparison.InvariantCultureIgnoreCase)
                        select k).FirstOrDefault<string>();
            return coll[name];
        }
    }
}
