using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.SharePoint.Extensions
{
    /// <summary>
    /// URL helpers. Each one trims a trailing slash, and the relative ones also start with a single
    /// "/".
    /// </summary>
    internal static class SPFolderExtensions
    {
        #region Url extension methods

        /// <summary>
        /// Gets the absolute URL of this folder.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>The absolute URL of this folder.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"></paramref> is null.</exception>
		public static string GetAbsoluteUrl(this SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // The trim drops the trailing slash that a root folder's URL would otherwise carry.
            return SPUtility.GetFullUrl(folder.ParentWeb.Site, folder.ServerRelativeUrl).TrimEnd('/');
        }

		/// <summary>
		/// Gets the server-relative URL of this folder.
		/// </summary>
		/// <param name="folder">This instance. Cannot be null.</param>
		/// <returns>The server-relative URL of this folder.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"></paramref> is null.</exception>
        public static string GetServerRelativeUrl(this SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            return folder.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        /// <summary>
        /// Gets the site-relative URL of this folder.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>The site-relative URL of this folder.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"></paramref> is null.</exception>
        public static string GetSiteRelativeUrl(this SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // This removes the site collection's URL prefix by its length, so the folder URL must
            // start with it. For example, site "/sites/a" and folder "/sites/a/Docs/X" give
            // "/Docs/X". For a root site "/", only the leading slash is removed and then put back.
            return folder.ServerRelativeUrl
                .Remove(0, folder.ParentWeb.Site.ServerRelativeUrl.Length)
                .TrimEnd('/')
                .EnsureStartsWith("/");
        }

        /// <summary>
        /// Gets the web-relative URL of this folder.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>The web-relative URL of this folder.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"></paramref> is null.</exception>
        public static string GetWebRelativeUrl(this SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            return folder.Url.TrimEnd('/').EnsureStartsWith("/");
        }

        /// <summary>
        /// Gets the list-relative URL of this folder. Returns null if instance folder is not a document library.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>The list-relative URL of this folder, or null if instance folder is not a document library.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="folder"></paramref> is null.</exception>
		public static string GetListRelativeUrl(this SPFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Folders outside a document library give null here rather than throwing.
            if (folder.DocumentLibrary == null)
            {
                return null;
            }

            // For example, library root "/sites/a/Docs" and folder "/sites/a/Docs/X/Y" give
            // "/X/Y". The library root itself gives "/".
            return folder.ServerRelativeUrl
                .Remove(0, folder.DocumentLibrary.RootFolder.ServerRelativeUrl.Length)
                .TrimEnd('/')
                .EnsureStartsWith("/");
        }

        #endregion

        /// <summary>
        /// Indicates whether this folder is the root folder of its list.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>True if this folder is the root folder of its list, otherwise false.</returns>
		public static bool IsRootFolder(this SPFolder folder)
        {
            // Folders are compared by UniqueId, not by URL.
            return folder.DocumentLibrary != null && folder.UniqueId == folder.DocumentLibrary.RootFolder.UniqueId;
        }

        /// <summary>
        /// Gets all alerts for this folder of the specified user.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <param name="user">The user. Cannot be null.</param>
        /// <returns>The user's alerts for this folder.</returns>
        /// <seealso cref="GetAlertFilter"/>
        public static SPAlert[] GetAlerts(this SPFolder folder, SPUser user)
        {
            // Folders outside a document library have no matching alerts, so this returns an empty
            // array rather than null.
            if (folder.DocumentLibrary == null)
            {
                return new SPAlert[0];
            }

            bool isRootFolder = folder.IsRootFolder();
            var docLibId = folder.DocumentLibrary.ID;
            // Only list-type alerts on this library are kept, so item alerts are never returned.
            var alerts = user.Alerts.Cast<SPAlert>()
                .Where(n => n.AlertType == SPAlertType.List && n.ListID == docLibId)
                .ToArray();

            SPAlert[] result = null;
            // Root-folder alerts have no filter. Subfolder alerts must match GetAlertFilter's
            // string exactly, so a filter with any other wording or casing is not found.
            if (isRootFolder)
            {
                result = alerts.Where(n => string.IsNullOrEmpty(n.Filter)).ToArray();
            }
            else
            {
                var filter = GetAlertFilter(folder);
                result = alerts.Where(n => n.Filter == filter).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Gets the alert filter for this folder.
        /// </summary>
        /// <param name="folder">This instance. Cannot be null.</param>
        /// <returns>The alert filter for this folder.</returns>
        /// <remarks>The returned filter can be assigned to the <c>SPAlert.Filter</c> property.</remarks>
        public static string GetAlertFilter(this SPFolder folder)
        {
            if (folder.DocumentLibrary == null)
            {
                return string.Empty;
            }

            if (folder.IsRootFolder())
            {
                return string.Empty;
            }

          // ItemFullUrl is compared without the leading slash and in lower case. For example,
          // "/Sites/A/Docs/X" becomes "sites/a/docs/x".
          var relativeUrl = folder.ServerRelativeUrl
                                  .TrimStart('/')
                                  .ToLowerInvariant();

            // The Eq matches the folder itself. The BeginsWith uses a trailing slash so that it
            // matches contents, such as "docs/x/file", but not siblings such as "docs/x2".
            return "<Query>" +
                    "<Or>" +
                        "<Eq>" +
                            "<FieldRef Name=\"ItemFullUrl\"/>" +
                            "<Value type=\"string\">" + relativeUrl + "</Value>" +
                        "</Eq>" +
                        "<BeginsWith>" +
                            "<FieldRef Name=\"ItemFullUrl\"/>" +
                            "<Value type=\"string\">" + relativeUrl + "/</Value>" +
                        "</BeginsWith>" +
                    "</Or>" +
                    "</Query>";
        }
    }
}
