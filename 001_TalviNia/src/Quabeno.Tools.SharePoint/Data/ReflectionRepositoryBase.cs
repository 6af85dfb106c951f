/*
 * Maps entity properties to and from SharePoint list items by reflecting over attributes on the
 * public properties of T. Three dictionaries, built once per repository instance, pair each
 * property with its field, permission and property-bag mapping attributes, and every load and save
 * walks them. Loading through either UpdateEntity overload copies field values, then property-bag
 * values, then permission flags into the entity. Saving through UpdateItem writes the content
 * type, field values and property-bag entries onto the item. Each constructor builds the CAML
 * view-field list only after the base constructor has set List, so queries fetch just the mapped
 * fields plus MetaInfo.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Linq.Expressions;
using Microsoft.SharePoint.Utilities;

using Quabeno.Tools.SharePoint.Extensions;

namespace Quabeno.Tools.SharePoint.Data
{
    public abstract class ReflectionRepositoryBase<T> : RepositoryBase<T> where T : EntityBase, new()
    {
        #region Internal load logic

        /// <summary>
        /// Every public property of T gets an entry here, with an empty array when it has no such
        /// attribute, and the Length checks in the loops skip those entries. Field initializers run
        /// before the base constructor, so these dictionaries already exist when the constructors
        /// call InitCAMLViewFields.
        /// </summary>
        private readonly Dictionary<PropertyInfo, FieldMappingAttribute[]> fieldInfos
            = typeof(T).GetProperties().ToDictionary(n => n, o => ((FieldMappingAttribute[])o.GetCustomAttributes(typeof(FieldMappingAttribute), false)));
        /// <summary>
        /// Permission attributes are only read into the entity; UpdateItem never writes them back.
        /// </summary>
        private readonly Dictionary<PropertyInfo, PermissionMappingAttribute[]> permissionInfos
            = typeof(T).GetProperties().ToDictionary(n => n, o => ((PermissionMappingAttribute[])o.GetCustomAttributes(typeof(PermissionMappingAttribute), false)));
        /// <summary>
        /// Property-bag attributes are used on load by ApplyPropertyBagMappings and on save by
        /// UpdateItem.
        /// </summary>
        private readonly Dictionary<PropertyInfo, PropertyBagMappingAttribute[]> propertyBagInfos
           = typeof(T).GetProperties().ToDictionary(n => n, o => ((PropertyBagMappingAttribute[])o.GetCustomAttributes(typeof(PropertyBagMappingAttribute), false)));

        #endregion

        #region Constructors

        protected ReflectionRepositoryBase(SPWeb web, string listUrl)
            : base(web, listUrl)
        {
            // This runs after base(...) has assigned List, which InitCAMLViewFields needs to
            // resolve GUID identifiers to internal names.
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        protected ReflectionRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId)
            : base(web, listUrl, contentTypeId, false)
        {
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        protected ReflectionRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
            : base(web, listUrl, contentTypeId, includeChildContentTypes)
        {
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        protected ReflectionRepositoryBase(SPList list)
            : base(list)
        {
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        protected ReflectionRepositoryBase(SPList list, SPContentTypeId contentTypeId)
            : base(list, contentTypeId, false)
        {
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        protected ReflectionRepositoryBase(SPList list, SPContentTypeId contentTypeId, bool includeChildContentTypes)
            : base(list, contentTypeId, includeChildContentTypes)
        {
            this.QueryViewFields = this.InitCAMLViewFields();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Field and property-bag values are read only for a saved item, one whose ID is above 0. A
        /// new item gets only permission values, which fall back to NewItemValue.
        /// </summary>
        protected override void UpdateEntity(SPListItem item, T entity)
        {
            if (item.ID > 0)
            {
                /*
                 * update mapping attributes
                 */
                foreach (KeyValuePair<PropertyInfo, FieldMappingAttribute[]> pair in this.fieldInfos)
                {
                    // GetSetMethod(true) also returns non-public setters, so private setters are
                    // filled on load. A property with several attributes is set once per attribute
                    // and keeps the last value.
                    if ( (pair.Value != null) && (pair.Value.Length > 0) && (pair.Key.GetSetMethod(true) != null))
                    {
                        foreach (FieldMappingAttribute attr in pair.Value)
                        {
                            var value = attr.GetFieldValue(pair.Key.PropertyType, item);
                            pair.Key.SetValue(entity, value, null);
                        }
                    }
                }
            }

            this.ApplyPropertyBagMappings(item, entity);
            this.ApplyPermissionMappings(item, entity);
        }

        /// <summary>
        /// Field values come from the given version, and item.Fields supplies the field
        /// definitions. Property-bag and permission values still come from the current item, not
        /// from the version.
        /// </summary>
        protected override void UpdateEntity(SPListItemVersion version, SPListItem item, T entity)
        {
            //Set single item properties
            if ((item != null) && (item.ID > 0))
            {
                /*
                 * update mapping attributes
                 */
                foreach (KeyValuePair<PropertyInfo, FieldMappingAttribute[]> pair in this.fieldInfos)
                {
                    if ((pair.Value != null) && (pair.Value.Length > 0) && (pair.Key.GetSetMethod(true) != null))
                    {
                        foreach (FieldMappingAttribute attr in pair.Value)
                        {
                            var fieldValue = attr.GetFieldValue(pair.Key.PropertyType, version, item.Fields);
                            pair.Key.SetValue(entity, fieldValue, null);
                        }
                    }
                }
            }

            this.ApplyPropertyBagMappings(item, entity);
            this.ApplyPermissionMappings(item, entity);
        }

        /// <summary>
        /// Copies entity values onto the item before Add or Update saves it; nothing is persisted
        /// here.
        /// </summary>
        protected override void UpdateItem(SPListItem item, T entity)
        {
            //Set content type
            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != "0x")
            {
                // BestMatch picks the list content type that matches the repository's id, and that
                // list-level id is what the item receives.
                item[SPBuiltInFieldId.ContentTypeId] = this.List.ContentTypes.BestMatch(this.ContentTypeId.Value);
            }

            /*
             * update mapping attributes
             */
            foreach (KeyValuePair<PropertyInfo, FieldMappingAttribute[]> pair in this.fieldInfos)
            {
                // Unlike loading, only public setters count here, and properties of type
                // TextHistoryValueCollection are never written back.
                if ((pair.Value != null) && (pair.Value.Length > 0) && (pair.Key.PropertyType != typeof(TextHistoryValueCollection)) && (pair.Key.GetSetMethod(false) != null))
                {
                    foreach (FieldMappingAttribute attr in pair.Value)
                    {
                        var fieldValue = pair.Key.GetValue(entity, null);
                        attr.SetFieldValue(fieldValue, item);
                    }
                }
            }

            foreach(KeyValuePair<PropertyInfo, PropertyBagMappingAttribute[]> pair in this.propertyBagInfos)
            {
                if((pair.Value != null) && (pair.Value.Length > 0) && (pair.Key.GetSetMethod(false) != null))
                {
                    foreach(PropertyBagMappingAttribute attr in pair.Value)
                    {
                        var propertyValue = pair.Key.GetValue(entity, null);
                        // A null value is stored as it is. Any other value must be of a
                        // serializable type that the attribute accepts, otherwise the bag entry is
                        // left unchanged.
                        if (propertyValue == null || (propertyValue.GetType().IsSerializable && attr.IsAllowedType(propertyValue.GetType())))
                        {
                            item.Properties[attr.PropertyBagName] = propertyValue;
                        }
                    }
                }
            }
        }

        private void ApplyPropertyBagMappings(SPListItem item, T entity)
        {
            if ((item != null) && (item.ID > 0))
            {
                foreach(KeyValuePair<PropertyInfo, PropertyBagMappingAttribute[]> pair in this.propertyBagInfos)
                {
                    if((pair.Value != null) && (pair.Value.Length > 0) && (pair.Key.GetSetMethod(true) != null))
                    {
                        foreach(PropertyBagMappingAttribute attr in pair.Value)
                        {
                            var propertyBagValue = item.Properties[attr.PropertyBagName];
                            // The stored value's runtime type must equal the property type
                            // exactly: an int entry does not fill an int? property, and a missing
                            // entry leaves the property at its current value.
                            if(propertyBagValue != null && propertyBagValue.GetType() == pair.Key.PropertyType)
                            {
                                pair.Key.SetValue(entity, propertyBagValue, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This runs even for a null or unsaved item, and in that case uses NewItemValue instead of
        /// a permission check.
        /// </summary>
        private void ApplyPermissionMappings(SPListItem item, T entity)
        {
            foreach (KeyValuePair<PropertyInfo, PermissionMappingAttribute[]> pair in this.permissionInfos)
            {
                if ((pair.Value != null) && (pair.Value.Length > 0))
                {
                    // The type check comes before the setter check, so a non-Boolean property
                    // carrying the attribute makes every load throw.
                    if (pair.Key.PropertyType != typeof(Boolean))
                    {
                        throw new NotSupportedException("Only properties of type System.Boolean are supported for permission mappings.");
                    }

                    if (pair.Key.GetSetMethod(true) != null)
                    {
                        foreach (PermissionMappingAttribute attr in pair.Value)
                        {
                            //variable to store the permission
                            var hasPermissions = (item != null) && (item.ID > 0) ? attr.HasPermissions(item) : attr.NewItemValue;
                            pair.Key.SetValue(entity, hasPermissions, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the CAML view field tags for all properties with a <c>FieldMappingAttribute</c> attribute.
        /// </summary>
        private string InitCAMLViewFields()
        {
            var fields = this.List.Fields;

            // Attributes are grouped by Identifier and the first of each group is used, so two
            // properties mapped to one field yield a single FieldRef. A GUID identifier is turned
            // into the field's internal name; a GUID the list does not contain yields an empty
            // string and adds no FieldRef.
            string[] caml = (from n in this.fieldInfos.SelectMany(n => n.Value)
                             group n by n.Identifier into n
                             let def = n.First()
                             let identifier = (def.IdentifierIsGuid ?
                                        (fields.Contains(new Guid(def.Identifier)) ? fields[new Guid(def.Identifier)].InternalName : null)
                                        : def.Identifier)
                             select (identifier != null ? "<FieldRef Name='" + identifier + "' />" : string.Empty)
                          ).ToArray();

            // we always need the meta info field
            string camlViewFields = "<FieldRef Name='MetaInfo' />" + string.Concat(caml);

            return camlViewFields;
        }

        #endregion
    }
}
