/*
 * Marks an entity property with the SharePoint field it maps to, given either as an internal name
 * or as a GUID, and moves values between that field and the property. The constructor decides once
 * whether the identifier is a GUID. Reads and writes then resolve the field by id or by internal
 * name accordingly, from a list item or from an item version, and convert values through the
 * SharePoint extension methods.
 */
using System;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;

using Quabeno.Tools.SharePoint.Extensions;

namespace Quabeno.Tools.SharePoint.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    internal class FieldMappingAttribute : Attribute
    {
        #region CONSTRUCTORS

        public FieldMappingAttribute(string identifier)
        {
            // Surrounding whitespace is trimmed before the check, so " ID " becomes "ID". An
            // identifier that is null, empty or only whitespace throws.
            var trimmedIdentifier = identifier == null ? null : identifier.Trim();
            if (string.IsNullOrEmpty(trimmedIdentifier))
            {
                throw new ArgumentNullException("identifier");
            }

            this.Identifier = trimmedIdentifier;
            // The pattern accepts hex digit groups of 8-4-4-4-12, optionally in braces. Anything
            // else, such as "FileRef", is treated as an internal name.
            if (new Regex(GuidValidationExpression).IsMatch(trimmedIdentifier))
            {
                this.IdentifierIsGuid = true;
            }
        }

        #endregion

        #region PROPERTIES

        public virtual string Identifier { get; private set; }
        public bool IdentifierIsGuid { get; private set; }
        public virtual string AutoResolveEntity { get; set; }

        #endregion

        #region FIELDS

        private const string GuidValidationExpression = @"^(\{{0,1}([0-9a-fA-F]){8}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\}{0,1})$";

        #endregion

        #region INTERNAL METHODS

        internal object GetFieldValue(Type targetType, SPListItem listItem)
        {
            try
            {
                if (this.IdentifierIsGuid)
                {
                    return listItem.GetFieldValue(new Guid(this.Identifier), targetType);
                }

                return listItem.GetFieldValue(this.Identifier, targetType);
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new IndexOutOfRangeException("Cannot access field '" + (this.Identifier ?? string.Empty) + "' or its field value, the field schema may be broken.", ex);
            }
        }

        internal object GetFieldValue(Type targetType, SPListItemVersion version, SPFieldCollection fields)
        {
            var versionField = this.IdentifierIsGuid ? fields[new Guid(this.Identifier)] : fields.GetFieldByInternalName(this.Identifier);
            return version[versionField.InternalName].ConvertSharePointFieldValue(version.ListItem.Web, targetType);
        }

        internal void SetFieldValue(object propertyValue, SPListItem listItem)
        {
            var docField = this.IdentifierIsGuid ? listItem.Fields[new Guid(this.Identifier)] : listItem.Fields.GetFieldByInternalName(this.Identifier);
            // A null value, or one already of the field's value type, is assigned unchanged.
            // Otherwise it is converted to that type, or to string when the field reports no type.
            // Assigning by field id changes only the in-memory item; persisting it still needs
            // Update.
            if (propertyValue == null || propertyValue.GetType() == docField.FieldValueType)
            {
                listItem[docField.Id] = propertyValue;
            }
            else
            {
                listItem[docField.Id] = propertyValue.ConvertSharePointFieldValue(listItem.Web, docField.FieldValueType ?? typeof(string));
            }
        }
        #endregion
    }
}
