namespace Quabeno.TalviNia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint;

    using Quabeno.TalviNia.Services;
    using Tools.SharePoint.Extensions;

    /// <summary>
    /// TalviNia SPFolder extensions.
    /// </summary>
    public static class SPFolderExtensions
    {
        /// <summary>
        /// Get the size of the folder (overall file size).
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <returns>Overall size of the files in the folder.</returns>
        public static long GetSize(this SPFolder folder)
        {
            long size = 0;
            // GetFiles returns only existing files and an empty array for a null or missing
            // folder, so such a folder sizes to 0.
            SPFile[] files = folder.GetFiles();

            foreach (SPFile file in files)
            {
                if (file.Exists)
                {
                    size += file.Length;
                }
            }

            return size;
        }

        /// <summary>
        /// Gets the file by name.
        /// Search for files in a folder using the specified name
        /// </summary>
        /// <param name="folder">The folder</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>Returns the first found match or null.</returns>
        public static SPFile GetFileByName(this SPFolder folder, string fileName)
        {
            // Prefix match, case-sensitive and culture-sensitive: "report" matches both
            // "report.docx" and "report2.pdf", and the first in collection order wins. A null
            // fileName throws once the folder has any files.
            return folder.GetFiles().FirstOrDefault(f => f.Name.StartsWith(fileName) && f.Exists);
        }

        /// <summary>
        /// Gets the file by id.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="id">The SPFile id.</param>
        /// <returns>The SPFile with the given id (if found).</returns>
        public static SPFile GetFileById(this SPFolder folder, int id)
        {
            // Item IDs are positive, so ids of 0 or below are answered with null without scanning
            // the folder.
            if (id > 0)
            {
                // Every call enumerates the whole folder and loads each file's list item until a
                // match is found.
                return folder.GetFiles().FirstOrDefault(f => f.Item.ID == id && f.Exists);
            }

            return null;
        }

        /// <summary>
        /// Gets the file by the unique id.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="uid">The SPFile guid.</param>
        /// <returns>The SPFile with the given guid (if  found).</returns>
        public static SPFile GetFileByUniqueId(this SPFolder folder, Guid uid)
        {
            return folder.GetFiles().FirstOrDefault(f => f.UniqueId == uid && f.Exists);
        }

        /// <summary>
        /// Gets files with the given ids.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="ids">The array of file ids.</param>
        /// <returns>The SPFiles with the ids found, null or empty array.</returns>
        public static SPFile[] GetFilesByIds(this SPFolder folder, int[] ids)
        {
            List<SPFile> files = new List<SPFile>();

            // A null ids array throws. Each id rescans the folder, and a duplicated id adds the
            // same file twice. The result is never null; it is empty when nothing matches.
            foreach (int id in ids)
            {
                if (id > 0)
                {
                    SPFile f = GetFileById(folder, id);
                    if (f != null)
                    {
                        files.Add(f);
                    }
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Gets files with the given unique ids.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="ids">The array of file's unique ids.</param>
        /// <returns>The SPFiles with the ids found, null or empty array.</returns>
        public static SPFile[] GetFilesByUids(this SPFolder folder, Guid[] ids)
        {
            List<SPFile> files = new List<SPFile>();

            // Order of ids is kept and duplicates are repeated; Guid.Empty and unknown ids are
            // skipped.
            foreach (Guid uid in ids)
            {
                SPFile f = GetFileByUniqueId(folder, uid);
                if (f != null)
                {
                    files.Add(f);
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Gets the file count display text.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="additionalItemCount">The additional item count. E.g. uploaded files in the current batch which might not even have been saved in the library yet (empty string, if folder is null).</param>
        /// <returns>Returns the file count display text / a fancy count display string.</returns>
        public static string GetFileCountDisplayText(this SPFolder folder, int additionalItemCount)
        {
            string countDisplayText = string.Empty;

            // A null folder yields an empty string rather than a count.
            if (folder != null)
            {
                int count = folder.ItemCount + additionalItemCount;
                // Only exactly 1 takes the singular: ItemCount 0 plus 1 additional gives "1
                // <singular>", while 0 or a negative sum takes the plural.
                if (count == 1)
                {
                    countDisplayText = count + " " + LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_FileSingular");
                }
                else
                {
                    countDisplayText = count + " " + LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_FilePlural");
                }
            }

            return countDisplayText;
        }

        /// <summary>
        /// Gets the files of a folder as an array.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <returns>The SPFiles in the folder, or in case of an error an empty array.</returns>
        public static SPFile[] GetFiles(this SPFolder folder)
        {
            try
            {
                // Never returns null, so callers enumerate the result without checks.
                if (folder != null && folder.Exists)
                {
                    List<SPFile> fileCol = new List<SPFile>();
                    if (folder.Files != null)
                    {
                        foreach (SPFile file in folder.Files)
                        {
                            if (file.Exists)
                            {
                                fileCol.Add(file);
                            }
                        }

                        return fileCol.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers cannot tell a failure from an empty
                // folder.
                LoggingService.Instance.LogUnexpected("Error getting files from folder with exception, " + e);
            }

            return new SPFile[0];
        }

        /// <summary>
        /// Updates a folder unsafely.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="fields">The dictionary, containing the field guid and the new value.</param>
        /// <param name="properties">The dictionary, containing the property key and the new value.</param>
        public static void UpdateFolderUnsafe(this SPFolder folder, Dictionary<Guid, object> fields, Dictionary<string, object> properties)
        {
            if (folder.Exists)
            {
                // The original flag is saved so the finally block restores it even on failure,
                // keeping the setting of an outer caller that already enabled it.
                bool originalAllowUnsafeUpdatesFlag = folder.ParentWeb.AllowUnsafeUpdates;
                try
                {
                    SPListItem folderItem = folder.Item;
                    folder.ParentWeb.AllowUnsafeUpdates = true;

                    if (folderItem != null)
                    {
                        if (fields != null && fields.Count > 0)
                        {
                            foreach (KeyValuePair<Guid, object> field in fields)
                            {
                                // Keys not among the item's fields are skipped silently.
                                if (folderItem.Fields.Contains(field.Key))
                                {
                                    folderItem[field.Key] = field.Value;
                                }
                            }

                            // Field values and property-bag values are saved by two separate
                            // updates, so a failure in the second leaves the first committed.
                            folderItem.Update();
                        }

                        if (properties != null && properties.Count > 0)
                        {
                            foreach (KeyValuePair<string, object> prop in properties)
                            {
                                folder.Properties[prop.Key] = prop.Value;
                            }

                            folder.Update();
                        }
                    }
                    else
                    {
                        // Without a list item, neither fields nor properties are written.
                        LoggingService.Instance.LogHigh("Error: Can not create folder in " + typeof(SPFolderExtensions).FullName + ".UpdateFolderUnsafe, the list item of the folder was null.");
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and not rethrown; the caller gets no signal of
                    // failure.
                    LoggingService.Instance.LogUnexpected(typeof(SPFolderExtensions).FullName + ".UpdateFolderUnsafe Exception: " + e.ToString());
                }
                finally
                {
                    folder.ParentWeb.AllowUnsafeUpdates = originalAllowUnsafeUpdatesFlag;
                }
            }
        }

        /// <summary>
        /// Executes a given action and sets the ParentWeb's AllowUnsafeUpdates to true, resetting it after execution.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="action">The action to execute.</param>
        public static void ExecuteUnsafeAction(this SPFolder folder, Action<SPFolder> action)
        {
            // A missing folder or null action does nothing; a null folder throws here.
            if (folder.Exists && action != null)
            {
                bool originalAllowUnsafeUpdatesFlag = folder.ParentWeb.AllowUnsafeUpdates;
                try
                {
                    folder.ParentWeb.AllowUnsafeUpdates = true;
                    action.Invoke(folder);
                }
                catch (Exception e)
                {
                    // Exceptions from the action are logged and swallowed.
                    LoggingService.Instance.LogUnexpected(e.ToString());
                }
                finally
                {
                    folder.ParentWeb.AllowUnsafeUpdates = originalAllowUnsafeUpdatesFlag;
                }
            }
        }

        /// <summary>
        /// Runs the on elevated folder web.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="action">The action, containing the site, web and the folder.</param>
        public static void RunOnElevatedFolderWeb(this SPFolder folder, Action<SPSite, SPWeb, SPFolder> action)
        {
            if (folder != null && folder.Exists && action != null)
            {
                // Objects from the caller's context keep the caller's permissions, so the folder
                // is looked up again on the elevated web.
                folder.ParentWeb.RunAsElevatedUnsafeUpdate((elvSite, elvWeb) =>
                {
                    Guid folderId = Guid.Empty;
                    // The folder's name is read as its GUID. TryParse leaves Guid.Empty on a
                    // non-GUID name, and the action runs only if FolderService.GetFolder still
                    // returns a folder.
                    Guid.TryParse(folder.Name, out folderId);
                    SPFolder elvFolder = FolderService.GetFolder(elvWeb, folderId);

                    if (elvFolder != null)
                    {
                        action.Invoke(elvSite, elvWeb, elvFolder);
                    }
                });
            }
        }

        /// <summary>
        /// Deletes all files in the given folder.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        public static void DeleteFiles(this SPFolder folder)
        {
            if (folder != null && folder.Exists)
            {
                // ToArray snapshots the collection first, because deleting while enumerating the
                // live SPFileCollection would change it mid-iteration.
                foreach (SPFile file in folder.Files.Cast<SPFile>().ToArray())
                {
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes files with the given file ids in the given folder.
        /// </summary>
        /// <param name="folder">The SPFolder.</param>
        /// <param name="fileIds">Array of files ids to delete.</param>
        public static void DeleteFiles(this SPFolder folder, int[] fileIds)
        {
            if (folder != null && folder.Exists)
            {
                // A null fileIds array throws. Ids of 0 or below and ids not found in this folder
                // are ignored.
                foreach (SPFile file in folder.GetFilesByIds(fileIds))
                {
                    if (file.Exists)
                    {
                        file.Delete();
                    }
                }
            }
        }
    }
}
