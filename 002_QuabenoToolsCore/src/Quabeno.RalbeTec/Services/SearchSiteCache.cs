using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quabeno.RalbeTec.Services
{
    public class SearchSiteCache
    {
        #region Fields

        private SiteCacheEntry[] sites;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <c>SearchSiteCache</c> class.
        /// </summary>
        /// <param name="contextWeb"><c>SPWeb</c> from the current context.</param>
        /// <param name="rootEntries">Root navigation entries containing all defined entries of a navigation.</param>
        public SearchSiteCache(SPWeb contextWeb, NavigationEntryCollection rootEntries)
        {
            string[] nodeUrls = ResolveNodeUrls(contextWeb, rootEntries);
            InitializeCache(contextWeb, nodeUrls);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an array of cached sites with matching URL..
        /// </summary>
        /// <param name="url">Cached site should match this URL.</param>
        /// <param name="contextWeb"><c>SPWeb</c> from the current context.</param>
        /// <param name="exactMatch">Exact the URL should match.</param>
        /// <param name="type">Type the cached site should match.</param>
        /// <returns>Array of cached sites that match the given url.</returns>
        public SiteCacheEntry[] GetSites(string url, SPWeb contextWeb, bool exactMatch, NavigationEntryType type)
        {
            IEnumerable<SiteCacheEntry> matches = null;
            if (String.IsNullOrWhiteSpace(url))
            {
                matches = (exactMatch ? Enumerable.Empty<SiteCacheEntry>() : sites);
            }
            else if (url == "/")
            {
                url = NavigationService.GetCleanedAbsoluteUrl(contextWeb, url);
                string urlWithSlash = url + "/";
                matches = sites.Where(s => exactMatch ? s.Url.Equals(url, StringComparison.OrdinalIgnoreCase) : (s.Url.Equals(url, StringComparison.OrdinalIgnoreCase) || s.Url.StartsWith(urlWithSlash, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                // convert relative to absolute url if the is a relative url
                if (SPUrlUtility.IsUrlRelative(url))
                {
                    url = NavigationService.GetCleanedAbsoluteUrl(contextWeb, url);
                }

                matches = sites.Where(s => exactMatch ? s.Url.Equals(url, StringComparison.OrdinalIgnoreCase) : s.Url.StartsWith(url, StringComparison.OrdinalIgnoreCase));
            }

            // check type
            if (type == NavigationEntryType.DynamicSubNodeSite)
            {
                matches = matches.Where(s => !s.IsSubWeb);
            }
            else if (type == NavigationEntryType.DynamicSubNodeWeb)
            {
                matches = matches.Where(s => s.IsSubWeb);
            }

            // return array of matching sites
            return matches.ToArray();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets a list of all configured URLs for the given navigation entries.
        /// </summary>
        /// <param name="contextWeb">SPWeb from the current context.</param>
        /// <param name="entries">Navigation entries to get URLs from.</param>
        /// <returns>Array of configured URLs translated to absolute URLs.</returns>
        private string[] ResolveNodeUrls(SPWeb contextWeb, NavigationEntryCollection entries)
        {
            List<string> urls = new List<string>();
            foreach (NavigationEntry navEntry in entries)
            {
                // add ulr of node to result list
                if (!String.IsNullOrWhiteSpace(navEntry.Url))
                {
                    // convert validated relative url to absolute url
                    string absoluteUrl = navEntry.Url;
                    if (SPUrlUtility.IsUrlRelative(absoluteUrl))
                    {
                        absoluteUrl = NavigationService.GetCleanedAbsoluteUrl(contextWeb, absoluteUrl);
                    }

                    // create URL depending on type
                    if (navEntry.Type == NavigationEntryType.DynamicSubNodeWeb || navEntry.Type == NavigationEntryType.DynamicSubNodeSite)
                    {
                        urls.Add(absoluteUrl + "*");
                    }
                    else
                    {
                        urls.Add(absoluteUrl);
                    }
                }
                
                // process children
                if (navEntry.Children != null && navEntry.Children.Count > 0)
                {
                    urls.AddRange(ResolveNodeUrls(contextWeb, navEntry.Children));
                }
            }

            // return array with distinct URLs
            return urls.Distinct().ToArray();
        }


        /// <summary>
        /// Initialize the cache by querying siteds, webs and subwebs matching any of the configured navigation URLs.
        /// </summary>
        /// <param name="contextWeb"><c>SPWeb</c> from the current context.</param>
        /// <param name="nodeUrls">URLs the cached sites should match.</param>
        private void InitializeCache(SPWeb contextWeb, string[] nodeUrls)
        {
            // no configured sites => return
            if (nodeUrls == null || nodeUrls.Length == 0)
            {
                this.sites = new SiteCacheEntry[0];
                return;
            }


            // build search query queries with OR-concatenation, starting a new query once 3500 chars are reached
            List<string> queryUrls = new List<string>();
            for (int i = 0; i < nodeUrls.Length; i++)
            {
                string complexRule = "Path:\"" + nodeUrls[i] + "\"";

                if (queryUrls.Count == 0 || queryUrls[queryUrls.Count - 1].Length >= 3500)
                {
                    queryUrls.Add(complexRule);
                }
                else
                {
                    queryUrls[queryUrls.Count - 1] = queryUrls[queryUrls.Count - 1] + " OR " + complexRule;
                }
            }


            List<DataRow> results = new List<DataRow>();
            foreach (string queryUrl in queryUrls)
            {
                // start keyword query with minimal needed parameters
                using (KeywordQuery query = new KeywordQuery(contextWeb)) 
                {
                    query.StartRow = 0;
                    query.RowLimit = 500;
                    query.EnableStemming = false;
                    query.EnableQueryRules = false;
                    query.EnableNicknames = false;
                    query.ProcessBestBets = false;
                    query.ProcessPersonalFavorites = false;
                    query.TrimDuplicates = false;
                    query.EnableFQL = false;
                    query.EnablePhonetic = false;
                    query.BypassResultTypes = true;
                    query.GenerateBlockRankLog = false;

                    query.QueryText = "(ContentClass:STS_Site OR ContentClass:STS_Web) AND (" + queryUrl + ")";

                    query.SelectProperties.AddRange(new string[] { "Path", "SiteName", "Title", "Description" });

                    // find results with paging
                    SearchExecutor executer = new SearchExecutor();
                    ResultTable table = null;
                    do
                    {
                        table = executer.ExecuteQuery(query).Filter("TableType", KnownTableTypes.RelevantResults).First();
                        results.AddRange(table.Table.Rows.Cast<DataRow>());
                        query.StartRow += query.RowLimit;
                    }
                    while (table != null && table.RowCount == query.RowLimit);
                }
            }

            // create cached sites objects
            this.sites = results.Select(row =>
            {
                string path = Convert.ToString(row["Path"]);
                string siteUrl = Convert.ToString(row["SiteName"]);
                string title = Convert.ToString(row["Title"]);
                string description = Convert.ToString(row["Description"]);
                return new SiteCacheEntry(path, title, description, path.Length > siteUrl.Length);
            }).ToArray();
        }

        #endregion
    }
}
