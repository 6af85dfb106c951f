/*
 * Maps a share list item onto an entity holding download and storage limits with their usage,
 * calculated display fields, owners and members, the folder name, the share link, the time limit
 * and state flags. Each property is bound to a field by internal name.
 */
using System;
using Quabeno.Tools.SharePoint.Data;
using Microsoft.SharePoint;

namespace Quabeno.TalviNia.Data
{
    public class ShareEntity : ItemEntity
    {
        [FieldMapping("LSFP_Limit")]
        public int? Limit { get; set; }

        [FieldMapping("LSFP_LimitStorage")]
        public long? StorageLimit { get; set; }

        [FieldMapping("LSFP_LimitDisplay")]
        public string LimitCalculated { get; private set; }

        [FieldMapping("LSFP_Usage")]
        public int Usage { get; set; }

        [FieldMapping("LSFP_UsageStorage")]
        public long StorageUsage { get; set; }

        [FieldMapping("LSFP_UsageDisplay")]
        public string UsageCalculated { get; private set; }

        [FieldMapping("LSFP_RemainingDisplay")]
        public string RemainingCalculated { get; private set; }

        /// <summary>
        /// Owners and members are each mapped twice to the same field: once as settable plain IDs
        /// and once as a read-only user value collection.
        /// </summary>
        [FieldMapping("LSFP_Owners")]
        public int[] OwnerIds { get; set; }

        [FieldMapping("LSFP_Owners")]
        public SPFieldUserValueCollection Owners { get; private set; }

        [FieldMapping("LSFP_Members")]
        public int[] MemberIds { get; set; }

        [FieldMapping("LSFP_Members")]
        public SPFieldUserValueCollection Members { get; private set; }

        /// <summary>
        /// The item's leaf name holds a GUID. GetFolderId parses it to find the share's folder, and
        /// lookups by hash query this name.
        /// </summary>
        [FieldMapping("FileLeafRef")]
        public string FolderName { get; set; }

        [FieldMapping("LSFP_ShareLink")]
        public UrlValue ShareLink { get; set; }

        /// <summary>
        /// Gets or sets the time limit, when time limit is surpassed the share is no longer valid and the content is therefor not accesible anymore.
        /// </summary>
        /// <value>
        /// The time limit.
        /// </value>
        [FieldMapping("LSFP_TimeLimit")]
        public DateTime? TimeLimit { get; set; }

        [FieldMapping("LSFP_Active")]
        public bool Active { get; set; }

        [FieldMapping("LSFP_Expired")]
        public bool Expired { get; set; }

        [FieldMapping("LSFP_AllowUploads")]
        public bool AllowUploads { get; set; }
    }
}
