/*
 * Renames share folders to names taken from their share links, inside
 * SPWebExtensions.RunAsElevatedUnsafeUpdate and on the web it passes to the callback. A share is
 * renamed only if its folder name does not parse as a GUID and its link is set. Both the folder's
 * Title and the share's FolderName get the same new value, and a failure on one share is logged
 * before the loop moves on.
 */
namespace Quabeno.TalviNia.Services {
    #region Using Directives
    using System;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    using Quabeno.Tools.SharePoint.Extensions;
    using Quabeno.Tools.Core.Extensions;
    
    using Quabeno.TalviNia.Data;

    #endregion


    public static class UpgradeService {

        // *********************************************************
        #region Region - Methods

        public static void EnsureValidFolderNames(SPWeb web) {

            SPWebExtensions.RunAsElevatedUnsafeUpdate(web, (elvSite, elvWeb) => {

                var repo = new ShareRepository(elvWeb);

                foreach(var share in repo.GetEntities()) {
                    
                    var guid = Guid.Empty;

                    // shares whose folder name is already a GUID are left unchanged
                    if (Guid.TryParse(share.FolderName, out guid))
                        continue;


                    // the last set of chars after = in the share link is used as the new folder name
                    if (!share.ShareLink.Url.IsNullOrWhitespace()) {
                        // A link ending in "=AbC12" gives the name "abc12", since the value is
                        // lower-cased invariantly.
                        var name = share.ShareLink.Url.StringAfterLast("=").ToLowerInvariant();
                        var oldFolderName = share.FolderName;
                        var folder = FolderService.GetFolder(elvWeb, oldFolderName);

                        // A share whose folder cannot be found is skipped without logging.
                        if (folder != null) {
                            try {
                                LoggingService.Instance.LogMedium( string.Format("Renaming share/folder from '{0}' to '{1}'.", oldFolderName, name));

                                // folder
                                folder.Item[SPBuiltInFieldId.Title] = name;
                                // The folder item is saved first, then the share record is updated
                                // with the same name.
                                folder.Item.Update();

                                // share
                                share.FolderName = name;
                                repo.Update(share);
                            }
                            catch (Exception ex) {
                                LoggingService.Instance.LogUnexpected( string.Format("Error renaming share/folder from '{0}' to '{1}'.   {2}", oldFolderName, name, ex.ToString()));
                            }
                        }
                    }
                }


            });




        }

        #endregion

    }
}
