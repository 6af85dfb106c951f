/*
 * Base for mapped list-item entities. Attributes link ItemId and ContentTypeId to fields, and link
 * the two permission flags to permission masks with true as the new-item value. The form URLs
 * carry no mapping attribute.
 */
using Microsoft.SharePoint;

namespace Quabeno.Tools.SharePoint.Data
{
    public abstract class EntityBase
    {
        [PermissionMapping(SPBasePermissions.EditListItems, true)]
        public bool UserHasEditPermission { get; internal set; }

        [PermissionMapping(SPBasePermissions.DeleteListItems, true)]
        public bool UserHasDeletePermission { get; internal set; }

        public string FormUrlDisplay { get; internal set; }

        public string FormUrlEdit { get; internal set; }

        [FieldMapping("ID")]
        public int ItemId { get; internal set; }

        [FieldMapping("ContentTypeId")]
        public SPContentTypeId ContentTypeId { get; internal set; }
    }
}
