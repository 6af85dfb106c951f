using Quabeno.TalviNia.Data;
using Quabeno.Tools.SharePoint.Data;
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;

namespace Quabeno.TalviNia.Services
{
    /// <summary>
    /// Provides operaions on SPFolder
    /// </summary>
    public static class FileService
    {
        /// <summary>
        /// These are filled from the web application on the first IsUserUploadAllowed call and are
        /// never refreshed afterwards in this process.
        /// </summary>
        public static string[] BlockedFileTypes { get; private set; }

        public static string[] WebFileExtensions { get; private set; }

        #region Private Fields

        /// <summary>
        /// Html page template for redirecting SPFile (viewing link)
        /// </summary>
        private static string RedirectAspxPage
        {
            // This is a composite format string: {0} is the link target URL, {1} is the assembly
            // full name, and {2} is the file extension for the icon overlay. Any literal brace
            // added to the template must be doubled, or string.Format will throw.
            get
            {
                StringBuilder redirectAspxPage = new StringBuilder();
                redirectAspxPage.Append("<%@ Assembly Name='{1}' %>");
                redirectAspxPage.Append("<%@ Register TagPrefix='SharePoint' Namespace='Microsoft.SharePoint.WebControls' Assembly='Microsoft.SharePoint' %>");
                redirectAspxPage.Append("<%@ Import Namespace='System.IO' %>");
                redirectAspxPage.Append("<%@ Import Namespace='Microsoft.SharePoint' %>");
                redirectAspxPage.Append("<%@ Import Namespace='Microsoft.SharePoint.Utilities' %>");
                redirectAspxPage.Append("<%@ Import Namespace='Microsoft.SharePoint.WebControls' %>");
                redirectAspxPage.Append("<html xmlns:mso=\"urn:schemas-microsoft-com:office:office\" xmlns:msdt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\">");
                redirectAspxPage.Append("<head>");
                redirectAspxPage.Append("<meta name=\"WebPartPageExpansion\" content=\"full\" /> <meta name='progid' content='SharePoint.Link' /> ");
                redirectAspxPage.Append("<!--[if gte mso 9]><SharePoint:CTFieldRefs runat=server Prefix=\"mso:\" FieldList=\"FileLeafRef,URL\"><xml>");
                redirectAspxPage.Append("<mso:CustomDocumentProperties>");
                // The URL field text uses the "url, description" form, and both parts take the
                // target URL.
                redirectAspxPage.Append("<mso:URL msdt:dt=\"string\">{0}, {0}</mso:URL>");
                redirectAspxPage.Append("<mso:IconOverlay msdt:dt=\"string\">|{2}|linkoverlay.gif</mso:IconOverlay>");
                redirectAspxPage.Append("</mso:CustomDocumentProperties>");
                redirectAspxPage.Append("</xml></SharePoint:CTFieldRefs><![endif]-->");
                redirectAspxPage.Append("</head>");
                redirectAspxPage.Append("<body>");
                redirectAspxPage.Append("<form id='Form1' runat='server'>");
                // When the page is opened, UrlRedirector sends the browser to the item's URL field
                // value.
                redirectAspxPage.Append("<SharePoint:UrlRedirector id='Redirector1' runat='server' />");
                redirectAspxPage.Append("</form>");
                redirectAspxPage.Append("</body>");
                redirectAspxPage.Append("</html>");
                return redirectAspxPage.ToString();
            }
        }

        #endregion Private Fields

