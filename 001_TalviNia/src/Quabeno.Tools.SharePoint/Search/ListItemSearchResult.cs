using Quabeno.Tools.Core.Extensions;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using System;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// Class repsenting a list item search result based <see cref="SearchResult" />.
    /// </summary>
    internal class ListItemSearchResult : SearchResult
    {
        /// <summary>
        /// [Read only] Proeprty returning ` ListItemID `.
        /// <para />
        /// Value mapped to ` ListItemID ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("ListItemID")]
        public int ListItemId { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` ListID `.
        /// <para />
        /// Value mapped to ` ListID ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("ListID")]
        public Guid ListID { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` SiteName `.
        /// <para />
        /// Value mapped to ` SiteName ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("SiteName")]
        public string SiteUrl { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` SiteTitle `.
        /// <para />
        /// Value mapped to ` SiteTitle ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("SiteTitle")]
        public string SiteTitle { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` ContentTypeId `.
        /// <para />
        /// Value mapped to ` ContentTypeId ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("ContentTypeId")]
        public string ContentTypeId { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` Created `.
        /// <para />
        /// Value mapped to ` Created ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("Created")]
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` AuthorOWSUSER `.
        /// <para />
        /// Value mapped to ` AuthorOWSUSER ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("AuthorOWSUSER")]
        public UserValue CreatedBy { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` EditorOWSUSER `.
        /// <para />
        /// Value mapped to ` EditorOWSUSER ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("EditorOWSUSER")]
        public UserValue ModifiedBy { get; set; }

        /// <summary>
        /// [Read only] Proeprty returning ` LastModifiedTime `.
        /// <para />
        /// Value mapped to ` LastModifiedTime ` managed property using attribute core <see cref="ManagedPropertyMappingAttribute" />.
        /// </summary>
        [ManagedPropertyMapping("LastModifiedTime")]
        public DateTime ModifiedDate { get; set; }
    }
}
