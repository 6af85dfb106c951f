/*
 * Represents a SharePoint list item as an entity whose properties are each tied to a field id by a
 * FieldMapping attribute.
 */
using System;

namespace Quabeno.Tools.SharePoint.Data
{
    public class ItemEntity : EntityBase
    {
        [FieldMapping("fa564e0f-0c70-4ab9-b863-0177e6ddd247")]
        public string Title { get; set; }

        /// <summary>
        /// This and the later properties have internal setters, so outside this assembly they are
        /// read-only and only Title can be assigned.
        /// </summary>
        [FieldMapping("1df5e554-ec7e-46a6-901d-d85a3881cb18")]
        public int AuthorId { get; internal set; }

        [FieldMapping("8c06beca-0777-48f7-91c7-6da68bc07b69")]
        public DateTime DateCreated { get; internal set; }

        [FieldMapping("d31655d1-1d5b-4511-95a1-7a09e9b75bf2")]
        public int EditorId { get; internal set; }

        [FieldMapping("28cf69c5-fa48-462a-b5cd-27b6f9d2bd5f")]
        public DateTime DateModified { get; internal set; }

        [FieldMapping("7841bf41-43d0-4434-9f50-a673baef7631")]
        public int ItemVersionId { get; internal set; }
    }
}
