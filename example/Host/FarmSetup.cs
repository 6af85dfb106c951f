using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Example.Host
{
    /// <summary>
    /// What SharePoint does when the solutions are deployed: the web application and its root site collection, the
    /// features installed from their Feature.xml and activated at their scopes, web features first.
    /// </summary>
    public static class FarmSetup
    {
        #region Methods

        /// <summary>
        /// Creates (or finds) the web application at the URL with its root site collection, installs every feature below
        /// the features folder and activates those that activate on default.
        /// </summary>
        /// <param name="url">The URL the web application answers on.</param>
        /// <param name="owner">The login of the site collection's owner (its administrator).</param>
        /// <param name="featuresFolder">The folder holding one folder with a Feature.xml per feature.</param>
        /// <param name="webConfigPath">The web application's web.config file.</param>
        /// <returns>The root site collection.</returns>
        public static SPSite Start(Uri url, string owner, string featuresFolder, string webConfigPath)
        {
            var service = SPWebService.ContentService;
            var application = SPWebApplication.Lookup(url) ?? service.WebApplications.Add(url, webConfigPath);
            var site = application.Sites.Count > 0 ? application.Sites[0] : application.Sites.Add("/", owner, owner.Contains("@") ? owner : null);

            var definitions = Directory.GetFiles(featuresFolder, "Feature.xml", SearchOption.AllDirectories)
                .OrderBy(path => path, StringComparer.Ordinal)
                .Select(path => SPFarm.Local.FeatureDefinitions.Add(path, Guid.Empty, true))
                .Where(definition => definition.ActivateOnDefault)
                .ToList();

            foreach (var scope in new[] { SPFeatureScope.Web, SPFeatureScope.Site, SPFeatureScope.WebApplication, SPFeatureScope.Farm })
            {
                foreach (var definition in definitions.Where(d => d.Scope == scope))
                {
                    var features = GetFeatures(scope, site, application, service);
                    if (features[definition.Id] == null)
                    {
                        features.Add(definition.Id);
                    }
                }
            }

            return site;
        }

        private static SPFeatureCollection GetFeatures(SPFeatureScope scope, SPSite site, SPWebApplication application, SPWebService service)
        {
            switch (scope)
            {
                case SPFeatureScope.Web:
                    return site.RootWeb.Features;
                case SPFeatureScope.Site:
                    return site.Features;
                case SPFeatureScope.WebApplication:
                    return application.Features;
                default:
                    return service.Features;
            }
        }

        #endregion
    }
}
