using Quabeno.Tools.Core.Extensions;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using System;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Class repsenting a task search result based on <see cref="ListItemSearchResult" />.
    /// </summary>
    internal class TaskSearchResult : ListItemSearchResult
    {
        /// <summary>
        /// [Read only] Proeprty returning ` DueDateOWSDATE `.
        /// <para />
        /// Value mapped to ` DueDateOWSDATE ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("DueDateOWSDATE")]
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` AssignedToOWSUSER `.
        /// <para />
        /// Value mapped to ` AssignedToOWSUSER ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("AssignedToOWSUSER")]
        public UserValueCollection AssignedTo { get; set; }
    }
}
