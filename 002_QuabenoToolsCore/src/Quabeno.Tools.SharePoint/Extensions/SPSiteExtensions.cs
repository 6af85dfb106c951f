using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.SharePoint.Extensions
{
    // Extensions for Microsoft.SharePoint.SPSite objects
    internal static class SPSiteExtensions
    {
        // Returns the versioned url for the layouts directory of the specified site.
        // site - The live SPSite.
        // absolute - Value indicating whether the url should be absolute.
        public static string GetVersionedLayoutsUrl(this SPSite site, bool absolute)
        {
            // Trimming the layouts folder leaves exactly one slash between the site url and the
            // folder.
            return (absolute ? site.Url : site.ServerRelativeUrl).EnsureEndsWith("/") + SPUtility.GetLayoutsFolder(site).Trim('/');
        }

        // Returns the absolute url the specified site.
        // site - The live SPSite.
        public static string GetAbsoluteUrl(this SPSite site)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            return site.Url.TrimEnd('/');
        }

        // Returns the web relative server url to this site.
        // site - The live SPSite.
        // Returns the web relative server url to this site.
        public static string GetServerRelativeUrl(this SPSite site)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            // also ensures valid url by not having a / at the beginning and one at the end
            return site.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        // Gets the managed path to the specified site.
        // site - The live SPSite.
        public static string GetManagedPath(this SPSite site)
        {
            if (site == null)
                throw new ArgumentNullException("site");

            // This guards Remove against LastIndexOf returning -1. For example, "/sites/team"
            // gives "sites", and a root "/" gives an empty string.
            if (site.ServerRelativeUrl.Contains("/"))
                return site.ServerRelativeUrl.Remove(site.ServerRelativeUrl.LastIndexOf('/')).Trim('/').ToLower();

            return String.Empty;
        }

        // Gets all webs of the specified site that have the given title.
        // site - The live SPSite.
        // webTitle - The title of the webs to return.
        public static IEnumerable<SPWeb> GetWebsByTitle(this SPSite site, string webTitle)
        {
            // Because this is an iterator, these checks run only when enumeration begins, not when
            // the method is called.
            if (site == null)
                throw new ArgumentNullException("site");
            if (webTitle == null)
                throw new ArgumentNullException("webTitle");
            foreach (SPWeb web in site.AllWebs)
            {
                // AllWebs returns webs that must be disposed. Non-matching webs are disposed here,
                // while matching ones are yielded still open, so the caller must dispose them. The
                // title comparison is exact and case-sensitive.
                if (web.Title == webTitle)
                    yield return web;
                else
                    web.Dispose();
            }
        }
    }
}
