/*
 * Builds the SharePoint top-navigation site map again on each root-node read, from the navigation
 * configuration in effect for the current web. BuildSiteMap holds the provider's lock while it
 * loads the configuration and reuses the per-user cached entries unless the configuration is
 * newer. When entries must be refreshed, ResolveNodes removes hidden entries, expands dynamic ones
 * and trims by permission. CreateNode then turns the surviving entries into SiteMapNodes under a
 * root whose form depends on the license. While that tree is built, temporaryRootNode holds its
 * root so that lookups made on the same thread get the tree under construction.
 */
using Quabeno.RalbeTec.Services;
using Quabeno.Tools.SharePoint.Services.Licensing;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.Security;

namespace Quabeno.RalbeTec.NavigationProviders
{
    [AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal)]
    [Guid("9025813E-2459-42C1-90A1-4FD7FEADD48B")]
    public class TopNavigationProvider : XmlSiteMapProvider
    {
        /// <summary>
        /// Set only for the duration of CreateNode inside the lock; it is cleared after a
        /// successful build and again in BuildSiteMap's catch.
        /// </summary>
        private SiteMapNode temporaryRootNode = null;

        /// <summary>
        /// Initializes a new instance of the <c>TopNavigationProvider</c> class.
        /// </summary>
        public TopNavigationProvider()
             : base()
        {
        }


        /// <summary>
        /// Gets the root node for the sitemap.
        /// </summary>
        public override SiteMapNode RootNode
        {
            get
            {
                // Monitor.IsEntered is true only for the thread that holds the lock on this
                // provider, so only the building thread sees the half-built tree. Other threads go
                // to BuildSiteMap, wait for the lock and build their own map.
                if (this.temporaryRootNode != null && Monitor.IsEntered(this))
                {
                    return this.temporaryRootNode;
                }
                else
                {
                    // The result is never stored, so each read pays for a full rebuild and can be
                    // null when there is no configuration or the build fails.
                    return this.BuildSiteMap();
                }
            }
        }

        /// <summary>
        /// Gets the login of the current user; an anonymous visitor's is empty.
        /// </summary>
        private static string CurrentUserLogin
        {
            // This login keys the per-user entry cache and the permission checks; all anonymous
            // visitors share the empty-string key.
            get { return SPContext.Current.Web.CurrentUser == null ? string.Empty : SPContext.Current.Web.CurrentUser.LoginName; }
        }

        /// <summary>
        /// Builds the sitemap to represent a navigation structure.
        /// </summary>
        /// <returns>Root node of the created sitemap. Null if sitemap could not be created.</returns>
        public override SiteMapNode BuildSiteMap()
        {
            try
            {
                lock (this)
                {
                    // a node being added looks the site map up again (Mono's StaticSiteMapProvider.AddNode): answer with the map being built
                    if (this.temporaryRootNode != null)
                    {
                        return this.temporaryRootNode;
                    }

                    // get Navigation and ScopeConfigData
                    NavigationConfig config = NavigationService.GetEffectiveConfig(SPContext.Current.Web);
                    // If the configuration, its source id or its Config is missing, the lock block
                    // ends without a return and the method falls through to return null.
                    if (config != null && config.FromGuid != Guid.Empty && config.Config != null)
                    {                        
                        // get editionstate
                        var licenseService = new Services.LicenseService();
                        // The license is used twice: its advanced-edition check decides whether
                        // dynamic entries are expanded, and IsValid picks the form of the root
                        // node.
                        ProductLicense license = licenseService.GetLicense();

                        // get cached data
                        ScopeConfigData navData = NavigationService.GetCachedNodes(HttpContext.Current.Cache, config.FromGuid, CurrentUserLogin);
                        
                        // Cache empty or navigationentries are expired
                        if (navData == null || navData.LastUpdate < config.Config.LastUpdate)
                        {
                            // Resolution always starts from config.Config.NavigationEntries, and
                            // ResolveNodes edits that collection in place. On a cache miss navData
                            // is config.Config itself; otherwise only the cached copy's timestamp
                            // and entries are replaced.
                            if (navData == null)
                            { navData = config.Config; }
                            else
                            { navData.LastUpdate = config.Config.LastUpdate; }

                            // set LastUpdate to UtcNow if it has not been set
                            if (navData.LastUpdate.Year < 2000)
                            {
                                // A timestamp before 2000, such as an unset DateTime.MinValue, is
                                // replaced with the current UTC time before the data is cached.
                                navData.LastUpdate = DateTime.UtcNow;
                            }

                            // set bool for catching AcessDeniedException
                            var catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
                            // The finally block puts back the flag value read above even when
                            // resolving throws, so the change never outlives this block.
                            try
                            {
                                // hide AccessDeniedExceptions
                                SPSecurity.CatchAccessDeniedException = false;
                                
                                // dynamic nodes are only resolved for a valid advanced edition
                                bool isValidAdvancedEdition = licenseService.IsValidAdvancedEdition(license);
                                // The search cache is built only in Search aggregation mode;
                                // otherwise it stays null and ResolveNodes uses AggregationService
                                // and per-URL permission checks instead.
                                SearchSiteCache searchSiteCache = null;
                                if (config.Config.AggregationMode == AggregationModes.Search)
                                {
                                    using (var monitor = new SPMonitoredScope("Quabeno ls:linkPoint - TopNavigationProvider.BuildSiteMap - SearchSiteCache.Init", TraceSeverity.Verbose))
                                    {
                                        // One search pass fetches every site matching any
                                        // configured URL, so later per-entry lookups are filtered
                                        // in memory.
                                        searchSiteCache = new SearchSiteCache(SPContext.Current.Web, config.Config.NavigationEntries);
                                    }
                                }

                                // get processed entries
                                using (var monitor = new SPMonitoredScope("Quabeno ls:linkPoint - TopNavigationProvider.BuildSiteMap - ResolveNodes", TraceSeverity.Verbose))
                                {
                                    navData.NavigationEntries = ResolveNodes(
                                        config.Config,
                                        config.Config.NavigationEntries,
                                        isValidAdvancedEdition,
                                        searchSiteCache
                                    );
                                }
                            }
                            finally 
                            {
                                // reset AccessDeniedException bool
                                SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
                            }

                            // cache them
                            if (navData.NavigationEntries != null)
                            {
                                // Entries are cached under the configuration's source id and the
                                // user's login, because trimming makes the result user-specific.
                                NavigationService.CacheNodes(HttpContext.Current.Cache, config.FromGuid, CurrentUserLogin, navData);
                            }
                        }

                        // clear provider (if a previous one was build before)
                        this.Clear();

                        // build nodes and return root
                        SiteMapNode rootNode = null;

                        // With an invalid license the root gets no URL and a localized title and
                        // description, but the children are still built beneath it.
                        if (license.IsValid)
                        {
                            // Child keys extend the root key with their index, so the first child
                            // of the root is "lanscotopnav:0:0".
                            rootNode = new SiteMapNode(this, "lanscotopnav:0", "lanscotopnavroot");
                        }
                        else
                        {
                            rootNode = new SiteMapNode(
                                this,
                                "lanscotopnav:0",
                                string.Empty,
                                LocalizationService.Instance.GetLocalizedString("Common_License_InvalidTitle"),
                                LocalizationService.Instance.GetLocalizedString("Common_License_InvalidDescription"));
                        }
                        // Must be set before CreateNode, because adding nodes can read RootNode
                        // again on this thread, and that read must get this root rather than start
                        // a second build.
                        temporaryRootNode = rootNode;
                        this.CreateNode(rootNode, navData.NavigationEntries);

                        temporaryRootNode = null;
                        return rootNode;
                    }
                }
            }
            catch (Exception ex)
            {
                // a map that failed half-way must not stay the root node of every later request
                this.temporaryRootNode = null;

                // log and swallow exception
                LoggingService.Instance.LogUnexpected(
                    string.Format("Unexpected exception while building site map: {0}", ex.ToString()));
            }
            return null;
        }

        /// <summary>
        /// Every node is shown to every user; access trimming has already happened in ResolveNodes
        /// before the nodes exist.
        /// </summary>
        public override bool IsAccessibleToUser(HttpContext context, SiteMapNode node)
        {
            return true;
        }

        /// <summary>
        /// Goes through RootNode, so the same rule applies: the in-progress root while building on
        /// this thread, otherwise a fresh build.
        /// </summary>
        protected override SiteMapNode GetRootNodeCore()
        {
            return this.RootNode;
        }

        /// <summary>
        /// Modifies the given collection in place and returns that same instance; a null or empty
        /// collection comes back unchanged.
        /// </summary>
        private NavigationEntryCollection ResolveNodes(ScopeConfigData config, NavigationEntryCollection entries, bool resolveDynamic, SearchSiteCache searchSiteCache)
        {
            if (entries != null && entries.Count > 0)
            {
                // Get SPWeb from the context
                SPWeb contextWeb = SPContext.Current.Web;
                string userLogin = CurrentUserLogin;

                // we iterate in reverse array order as we want to remove/add nodes while processing an entry
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        // Recursion below resolves each entry's children with the same config,
                        // edition flag and search cache.
                        NavigationEntry entry = entries[i];

                        // Trim node if shall be hidden
                        if (entry.Hidden)
                        {
                            entries.RemoveAt(i);
                            continue;
                        }

                        // handle nodes basted upon webs or subwebs
                        if (entry.Type == NavigationEntryType.DynamicSubNodeWeb || entry.Type == NavigationEntryType.DynamicSubNodeSite)
                        {
                            // remove original dynamic subnode
                            entries.RemoveAt(i);

                            // Without a valid advanced edition the dynamic entry has just been
                            // removed and nothing replaces it.
                            if (resolveDynamic)
                            {
                                NavigationEntry[] dynChildren = null;
                                if (config.AggregationMode == AggregationModes.Search && searchSiteCache != null)
                                {
                                    // In Search mode children are cached sites under the entry URL
                                    // by prefix, filtered to sites or subwebs by the entry type.
                                    // No per-URL permission check runs in this branch.
                                    dynChildren = searchSiteCache.GetSites(entry.Url, SPContext.Current.Web, false, entry.Type)
                                        .Select(s => new NavigationEntry()
                                        {
                                            Title = s.Title,
                                            Description = s.Description,
                                            Url = s.Url,
                                            Hidden = false,
                                            SecurityTrimmed = true,
                                            Type = NavigationEntryType.StaticSubNode
                                        }).ToArray();
                                }
                                else 
                                {
                                    // create dynamic nodes
                                    dynChildren = AggregationService.ResolveDynamicNode(entry, SPContext.Current.Web);

                                    // Trim subnodes based on URL if enforced
                                    if (entry.SecurityTrimmed)
                                    {
                                        // Each generated child costs one permission check against
                                        // its own URL, using the configuration's resolution
                                        // behaviour.
                                        dynChildren = dynChildren.Where(n => PermissionService.UserCanAccessUrl(contextWeb, n.Url, userLogin, config.ResolutionBehavior)).ToArray();
                                    }
                                }


                                // order dynamic results by title
                                dynChildren = dynChildren.OrderBy(n => n.Title).ToArray();

                                // apply common attributes from static node
                                foreach (NavigationEntry dynChild in dynChildren)
                                {
                                    // Generated children take the new-tab setting of the dynamic
                                    // entry they replace.
                                    dynChild.NewTab = entry.NewTab;
                                    dynChild.TrimWhenNoChilds = false; // dynamic nodes could be created but they are never trimmed
                                }

                                // insert dynamic nodes
                                entries.InsertRange(i, dynChildren);
                            }
                        }
                        else
                        {
                            bool trimNode = false;

                            // Trim node if URL must be checked and users has no access
                            if (entry.SecurityTrimmed)
                            {
                                if (config.AggregationMode == AggregationModes.Search && searchSiteCache != null)
                                {
                                    // In Search mode a static entry survives only if a cached site
                                    // has exactly its URL; for a static type no site/subweb filter
                                    // is applied.
                                    trimNode = !searchSiteCache.GetSites(entry.Url, contextWeb, true, entry.Type).Any();
                                }
                                else if (!PermissionService.UserCanAccessUrl(contextWeb, entry.Url, userLogin, config.ResolutionBehavior))
                                {
                                    trimNode = true;
                                }
                            }

                            if (trimNode)
                            {
                                entries.RemoveAt(i);
                                continue;
                            }

                            // recursivly process children
                            entry.Children = ResolveNodes(config, entry.Children, resolveDynamic, searchSiteCache);

                            // check if element should be trimmed if there are no childs left
                            if (entry.TrimWhenNoChilds)
                            {
                                // Checked after the children were resolved, so a parent whose
                                // children were all trimmed or removed disappears too.
                                if ((entry.Children == null || entry.Children.Count == 0))
                                {
                                    entries.RemoveAt(i);
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing entry does not stop the loop; the entry keeps whatever
                        // changes were made before the error, and the loop goes on to the next
                        // lower index.
                        LoggingService.Instance.LogMedium("Error resolving navigation entry: " + ex.ToString());
                    }
                }
            }

            return entries;
        }


        /// <summary>
        /// Recursive and depth-first: every node is registered before its own children, which
        /// AddNode needs because it attaches a child to an already registered parent.
        /// </summary>
        private void CreateNode(SiteMapNode parentNode, NavigationEntryCollection navEntries)
        {
            if (parentNode != null && navEntries != null)
            {
                string userLogin = CurrentUserLogin;

                // The collection index becomes part of the key, so a skipped hidden entry leaves a
                // gap: the entry at index 2 of parent "lanscotopnav:0" gets "lanscotopnav:0:2".
                for (int i = 0; i < navEntries.Count; i++)
                {
                    NavigationEntry navEntry = navEntries[i];

                    if (!navEntry.Hidden)
                    {
                        string title = navEntry.Title;
                        string description = navEntry.Description;
                        string url = navEntry.Url;

                        #region  multilanguage

                        if (navEntry.Localizations != null)
                        {
                            // Localized values are looked up by the UI culture's LCID. A blank
                            // localized title, description or URL falls back to the entry's own
                            // value, each one independently.
                            int lcid = Thread.CurrentThread.CurrentUICulture.LCID;

                            string localTitle = navEntry.Localizations.GetTitle(lcid);
                            title = string.IsNullOrWhiteSpace(localTitle) ? title : localTitle;

                            string localDescription = navEntry.Localizations.GetDescription(lcid);
                            description = string.IsNullOrWhiteSpace(localDescription) ? description : localDescription;

                            string localUrl = navEntry.Localizations.GetUrl(lcid);
                            url = string.IsNullOrWhiteSpace(localUrl) ? url : localUrl;
                        }

                        #endregion

                        // The marker is appended after localization, so it stays on localized URLs
                        // as well.
                        url = url + (navEntry.NewTab ? "#lansconewtab" : string.Empty);

                        SiteMapNode newNode = new SiteMapNode(
                            this,
                            parentNode.Key + ":" + i.ToString(),
                            url,
                            title,
                            description);

                        // StaticSiteMapProvider.AddNode throws on a duplicate key or URL, and such
                        // an exception ends the whole build in BuildSiteMap's catch, which returns
                        // null.
                        this.AddNode(newNode, parentNode);
                        this.CreateNode(newNode, navEntry.Children);
                    }
                }

                // the node keeps its children: the provider's tables are cleared and rebuilt on the next user's request
                parentNode.ChildNodes = this.GetChildNodes(parentNode);
            }
        }
    }
}
