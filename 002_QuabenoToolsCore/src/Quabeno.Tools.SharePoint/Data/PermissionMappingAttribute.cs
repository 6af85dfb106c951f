/*
 * Links an entity property to a SharePoint permission mask and to the value that property takes
 * for a new item. HasPermissions asks the list item whether the current user holds the permissions
 * in the mask.
 */
using System;

using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    internal class PermissionMappingAttribute : Attribute
    {
        #region CONSTRUCTORS

        public PermissionMappingAttribute(SPBasePermissions permissionMask, bool newItemValue)
        {
            this.PermissionMask = permissionMask;
            this.NewItemValue = newItemValue;
        }

        #endregion

        #region PROPERTIES

        public virtual SPBasePermissions PermissionMask { get; private set; }
        public virtual bool NewItemValue { get; private set; }

        #endregion

        #region METHODS

        internal bool HasPermissions(SPListItem listItem)
        {
            return listItem.DoesUserHavePermissions(this.PermissionMask);
        }
        #endregion
    }
}
