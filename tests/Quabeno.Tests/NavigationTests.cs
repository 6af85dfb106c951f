/*
 * Exercises RalbeTec's top navigation against a live farm. It covers the web.config entry the
 * web-config feature adds and removes, how NavigationService resolves a web's effective
 * configuration through inheritance scopes, and what TopNavigationProvider builds per user:
 * trimming, localization, licence text, caching and dynamic nodes. Most tests create their own
 * site collection through NewSite and store a scope configuration with Save and Own. They then run
 * a request through Browser, and Build and Describe flatten the resulting site map into lines such
 * as "-Projects /sites/map". Because the farm holds no licence, every expected non-empty map
 * begins with a "Licence invalid" line.
 */
extern alias ralbetec;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using ralbetec::Quabeno.RalbeTec;
using ralbetec::Quabeno.RalbeTec.NavigationProviders;
using ralbetec::Quabeno.RalbeTec.Services;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>RalbeTec's top navigation: the provider entry, the scope configuration and what the provider builds from it.</summary>
    public class NavigationTests
    {
        /// <summary>
        /// Login that Grant gives reader rights. Its maps differ from those of Farm.Owner, who owns
        /// every site collection NewSite creates.
        /// </summary>
        private const string Reader = "reader@farm.test";

        /// <summary>One provider for every request, as the web application registers it.</summary>
        private static readonly TopNavigationProvider Provider = new TopNavigationProvider();

        [Fact]
        public void ProviderFeature_DeactivatedAndActivated_RemovesAndAddsTheSiteMapProviderEntry()
        {
            var farm = Farm.Current;
            var features = farm.Site.WebApplication.Features;
            // Id of the installed feature definition. Removing it from the web application and
            // adding it back rewrites web.config.
            var feature = SPFarm.Local.FeatureDefinitions["RalbeTecWebConfigModifications"].Id;

            // Deactivation must strip every occurrence of the provider name from web.config.
            features.Remove(feature);
            Assert.DoesNotContain("QuabenoRalbeTecTopNavigationProvider", File.ReadAllText(farm.WebConfigPath));

            features.Add(feature);
            var config = File.ReadAllText(farm.WebConfigPath);
            // The entry registers the provider under siteMap/providers with its assembly-qualified
            // type name.
            Assert.Contains("<siteMap><providers><add name=\"QuabenoRalbeTecTopNavigationProvider\" type=\"" + typeof(TopNavigationProvider).AssemblyQualifiedName + "\" />", config);
            // Splitting on the name and skipping the first piece leaves one piece per occurrence.
            // Single therefore proves the entry was written once and not duplicated.
            Assert.Single(config.Split(new[] { "QuabenoRalbeTecTopNavigationProvider" }, StringSplitOptions.None).Skip(1));
        }

        [Fact]
        public void EffectiveConfig_FollowsInheritanceFromWebToFarm()
        {
            // A site with a team web and a child web below it, so resolution can be followed
            // through every level from web to farm.
            var site = NewSite("inherit");
            var team = site.RootWeb.Webs.Add("team");
            var child = team.Webs.Add("child");
            var farm = SPFarm.Local;
            var application = site.WebApplication;
            try
            {
                // Each Save goes through the child web but writes the configuration of the given
                // scope and id. With nothing of its own below, the child resolves to the farm
                // configuration.
                Save(child, Scopes.Farm, farm.Id, Own());
                Assert.Equal(farm.Id, NavigationService.GetEffectiveConfig(child).FromGuid);
                // Web application, then site, then the parent web each override the scope above
                // them. The nearest scope with its own configuration wins.
                Save(child, Scopes.WebApplication, application.Id, Own());
                Assert.Equal(application.Id, NavigationService.GetEffectiveConfig(child).FromGuid);
                Save(child, Scopes.Site, site.ID, Own());
                Assert.Equal(site.ID, NavigationService.GetEffectiveConfig(child).FromGuid);
                Save(team, Scopes.Web, team.ID, Own());
                Assert.Equal(team.ID, NavigationService.GetEffectiveConfig(child).FromGuid);
                // The resolved Config is the team's own, holding the single default "Own" entry.
                Assert.Equal("Own", NavigationService.GetEffectiveConfig(child).Config.NavigationEntries.Single().Title);

                // A web configuration that only names an inheritance scope jumps straight to that
                // scope. This skips the team, site and web application configurations below the
                // farm.
                Save(child, Scopes.Web, child.ID, new ScopeConfigData { InheritanceScope = Scopes.Farm });
                Assert.Equal(farm.Id, NavigationService.GetEffectiveConfig(child).FromGuid);
                // Inheriting from the root web, which has no configuration of its own, carries on
                // up to the site's configuration.
                Save(child, Scopes.Web, child.ID, new ScopeConfigData { InheritanceScope = Scopes.Web, InheritanceGuid = site.RootWeb.ID });
                Assert.Equal(site.ID, NavigationService.GetEffectiveConfig(child).FromGuid);
                // An inheritance target that matches no web ends resolution with null instead of
                // falling back to a higher scope.
                Save(child, Scopes.Web, child.ID, new ScopeConfigData { InheritanceScope = Scopes.Web, InheritanceGuid = Guid.NewGuid() });
                Assert.Null(NavigationService.GetEffectiveConfig(child));
            }
            finally
            {
                // Farm and web application configurations are shared with every other test, so
                // they are reset to an empty configuration. The site and web ones belong to this
                // test's own site collection.
                Save(child, Scopes.Farm, farm.Id, new ScopeConfigData());
                Save(child, Scopes.WebApplication, application.Id, new ScopeConfigData());
            }
        }

        [Fact]
        public void SiteMap_ForUser_TrimsHiddenDeniedAndChildlessEntries_AndLocalizes()
        {
            var site = NewSite("map");
            var web = site.RootWeb;
            // The sixth argument of SPWebCollection.Add asks for unique permissions, so "closed"
            // does not inherit the root web's role assignments.
            web.Webs.Add("closed", "Closed", string.Empty, 1033, "STS#0", true, false);
            web.Webs.Add("open");
            // Reader rights on the root web reach "open", which inherits them, but not "closed".
            Grant(web, Reader);
            string url = site.ServerRelativeUrl;
            var root = Entry(NavigationEntryType.RootNode, "Projects", url, false,
                Entry(NavigationEntryType.StaticSubNode, "Open", url + "/open", true),
                Entry(NavigationEntryType.StaticSubNode, "Closed", url + "/closed", true),
                Entry(NavigationEntryType.StaticSubNode, "Hidden", url + "/hidden", false));
            // The 1031 localization carries both a title and a URL for the root.
            root.Localizations.Add(new NavigationEntryLocalization { LCID = 1031, Title = "Projekte", Url = "/de" });
            // NewTab shows up in the built URL as the "#lansconewtab" suffix.
            root.Children[0].NewTab = true;
            // The hidden entry is untrimmed, so only its Hidden flag removes it from the map.
            root.Children[2].Hidden = true;
            var childless = Entry(NavigationEntryType.RootNode, "Empty", "/empty", false,
                Entry(NavigationEntryType.StaticSubNode, "Closed", url + "/closed", true));
            // TrimWhenNoChilds drops this root once its only child, the closed web, has been
            // trimmed for the reader.
            childless.TrimWhenNoChilds = true;
            Save(web, Scopes.Web, web.ID, Own(root, childless));

            // The closed child is trimmed by permission, the hidden one by its flag, and the
            // "Empty" root as a whole. The localization does not apply yet because the web's
            // language is still 1033.
            Assert.Equal(new[] { "Licence invalid", "-Projects " + url, "--Open " + url + "/open#lansconewtab" }, Build(Reader, web));
            // Switching the web's language to 1031 picks the localized title and URL for the root.
            web.Language = 1031;
            Assert.Equal(new[] { "Licence invalid", "-Projekte /de", "--Open " + url + "/open#lansconewtab" }, Build(Reader, web));
        }

        [Fact]
        public void SiteMap_Unlicensed_ShowsLicenceTextsAndStaticEntries_AndDropsDynamicOnes()
        {
            var site = NewSite("unlicensed");
            var web = site.RootWeb;
            web.Webs.Add("sub");
            Save(web, Scopes.Web, web.ID, Own(
                Entry(NavigationEntryType.RootNode, "Docs", "/docs", false,
                    Entry(NavigationEntryType.DynamicSubNodeWeb, "Sub-webs", site.ServerRelativeUrl, false))));

            // Without a licence the static root is kept, but the dynamic sub-web node yields no
            // children, even for the owner.
            Assert.Equal(new[] { "Licence invalid", "-Docs /docs" }, Build(Farm.Owner, web));
        }

        [Fact]
        public void SiteMap_ThatFailsForOneUser_IsNotShownToTheNext()
        {
            var site = NewSite("failed");
            var web = site.RootWeb;
            web.Webs.Add("closed", "Closed", string.Empty, 1033, "STS#0", true, false);
            Grant(web, Reader);
            string closed = site.ServerRelativeUrl + "/closed";
            Save(web, Scopes.Web, web.ID, Own(
                Entry(NavigationEntryType.RootNode, "A", closed, true),
                Entry(NavigationEntryType.RootNode, "B", closed, true),
                Entry(NavigationEntryType.RootNode, "C", "/c", false)));

            // The owner can open "closed", so both A and B are kept with the same URL. The owner's
            // build then yields no root, and Build returns no lines.
            Assert.Empty(Build(Farm.Owner, web));
            // For the reader, A and B are trimmed. The reader gets a freshly built map with C and
            // is not handed the owner's failed state.
            Assert.Equal(new[] { "Licence invalid", "-C /c" }, Build(Reader, web));
        }

        [Fact]
        public void SiteMap_ForAnAnonymousVisitor_ShowsTheEntriesWithoutTrimming()
        {
            var site = NewSite("anonymous");
            var web = site.RootWeb;
            web.Webs.Add("open");
            string url = site.ServerRelativeUrl;
            Save(web, Scopes.Web, web.ID, Own(Entry(NavigationEntryType.RootNode, "Projects", "/projects", false,
                Entry(NavigationEntryType.StaticSubNode, "Open", url + "/open", true))));

            // Build without a login requests an anonymous-access page. The security-trimmed "Open"
            // child does not appear, only the untrimmed root.
            Assert.Equal(new[] { "Licence invalid", "-Projects /projects" }, Build(null, web));
        }

        [Fact]
        public void SiteMap_BuiltForOneUser_KeepsItsNodesWhenTheNextUserGetsHis()
        {
            var site = NewSite("shared");
            var web = site.RootWeb;
            web.Webs.Add("closed", "Closed", string.Empty, 1033, "STS#0", true, false);
            Grant(web, Reader);
            string url = site.ServerRelativeUrl;
            Save(web, Scopes.Web, web.ID, Own(Entry(NavigationEntryType.RootNode, "Projects", url, false,
                Entry(NavigationEntryType.StaticSubNode, "Closed", url + "/closed", true))));

            SiteMapNode owners = null;
            // The owner's map is captured inside the request but inspected only after the reader's
            // build. This shows that building for the next user does not change nodes already
            // handed out.
            new Browser(Farm.Owner).Get(web.ServerRelativeUrl + "/default.aspx", page => owners = Provider.BuildSiteMap());
            Assert.Equal(new[] { "Licence invalid", "-Projects " + url }, Build(Reader, web));

            var lines = new List<string>();
            Describe(owners, string.Empty, lines);
            // The owner's nodes still include the closed child that the reader was denied.
            Assert.Equal(new[] { "Licence invalid", "-Projects " + url, "--Closed " + url + "/closed" }, lines);
        }

        [Fact]
        public void SiteMap_IsTakenFromTheUsersCache_UntilTheConfigurationIsNewer()
        {
            var web = NewSite("cache").RootWeb;
            var config = Own(Entry(NavigationEntryType.RootNode, "First", "/first", false));
            Save(web, Scopes.Web, web.ID, config);
            // The first build fills the owner's cache.
            Build(Farm.Owner, web);

            // LastUpdate is left equal to the stored one, so the owner's cached map still counts
            // as current.
            config.NavigationEntries[0].Title = "Second";
            Save(web, Scopes.Web, web.ID, config);
            // The owner gets the cached "First". The reader, who has no cached map, builds from
            // the stored "Second".
            Assert.Equal("-First /first", Build(Farm.Owner, web)[1]);
            Assert.Equal("-Second /first", Build(Reader, web)[1]);

            // A LastUpdate newer than the cached one makes the owner's cached map stale, so the
            // next build reads "Second".
            config.LastUpdate = config.LastUpdate.AddSeconds(1);
            Save(web, Scopes.Web, web.ID, config);
            Assert.Equal("-Second /first", Build(Farm.Owner, web)[1]);
        }

        [Fact]
        public void DynamicNode_OfSubWebs_ListsTheSubWebsOfItsUrl()
        {
            var site = NewSite("subwebs");
            // Beta is created before Alpha and has a sub-web of its own. The expected order, Beta
            // then Alpha, shows the list is not sorted by title, and "deeper" is missing because
            // only direct sub-webs of the URL are listed.
            site.RootWeb.Webs.Add("b", "Beta", string.Empty, 1033, "STS#0", false, false).Webs.Add("deeper");
            site.RootWeb.Webs.Add("a", "Alpha", string.Empty, 1033, "STS#0", false, false);

            // The entry holds a server-relative URL, while the resolved entries carry absolute
            // URLs built from site.Url.
            var entries = AggregationService.ResolveDynamicNode(Entry(NavigationEntryType.DynamicSubNodeWeb, "Sub-webs", site.ServerRelativeUrl, false), site.RootWeb);

            Assert.Equal(new[] { "Beta " + site.Url + "/b", "Alpha " + site.Url + "/a" }, entries.Select(e => e.Title + " " + e.Url));
            // Resolved children become security-trimmed static sub-nodes, so permission trimming
            // applies to them like to configured ones.
            Assert.All(entries, e => Assert.True(e.SecurityTrimmed && e.Type == NavigationEntryType.StaticSubNode));
        }

        [Fact]
        public void DynamicNode_OfSites_ListsTheSiteCollectionsBelowItsUrl()
        {
            NewSite("dyn-b").RootWeb.Title = "Beta";
            NewSite("dyn-a").RootWeb.Title = "Alpha";

            // "/sites/dyn-" works as a path prefix: both site collections whose path starts with
            // it are listed.
            var entries = AggregationService.ResolveDynamicNode(Entry(NavigationEntryType.DynamicSubNodeSite, "Sites", "/sites/dyn-", false), Farm.Current.Site.RootWeb);

            Assert.Equal(new[] { "Beta http://farm.test/sites/dyn-b", "Alpha http://farm.test/sites/dyn-a" }, entries.Select(e => e.Title + " " + e.Url));
        }

        [Fact]
        public void Search_FindsTheUsersSitesAndWebs_ForDynamicAndTrimmedEntries()
        {
            var site = NewSite("search");
            var web = site.RootWeb;
            web.Title = "Search";
            web.Webs.Add("closed", "Closed", string.Empty, 1033, "STS#0", true, false);
            web.Webs.Add("open", "Open", string.Empty, 1033, "STS#0", false, false);
            Grant(web, Reader);
            string url = site.ServerRelativeUrl;
            var config = Own(Entry(NavigationEntryType.RootNode, "Root", "/root", false,
                Entry(NavigationEntryType.StaticSubNode, "Open", url + "/open", true),
                Entry(NavigationEntryType.StaticSubNode, "Closed", url + "/closed", true)));
            // With Search aggregation the reader's map must still leave out the closed web.
            config.AggregationMode = AggregationModes.Search;
            Save(web, Scopes.Web, web.ID, config);

            Assert.Equal(new[] { "Licence invalid", "-Root /root", "--Open " + url + "/open" }, Build(Reader, web));

            // Opening the site with the reader's user token makes the lookups below run with the
            // reader's permissions.
            var readersWeb = new SPSite(web.Url, web.EnsureUser(Reader).UserToken).OpenWeb();
            var dynamicEntries = new NavigationEntryCollection { Entry(NavigationEntryType.DynamicSubNodeWeb, "Sub-webs", url, false) };
            // The cache is built from the reader's web and the dynamic entries it answers for.
            var search = new SearchSiteCache(readersWeb, dynamicEntries);
            // The sub-web lookup returns only the webs the reader can open: Open, not Closed.
            Assert.Equal(new[] { "Open " + site.Url + "/open" }, search.GetSites(url, readersWeb, false, NavigationEntryType.DynamicSubNodeWeb).Select(s => s.Title + " " + s.Url));
            // The site lookup under the same URL returns the site collection's root web, titled
            // "Search".
            Assert.Equal(new[] { "Search " + site.Url }, search.GetSites(url, readersWeb, false, NavigationEntryType.DynamicSubNodeSite).Select(s => s.Title + " " + s.Url));
        }

        [Fact]
        public void Permission_OfUnresolvableUrl_FollowsTheResolutionBehavior()
        {
            var web = Farm.Current.Site.RootWeb;

            Assert.True(PermissionService.UserCanAccessUrl(web, web.Url, Farm.Owner));
            // A URL outside the farm cannot be resolved. By default access is denied, while
            // NodeResolutionBehaviors.Show lets it through.
            Assert.False(PermissionService.UserCanAccessUrl(web, "http://elsewhere.test/", Farm.Owner));
            Assert.True(PermissionService.UserCanAccessUrl(web, "http://elsewhere.test/", Farm.Owner, NodeResolutionBehaviors.Show));
        }

        [Fact]
        public void WebExtensions_ShowSubsitesInNavigation_WhenTheWebHasNoSettingYet()
        {
            var web = NewSite("subsites").RootWeb;

            // The extension method is static, so it is invoked with a null target and the web as
            // its first argument.
            WebExtension("SetShowSubsitesInGlobalNavigation").Invoke(null, new object[] { web, true });

            // AllProperties returns object, so Assert.Equal compares through Equals. The stored
            // value must therefore be a boxed int 3.
            Assert.Equal(3, web.AllProperties["__GlobalNavigationIncludeTypes"]);
        }

        [Fact]
        public void WebExtensions_ApplyMasterPageToASubsite_PointsToTheSiteCollectionsGallery()
        {
            var site = NewSite("masterpage");
            var sub = site.RootWeb.Webs.Add("sub");

            // ApplyMasterPage is looked up with its parameter types, which select the (SPWeb,
            // string) overload.
            WebExtension("ApplyMasterPage", typeof(SPWeb), typeof(string)).Invoke(null, new object[] { sub, "custom.master" });

            // Both MasterUrl and CustomMasterUrl point into the site collection's master page
            // gallery, not into a gallery under the sub-web.
            Assert.Equal(new[] { site.ServerRelativeUrl + "/_catalogs/masterpage/custom.master", site.ServerRelativeUrl + "/_catalogs/masterpage/custom.master" }, new[] { sub.MasterUrl, sub.CustomMasterUrl });
        }

        [Fact]
        public void FeatureService_SwitchesTheProviderFeatureOfTheScope()
        {
            var site = NewSite("features");
            var web = site.RootWeb.Webs.Add("sub");

            FeatureService.ActivateTopNavigationFeature(web, Scopes.Web, web.ID);
            FeatureService.ActivateTopNavigationFeature(web, Scopes.Site, site.ID);
            // An id that matches no web must not activate the feature anywhere else. The root web
            // is checked below to stay without it.
            FeatureService.ActivateTopNavigationFeature(web, Scopes.Web, Guid.NewGuid());
            Assert.NotNull(web.Features[Constants.FeatureIds.ProviderWeb]);
            Assert.NotNull(site.Features[Constants.FeatureIds.ProviderSite]);
            Assert.Null(site.RootWeb.Features[Constants.FeatureIds.ProviderWeb]);

            FeatureService.DeactivateTopNavigationFeature(web, Scopes.Web, web.ID);
            Assert.Null(web.Features[Constants.FeatureIds.ProviderWeb]);
        }

        [Fact]
        public void SessionDraft_IsKeptPerScopeAndUser()
        {
            var scope = Guid.NewGuid();

            new Browser(Farm.Owner).Get("/default.aspx", page =>
            {
                // The draft is stored in the ASP.NET session under both the scope id and the
                // login.
                SessionStateService.SetNavigationEntries(page.Session, scope, Farm.Owner, Own(Entry(NavigationEntryType.RootNode, "Draft", "/draft", false)).NavigationEntries);

                Assert.Equal("Draft", SessionStateService.GetNavigationEntries(page.Session, scope, Farm.Owner).Single().Title);
                // Another login in the same session gets an empty collection, not null.
                Assert.Empty(SessionStateService.GetNavigationEntries(page.Session, scope, Reader));
                // Another scope id in the same session also gets an empty collection.
                Assert.Empty(SessionStateService.GetNavigationEntries(page.Session, Guid.NewGuid(), Farm.Owner));
            });
        }

        #region Helpers

        private static SPSite NewSite(string name)
        {
            // Farm.Owner is both owner and secondary owner of the new site collection, so the
            // owner can open all of its webs.
            return Farm.Current.Site.WebApplication.Sites.Add("/sites/" + name, Farm.Owner, Farm.Owner);
        }

        private static void Grant(SPWeb web, string login)
        {
            // Adds a Reader role assignment on this web only. Sub-webs with unique permissions,
            // such as the "closed" ones, do not get it.
            var assignment = new SPRoleAssignment(web.EnsureUser(login));
            assignment.RoleDefinitionBindings.Add(web.RoleDefinitions.GetByType(SPRoleType.Reader));
            web.RoleAssignments.Add(assignment);
        }

        private static NavigationEntry Entry(NavigationEntryType type, string title, string url, bool trimmed, params NavigationEntry[] children)
        {
            // The trimmed argument sets SecurityTrimmed. The children keep the order in which they
            // are given.
            var entry = new NavigationEntry { Type = type, Title = title, Url = url, SecurityTrimmed = trimmed };
            entry.Children.AddRange(children);
            return entry;
        }

        /// <summary>A configuration of its own (not inherited) holding the entries; one "Own" entry when none are given.</summary>
        private static ScopeConfigData Own(params NavigationEntry[] entries)
        {
            // The LastUpdate taken at creation is what the provider's per-user cache compares
            // against.
            var config = new ScopeConfigData { Inherits = false, LastUpdate = DateTime.UtcNow };
            config.NavigationEntries.AddRange(entries.Length > 0 ? entries : new[] { Entry(NavigationEntryType.RootNode, "Own", "/own", false) });
            return config;
        }

        /// <summary>Stores the configuration of a scope the way the configuration page saves it.</summary>
        private static void Save(SPWeb web, Scopes scope, Guid scopeId, ScopeConfigData config)
        {
            // The web is passed even for farm and web application scopes, whose configuration the
            // scope and scopeId select.
            ScopeConfigService.SaveConfigurationByScope(web, config, scope, scopeId);
        }

        /// <summary>
        /// The site map the provider builds for the user on a request to the web (without a login, to a page that allows
        /// anonymous access): one line per node, "-" per level.
        /// </summary>
        private static string[] Build(string login, SPWeb web)
        {
            var lines = new List<string>();
            // Signed-in users request the web's default page. Without a login, the request goes to
            // the TalviNia file-share page under the same web so the provider runs for an
            // anonymous visitor.
            new Browser(login).Get(web.ServerRelativeUrl + (login == null ? "/_layouts/15/Quabeno.TalviNia/Forms/FileShare.aspx?hash=" + Guid.NewGuid() : "/default.aspx"), page =>
            {
                // The provider is called inside the request, so it sees that request's user and
                // web.
                var root = Provider.BuildSiteMap();
                // A build that yields no root produces an empty line list, which the failure test
                // asserts.
                if (root != null)
                {
                    Describe(root, string.Empty, lines);
                }
            });
            return lines.ToArray();
        }

        /// <summary>A public method of the library's SPWeb extensions (an internal class).</summary>
        private static System.Reflection.MethodInfo WebExtension(string name, params Type[] parameters)
        {
            // The extensions class is internal, so it is fetched by its full name from the
            // provider's assembly.
            var extensions = typeof(TopNavigationProvider).Assembly.GetType("Quabeno.Tools.SharePoint.Extensions.SPWebExtensions");
            // GetMethod by name alone throws on overloaded names, so the parameter types are
            // required for those.
            return parameters.Length == 0 ? extensions.GetMethod(name) : extensions.GetMethod(name, parameters);
        }

        private static void Describe(SiteMapNode node, string indent, List<string> lines)
        {
            // TrimEnd removes the trailing space of a node without a URL. For example, the licence
            // node gives "Licence invalid " and becomes "Licence invalid".
            lines.Add((indent + node.Title + " " + node.Url).TrimEnd());
            foreach (SiteMapNode child in node.ChildNodes)
            {
                // Each level adds one "-". The unindented root holds the licence text, configured
                // roots get "-" and their children "--".
                Describe(child, indent + "-", lines);
            }
        }

        #endregion
    }
}