        /// <summary>
        /// Send stream to download
        /// </summary>
        public static bool StreamDownload(Page page, string fileName, Stream dataStream)
        {
            bool fileWasDownloaded = false;

            try
            {
                // A null response, a null stream or an empty stream counts as failure and is only
                // logged; nothing is written to the response.
                if (page.Response != null && dataStream != null && dataStream.Length > 0)
                {
                    // The stream is rewound so that bytes the caller has already read or written
                    // are still sent.
                    dataStream.Position = 0;
                    long fileSize = dataStream.Length;
                    // Clearing the response drops anything already buffered, so only the file
                    // bytes follow the headers.
                    page.Response.Clear();
                    page.Response.Cookies.Add(GenerateCookie(true, 20));
                    // With buffering off, the data goes straight to the client instead of being
                    // held in memory. This is why Content-Length is set explicitly.
                    page.Response.Buffer = false;
                    page.Response.ContentType = "application/octet-stream";
                    page.Response.AddHeader("Content-Length", fileSize.ToString());
                    // The percent-encoded filename* form carries non-ASCII names; the plain
                    // filename is the fallback for clients that ignore it.
                    page.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName));
                    dataStream.CopyTo(page.Response.OutputStream, Constants.DownloadBufferSize);
                    page.Response.Flush();
                    // The stream is disposed before End, because Response.End raises
                    // ThreadAbortException and no code after it runs.
                    dataStream.Dispose();
                    page.Response.End();
                    fileWasDownloaded = true;
                }
                else
                {
                    LoggingService.Instance.LogHigh("Failed to initialize download stream for file \"" + (fileName ?? string.Empty) + "\"");
                    fileWasDownloaded = false;
                }
            }
            catch (ThreadAbortException threadAbortEx)
            {
                // Response.End finishes by raising ThreadAbortException, so this handler also runs
                // after every completed download. The runtime rethrows the exception when this
                // block exits.
                LoggingService.Instance.LogUnexpected("Download thread aborted: " + threadAbortEx.ToString());
                // A FileStream source is deleted here. Only pass a stream whose backing file may
                // be removed.
                if (dataStream is FileStream)
                {
                    // Clean Up if Download is Cancelled
                    string filePath = ((FileStream)dataStream).Name;
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogUnexpected("Error generating file stream: " + ex.ToString());
            }

            return fileWasDownloaded;
        }

        /// <summary>
        /// Generate download cookie
        /// </summary>
        public static HttpCookie GenerateCookie(bool value, int timeOutInMinutes)
        {
            // The cookie value is "True" or "False", and it expires relative to local server time.
            return new HttpCookie("downloaded")
            {
                Value = Convert.ToString(value),
                Expires = DateTime.Now.AddMinutes(timeOutInMinutes)
            };
        }

