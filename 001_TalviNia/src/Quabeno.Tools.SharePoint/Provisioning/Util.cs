using System;
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Provisioning
{
    /// <summary>
    /// Provides utility functions for easier manipulation with SharePoint objects.
    /// </summary>
    internal class Util
    {
        public static SPList FindListByUrl(SPWeb web, string listUrl)
        {
            // Leading and trailing slashes are removed first, e.g. "/Lists/Tasks/" becomes
            // "Lists/Tasks" and then "Tasks".
            string normalizedUrl = listUrl.Trim('/');
            if (normalizedUrl.StartsWith("Lists/", StringComparison.InvariantCultureIgnoreCase))
            {
                // 6 is the length of "Lists/"; the prefix is matched case-insensitively and
                // removed only once.
                normalizedUrl = normalizedUrl.Substring(6);
            }

            return web.FindListByName(normalizedUrl);
        }

        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public static SPContentType GetContentType(SPContentTypeCollection collection, SPContentTypeId id)
        {
            SPContentType ct = null;
            // A linear scan that returns the first exact id match, or null; child content types
            // are not matched.
            for (int i = 0; i < collection.Count; i++)
            {
                if (collection[i].Id == id)
                {
                    ct = collection[i];
                    break;
                }
            }
            return ct;
        }

        /// <summary>
        /// Gets a content type in the list content types that is the child of the given content type
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public static SPContentType GetChildContentType(SPList list, SPContentTypeId id)
        {
            var collection = list.ContentTypes;
            SPContentType ct = null;
            for (int i = 0; i < collection.Count; i++)
            {
                // Matches only the direct parent and returns the first such list content type in
                // collection order, or null.
                if (collection[i].Parent.Id == id)
                {
                    ct = collection[i];
                    break;
                }
            }
            return ct;
        }

        /// <summary>
        /// Ensures that a set of site columns in present in the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="internalFieldName">Name of the internal field.</param>
        public static void EnsureViewField(SPView view, string internalFieldName)
        {
            // The field is added only when it is absent, so repeated calls do not duplicate it.
            // This method does not call Update on the view.
            if (!view.ViewFields.Exists(internalFieldName))
            {
                view.ViewFields.Add(view.ParentList.Fields.GetFieldByInternalName(internalFieldName));
            }
        }

        /// <summary>
        /// Ensures that a set of site columns in present in the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="fieldId">The field id.</param>
        public static void EnsureViewField(SPView view, Guid fieldId)
        {
            // The field must exist in the parent list; its internal name is resolved there and
            // passed to the name overload.
            EnsureViewField(view, view.ParentList.Fields[fieldId].InternalName);
        }

        /// <summary>
        /// Ensures that a set of site columns is hidden in the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="internalFieldName">Name of the internal field.</param>
        public static void EnsureViewFieldHidden(SPView view, string internalFieldName)
        {
            // Removing a field that is absent from the view is a no-op; the view is not saved
            // here.
            if (view.ViewFields.Exists(internalFieldName))
            {
                view.ViewFields.Delete(view.ParentList.Fields.GetFieldByInternalName(internalFieldName));
            }
        }

        /// <summary>
        /// Ensures that a set of site columns is hidden in the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="fieldId">The field id.</param>
        public static void EnsureViewFieldHidden(SPView view, Guid fieldId)
        {
            // The field must exist in the parent list, because the GUID is resolved through the
            // list's own field collection.
            EnsureViewFieldHidden(view, view.ParentList.Fields[fieldId].InternalName);
        }
    }
}
