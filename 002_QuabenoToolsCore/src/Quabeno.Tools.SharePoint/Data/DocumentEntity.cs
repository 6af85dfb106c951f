namespace Quabeno.Tools.SharePoint.Data
{
    internal class DocumentEntity : ItemEntity
    {
    }
}
