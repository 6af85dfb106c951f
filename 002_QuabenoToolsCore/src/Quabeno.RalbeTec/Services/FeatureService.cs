/*
 * Turns the feature that matches a navigation scope on or off at the web, site collection or web
 * application identified by scopeId. GetTopNavigationFeature maps the scope to a feature ID, and
 * GetFeaturesForScope finds the feature collection of the object whose ID equals scopeId. When
 * either returns nothing (Guid.Empty or null), the call does nothing. Activation adds the feature
 * only when it is not yet present, and deactivation removes it only when it is.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quabeno.RalbeTec.Services
{
    public static class FeatureService
    {
        /// <summary>
        /// Calling this again once the feature is active changes nothing, because the collection is
        /// checked before Add.
        /// </summary>
        public static void ActivateTopNavigationFeature(SPWeb web, Scopes scope, Guid scopeId)
        {
            Guid feature = GetTopNavigationFeature(web, scope);

            if (feature != Guid.Empty)
            {
                SPFeatureCollection features = GetFeaturesForScope(web, scope, scopeId);

                if (features != null && !features.Any(n => n.DefinitionId == feature))
                {
                    features.Add(feature);
                }
            }
        }

        public static void DeactivateTopNavigationFeature(SPWeb web, Scopes scope, Guid scopeId)
        {
            Guid feature = GetTopNavigationFeature(web, scope);

            if (feature != Guid.Empty)
            {
                SPFeatureCollection features = GetFeaturesForScope(web, scope, scopeId);

                if (features != null && features.Any(n => n.DefinitionId == feature))
                {
                    features.Remove(feature);
                }
            }
        }

        /// <summary>
        /// Farm and any unlisted scope give Guid.Empty, which makes both public methods return
        /// without touching any feature collection.
        /// </summary>
        private static Guid GetTopNavigationFeature(SPWeb web, Scopes scope)
        {
            switch (scope)
            {
                case Scopes.Farm:
                    return Guid.Empty;
                case Scopes.WebApplication:
                    return Constants.FeatureIds.ProviderWebApplication;
                case Scopes.Site:
                    return Constants.FeatureIds.ProviderSite;
                case Scopes.Web:
                    return Constants.FeatureIds.ProviderWeb;
                default:
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// For site and web scopes, scopeId must be the ID of the given web's own site collection
        /// or of the web itself. Any other ID yields null.
        /// </summary>
        private static SPFeatureCollection GetFeaturesForScope(SPWeb web, Scopes scope, Guid scopeId)
        {
            switch (scope)
            {
                case Scopes.Farm:
                    if (web.Site.WebApplication.Farm.Id == scopeId)
                    {
                        return web.Site.WebApplication.WebService.Features;
                    }
                    else
                    {
                        return null;
                    }
                case Scopes.WebApplication:
                    if (web.Site.WebApplication.Id == scopeId)
                    {
                        return web.Site.WebApplication.Features;
                    }
                    else
                    {
                        // A web application scope may name a different web application in the same
                        // farm, looked up by ID; an ID that is not a web application gives null.
                        SPWebApplication webApplication = web.Site.WebApplication.Farm.GetObject(scopeId) as SPWebApplication;
                        if (webApplication != null)
                        {
                            return webApplication.Features;
                        }
                        else
                        {
                            return null;
                        }
                    }
                case Scopes.Site:
                    if (web.Site.ID == scopeId)
                    {
                        return web.Site.Features;
                    }
                    else
                    {
                        return null;
                    }
                case Scopes.Web:
                    if (web.ID == scopeId)
                    {
                        return web.Features;
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }
    }
}
