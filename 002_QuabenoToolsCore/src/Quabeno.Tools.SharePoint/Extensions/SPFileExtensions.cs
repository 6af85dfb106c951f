/*
 * Builds a SharePoint file's URL in several forms (absolute, server-, site-, web- and
 * list-relative) and lists a user's item alerts on it. Each URL method throws
 * ArgumentNullException for a null file.
 */
using System;
using System.Linq;

using Quabeno.Tools.Core.Extensions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPFileExtensions
    {
        public static string GetAbsoluteUrl(this SPFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            // The full URL is built from the file's site and server-relative URL, with any
            // trailing slash removed.
            return SPUtility.GetFullUrl(file.Web.Site, file.ServerRelativeUrl).TrimEnd('/');
        }
        
        public static string GetServerRelativeUrl(this SPFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            return file.ServerRelativeUrl.EnsureStartsWith("/");
        }
        
        public static string GetSiteRelativeUrl(this SPFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            // The site's server-relative URL length is cut off the front: for site "/sites/a" and
            // file "/sites/a/Docs/x.docx", 8 characters go and "/Docs/x.docx" remains.
            return GetServerRelativeUrl(file).Remove(0, file.Web.Site.ServerRelativeUrl.Length).EnsureStartsWith("/");
        }
        
        public static string GetWebRelativeUrl(this SPFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            return file.Url.EnsureStartsWith("/");
        }

        public static string GetListRelativeUrl(this SPFile file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            return file.ServerRelativeUrl.Remove(0, file.Item.ParentList.RootFolder.ServerRelativeUrl.Length).EnsureStartsWith("/");
        }

        public static SPAlert[] GetAlerts(this SPFile file, SPUser user)
        {
            // A file outside a document library gets an empty array; otherwise only item-type
            // alerts on this library and item are kept.
            if (file.DocumentLibrary == null) return new SPAlert[0];
            
            var docLibId = file.DocumentLibrary.ID;
            var itemId = file.Item.ID;

            return user.Alerts.Cast<SPAlert>()
                .Where(n => n.AlertType == SPAlertType.Item && n.ListID == docLibId && n.ItemID == itemId)
                .ToArray();
        }

    }
}
