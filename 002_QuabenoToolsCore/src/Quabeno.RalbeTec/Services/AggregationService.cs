/*
 * Expands a dynamic navigation entry into a flat array of static entries built from live
 * SharePoint objects. ResolveDynamicNode makes a relative entry URL absolute through
 * NavigationService.GetCleanedAbsoluteUrl and then branches on the entry type. One branch lists
 * the direct child webs of the web at that URL. The other lists the site collections of the web
 * application whose root web URL begins with that URL. Both branches open objects under the system
 * account token, turn each hit into an entry through CreateWebEntry, and log and skip any child
 * that throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.RalbeTec.Services
{
    public static class AggregationService
    {
        /// <summary>
        /// Any entry type other than the two dynamic sub-node types yields an empty array.
        /// </summary>
        public static NavigationEntry[] ResolveDynamicNode(NavigationEntry dynamicEntry, SPWeb contextWeb)
        {
            using (SPMonitoredScope scope = new SPMonitoredScope("Quabeno ls:linkPoint - AggregationService.ResolveDynamicNode - " + dynamicEntry.Url, TraceSeverity.Verbose))
            {
                string url = dynamicEntry.Url;

                if (SPUrlUtility.IsUrlRelative(url))
                {
                    url = NavigationService.GetCleanedAbsoluteUrl(contextWeb, url);
                }

                if (dynamicEntry.Type == NavigationEntryType.DynamicSubNodeWeb)
                {
                    return ResolveDynamicNodeWeb(url);
                }
                else if (dynamicEntry.Type == NavigationEntryType.DynamicSubNodeSite)
                {
                    return ResolveDynamicNodeSite(url);
                }

                return new NavigationEntry[0];
            }
        }

        /// <summary>
        /// Opens the site collection containing the URL and then the web at the URL, and lists only
        /// that web's immediate child webs. A URL with no existing web returns an empty array after
        /// a high-severity log entry.
        /// </summary>
        private static NavigationEntry[] ResolveDynamicNodeWeb(string absoluteUrl)
        {
            List<NavigationEntry> results = new List<NavigationEntry>();

            using (SPSite subSite = new SPSite(absoluteUrl, SPUserToken.SystemAccount))
            {
                string subUrl = absoluteUrl.Remove(0, subSite.Url.Length).TrimStart('/');

                using (SPWeb subWeb = subSite.OpenWeb(subUrl))
                {
                    if (subWeb.Exists)
                    {
                        SPWebCollection subWebs = subWeb.Webs;
                        for (int w = 0; w < subWebs.Count; w++)
                        {
                            try
                            {
                                // Each child web is disposed as soon as its entry is built, and a
                                // child that throws is logged and skipped so the remaining
                                // children are still listed.
                                using (SPWeb web = subWebs[w])
                                {
                                    NavigationEntry entry = CreateWebEntry(web);
                                    results.Add(entry);
                                }
                            }
                            catch (Exception exception)
                            {
                                LoggingService.Instance.LogMonitorable("Web could not be accessed: " + exception.ToString());
                            }
                        }
                    }
                    else
                    {
                        LoggingService.Instance.LogHigh("Invalid URL for dynamic web node specified: Cannot find web at URL \"" + absoluteUrl + "\"");
                    }
                }
            }

            return results.ToArray();
        }

        private static NavigationEntry[] ResolveDynamicNodeSite(string absoluteUrl)
        {
            List<NavigationEntry> results = new List<NavigationEntry>();

            var absoluteUri = new Uri(absoluteUrl);

            // make sure site exists which url points to (even if it is a subsite url)
            if (!string.IsNullOrEmpty(absoluteUri.AbsolutePath) && absoluteUri.AbsolutePath.Length > 1)
            {
                absoluteUri = new Uri(absoluteUri.Scheme + Uri.SchemeDelimiter + absoluteUri.Host + ":" + absoluteUri.Port.ToString());
            }

            if (SPSite.Exists(absoluteUri))
            {
                using (SPSite site = new SPSite(absoluteUri.AbsoluteUri, SPUserToken.SystemAccount))
                {
                    SPSiteCollection sites = site.WebApplication.Sites;
                    for (int s = 0; s < sites.Count; s++)
                    {
                        try
                        {
                            using (SPSite subSite = sites[s])
                            {
                                if (subSite.RootWeb != null && subSite.RootWeb.Url.StartsWith(absoluteUrl, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The matching site collection is reopened by its ID under the
                                    // system account and disposed right after its root web has
                                    // been read into an entry.
                                    using (SPSite freshSite = new SPSite(subSite.ID, SPUserToken.SystemAccount))
                                    {
                                        NavigationEntry entry = CreateWebEntry(freshSite.RootWeb);
                                        results.Add(entry);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            LoggingService.Instance.LogMonitorable("Site could not be accessed: " + exception.ToString());
                        }
                    }
                }
            }
            else
            {
                LoggingService.Instance.LogHigh("Invalid URL for dynamic site node specified: Cannot find site collection at URL \"" + absoluteUrl + "\"");
            }

            return results.ToArray();
        }

        /// <summary>
        /// Resolved children become visible static sub-nodes flagged for security trimming,
        /// carrying the web's title, description and URL.
        /// </summary>
        private static NavigationEntry CreateWebEntry(SPWeb web)
        {
            return new NavigationEntry()
            {
                Title = web.Title,
                Description = web.Description,
                Url = web.Url,
                Hidden = false,
                SecurityTrimmed = true,
                Type = NavigationEntryType.StaticSubNode
            };
        }
    }
}