        /// <summary>
        /// Check whether the given file is "Link to Document"
        /// </summary>
        public static bool IsLinkToDocument(SPFile file)
        {
            // A null file, a file without a list item or a file that does not exist is never
            // reported as a link.
            if (file != null && file.Item != null && file.Exists)
            {
                // IsChildOf makes content types derived from Link to Document count as well.
                return file.Item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.LinkToDocument);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// If the given file is a link to document, resolve this link to the original file.
        /// </summary>
        /// <param name="file">Link to document</param>
        /// <param name="owner">Owner of the drop off library</param>
        /// <param name="fileAction">Action to execute with the original file</param>
        /// <returns>True if a operation was performed on the resolved file, otherwise false</returns>
        public static bool ResolveLinkToDocument(SPFile file, SPUser owner, Action<SPFile> fileAction)
        {
            if (IsLinkToDocument(file) && owner != null)
            {
                SPFieldUrlValue urlValue = new SPFieldUrlValue(Convert.ToString(file.Item[SPBuiltInFieldId.URL]));
                if (urlValue != null)
                {
                    // Save and invert flag previously to this action in case we don't have owner permission. (see catch UnauthorizedAccessException)
                    bool executeAccessDeniedCatch = SPSecurity.CatchAccessDeniedException;
                    try
                    {
                        // With this flag off, access denied surfaces as
                        // UnauthorizedAccessException instead of SharePoint redirecting to its
                        // access denied page.
                        SPSecurity.CatchAccessDeniedException = false;
                        // The site is opened with the owner's token, so the linked file is read
                        // with the owner's permissions rather than the current user's.
                        using (SPSite webSite = new SPSite(urlValue.Url, owner.UserToken))
                        {
                            using (SPWeb linkWeb = webSite.OpenWeb())
                            {
                                SPFile linkedFile = linkWeb.GetFile(urlValue.Url);
                                if (linkedFile != null && linkedFile.Exists)
                                {
                                    fileAction(linkedFile);
                                    // The site and web are disposed as this returns, so fileAction
                                    // must not keep linkedFile beyond the call.
                                    return true;
                                }
                            }
                        }
                    }
                    // UnauthorizedAccessException can be thrown of the owner does not have view permissions in the original webs when trying to get the original file
                    catch (UnauthorizedAccessException uae)
                    {
                        LoggingService.Instance.LogUnexpected("Error getting linked file (Unauthorized): " + uae.ToString());
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Instance.LogUnexpected("Error getting linked file (Other): " + ex.ToString());
                    }
                    finally
                    {
                        // The flag is restored on every path, including the early return, so it is
                        // not left off for the rest of the request.
                        SPSecurity.CatchAccessDeniedException = executeAccessDeniedCatch;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Create document "Link to Document" in given folder recreating the folder structure of the original path.
        /// </summary>
        /// <param name="targetFolder">Folder in which the the link to documents are created</param>
        /// <param name="fileWeb">Absolute url of the (drop-off) library in which the documents are</param>
        /// <param name="docs">DocumentEntity which are directly in the (drop-off) library (NOT in folders)</param>
        /// <param name="docLinks">DocumentLinkEntity which are in (drop-off) library in folders</param>
        /// <returns>An list of messages for possible errors during linking the files</returns>
        public static string[] CreateLinksInFolder(SPFolder targetFolder, SPWeb fileWeb, DocumentEntity[] docs, DocumentLinkEntity[] docLinks)
        {
            // Each file's failure adds one message and does not stop the others. If the
            // preconditions fail, the result is an empty array with no message.
            List<string> errorMessages = new List<string>();

            try
            {
                // Order the links by FileUrl to group similar subsite accesses together and prevent overhead
                docLinks = docLinks.OrderBy(dl => dl.FileUrl.Url).ToArray();

                if (targetFolder != null && targetFolder.Exists && fileWeb != null && fileWeb.Exists && docs != null && docLinks != null && targetFolder.ParentWeb != null)
                {
                    Dictionary<string, List<DocumentLinkEntity>> docLinksInSubsite = new Dictionary<string, List<DocumentLinkEntity>>();
                    if (docLinks.Length > 0)
                    {
                        // bundle links in the same subsite
                        foreach (DocumentLinkEntity link in docLinks)
                        {
                            // Links are keyed by the URL before the last slash, so one SPSite and
                            // SPWeb are opened per folder. For example, ".../Lib/f/x.doc" and
                            // ".../Lib/f/y.doc" share the key ".../Lib/f".
                            string linkParentFolder = SPUtility.GetUrlDirectory(link.FileUrl.Url);
                            if (!docLinksInSubsite.ContainsKey(linkParentFolder))
                            {
                                docLinksInSubsite.Add(linkParentFolder, new List<DocumentLinkEntity>());
                            }
                            docLinksInSubsite[linkParentFolder].Add(link);
                        }
                    }

                    // Save and invert flag previously to this action in case we don't have to see folder content (see catch UnauthorizedAccessException)
                    // Exception may appear when owner does not have permission to read the folder (where the file was dropped off) anymore
                    bool executeAccessDeniedCatch = SPSecurity.CatchAccessDeniedException;
                    try
                    {
                        SPSecurity.CatchAccessDeniedException = false;
                        // Get documents links in the same subsite and add respective links to current folder
                        foreach (KeyValuePair<string, List<DocumentLinkEntity>> docDirPair in docLinksInSubsite)
                        {
                            // The site is opened from the folder URL, and OpenWeb returns the web
                            // containing that folder.
                            using (SPSite subSite = new SPSite(docDirPair.Key))
                            {
                                using (SPWeb subWeb = subSite.OpenWeb())
                                {
                                    foreach (DocumentLinkEntity link in docDirPair.Value)
                                    {
                                        bool success = true;
                                        try
                                        {
                                            SPFile subFile = subWeb.GetFile(link.FileUrl.Url);
                                            // A missing file, or a name already present in the
                                            // target folder, also returns false and is reported as
                                            // an access error.
                                            success = AddDocumentLinkToFolder(targetFolder, subFile);
                                        }
                                        catch (Exception exDocLink)
                                        {
                                            success = false;
                                            LoggingService.Instance.LogUnexpected("Error accessing file " + link.FileUrl.Url + " with exception, " + exDocLink.ToString());
                                        }

                                        if (!success)
                                        {
                                            errorMessages.Add(string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FileAccess"), link.FileUrl.Url));
                                        }
                                    }
                                }
                            }
                        }

                        // Add direct documents links to target folder
                        foreach (DocumentEntity doc in docs)
                        {
                            bool success = true;
                            try
                            {
                                SPFile subFile = fileWeb.GetFile(doc.FileRef);
                                success = AddDocumentLinkToFolder(targetFolder, subFile);
                            }
                            catch (Exception exDocLink)
                            {
                                success = false;
                                LoggingService.Instance.LogUnexpected("Error accessing file " + doc.FileRef + " with exception, " + exDocLink.ToString());
                            }
                            if (!success)
                            {
                                // The message shows the web URL joined with FileRef.
                                errorMessages.Add(string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FileAccess"), fileWeb.Url + doc.FileRef));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception outside the per-file handlers, such as failing to open a
                        // site, ends all remaining groups and direct documents. It is only logged,
                        // and the messages gathered so far are kept.
                        LoggingService.Instance.LogUnexpected("Error access document link file web with exception " + ex.ToString());
                    }
                    finally
                    {
                        SPSecurity.CatchAccessDeniedException = executeAccessDeniedCatch;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogUnexpected("Error creating file link: " + ex.ToString());
            }

            return errorMessages.ToArray();
        }

        /// <summary>
        /// Check whether the current user is allowed to upload files with the passed extension.
        /// </summary>
        /// <param name="folder">The folder the file will be uploaded into</param>
        /// <param name="userLogin">Login of the user uploading the file</param>
        /// <param name="fileExtension">File extension of the file to upload</param>
        /// <returns>True when the upload is allowed, otherwise false</returns>
        public static bool IsUserUploadAllowed(SPFolder folder, string userLogin, string fileExtension)
        {
            // The first call reads SPContext.Current.Web, so it must happen within a SharePoint
            // request.
            if (BlockedFileTypes == null || WebFileExtensions == null)
            {
                Quabeno.Tools.SharePoint.Extensions.SPWebExtensions.RunAsElevatedUnsafeUpdate(
                    SPContext.Current.Web,
                    delegate (SPSite elvSite, SPWeb elvWeb)
                    {
                        SPWebApplication elvApp = elvSite.WebApplication;
                        // The names are copied into plain arrays, so later checks do not touch the
                        // web application object.
                        BlockedFileTypes = new List<string>(elvApp.BlockedFileExtensions).ToArray();
                        WebFileExtensions = new List<string>(elvApp.WebFileExtensions).ToArray();
                    });
                    
            }

            // All dots are removed. For example, ".aspx" becomes "aspx", and a name without an
            // extension gives an empty string.
            string extension = fileExtension.Replace(".", string.Empty);

            bool allowed = true;

            // Check if the extension is a web filetype and then check web permissions
            if (WebFileExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                // Web file types additionally require AddAndCustomizePages for this login on the
                // folder's web.
                allowed &= UserCanUploadWebFiles(folder.ParentWeb, userLogin);
            }

            // Check if the extension is in the list of blocked file extensions defined at the web application administration
            if (BlockedFileTypes.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                allowed = false;
            }

            return allowed;
        }

        /// <summary>
        /// File upload: Add file to folder in web
        /// </summary>
        /// <param name="web">equals page.Web</param>
        /// <param name="entity">Additional file upload information, used for notification</param>
        /// <param name="page">The web page that is uploading the file (required for executing as a long operation; null results in direct upload)</param>
        /// <param name="targetFolder">The folder into which the file is to be uploaded</param>
        /// <param name="file">File to be uploaded</param>
        /// <param name="redirectUrl">Url to redirect to after upload is complete</param>
        /// <param name="userLogin">Login of the user uploading the file</param>
        /// <param name="userCanOverwrite">Set this to true if the user can overwrite the file. Required by the request validator to allow uploads with a folder context.</param>
        /// <param name="externalUpload">True, when the uploadFile is executed by an external (not registered user), otherwise false</param>
        /// <returns>Information about the uploaded file</returns>
        public static FilePointFileInfo UploadFileToFolder(SPWeb web, ShareEntity entity, Page page, SPFolder targetFolder, HttpPostedFile file, string redirectUrl, string userLogin, bool userCanOverwrite, bool externalUpload)
        {
            if (targetFolder == null)
            {
                LoggingService.Instance.LogHigh("Failed to upload file: No target folder specified");
                return new FilePointFileInfo(FileStatus.Error);
            }

            // Zero-byte files are rejected before any permission check.
            if (file.ContentLength <= 0)
            {
                // File is Empty
                LoggingService.Instance.LogMedium("Failed to upload file: File is empty");
                return new FilePointFileInfo(FileStatus.ErrorInvalidFileSizeIsZero);
            }

            if (!IsUserUploadAllowed(targetFolder, userLogin, Path.GetExtension(file.FileName)))
            {
                LoggingService.Instance.LogMedium("Failed to upload file: Upload not allowed");
                return new FilePointFileInfo(file, FileStatus.ErrorInvalidFileType);
            }

            // Get folder settings passed by client
            string uploadedFileUrl = null;

            // The lambda's only success signal is uploadedFileUrl; it is checked after the action
            // returns.
            targetFolder.ExecuteUnsafeAction(
                folder =>
                {
                    // A missing folder property converts to false. Any text other than "True" or
                    // "False" makes Convert.ToBoolean throw.
                    bool sendMail = Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.NotifyCreator]);

                    // Get file settings passed by client
                    string fileName = Path.GetFileName(file.FileName);
                    Hashtable properties = new Hashtable();
                    properties["vti_title"] = fileName;
                    
                    LoggingService.Instance.LogMedium("Target filename will be \"" + fileName + "\"");

                    // At or above the threshold, the upload runs as an SPLongOperation, so page
                    // must not be null on that path.
                    if (file.ContentLength < Constants.LongOperationSizeThreshold)
                    {
                        // Upload Directly (To prevent an exception for smaller files being uploaded to the staging library;
                        // see http://stackoverflow.com/questions/6202727/crossproccontext-error-iis7-with-wss3-long-running-operation
                        LoggingService.Instance.LogMedium("Uploading file directly, because content length (" + file.ContentLength + ") is less than the long operation threshold (" + Constants.LongOperationSizeThreshold + ")");
                        if (userCanOverwrite)
                        {
                            LoggingService.Instance.LogMedium("Adding file and overwriting if necessary");
                            // Passing true replaces an existing file of the same name.
                            uploadedFileUrl = folder.Files.Add(fileName, file.InputStream, properties, true).Url;
                            if (sendMail && externalUpload)
                            {
                                NotificationService.SendNotificationToOwner(web, entity, NotificationTemplate.UploadNotification, new string[] { fileName }, Constants.DefaultLanguages);
                            }
                        }
                        else
                        {
                            // Adding of file needs to be elevated here, because overwriting might be necessary, but the user may not have the access to do that
                            folder.RunOnElevatedFolderWeb(
                                delegate (SPSite elvSite, SPWeb elvWeb, SPFolder elvFolder)
                                {
                                    LoggingService.Instance.LogMedium("Elevated adding file and overwriting if necessary");
                                    SPFile uploadedFile = elvFolder.Files.Add(fileName, file.InputStream, properties, true);
                                    uploadedFileUrl = uploadedFile.Url;
                                    LoggingService.Instance.LogMedium ("File successfully added as " + uploadedFileUrl);

                                    LoggingService.Instance.LogMedium ("Setting current user as editor in uploaded file and parent folder");
                                    // The editor is taken from SPContext, so it is the requesting
                                    // user rather than the elevated account that added the file.
                                    FileService.SetCurrentUserAsEditor(uploadedFile.Item, elvFolder.Item);

                                    if (sendMail && externalUpload)
                                    {
                                        NotificationService.SendNotificationToOwner(elvWeb, entity, NotificationTemplate.UploadNotification, new string[] { fileName }, Constants.DefaultLanguages);
                                    }
                                });
                        }
                    }
                    else
                    {
                        // Upload executed by an authenticated user
                        // Can't use an long operation, since users have no elevated access on the sharepoint lists!
                        // FIXED: using elevated access for adding the file to the library (overwrite if necessary)
                        LoggingService.Instance.LogMedium("Uploading as long operation, because content length (" + file.ContentLength + ") is larger than the long operation threshold (" + Constants.LongOperationSizeThreshold + ")");
                        using (SPLongOperation operation = new SPLongOperation(page))
                        {
                            try
                            {
                                LoggingService.Instance.LogMedium("Starting long running operation");
                                // Begin starts the long operation's wait page on the client.
                                operation.Begin();
                                LoggingService.Instance.LogMedium("Long operation has been started");
                                
                                // If user has overwrite permissions, we can just add the file without elevated access
                                if (userCanOverwrite)
                                {
                                    LoggingService.Instance.LogMedium("Adding file and overwriting if necessary");
                                    uploadedFileUrl = folder.Files.Add(fileName, file.InputStream, properties, true).Url;
                                    if (sendMail && externalUpload)
                                    {
                                        NotificationService.SendNotificationToOwner(web, entity, NotificationTemplate.UploadNotification, new string[] { fileName }, Constants.DefaultLanguages);
                                    }
                                }
                                else
                                {
                                    // Adding of file needs to be elevated here, because overwriting might be necessary, but the user may not have the access to do that
                                    folder.RunOnElevatedFolderWeb(
                                        delegate (SPSite elvSite, SPWeb elvWeb, SPFolder elvFolder)
                                        {
                                            LoggingService.Instance.LogMedium("Elevated adding file and overwriting if necessary");
                                            SPFile uploadedFile = elvFolder.Files.Add(fileName, file.InputStream, properties, true);
                                            uploadedFileUrl = uploadedFile.Url;
                                            LoggingService.Instance.LogMedium ("File successfully added as " + uploadedFileUrl);

                                            LoggingService.Instance.LogMedium ("Setting current user as editor in uploaded file and parent folder");
                                            FileService.SetCurrentUserAsEditor(uploadedFile.Item, elvFolder.Item);

                                            if (sendMail && externalUpload)
                                            {
                                                NotificationService.SendNotificationToOwner(elvWeb, entity, NotificationTemplate.UploadNotification, new string[] { fileName }, Constants.DefaultLanguages);
                                            }
                                        });
                                }

                                LoggingService.Instance.LogMedium("Ending long running operation");
                                // Ending a long operation triggers a exception, that the received orphan is not a SPStatisticsTask item
                                operation.End(redirectUrl, SPRedirectFlags.Trusted | SPRedirectFlags.DoNotEndResponse, HttpContext.Current, string.Empty);

                                LoggingService.Instance.LogMedium("Long running operation completed");
                            }
                            catch (ThreadAbortException)
                            {
                                // This is good, since SPLongOperation completes the operation by aborting the thread.
                                LoggingService.Instance.LogMedium("Long running operation completed by aborting the thread");
                            }
                            catch (Exception ex)
                            {
                                LoggingService.Instance.LogUnexpected("Unexpected exception while executing long running operation: " + ex.ToString());
                                SPUtility.TransferToErrorPage(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_ErrorUploading"));
                            }
                        }
                    }
                });

            if (!string.IsNullOrWhiteSpace(uploadedFileUrl))
            {
                LoggingService.Instance.LogMedium("Retrieving uploaded file " + uploadedFileUrl);
                // The file is read again through the caller's web, so the returned object does not
                // belong to the elevated web.
                SPFile createdFile = targetFolder.ParentWeb.GetFile(uploadedFileUrl);

                LoggingService.Instance.LogMedium("Upload has been successfully completed");
                return new FilePointFileInfo(createdFile, FileStatus.Success);
            }
            else
            {
                LoggingService.Instance.LogHigh("Failed to upload file: Unkown error");
                return new FilePointFileInfo(FileStatus.Error);
            }
        }

        /// <summary>
        /// Update file and folder items to set current users as editors
        /// </summary>
        /// <param name="fileItem">File item (of the document, etc.) or null</param>
        /// <param name="folderItem">Folder item (of the document, etc.) or null</param>
        public static void SetCurrentUserAsEditor(SPListItem fileItem, SPListItem folderItem)
        {
            // The current user comes from SPContext, so this only works during a SharePoint
            // request.
            Dictionary<Guid, object> properties = new Dictionary<Guid, object>() {
                { SPBuiltInFieldId.Editor, SPContext.Current.Web.CurrentUser }
            };
            UpdateListItemProperties(fileItem, properties);
            UpdateListItemProperties(folderItem, properties);
        }

        /// <summary>
        /// Update item properties and hidely store them
        /// </summary>
        /// <param name="item"></param>
        /// <param name="properties"></param>
        public static void UpdateListItemProperties(SPListItem item, Dictionary<Guid, object> properties)
        {
            // A null item is skipped. Fields the item lacks are ignored, but Update still runs for
            // a non-null item.
            if (item != null)
            {
                // Setup the item
                foreach (KeyValuePair<Guid, object> kvp in properties)
                {
                    if (item.Fields.Contains(kvp.Key))
                    {
                        item[kvp.Key] = kvp.Value;
                    }
                }
                item.Update();
            }
        }

        /// <summary>
        /// Add "Link to Document" to the given folder with the redirect page url according to web where the external file is stored and the redirect page url is saved.
        /// </summary>
        /// <param name="targetFolder">Folder in which the the link to documents are created</param>
        /// <param name="targetFile">The file to which a link-to-document is created. The target file must be in the current site - (the owner's sharepoint collection)</param>
        /// <returns></returns>
        private static bool AddDocumentLinkToFolder(SPFolder targetFolder, SPFile targetFile)
        {
            if (targetFolder != null && targetFolder.Exists && targetFile != null && targetFile.Exists)
            {
                // check whether the file already exists in the directory and stop, when there is already such a file
                if (targetFolder.GetFileByName(targetFile.Name) == null)
                {
                    // fileDLL is the DLL type of the file for the redirectPage
                    // If an empty string is passed to the AddFileAndLinkToFolder method, each file has the overlay icon of a presentation in sharepoint (.ppt)
                    SPList fileLibrary = targetFolder.ParentWeb.Lists[targetFolder.ParentListId];
                    if (fileLibrary != null)
                    {
                        // For example, "a.docx" gives "docx", which selects the overlay icon in
                        // the redirect page.
                        string fileExtension = Path.GetExtension(targetFile.Name).Trim(new char[] { '.' });   // delete the point
                        // The arguments fill {0}, {1} and {2} of the template in that order.
                        string redirectPage = string.Format(RedirectAspxPage, targetFile.GetAbsoluteUrl(), typeof(SPDocumentLibrary).Assembly.FullName, fileExtension);

                        targetFolder.ExecuteUnsafeAction(
                            folder =>
                            {
                                // Save Hashtable with SPContentTypeId
                                Hashtable htProperties = new Hashtable();
                                // BestMatch picks the list's own Link to Document content type, or
                                // the closest one derived from it.
                                htProperties["ContentTypeId"] = Convert.ToString(fileLibrary.ContentTypes.BestMatch(SPBuiltInContentTypeId.LinkToDocument));
                                htProperties["vti_title"] = targetFile.Name;
                                // Add file to library with specific content type = "Link to Document"
                                SPListItem redirectItem = folder.Files.Add(targetFile.Name + ".aspx", new MemoryStream(new UTF8Encoding().GetBytes(redirectPage)), htProperties, false, false).Item;
                                redirectItem[SPBuiltInFieldId.ContentTypeId] = SPBuiltInContentTypeId.LinkToDocument;
                                // ResolveLinkToDocument and the redirect page both read this URL
                                // field.
                                redirectItem[SPBuiltInFieldId.URL] = new SPFieldUrlValue() { Description = targetFile.Name, Url = targetFile.GetAbsoluteUrl() };
                                // The item is saved without creating a new version.
                                redirectItem.UpdateOverwriteVersion();
                            });

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether the passed user has the rights to upload WebFiles into the passed web.
        /// </summary>
        /// <param name="web">The web into which the file is to be uploaded</param>
        /// <param name="userLogin">The user who tries to upload the file</param>
        /// <returns>True when the user has the rights to upload WebFiles, otherwise false</returns>
        private static bool UserCanUploadWebFiles(SPWeb web, string userLogin)
        {
            return (web != null && !string.IsNullOrWhiteSpace(userLogin) && web.DoesUserHavePermissions(userLogin, SPBasePermissions.AddAndCustomizePages));
        }
    }
}
