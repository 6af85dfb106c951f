using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// The meat and potatoes of a search result with managed-properties exposed.
    /// </summary>
    internal class SearchResult
    {
        /// <summary>
        /// Map of "managed property" to are respective values as returned in a search result.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// [Read only] Indexer that returns a managed value given name of managed-proeprty to use as key to retrieving said value.
        /// </summary>
        public object this[string managedProperty]
        {
            get
            {
                object value = null;
                if (!this.values.TryGetValue(managedProperty, out value))
                {
                    return null;
                }

                return value;
            }
            internal set
            {
                this.values[managedProperty] = value;
            }
        }

        /// <summary>
        /// [Read only] A read-only string property for every search result that returns the "title" of an item.
        /// </summary>
        public string Title
        {
            get
            {
                object value = null;
                if (!this.values.TryGetValue("Title", out value))
                {
                    return string.Empty;
                }

                return Convert.ToString(value);
            }
        }

        /// <summary>
        /// [Read only] A read-only string property for every search result that returns a path type to a search result item.
        /// </summary>
        public string Path
        {
            get
            {
                object value = null;
                if (!this.values.TryGetValue("Path", out value))
                {
                    return string.Empty;
                }

                return Convert.ToString(value);
            }
        }

        /// <summary>
        /// [Read only] References all managed properties available from a current search result.
        /// </summary>
        public IEnumerable<string> ManagedProperties
        {
            get
            {
                return this.values.Keys;
            }
        }
    }
}
