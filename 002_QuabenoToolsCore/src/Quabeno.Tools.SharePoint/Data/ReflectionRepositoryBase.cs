using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Data
{
  /// <summary>Base class for a repository based on reflection where the entity type ought to be described in detail for item property-to-field conversion. Both primitive and non-primitive SharePoint object types are supported by <see cref="FieldMappingAttribute"/>.</summary>
  /// <typeparam name="T">Entity type.</typeparam>
  /// <remarks>Instance methods are thread-safe, but it is recommended for a dedicated repository class instance to be created for each thread.</remarks>
  internal abstract class ReflectionRepositoryBase<T> : RepositoryBase<T>
    where T : EntityBase, new()
  {
    #region Constructors

    /// <summary>Constructor for a repository based on reflection where the entity type ought to be described in detail for item property-to-field conversion.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <exception cref="ArgumentNullException">One or more arguments are null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected ReflectionRepositoryBase(SPWeb web, string listUrl)
      : base(web, listUrl)
    {
      // Every public property gets an entry, including those with no mapping attribute, whose
      // array is then empty. That is why each loop below checks Any() before using a mapping.
      this.fieldInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (FieldMappingAttribute[])o.GetCustomAttributes(typeof(FieldMappingAttribute), false));
      this.permissionInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PermissionMappingAttribute[])o.GetCustomAttributes(typeof(PermissionMappingAttribute), false));
      this.propertyBagInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PropertyBagMappingAttribute[])o.GetCustomAttributes(typeof(PropertyBagMappingAttribute), false));
      // This must run after fieldInfos is assigned, because InitCAMLViewFields reads it. It also
      // relies on List, which the base constructor has already set.
      this.QueryViewFields = this.InitCAMLViewFields();
    }

    /// <summary>Constructor for a repository based on reflection where the entity type ought to be described in detail for item property-to-field conversion.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <param name="contentTypeId">ID of the content type that is, including all child content types, for AM-related items.</param>
    /// <exception cref="ArgumentNullException"><paramref name="web"/>, <paramref name="listUrl"/>, or <paramref name="contentTypeId"/>is null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected ReflectionRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId)
      : base(web, listUrl, contentTypeId, false)
    {
      this.fieldInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (FieldMappingAttribute[])o.GetCustomAttributes(typeof(FieldMappingAttribute), false));
      this.permissionInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PermissionMappingAttribute[])o.GetCustomAttributes(typeof(PermissionMappingAttribute), false));
      this.propertyBagInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PropertyBagMappingAttribute[])o.GetCustomAttributes(typeof(PropertyBagMappingAttribute), false));
      this.QueryViewFields = this.InitCAMLViewFields();
    }

    /// <summary>Constructor for a repository based on reflection where the entity type ought to be described in detail for item property-to-field conversion.</summary>
    /// <param name="web">Site from which to get the list.</param>
    /// <param name="listUrl">URL of the list containing items of the defined entity type.</param>
    /// <param name="contentTypeId">ID of the content type that is, possibly with child content types, for AM-related items.</param>
    /// <param name="includeChildContentTypes">Whether to include child content types of specified parent.</param>
    /// <exception cref="ArgumentNullException"><paramref name="web"/>, <paramref name="listUrl"/>, or <paramref name="contentTypeId"/> is null.</exception>
    /// <exception cref="ArgumentException">No list at specified URL.</exception>
    protected ReflectionRepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
      : base(web, listUrl, contentTypeId, includeChildContentTypes)
    {
      this.fieldInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (FieldMappingAttribute[])o.GetCustomAttributes(typeof(FieldMappingAttribute), false));
      this.permissionInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PermissionMappingAttribute[])o.GetCustomAttributes(typeof(PermissionMappingAttribute), false));
      this.propertyBagInfos = typeof(T).GetProperties().ToDictionary(n => n, o => (PropertyBagMappingAttribute[])o.GetCustomAttributes(typeof(PropertyBagMappingAttribute), false));
      this.QueryViewFields = this.InitCAMLViewFields();
    }

    #endregion

    #region Protected Methods

    /// <summary>Upates specified empty entity with its mapped SharePoint properties.</summary>
    /// <param name="item">Item to map from.</param>
    /// <param name="entity">Empty entity to map SharePoint properties to.</param>
    protected override void UpdateEntity(SPListItem item, T entity)
    {
      // An ID of 0 or less marks an item that has not been saved yet. For such an item, field and
      // property bag values are not read, and permissions fall back to NewItemValue below.
      if (item.ID > 0)
      {
        // Get SharePoint field values
        foreach (var p in this.fieldInfos)
        {
          // GetSetMethod(true) also accepts non-public setters, so properties with internal or
          // private setters are filled when reading. UpdateItem uses GetSetMethod(false), so those
          // properties are never written back.
          if (p.Value != null && p.Value.Any() && p.Key.GetSetMethod(true) != null)
          {
            // When a property has several mappings, each one is applied in turn and the last one
            // wins.
            foreach (var fieldMapping in p.Value)
              p.Key.SetValue(entity, fieldMapping.GetFieldValue(p.Key.PropertyType, item), null);
          }
        }

        // Get SharePoint properies
        foreach (var p in this.propertyBagInfos)
        {
          if (p.Value != null && p.Value.Any() && p.Key.GetSetMethod(true) != null)
          {
            foreach (var propertyMapping in p.Value)
            {
              var value = item.Properties[propertyMapping.PropertyBagName];
              // The stored value must have exactly the property's runtime type, because no
              // conversion is done. A value of any other type is skipped silently and the property
              // keeps its previous value.
              if (value != null && value.GetType() == p.Key.PropertyType)
                p.Key.SetValue(entity, value, null);
            }
          }
        }
      }

      // Get permissions
      foreach (var p in this.permissionInfos)
      {
        if (p.Value != null && p.Value.Any())
        {
          // This check comes before the setter check, so a non-bool property with a permission
          // mapping throws even when it has no setter.
          if (p.Key.PropertyType != typeof(bool))
            throw new NotSupportedException("Only properties of type System.Boolean are supported for permission mappings.");

          if (p.Key.GetSetMethod(true) != null)
          {
            foreach (var permissionMapping in p.Value)
              p.Key.SetValue(entity, item.ID > 0 ? permissionMapping.HasPermissions(item) : permissionMapping.NewItemValue, null);
          }
        }
      }
    }

    /// <summary>Upates specified item with its mapped entity properties.</summary>
    /// <param name="item">Item to update.</param>
    /// <param name="entity">Entity holding the values.</param>
    protected override void UpdateItem(SPListItem item, T entity)
    {
      // Set content type
      if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != "0x") // Zero-length parent type
          item[SPBuiltInFieldId.ContentTypeId] = this.List.ContentTypes.BestMatch(this.ContentTypeId.Value);

      // Update SharePoint fields
      foreach (var p in this.fieldInfos)
      {
        // Properties of type TextHistoryValueCollection are only read from the item and are never
        // written back.
        if (p.Value != null && p.Value.Any() && p.Key.PropertyType != typeof(TextHistoryValueCollection) && p.Key.GetSetMethod(false) != null)
        {
          foreach (var fieldMapping in p.Value)
          {
            var val = p.Key.GetValue(entity, null);
            fieldMapping.SetFieldValue(val, item);
          }
        }
      }

      // Update SharePoint properties
      foreach (var p in this.propertyBagInfos)
      {
        if (p.Value != null && p.Value.Any() && p.Key.GetSetMethod(false) != null)
        {
          foreach (var propertyMapping in p.Value)
          {
            var val = p.Key.GetValue(entity, null);
            // A null value is always written, which clears the bag entry. A non-null value is
            // written only if its type is serializable and allowed by the mapping; otherwise it is
            // skipped without an error.
            if (val == null || (val.GetType().IsSerializable && propertyMapping.IsAllowedType(val.GetType())))
              item.Properties[propertyMapping.PropertyBagName] = val;
          }
        }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>Determines query output fields based on the specified SharePoint property field mappings.</summary>
    /// <returns>Query output fields.</returns>
    private string InitCAMLViewFields()
    {
      var list = this.List;

      // Grouping by Identifier emits one FieldRef per field, even when several properties map the
      // same field. The first mapping in each group decides whether the identifier is treated as a
      // GUID.
      string[] viewFields = fieldInfos.SelectMany(n => n.Value).GroupBy(n => n.Identifier).Select(n =>
      {
        var mapping = n.First();

        var val = mapping.Identifier;
        if (mapping.IdentifierIsGuid)
        {
          // When IdentifierIsGuid is set, Identifier must be a valid GUID string, or the Guid
          // constructor throws.
          var guid = new Guid(mapping.Identifier);
          // An empty string adds nothing to the concatenation below, so a field missing from the
          // list just drops out of the view fields.
          if (list.Fields.Contains(guid))
            val = list.Fields[guid].InternalName;
          else
            return string.Empty; // Field could have been deleted, so we will leave it out
        }

        return "<FieldRef Name='" + val + "' />";
      }).ToArray();

      // MetaInfo is always requested, because it is the field that backs SPListItem.Properties,
      // which the property bag mappings read.
      return "<FieldRef Name='MetaInfo' />" + string.Concat(viewFields);
    }

    #endregion

    #region Private Members

    /// <summary>FieldInfo configuration between SharePoint field mapping attributes and entity.</summary>
    private readonly Dictionary<PropertyInfo, FieldMappingAttribute[]> fieldInfos;

    /// <summary>FieldInfo configuration between SharePoint permissions mapping attributes and entity.</summary>
    private readonly Dictionary<PropertyInfo, PermissionMappingAttribute[]> permissionInfos;

    /// <summary>FieldInfo configuration between SharePoint property bag mapping attributes and entity.</summary>
    private readonly Dictionary<PropertyInfo, PropertyBagMappingAttribute[]> propertyBagInfos;

    #endregion
  }
}
