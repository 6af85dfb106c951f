/*
 * Creates repository objects over lists of a web and maps a share folder back to its share record.
 * Each factory returns null when the list is missing, and the Guid-based ones also log and return
 * null on any exception, so callers must check the result.
 */
namespace Quabeno.TalviNia.Services {
    #region Using Directives
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;

    using Quabeno.TalviNia.Data;
    using Quabeno.Tools.SharePoint;
    using Quabeno.Tools.SharePoint.Extensions;
    #endregion

    public static class RepositoryService {


        // *********************************************************
        #region Region - Methods

        public static ShareRepository CreateShareRepository(SPWeb web) {

            // Looks the library up by the TalviNiaShares name that ProvisioningService creates,
            // and returns null when it has not been provisioned.
            var list = web.TryGetList("TalviNiaShares");
            if (list == null)
                return null;

            return new ShareRepository(list);
        }

        public static DocumentRepositoryExternal CreateExternalDocumentRepository(SPWeb web, Guid libraryId) { 
            // Errors from the list lookup or from the repository constructor are logged and become
            // a null result; the two factories below follow the same pattern.
            try {
                var library = web.Lists[libraryId];
                if (library != null)
                    return new DocumentRepositoryExternal(library);
            }
            catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Error creating external document repository, with exception " + ex.ToString());
            }
            return null;
        }

        public static DocumentRepository CreateDocumentRepository(SPWeb web, Guid libraryId) {
            try {
                var library = web.Lists[libraryId];
                if (library != null)
                    return new DocumentRepository(library);
            }
            catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Error creating document repository, with exception " + ex.ToString());
            }
            return null;
        }

        public static DocumentLinkRepository CreateDocumentLinkRepository(SPWeb web, Guid libraryId) {
            try {
                var library = web.Lists[libraryId];
                if (library != null)
                    return new DocumentLinkRepository(library);
            }
            catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Error creating document link repository, with exception " + ex.ToString());
            }
            return null;
        }








        /// <summary>
        /// Uses the folder's list item ID as the share id, so this only works for folders in the
        /// share library of the folder's own web. It returns null for a null or non-existent
        /// folder, or when that library is missing.
        /// </summary>
        public static ShareEntity GetEntityFromFolder(SPFolder folder) {
            
            if (folder != null && folder.Exists) {
                var shareRepo = CreateShareRepository(folder.ParentWeb);
                if (shareRepo != null)
                    return shareRepo.GetEntityById(folder.Item.ID);
            }

            return null;

        }
        #endregion

    }
}
