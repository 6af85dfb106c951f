/*
 * Serializable pairing of a source GUID with a scope configuration; a new instance starts with an
 * empty GUID and no configuration.
 */
using System;

namespace Quabeno.RalbeTec
{
    [Serializable]
    public class NavigationConfig
    {
        public NavigationConfig()
        {
            this.FromGuid = Guid.Empty;
            this.Config = null;
        }

        public Guid FromGuid { get; set; }

        public ScopeConfigData Config { get; set; }
    }
}
