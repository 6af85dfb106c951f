/*
 * Serializable navigation settings for one scope: activation, cache timeout, inheritance source,
 * resolution and aggregation modes, and the root list of navigation entries. A new instance
 * inherits by default, has the default DateTime as its last update and has an empty, non-null
 * entry list.
 */
using System;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class ScopeConfigData
    {
        public ScopeConfigData()
        {
            this.LastUpdate = default(DateTime);
            this.Inherits = true;
            this.NavigationEntries = new NavigationEntryCollection();
        }

        public DateTime LastUpdate { get; set; }

        public bool Activated { get; set; }

        public int CacheTimeout { get; set; }

        public bool Inherits { get; set; }

        public Scopes InheritanceScope { get; set; }

        public Guid InheritanceGuid { get; set; }

        public NodeResolutionBehaviors ResolutionBehavior { get; set; }

        public AggregationModes AggregationMode { get; set; }

        public NavigationEntryCollection NavigationEntries { get; set; }
    }
}
