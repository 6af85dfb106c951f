/*
 * Reads link-to-document items from a SharePoint list, bound to the built-in link content type,
 * and returns those whose directory path equals a given folder.
 */
using System;
using Microsoft.SharePoint;
using Quabeno.Tools.SharePoint.Data;
using Quabeno.Tools.SharePoint.Services;

namespace Quabeno.TalviNia.Data
{
    public class DocumentLinkRepository : ReflectionRepositoryBase<DocumentLinkEntity>
    {
        public DocumentLinkRepository(SPList list)
            : base(list, SPBuiltInContentTypeId.LinkToDocument)
        {
        }
        public DocumentLinkEntity[] GetLinksInFolder(string folderUrl)
        {
            // A null, empty or blank folder yields an empty array without running any query.
            if (string.IsNullOrWhiteSpace(folderUrl))
                return new DocumentLinkEntity[] { };

            // The folder path is XML-escaped before it goes into the CAML. The recursive scope
            // lets the query reach below the list root, and the Eq on FileDirRef keeps only direct
            // children of that folder.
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
