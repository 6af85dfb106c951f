/*
 * Shared fixed values for the navigation provider: its provider name, cache and hierarchy limits,
 * prefixes for cache and session keys, product identity and version, edition and feature GUIDs,
 * and property-bag key names. The version and the revision string are both built from
 * ProductBuild, so changing that one constant updates both.
 */
using System;
using Quabeno.Tools.Core;

namespace Quabeno.RalbeTec
{
    public static class Constants
    {
        public const string TopNavigationProviderName = "QuabenoRalbeTecTopNavigationProvider";

        public const int DefaultCacheTimeout = 30;

        public const int MaximumHierarchyDepths = 3;

        /// <summary>
        /// Prefix for cache keys. RemoveByPrefix can clear every entry built on it, and it matches
        /// case-insensitively.
        /// </summary>
        public const string NodeCacheKeyPrefix = "Quabeno.RalbeTec.Cache";

        public const string SessionStateKeyPrefix = "Quabeno.RalbeTec.Session";

        /// <summary>
        /// Begins with SessionStateKeyPrefix, so a prefix match on the shorter key also matches
        /// keys built on this one.
        /// </summary>
        public const string SessionStateNavigationEntriesKeyPrefix = "Quabeno.RalbeTec.Session.NavEntries";

        public const long ProductBuild = 201811061300;

        public static readonly Guid ProductId = new Guid("511f9777-d0f2-48ad-86af-0814edb01c1a");

        public static readonly VersionNumber ProductVersion = new VersionNumber(1, 5, 1, ProductBuild);

        public static readonly string Revision = $"rev={ProductBuild}";

        public static class ProductEditions
        {
            public static readonly Guid Core = new Guid("A2319FD8-366F-4B95-9CB5-109D29BC366F");
            public static readonly Guid Advanced = new Guid("3CE9FD28-AEA7-494E-A7DC-F46D610AB18C");
        }

        public static class FeatureIds
        {
            public static readonly Guid ProviderWebApplication = new Guid("c91f8a96-c640-4a58-82a5-29cc65746f07");
            public static readonly Guid ProviderSite = new Guid("4849f7c3-7984-404f-b8cd-c82df2aebf9c");
            public static readonly Guid ProviderWeb = new Guid("96aeaa11-4200-4721-a575-5d212d3bdedf");
        }

        public static class PropertyKeys
        {
            public const string ClassificationDefinitionsPropertyKey = "ls_linkpoint_classifications_farm";
            public const string SiteClassificationsPropertyKey = "ls_linkpoint_classifications_site";
            public const string ConfigPropertyBag = "ls_linkpoint_scope_config";
            public const string ConfigPropertyBagSite = "ls_linkpoint_scope_config_site";
        }
    }
}
