namespace Quabeno.Tools.SharePoint.Extensions
{
    using Quabeno.Tools.Core.Extensions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// Adds additional helper methods for the <see cref="SPSite"/> class.
    /// </summary>
    internal static class SPSiteExtensions
    {
        /// <summary>
        /// Gets the URL to the versioned layouts folder.
        /// </summary>
        /// <param name="site">This instance.</param>
        /// <param name="absolute">True to return an absolute URL; otherwise false to return a site-relative URL.</param>
        /// <returns>The URL to the versioned layouts folder.</returns>
        public static string GetVersionedLayoutsUrl(this SPSite site, bool absolute)
        {
            // The layouts folder is trimmed of slashes and the site URL forced to end in one, so
            // exactly one slash joins them.
            return (absolute ? site.Url : site.ServerRelativeUrl).EnsureEndsWith("/") + SPUtility.GetLayoutsFolder(site).Trim('/');
        }

        /// <summary>
        /// Gets the trim-ended URL for the specified <see cref="SPSite"/> instance.
        /// </summary>
        /// <param name="site">This instance.</param>
        /// <returns>The trim-ended URL for the specified <see cref="SPSite"/> instance.</returns>
        public static string GetAbsoluteUrl(this SPSite site)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            return site.Url.TrimEnd('/');
        }

        /// <summary>
        /// Gets the trim-ended URL for the specified <see cref="SPSite"/> instance.
        /// </summary>
        /// <param name="site">This instance.</param>
        /// <returns>The trim-ended URL for the specified <see cref="SPSite"/> instance.</returns>
        public static string GetServerRelativeUrl(this SPSite site)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            // "/sites/a/" gives "/sites/a"; a root "/" trims to empty and gets its slash back.
            return site.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        /// <summary>
        /// Gets the managed path portion of the specified <see cref="SPSite"/> instance.
        /// </summary>
        /// <param name="site">This instance.</param>
        /// <returns>The managed path of the specified <see cref="SPSite"/> instance.</returns>
        public static string GetManagedPath(this SPSite site)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            // Keeps the text before the last slash, lowercased: "/sites/team" gives "sites", root
            // "/" gives empty. The Contains check keeps Remove from getting -1.
            return (site.ServerRelativeUrl.Contains("/")) ? site.ServerRelativeUrl.Remove(site.ServerRelativeUrl.LastIndexOf('/')).Trim('/').ToLower() : string.Empty;
        }

        /// <summary>
        /// Gets a collection of webs with the specified title.
        /// </summary>
        /// <param name="site">This instance.</param>
        /// <param name="webTitle">The title of the webs to get.</param>
        /// <returns>A collection of webs with the specified title.</returns>
        public static IEnumerable<SPWeb> GetWebsByTitle(this SPSite site, string webTitle)
        {
            // Being an iterator, these null checks run only when enumeration starts, not at the
            // call.
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            if (webTitle == null)
            {
                throw new ArgumentNullException("webTitle");
            }

            foreach (SPWeb web in site.AllWebs)
            {
                // Title match is ordinal and case-sensitive.
                if (web.Title == webTitle)
                {
                    // Returned webs are the caller's to dispose; non-matching ones are disposed
                    // here as the loop passes them.
                    yield return web;
                }
                else
                {
                    web.Dispose();
                }
            }
        }
    }
}
