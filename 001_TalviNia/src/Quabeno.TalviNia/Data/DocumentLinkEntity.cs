/*
 * Maps a link-to-document list item onto an entity that carries the linked file's URL and size,
 * each bound to its field by ID.
 */
using Microsoft.SharePoint;
using Quabeno.Tools.SharePoint.Data;

namespace Quabeno.TalviNia.Data
{
    public class DocumentLinkEntity : DocumentEntity
    {
        [FieldMapping("c29e077d-f466-4d8e-8bbe-72b66c5f205c")]
        public SPFieldUrlValue FileUrl { get; set; }

        [FieldMapping("8fca95c0-9b7d-456f-8dae-b41ee2728b85")]
        public long FileSize { get; set; }
    }
}
