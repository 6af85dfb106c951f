namespace Quabeno.Tools.SharePoint.Extensions
{
    using Core.Extensions;
    using Data;
    using Microsoft.SharePoint;
    using System;
    using System.Linq;
    using System.Collections.Generic;


    /// <summary>
    /// Contains a set of specialized SharePoint helper methods for the <see cref="SPListItem"/> class.
    /// </summary>
    internal static class SPListItemExtensions
    {
        /// <summary>
        /// Gets the value of a user field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        public static SPUser GetFieldValueAsUser(this SPListItem item, Guid fieldId)
        {
            // Both overloads return null, not throw, when the field is absent or empty; only a
            // null item throws.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // A missing field or an empty Guid leaves the raw value null before conversion, so a
            // null user value is the expected empty case.
            SPFieldUserValue userValue = GetFieldValue<SPFieldUserValue>(item, fieldId);
            if (userValue == null)
            {
                return null;
            }
            else
            {
                return userValue.User;
            }
        }

        /// <summary>
        /// Gets the value of a user field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.<br />-or-<br /><paramref name="internalName"/> is null.</exception>
        public static SPUser GetFieldValueAsUser(this SPListItem item, string internalName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("internalName");
            }

            SPFieldUserValue userValue = GetFieldValue<SPFieldUserValue>(item, internalName);
            if (userValue == null)
            {
                return null;
            }
            else
            {
                return userValue.User;
            }
        }
        
        /// <summary>
        /// Gets the value of a user multi-value field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        public static IEnumerable<SPUser> GetFieldValueAsUserCollection(this SPListItem item, Guid fieldId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            List<SPUser> users = new List<SPUser>();

            // Entries without a resolved User are skipped. The expanded variant instead treats
            // such entries as site group names.
            SPFieldUserValueCollection userCollection = GetFieldValue<SPFieldUserValueCollection>(item, fieldId);
            if (userCollection != null)
            {
                foreach (SPFieldUserValue userValue in userCollection)
                {
                    if (userValue.User != null)
                    {
                        users.Add(userValue.User);
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Gets the value of a user multi-value field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.<br />-or-<br /><paramref name="internalName"/> is null.</exception>
        public static IEnumerable<SPUser> GetFieldValueAsUserCollection(this SPListItem item, string internalName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("internalName");
            }

            // GetFieldByInternalName throws for a name that is not on the item, so an unknown name
            // fails here instead of yielding an empty list.
            return GetFieldValueAsUserCollection(item, GetFieldId(item, internalName));
        }

        /// <summary>
        /// Gets the value of a user multi-value field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        public static IEnumerable<SPUser> GetFieldValueAsExpandedUserCollection(this SPListItem item, Guid fieldId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            List<SPUser> users = new List<SPUser>();

            // The result can hold users from direct entries and from group members, so the same
            // user may be collected more than once.
            SPFieldUserValueCollection userCollection = GetFieldValue<SPFieldUserValueCollection>(item, fieldId);
            if (userCollection != null)
            {
                foreach (SPFieldUserValue userValue in userCollection)
                {
                    if (userValue.User != null)
                    {
                        users.Add(userValue.User);
                    }
                    else
                    { 
                        // An entry without a User is taken to be a group, and its LookupValue is
                        // used as the site group name. A name that matches no site group makes the
                        // indexer throw.
                        SPGroup group = item.Web.SiteGroups[userValue.LookupValue];
                        foreach (SPUser user in group.Users)
                        {
                            users.Add(user);
                        }
                    }
                }
            }

            // Removing duplicates
            return users.GroupBy(u => u.ID).Select(u => u.First()).ToArray();
        }

        /// <summary>
        /// Gets the value of a user multi-value field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.<br />-or-<br /><paramref name="internalName"/> is null.</exception>
        public static IEnumerable<SPUser> GetFieldValueAsExpandedUserCollection(this SPListItem item, string internalName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("internalName");
            }

            return GetFieldValueAsExpandedUserCollection(item, GetFieldId(item, internalName));
        }

        /// <summary>
        /// Gets the value of a hyperlink field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
        public static string GetFieldValueAsLinkUrl(this SPListItem item, Guid fieldId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            SPFieldUrlValue urlValue = GetFieldValue<SPFieldUrlValue>(item, fieldId);
            if (urlValue == null)
            {
                return null;
            }
            else
            {
                return urlValue.Url;
            }
        }

        /// <summary>
        /// Gets the value of a hyperlink field in the <see cref="SPListItem"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.<br />-or-<br /><paramref name="internalName"/> is null.</exception>
        public static string GetFieldValueAsLinkUrl(this SPListItem item, string internalName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("internalName");
            }

            SPFieldUrlValue urlValue = GetFieldValue<SPFieldUrlValue>(item, internalName);
            if (urlValue == null)
            {
                return null;
            }
            else
            {
                return urlValue.Url;
            }
        }

        /// <summary>
        /// Gets the value of a field in the <see cref="SPListItem"/> using the <paramref name="fieldId"/>.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> to get the field's value as.</typeparam>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a value of type <typeparamref name="T"/>.</returns>
        public static T GetFieldValue<T>(this SPListItem item, Guid fieldId)
        {
            // The result is cast from object. A null result cast to a non-nullable value type
            // throws, so fields that can be empty need a reference or nullable T.
            return (T)GetFieldValue(item, fieldId, typeof(T));
        }

        /// <summary>
        /// Gets the value of a field in the <see cref="SPListItem"/> using the <paramref name="internalName"/>.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> to get the field's value as.</typeparam>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a value of type <typeparamref name="T"/>.</returns>
        public static T GetFieldValue<T>(this SPListItem item, string internalName)
        {
            return (T)GetFieldValue(item, internalName, typeof(T));
        }

        /// <summary>
        /// Gets the value of a field in the <see cref="SPListItem"/> using the <paramref name="fieldId"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <param name="conversionType">The <see cref="Type"/> to get the field's value as.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a value of type <paramref name="conversionType"/>.</returns>
        public static object GetFieldValue(this SPListItem item, Guid fieldId, Type conversionType)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            object value = null;

            // Guid.Empty is what the string overload passes for an unknown field. It skips the
            // lookup and sends a null value to the conversion.
            if (fieldId != Guid.Empty && item.Fields.Contains(fieldId))
            {
                // Text history is built from the item versions and is returned without passing
                // through the conversion below.
                if (conversionType == typeof(TextHistoryValueCollection))
                {
                    value = GetTextFieldHistory(item, fieldId);
                    return value;
                }
                else
                {
                    value = item[fieldId];

                    // Raw string values are parsed into the field's typed value by the field's own
                    // GetFieldValue. For example, a hyperlink field turns "url, description" into
                    // an SPFieldUrlValue. An ArgumentException leaves the raw string for the
                    // conversion.
                    if (value is string)
                    {
                        try
                        {
                            value = item.Fields[fieldId].GetFieldValue((string)value);
                        }
                        catch (ArgumentException)
                        {
                            // If it fails, whatever. We'll just return the raw value.
                        }
                    }
                }
            }

            // The conversion receives the item's web, so values that need site context (for
            // example users) can be resolved against it.
            return value.ConvertSharePointFieldValue(item.Web, conversionType);
        }

        /// <summary>
        /// Gets the value of a field in the <see cref="SPListItem"/> using the <paramref name="internalName"/>.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <param name="conversionType">The <see cref="Type"/> to get the field's value as.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a value of type <paramref name="conversionType"/>.</returns>
        public static object GetFieldValue(this SPListItem item, string internalName, Type conversionType)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("fieldName");
            }

            // A field not found here takes the Guid.Empty path instead of throwing.
            if (item.Fields.ContainsField(internalName))
            {
                return item.GetFieldValue(item.GetFieldId(internalName), conversionType);
            }
            else
            {
                // This will return null
                return item.GetFieldValue(Guid.Empty, conversionType);
            }
        }

        /// <summary>
        /// Gets the history of text field in a <see cref="TextHistoryValue"/> collection.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="fieldId">The property identifier to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a <see cref="TextHistoryValueCollection"/> instance.</returns>
        public static TextHistoryValueCollection GetTextFieldHistory(this SPListItem item, Guid fieldId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The field collection indexer throws for an id that is not on the item.
            return item.GetTextFieldHistory(item.Fields[fieldId].InternalName);
        }

        /// <summary>
        /// Gets the history of text field in a <see cref="TextHistoryValue"/> collection.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="internalName">The property name to get.</param>
        /// <returns>The requested value in the <see cref="SPListItem"/> as a <see cref="TextHistoryValueCollection"/> instance.</returns>
        public static TextHistoryValueCollection GetTextFieldHistory(this SPListItem item, string internalName)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (internalName == null)
            {
                throw new ArgumentNullException("fieldName");
            }

            var versions = item.Versions;
            var list = new List<TextHistoryValue>();
            // Convert.ToString of a null field value returns an empty string, never null. So the
            // first version iterated always differs from lastText and is always recorded.
            string lastText = null;

            // The loop runs from the last index down to index 0. A version is recorded only when
            // its text differs from the version iterated just before it. For example, texts "",
            // "a", "a", "b" in loop order give three entries.
            for (int i = versions.Count - 1; i >= 0; i--)
            {
                SPListItemVersion version = versions[i];
                string text = Convert.ToString(version[internalName]);

                if (text != lastText)
                {
                    list.Add(new TextHistoryValue()
                    {
                        VersionId = version.VersionId,
                        Date = version.Created,
                        UserId = version.CreatedBy.LookupId,
                        UserValue = version.CreatedBy.ToString(),
                        Text = text
                    });
                }

                lastText = text;
            }

            // Reversing restores the index order of item.Versions for the recorded entries.
            list.Reverse();

            return new TextHistoryValueCollection(list);
        }

        /// <summary>
        /// Updates the current list item for a specific user.
        /// </summary>
        /// <param name="item">The item in which the change must occur.</param>
        /// <param name="user">The user to apply to the change to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.<br />-or-<br /><paramref name="user"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="item"/> and <paramref name="user"/> are from different sites.</exception>
        public static void UpdateAsUser(this SPListItem item, SPUser user)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // User IDs are scoped to a site collection. A user from another site collection would
            // write an ID that points to a different or nonexistent user.
            if (item.ParentList.ParentWeb.Site.ID != user.ParentWeb.Site.ID)
            {
                throw new ArgumentException("The specified user originates from a different site collection than the item.", "user");
            }

            SPWeb userWeb = user.ParentWeb;
            // Only the Editor field is replaced. Update saves the item, so any other pending
            // changes on this item instance are saved too.
            item[SPBuiltInFieldId.Editor] = new SPFieldUserValue(userWeb, user.ID, user.Name);
            item.Update();
        }

        /// <summary>
        /// Returns the URL to a list item's display, edit, or new page, with parameters pre-appended.
        /// </summary>
        /// <param name="item">The item in which the property exists.</param>
        /// <param name="pagetype">The type of page object to return an URL for.</param>
        /// <param name="absolute">True to return an absolute URL; otherwise false to return a site-relative URL.</param>
        /// <returns>A URL.</returns>
        public static string GetFormUrl(this SPListItem item, PAGETYPE pagetype, bool absolute)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The trailing slash is trimmed so the path joins with exactly one slash.
            string layoutsUrl = item.ParentList.ParentWeb.GetVersionedLayoutsUrl(absolute);

            // The list ID uses the "B" format, with braces, and is escaped. For example, "{…}"
            // becomes "%7B…%7D". PageType is written as the enum's integer value.
            return string.Format("{0}/listform.aspx?PageType={1}&ListId={2}&ContentTypeId={3}&ID={4}", layoutsUrl.TrimEnd('/'), ((int)pagetype).ToString(),
                Uri.EscapeDataString(item.ParentList.ID.ToString("B")), Uri.EscapeDataString(item.ContentTypeId.ToString()), item.ID.ToString());
        }

        #region Helper Methods

        public static Guid GetFieldId(this SPListItem item, string internalName)
        {
            // No null check here. GetFieldByInternalName throws for an unknown internal name.
            return item.Fields.GetFieldByInternalName(internalName).Id;
        }
        
        /// <summary>
        /// Gets the URL of the item relative to the root folder of its list.
        /// </summary>
        /// <param name="item">The <see cref="SPListItem"/> instance from 
        /// which to retrieve the list-relative URL.</param>
        public static string GetListRelativeUrl(this SPListItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The item URL must begin with the root folder URL, because that many leading
            // characters are removed. For example, "Lists/Tasks/Folder/Doc.docx" with root
            // "Lists/Tasks" gives "/Folder/Doc.docx". A shorter item URL makes Remove throw.
            return item.Url.Remove(0, item.ParentList.RootFolder.Url.Length).TrimEnd('/').EnsureStartsWith("/");
        }

        #endregion
    }
}
