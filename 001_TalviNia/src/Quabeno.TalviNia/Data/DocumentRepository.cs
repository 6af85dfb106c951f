/*
 * Loads documents from a SharePoint list, bound to the built-in document content type, either by
 * item ID or by containing folder. Both paths build a CAML query with recursive scope and hand it
 * to the base repository's GetEntities.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Quabeno.Tools.SharePoint.Data;
using Quabeno.Tools.SharePoint.Services;
using System.Collections.Generic;
using Quabeno.TalviNia.Services;
using System.Globalization;

namespace Quabeno.TalviNia.Data
{
    public class DocumentRepository : ReflectionRepositoryBase<DocumentEntity>
    {
        public DocumentRepository(SPList list)
            : base(list, SPBuiltInContentTypeId.Document)
        {
        }
        public DocumentEntity[] GetEntitiesByIds(IEnumerable<int> itemIds)
        {
            var ids = new int[] {};
            // Non-positive and repeated IDs are dropped first. If nothing is left, or the input is
            // null, the method returns an empty array with no query.
            if (itemIds == null || (ids = itemIds.Where(n => n > 0).Distinct().ToArray()).Length == 0)
                return new DocumentEntity[] {};

            var retVal = new List<DocumentEntity>();

            // IDs are sent in batches of at most 50 per In clause, one query each, so 120 IDs make
            // queries of 50, 50 and 20. Results are appended batch by batch, so their order
            // follows the queries, not the input.
            for (int i = 0; i < ids.Length; i += 50)
            {
                var values = String.Concat(
                    ids.Skip(i).Take(50).Select(
                        n => "<Value Type='Integer'>" + n.ToString(CultureInfo.InvariantCulture) + "</Value>"
                    ).ToArray()
                );

                var query = new SPQuery()
                {
                    Query = @"<Where><In><FieldRef Name='ID' /><Values>" + values + @"</Values></In></Where>",
                    ViewAttributes = "Scope=\"RecursiveAll\""
                };

                retVal.AddRange(GetEntities(query));
            }

            return retVal.ToArray();
        }
        public DocumentEntity[] GetDocumentsInFolder(string folderUrl)
        {
            if (string.IsNullOrWhiteSpace(folderUrl))
                return new DocumentEntity[] { };

            // FileDirRef must equal the escaped folder path exactly, so only items directly inside
            // that folder are returned.
            SPQuery query = new SPQuery()
            {
                Query = string.Format(@"<Where>
                            <Eq>
                                <FieldRef ID='{0}' />    
                                <Value Type='Text'>{1}</Value>
                            </Eq>
                        </Where>", SPBuiltInFieldId.FileDirRef, System.Security.SecurityElement.Escape(folderUrl)),
                ViewAttributes = "Scope='RecursiveAll'"
            };

            return GetEntities(query);
        }
    }
}
