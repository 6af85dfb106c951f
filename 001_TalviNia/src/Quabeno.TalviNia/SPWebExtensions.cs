namespace Quabeno.TalviNia
{
    using Microsoft.SharePoint;

    /// <summary>
    ///  The SPWeb extension class. Contains extensions for TalviNia purposes.
    /// </summary>
    public static class SPWebExtensions
    {
        /// <summary>
        /// Sets content type form URLs.
        /// </summary>
        /// <param name="web">
        /// The web context.
        /// </param>
        /// <param name="contentTypeId">
        /// The content type identifier.
        /// </param>
        /// <param name="formUrl">
        /// The form URL.
        /// </param>
        /// <param name="setAsNew">
        /// The set this form URL as "new form url".
        /// </param>
        /// <param name="setAsEdit">
        /// The set this form URL as "edit form url".
        /// </param>
        /// <param name="setAsDisplay">
        /// The set this form URL as "display form url".
        /// </param>
        public static void SetContentTypeFormUrl(this SPWeb web, SPContentTypeId contentTypeId, string formUrl, bool setAsNew, bool setAsEdit, bool setAsDisplay)
        {
            // Nothing is looked up or saved unless at least one form kind is selected.
            if (setAsNew || setAsEdit || setAsDisplay)
            {
                // A content type id that is not in this web gives null, and the method then
                // returns without any error.
                SPContentType ct = web.ContentTypes[contentTypeId];
                if (ct == null)
                {
                    return;
                }

                if (setAsNew)
                {
                    ct.NewFormUrl = formUrl;
                }

                if (setAsEdit)
                {
                    ct.EditFormUrl = formUrl;
                }

                if (setAsDisplay)
                {
                    ct.DisplayFormUrl = formUrl;
                }

                // Passing true also pushes the new form URLs down to content types that inherit
                // from this one.
                ct.Update(true);
            }
        }

        /// <summary>
        /// Sets content type form URLs.
        /// </summary>
        /// <param name="web">
        /// The web context.
        /// </param>
        /// <param name="contentTypeId">
        /// The content type identifier.
        /// </param>
        /// <param name="newFormUrl">
        /// The new form URL.
        /// </param>
        /// <param name="editFormUrl">
        /// The edit form URL.
        /// </param>
        /// <param name="displaFormUrl">
        /// The display form URL.
        /// </param>
        public static void SetContentTypeFormUrl(this SPWeb web, SPContentTypeId contentTypeId, string newFormUrl, string editFormUrl, string displaFormUrl)
        {
            // All three URLs are always assigned exactly as passed, so a null argument replaces
            // the current value too.
            SPContentType ct = web.ContentTypes[contentTypeId];
            if (ct != null)
            {
                ct.NewFormUrl = newFormUrl;
                ct.EditFormUrl = editFormUrl;
                ct.DisplayFormUrl = displaFormUrl;
                ct.Update(true);
            }
        }

        /// <summary>
        /// Attempts to get a SPList from a web.
        /// </summary>
        /// <param name="web">The SPWeb object.</param>
        /// <param name="webRelativeListUrl">The web relative list url.</param>
        /// <returns>The SPList or null, if no list was found using the given relative url.</returns>
        public static SPList TryGetList(this SPWeb web, string webRelativeListUrl)
        {
            // Any exception from resolving the folder or the list is swallowed, so callers only
            // ever see null on failure.
            try
            {
                SPFolder listFolder = web.GetFolder(webRelativeListUrl);
                if (listFolder != null)
                {
                    // The list is found through the folder's parent list id, so the url of any
                    // folder inside a list resolves to that list.
                    return web.Lists[listFolder.ParentListId];
                }
            }
            catch
            {
                return null;
            }

            return null;
        }
    }
}
