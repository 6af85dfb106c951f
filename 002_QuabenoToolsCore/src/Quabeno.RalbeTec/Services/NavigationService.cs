/*
 * Normalises navigation URLs, resolves which scope's navigation configuration applies, and caches
 * that configuration per user. GetCleanedAbsoluteUrl turns a possibly encoded, possibly relative
 * URL into an absolute one within the web's site collection. GetEffectiveConfig follows the
 * inheritance settings loaded by ScopeConfigService from a web up through parent webs, its site
 * collection, a web application and the farm. It returns the first scope that does not inherit,
 * together with that scope's ID. The cache helpers store ScopeConfigData in an ASP.NET cache under
 * a key built from such an ID and a login name.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Web;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;
using System.Web.Caching;
using System.Globalization;

namespace Quabeno.RalbeTec.Services
{
    public static class NavigationService
    {
        /// <summary>
        /// Null or empty input gives an empty string. Absolute URLs come back unchanged apart from
        /// the decoding step.
        /// </summary>
        public static string GetCleanedAbsoluteUrl(SPWeb contextWeb, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            string decoded = HttpUtility.UrlDecode(url);

            // Example: "sites/a%20b" decodes to "sites/a b", which path-encodes back to
            // "sites/a%20b", so the decoded form is used. Input whose round trip differs keeps its
            // original form.
            if (HttpUtility.UrlPathEncode(decoded).Equals(url, StringComparison.OrdinalIgnoreCase))
            {
                url = decoded; // may have been encoded - use decoded, since makefullurl will encode it again
            }

            if (SPUrlUtility.IsUrlRelative(url))
            {
                // The slash makes the path server-relative, so "sites/a" becomes "/sites/a" before
                // MakeFullUrl combines it with the site collection's host.
                if (!url.StartsWith("/"))
                {
                    url = "/" + url;
                }
                url = contextWeb.Site.MakeFullUrl(url);
            }

            return url;
        }

        /// <summary>
        /// Keys have the form "Quabeno.RalbeTec.Cache;{fromGuid};{login}", so each user has a
        /// separate entry per configuration scope. A missing entry, or one of another type, returns
        /// null.
        /// </summary>
        public static ScopeConfigData GetCachedNodes(Cache cache, Guid fromGuid, string userLoginName)
        {
            string cacheKey = string.Join(";", new[] { "Quabeno.RalbeTec.Cache", fromGuid.ToString(), userLoginName }).ToString(CultureInfo.InvariantCulture);
            object cachedNavigationConfig = cache[cacheKey];

            if (cachedNavigationConfig != null && cachedNavigationConfig is ScopeConfigData)
            {
                return (ScopeConfigData)cachedNavigationConfig;
            }

            return null;
        }

        /// <summary>
        /// Any existing entry under the key is removed first, so passing a null config simply
        /// clears that user's entry for the scope.
        /// </summary>
        public static void CacheNodes(Cache cache, Guid fromGuid, string userLoginName, ScopeConfigData config)
        {
            string cacheKey = string.Join(";", new[] { "Quabeno.RalbeTec.Cache", fromGuid.ToString(), userLoginName }).ToString(CultureInfo.InvariantCulture);

            if (cache[cacheKey] != null)
            {
                cache.Remove(cacheKey);
            }

            if (config != null)
            {
                // The expiry is absolute and never sliding. It is CacheTimeout minutes when that
                // value is positive, otherwise Constants.DefaultCacheTimeout, and never less than
                // one minute; a CacheTimeout of -5, for example, falls back to the default.
                cache.Insert(
                    cacheKey,
                    config,
                    null,
                    DateTime.Now.AddMinutes(Math.Max(config.CacheTimeout > 0 ? config.CacheTimeout : Constants.DefaultCacheTimeout, 1)),
                    Cache.NoSlidingExpiration);
            }
        }

        public static void RemoveCachedNodes(Guid fromGuid, Cache cache)
        {
            // The empty login makes the key end in "{fromGuid};", which is the shared start of
            // every user's key for that scope, so all users' entries are targeted at once.
            string cacheKey = string.Join(";", new[] { "Quabeno.RalbeTec.Cache", fromGuid.ToString(), string.Empty }).ToString(CultureInfo.InvariantCulture);
            cache.RemoveByPrefix(cacheKey);
        }

        /// <summary>
        /// Returns null when the chain reaches a target that cannot be found or a scope that is not
        /// allowed. Otherwise FromGuid identifies the scope whose settings were actually used,
        /// which need not be this web.
        /// </summary>
        public static NavigationConfig GetEffectiveConfig(SPWeb web)
        {
            return GetConfig(web);
        }

        /// <summary>
        /// The farm is the top of the chain: its configuration is used as loaded, and Inherits is
        /// not checked.
        /// </summary>
        private static NavigationConfig GetConfig(SPFarm farm)
        {
            if (farm != null)
            {
                var data = ScopeConfigService.LoadConfiguration(farm);

                var config = new NavigationConfig()
                {
                    FromGuid = farm.Id,
                    Config = data
                };

                return config;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An inheriting web application with an undefined or farm scope falls back to the farm.
        /// With a web application scope it uses the web application named by InheritanceGuid. Site
        /// and web scopes give null.
        /// </summary>
        private static NavigationConfig GetConfig(SPWebApplication webapp)
        {
            if (webapp != null)
            {
                var data = ScopeConfigService.LoadConfiguration(webapp);

                if (data.Inherits)
                {
                    switch (data.InheritanceScope)
                    {
                        case Scopes.Undefined:
                            return GetConfig(webapp.Farm);
                        case Scopes.Farm:
                            return GetConfig(webapp.Farm);
                        case Scopes.WebApplication:
                            SPWebApplication targetWebapp = webapp.Farm.GetObject(data.InheritanceGuid) as SPWebApplication;
                            if (targetWebapp != null)
                            {
                                return GetConfig(targetWebapp);
                            }
                            else
                            {
                                return null;
                            }
                        default:
                            return null;
                    }
                }
                else
                {
                    var config = new NavigationConfig()
                    {
                        FromGuid = webapp.Id,
                        Config = data
                    };

                    return config;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A site collection with undefined inheritance goes to its own web application, which may
        /// inherit further. Farm and web application targets are followed directly, and site or web
        /// targets give null.
        /// </summary>
        private static NavigationConfig GetConfig(SPSite site)
        {
            if (site != null)
            {
                var data = ScopeConfigService.LoadConfiguration(site);

                if (data.Inherits)
                {
                    switch (data.InheritanceScope)
                    {
                        case Scopes.Undefined:
                            return GetConfig(site.WebApplication);
                        case Scopes.Farm:
                            return GetConfig(site.WebApplication.Farm);
                        case Scopes.WebApplication:
                            SPWebApplication targetWebapp = site.WebApplication.Farm.GetObject(data.InheritanceGuid) as SPWebApplication;
                            if (targetWebapp != null)
                            {
                                return GetConfig(targetWebapp);
                            }
                            else
                            {
                                return null;
                            }
                        default:
                            return null;
                    }
                }
                else
                {
                    var config = new NavigationConfig()
                    {
                        FromGuid = site.ID,
                        Config = data
                    };

                    return config;
                }
            }
            else
            {
                return null;
            }
        }

        private static NavigationConfig GetConfig(SPWeb web)
        {
            if (web != null)
            {
                var data = ScopeConfigService.LoadConfiguration(web);

                if (data.Inherits)
                {
                    switch (data.InheritanceScope)
                    {
                        case Scopes.Undefined:
                            // Undefined inheritance climbs one level, to the parent web or, for
                            // the root web, to the site collection; either may inherit further.
                            if (!web.IsRootWeb)
                            {
                                return GetConfig(web.ParentWeb);
                            }
                            else
                            {
                                return GetConfig(web.Site);
                            }
                        case Scopes.Farm:
                            return GetConfig(web.Site.WebApplication.Farm);
                        case Scopes.WebApplication:
                            SPWebApplication targetWebapp = web.Site.WebApplication.Farm.GetObject(data.InheritanceGuid) as SPWebApplication;
                            if (targetWebapp != null)
                            {
                                return GetConfig(targetWebapp);
                            }
                            else
                            {
                                return null;
                            }
                        case Scopes.Site:
                            return GetConfig(web.Site);
                        case Scopes.Web:
                            // A web scope is matched only against ancestors, from the nearest
                            // parent up to the root web. An ID not on that path, including the
                            // web's own ID, gives null.
                            var parentWeb = web.IsRootWeb ? null : web.ParentWeb;
                            while (parentWeb != null)
                            {
                                if (parentWeb.ID == data.InheritanceGuid)
                                {
                                    return GetConfig(parentWeb);
                                }

                                parentWeb = parentWeb.IsRootWeb ? null : parentWeb.ParentWeb;
                            }
                          
                            return null;
                        default:
                            return null;
                    }
                }
                else
                {
                    var config = new NavigationConfig()
                    {
                        FromGuid = web.ID,
                        Config = data
                    };

                    return config;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
