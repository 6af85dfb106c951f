using Quabeno.Tools.Core.Extensions;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Class repsenting a document search result for a document that is a result of a search query.
    /// </summary>
    internal class DocumentSearchResult : ListItemSearchResult
    {
        /// <summary>
        /// [Read only] Proeprty returning ` SecondaryFileExtension `.
        /// <para />
        /// Value mapped to ` SecondaryFileExtension ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("SecondaryFileExtension")]
        public string FileExtension { get; internal set; }

        /// <summary>
        /// [Read only] Proeprty returning ` ParentLink `.
        /// <para />
        /// Value mapped to ` ParentLink ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("ParentLink")]
        public string ParentLink { get; internal set; }

        /// <summary>
        /// [Read only] Proeprty returning ` IsDocument `.
        /// <para />
        /// Value mapped to ` IsDocument ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("IsDocument")]
        public bool IsDocument { get; internal set; }

        /// <summary>
        /// [Read only] Proeprty returning ` IsContainer `.
        /// <para />
        /// Value mapped to ` IsContainer ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("IsContainer")]
        public bool IsContainer { get; internal set; }

        /// <summary>
        /// Get the path for the search result.
        /// </summary>
        /// <returns>Path for the search result.</returns>
        public string GetFilePath()
        {
            // The directory part is already encoded by GetFileDir, so only the decoded file name
            // is encoded here before the two are joined with "/". For example, "/sites/a/Docs" and
            // "a b.docx" give "/sites/a/Docs/a%20b.docx".
            return string.Format("{0}/{1}", GetFileDir(), SPHttpUtility.UrlPathEncode(GetFileName(true), false));
        }

        /// <summary>
        /// Get the directory path for the search result.
        /// </summary>
        /// <returns>Directory path for the search result.</returns>
        public string GetFileDir()
        {
            // Documents and folders take their directory from Path with the trailing "/name"
            // removed. Other items cut ParentLink at "/forms/allitems.aspx", or keep all of it if
            // that text is absent.
            if (this.IsDocument || this.IsContainer)
            {
                // Document and folder URL is from Path rather than ParentLink
                var s = SPHttpUtility.UrlPathDecode(this.Path, false);
                // Path is decoded first because GetFileName returns a decoded name. The escaped
                // name is matched only at the end and ignoring case, then the rest is encoded
                // again. If the name is not at the end, the whole path comes back.
                return SPHttpUtility.UrlPathEncode(
                    Regex.Split(s, string.Format("/{0}$", Regex.Escape(this.GetFileName(true))),
                    RegexOptions.IgnoreCase)[0], false);
            }
            else
            {
                // List item URL is built from ParentLink 
                return SPHttpUtility.UrlPathEncode(
                    Regex.Split(this.ParentLink, "/forms/allitems.aspx", RegexOptions.IgnoreCase)[0], false);
            }
        }

        /// <summary>
        /// Get the file name for the search result.
        /// </summary>
        /// <param name="withExtension">Indicates if the file extension to be included in the result.</param>
        /// <returns>File name for the search result.</returns>
        public string GetFileName(bool withExtension = true)
        {
            // List items have no file segment in Path, so their name is the search title, with the
            // extension only if asked for.
            if (!this.IsDocument && !this.IsContainer)
            {
                return this.GetFileTitle(withExtension);
            }

            // Empty segments are dropped, so a trailing slash on Path does not give an empty name.
            string fileName = this.Path.Split("/", StringSplitOptions.RemoveEmptyEntries).Last();
            // The extension is stripped while the segment is still encoded, and decoding comes
            // after.
            fileName = withExtension ? fileName : System.IO.Path.GetFileNameWithoutExtension(fileName);
            fileName = SPHttpUtility.UrlPathDecode(fileName, false);

            string fileTitle = this.GetFileTitle(withExtension);

            // The comparison ignores case, so if the two differ only in case the title's casing is
            // kept. For example, "report.docx" against "Report.docx" returns "Report.docx".
            if (!string.Equals(fileName, fileTitle, StringComparison.InvariantCultureIgnoreCase))
            {
                // If file name and file title are NOT the same, use the file name as the result
                return fileName;
            }
            
            return fileTitle;
        }

        /// <summary>
        /// Title output by search in SharePoint (i.e. NOT the file name!).
        /// </summary>
        /// <param name="withExtension">Indicates if the file extension is appended to the file title.</param>
        /// <returns>File title.</returns>
        public string GetFileTitle(bool withExtension = false)
        {
            // A blank title gives an empty string even when an extension is present.
            if (this.Title.IsNullOrWhitespace())
            {
                return string.Empty;
            }

            // The dot is added only with a non-blank extension, so there is never a bare "Title.".
            var withExt = withExtension && !this.FileExtension.IsNullOrWhitespace();

            return SPHttpUtility.UrlPathDecode(string.Format("{0}{1}{2}", this.Title, withExt ? "." : string.Empty, withExt ? this.FileExtension : string.Empty), false);
        }
    }
}
