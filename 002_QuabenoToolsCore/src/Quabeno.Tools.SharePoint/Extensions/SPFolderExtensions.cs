/*
 * Gives a SharePoint folder's URL in several forms and finds a user's alerts on it. Folder alerts
 * are library-level alerts: the library root folder matches alerts with no filter, while a
 * subfolder matches alerts whose Filter equals the CAML query that GetAlertFilter builds for it,
 * so both methods depend on building and reading the same string.
 */
using System;
using System.Linq;

using Quabeno.Tools.Core.Extensions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Extensions
{
    internal static class SPFolderExtensions
    {
        public static string GetAbsoluteUrl(this SPFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            return SPUtility.GetFullUrl(folder.ParentWeb.Site, folder.ServerRelativeUrl).TrimEnd('/');
        }

        public static string GetServerRelativeUrl(this SPFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            return folder.ServerRelativeUrl.EnsureStartsWith("/");
        }

        public static string GetSiteRelativeUrl(this SPFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            return GetServerRelativeUrl(folder).Remove(0, folder.ParentWeb.Site.ServerRelativeUrl.Length).EnsureStartsWith("/");
        }

        public static string GetWebRelativeUrl(this SPFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            return folder.Url.EnsureStartsWith("/");
        }

        public static string GetListRelativeUrl(this SPFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));

            // A folder outside a document library has no list-relative URL and gets null.
            if (folder.DocumentLibrary == null) return null;

            return folder.ServerRelativeUrl.Remove(0, folder.DocumentLibrary.RootFolder.ServerRelativeUrl.Length).EnsureStartsWith("/");
        }

        public static bool IsRootFolder(this SPFolder folder)
        {
            // Root status is decided by comparing unique ids with the library's root folder; a
            // folder outside a library never counts as root.
            return folder.DocumentLibrary != null && folder.UniqueId == folder.DocumentLibrary.RootFolder.UniqueId;
        }

        public static SPAlert[] GetAlerts(this SPFolder folder, SPUser user)
        {
            if (folder.DocumentLibrary == null) return new SPAlert[0];

            var isRoot = IsRootFolder(folder);

            // collect only this document library alerts
            var docLibId = folder.DocumentLibrary.ID;
            
            // Only list-type alerts on this library are collected; item alerts are left out.
            var libraryAlerts = user.Alerts.Cast<SPAlert>()
                .Where(n => n.AlertType == SPAlertType.List && n.ListID == docLibId)
                .ToArray();

            SPAlert[] result = null;


            if (isRoot)
            {
                result = libraryAlerts.Where(n => string.IsNullOrEmpty(n.Filter)).ToArray();
            }
            else
            {
                var filter = GetAlertFilter(folder);

                // The match is an exact string comparison, so an alert whose filter differs in any
                // character, case or spacing is not found.
                result = libraryAlerts.Where(n => n.Filter == filter).ToArray();
            }

            return result;
        }

        public static string GetAlertFilter(this SPFolder folder)
        {
            // Folders outside a library, and the root folder, get an empty string.
            if (folder.DocumentLibrary == null) return string.Empty;

            var isRoot = IsRootFolder(folder);

            if (isRoot) return string.Empty;
            
            // The query matches the folder itself or anything under it, using the lower-cased path
            // without its leading slash. "/sites/a/Docs/Sub" gives "sites/a/docs/sub" for Eq and
            // "sites/a/docs/sub/" for BeginsWith; the trailing slash keeps a sibling such as
            // "sub2" out.
            return $"<Query><Or><Eq><FieldRef Name=\"ItemFullUrl\"/><Value type=\"string\">{folder.ServerRelativeUrl.TrimStart('/').ToLowerInvariant()}</Value></Eq>" +
                $"<BeginsWith><FieldRef Name=\"ItemFullUrl\"/><Value type=\"string\">{folder.ServerRelativeUrl.TrimStart('/').ToLowerInvariant()}/</Value></BeginsWith></Or></Query>";
        }
    }
}
