/*
 * Adds to the item entity a FileRef property mapped by internal field name.
 */
namespace Quabeno.Tools.SharePoint.Data
{
    public class DocumentEntity : ItemEntity
    {
        [FieldMapping("FileRef")]
        public string FileRef { get; set; }
    }
}
