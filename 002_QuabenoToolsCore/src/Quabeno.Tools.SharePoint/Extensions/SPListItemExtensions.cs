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
using Quabeno.Tools.SharePoint.Data;

namespace Quabeno.Tools.SharePoint.Extensions
{
    // Extensions for Microsoft.SharePoint.SPListItem objects
    internal static class SPListItemExtensions
    {
        // Gets the value of a user field specified by its guid.
        // item - The live SPListItem.
        // fieldId - The guid of the user field.
        // Returns the value of the field as an SPUser, or null if the value wasn't set.
        public static SPUser GetFieldValueAsUser(this SPListItem item, Guid fieldId)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            // A missing field or an unset value both yield null here.
            var user = item.GetFieldValue<SPFieldUserValue>(fieldId);
            return user == null ? null : user.User;
        }

        // Gets the value of a user field specified by its internal name.
        // item - The live SPListItem.
        // fieldName - The internal name of the user field.
        // Returns the value of the field as an SPUser, or null if the value wasn't set.
        public static SPUser GetFieldValueAsUser(this SPListItem item, string internalName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (internalName == null)
                throw new ArgumentNullException("internalName");
            var user = item.GetFieldValue<SPFieldUserValue>(internalName);
            return user == null ? null : user.User;
        }

        // Gets the value of a multi user field specified by its guid.
        // item - The live SPListItem.
        // fieldId - The guid of the user field.
        // Returns the users of the field, or an empty collection if the value wasn't set.
        public static IEnumerable<SPUser> GetFieldValueAsUserCollection(this SPListItem item, Guid fieldId)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            var userMultiValue = item.GetFieldValue<SPFieldUserValueCollection>(fieldId);
            // Always returns a list, never null. Entries whose User is null are left out.
            var users = new List<SPUser>();
            if (userMultiValue != null)
                foreach (var user in userMultiValue)
                    if (user.User != null)
                        users.Add(user.User);
            return users;
        }

        // Gets the value of a multi user field specified by its internal name.
        // item - The live SPListItem.
        // fieldName - The internal name of the user field.
        // Returns the users of the field, or an empty collection if the value wasn't set.
        public static IEnumerable<SPUser> GetFieldValueAsUserCollection(this SPListItem item, string internalName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (internalName == null)
                throw new ArgumentNullException("internalName");
            // Resolves the id through GetFieldId, which does not check ContainsField first, unlike
            // GetFieldValue(string, Type).
            return item.GetFieldValueAsUserCollection(item.GetFieldId(internalName));
        }

        // Gets the value of a url field specified by its guid.
        // item - The live SPListItem.
        // fieldId - The guid of the url field.
        // Returns the url of the field, or null if the value wasn't set.
        public static string GetFieldValueAsLinkUrl(this SPListItem item, Guid fieldId)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            SPFieldUrlValue urlValue = item.GetFieldValue<SPFieldUrlValue>(fieldId);
            return urlValue == null ? null : urlValue.Url;
        }

        // Gets the value of a url field specified by its internal name.
        // item - The live SPListItem.
        // fieldName - The internal name of the url field.
        // Returns the url of the field, or null if the value wasn't set.
        public static string GetFieldValueAsLinkUrl(this SPListItem item, string internalName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (internalName == null)
                throw new ArgumentNullException("internalName");
            SPFieldUrlValue urlValue = item.GetFieldValue<SPFieldUrlValue>(internalName);
            return urlValue == null ? null : urlValue.Url;
        }

        // Gets the value of a field specified by its guid and type.
        // item - The live SPListItem.
        // fieldId - The guid of the field.
        // Returns the converted field value, or null if the value wasn't set.
        public static T GetFieldValue<T>(this SPListItem item, Guid fieldId)
        {
            // If the conversion returns null and T is a non-nullable value type, this unboxing
            // cast throws.
            return (T)item.GetFieldValue(fieldId, typeof(T));
        }

        // Gets the value of a field specified by its internal name and type.
        // item - The live SPListItem.
        // internalName - The internal name of the field.
        // Returns the converted field value, or null if the value wasn't set.
        public static T GetFieldValue<T>(this SPListItem item, string internalName)
        {
            return (T)item.GetFieldValue(internalName, typeof(T));
        }

        // Gets the value of a field specified by its guid and type.
        // item - The live SPListItem.
        // fieldId - The id of the field.
        // converionType - The conversion type.
        // Returns the converted field value, or null if the value wasn't set.
        public static object GetFieldValue(this SPListItem item, Guid fieldId, Type conversionType)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            object fieldValue = null;

            // Get raw field value
            if (fieldId != Guid.Empty && item.Fields.Contains(fieldId))
            {
                // spezial-behandlung für TextHistoryValueCollection

                if (conversionType == typeof(Quabeno.Tools.SharePoint.Data.TextHistoryValueCollection))
                {
                    // History is built from item versions and bypasses the normal conversion.
                    return item.GetTextFieldHistory(fieldId);
                }

                fieldValue = item[fieldId];
                // Raw string values are parsed by the field itself first, so field types stored as
                // text reach the conversion as the field's value object.
                if (fieldValue is string)
                    fieldValue = item.Fields[fieldId].GetFieldValue((string)fieldValue);
            }
            // Convert raw field value
            return fieldValue.ConvertSharePointFieldValue(item.Web, conversionType);
        }

        // Gets the value of a field specified by its internal name and type.
        // item - The live SPListItem.
        // internalName - The internal name of the field.
        // converionType - The conversion type.
        // Returns the converted field value, or null if the value wasn't set.
        public static object GetFieldValue(this SPListItem item, string internalName, Type conversionType)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (internalName == null)
                throw new ArgumentNullException("fieldName");

            if (item.Fields.ContainsField(internalName))
                return item.GetFieldValue(item.GetFieldId(internalName), conversionType);

            // An unknown internal name goes down the Guid.Empty path instead of throwing.
            return item.GetFieldValue(Guid.Empty, conversionType);
        }

        // gets the field values including history
        public static Quabeno.Tools.SharePoint.Data.TextHistoryValueCollection GetTextFieldHistory(this SPListItem item, Guid fieldId)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            return item.GetTextFieldHistory(item.Fields[fieldId].InternalName);
        }

        // gets the field values including history
        public static Quabeno.Tools.SharePoint.Data.TextHistoryValueCollection GetTextFieldHistory(this SPListItem item, string internalName)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (internalName == null)
                throw new ArgumentNullException("fieldName");

            var versions = item.Versions;

            var result = new List<Quabeno.Tools.SharePoint.Data.TextHistoryValue>();

            string lastValue = null;
            // Versions[0] is the newest version, so counting down walks from the oldest to the
            // newest.
            for (int i = versions.Count - 1; i >= 0; //reverse loop
                i--)
            {
                SPListItemVersion version = versions[i];

                
                // Convert.ToString turns null into an empty string. Because lastValue starts as
                // null, the oldest version is therefore always recorded.
                string currentValue = Convert.ToString(version[internalName]);

                // Only versions whose text differs from the previous version are kept. For values
                // a, a, b (oldest first), entries are made for the 1st and 3rd versions.
                if (currentValue != lastValue)
                {
                    

                    result.Add(new Quabeno.Tools.SharePoint.Data.TextHistoryValue()
                    {
                        VersionId = version.VersionId,
                        Date = version.Created,
                        UserId = version.CreatedBy.LookupId,
                        UserValue = version.CreatedBy.ToString(),
                        Text = currentValue,
                    });
                }

                lastValue = currentValue;
            }

            // Reversed so the newest change comes first, e.g. b then a.
            result.Reverse();

            return new TextHistoryValueCollection(result);
        }

        // Changes the target user on a user field without updating any other fields.
        // item - The live SPListItem.
        // user - The new user to set to the field.
        public static void UpdateAsUser(this SPListItem item, SPUser user)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (user == null)
                throw new ArgumentNullException("user");
            // SPFieldUserValue holds a user id that is only meaningful within one site collection,
            // so users from another site collection are rejected.
            if (item.ParentList.ParentWeb.Site.ID != user.ParentWeb.Site.ID)
                throw new ArgumentException("The specified user originates from a different site collection than the item.", "user");
            SPWeb web = user.ParentWeb;
            {
                item[SPBuiltInFieldId.Editor] = new SPFieldUserValue(web, user.ID, user.Name);
                item.Update();
            }
        }

        // Gets the URL for the specified item action.
        // item - The live SPListItem.
        // pagetype - The action to get the url for.
        // absolute - Value indicating whether the url should be absolute.
        public static string GetFormUrl(this SPListItem item, PAGETYPE pagetype, bool absolute)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            string contentTypeId = item.ContentTypeId.ToString();
            string layoutsUrl = item.ParentList.ParentWeb.GetVersionedLayoutsUrl(absolute);
            // The trailing slash is trimmed so that exactly one slash comes before listform.aspx.
            string layoutsUrlTrimmed = layoutsUrl.TrimEnd('/');
            return String.Format(
                "{0}/listform.aspx?PageType={1}&ListId={2}&ContentTypeId={3}&ID={4}",
                layoutsUrlTrimmed,
                ((int)pagetype).ToString(),
                Uri.EscapeDataString(item.ParentList.ID.ToString("B")),
                Uri.EscapeDataString(contentTypeId),
                item.ID);
        }

        public static Guid GetFieldId(this SPListItem item, string internalName)
        {
            SPField field = item.Fields.GetFieldByInternalName(internalName);
            return field.Id;
        }
    }
}
