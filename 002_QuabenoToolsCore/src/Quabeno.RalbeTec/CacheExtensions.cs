/*
 * Removes every entry of an ASP.NET Cache whose string key starts with a given prefix, ignoring
 * case. Matching keys are gathered in a first pass and removed in a second, so the cache is not
 * changed while its enumerator is still walking it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Caching;

namespace Quabeno.RalbeTec
{
    public static class CacheExtensions
    {
        public static void RemoveByPrefix(this Cache cache, string prefix)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            // A null or empty prefix removes nothing, even though every key would start with an
            // empty string.
            if (string.IsNullOrEmpty(prefix))
            {
                return;
            }

            List<string> tobeRemoved = new List<string>();
            IDictionaryEnumerator cacheEnumerator = cache.GetEnumerator();
            while (cacheEnumerator.MoveNext())
            {
                string key = cacheEnumerator.Key as string;
                if (key != null && key.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    tobeRemoved.Add(key);
                }
            }

            foreach (string key in tobeRemoved)
            {
                cache.Remove(key);
            }
        }
    }
}
