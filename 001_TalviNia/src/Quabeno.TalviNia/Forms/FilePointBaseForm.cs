/*
 * Runs the shared parts of SharePoint form pages that work on one shared folder, identified by a
 * GUID kept in view state across postbacks. EnsureFolder finds or creates that folder, and
 * GenerateFileList reads its files into a list that AddFileInfo keeps free of duplicate names.
 * BuildFileList then renders that list, and CreateFilePanel records each checkbox by item id so
 * that GetSelectedFileIds and the delete methods can read them later. BuildFileList must therefore
 * run before any selection is read. ExecuteInFilePointWeb runs work against the configured web,
 * and Redirect closes the dialog or navigates through a startup script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Quabeno.TalviNia.Data;
using Quabeno.TalviNia.Extensions;
using Quabeno.TalviNia.Services;
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.TalviNia.Forms {
    public abstract class FilePointBaseForm : LicensedForm {
        private Guid guid;
        private Configuration configuration;
        /// <summary>
        /// Maps a list item id to the checkbox rendered for it. CreateFilePanel fills it, keeping
        /// only the first checkbox per id, and DeleteFiles empties it.
        /// </summary>
        private Dictionary<int, CheckBox> fileCheckboxes = new Dictionary<int, CheckBox>();
        private List<FilePointFileInfo> fileinfos = new List<FilePointFileInfo>();

        public FilePointBaseForm() {
            // Default redirect target, used whenever the posted Source parameter is missing or is
            // not a local URL.
            RedirectUrl = SPContext.Current.Web.Url;
        }

        public Configuration Configuration {
            get {
                // Loaded on first access from the current web. InitializeForm can replace it with
                // a configuration read from another web.
                if (this.configuration == null) {
                    this.configuration = ConfigurationService.LoadConfiguration(SPContext.Current.Web);
                }
                return this.configuration;
            }
            private set {
                this.configuration = value;
            }
        }

        public string RedirectUrl {
            get;
            set;
        }

        public List<FilePointFileInfo> AlreadyUploadedFiles {
            get {
                return this.fileinfos;
            }
            set {
                this.fileinfos = value;
            }
        }

        public Guid FolderGuid {
            get {
                // The first read on a fresh page creates a GUID and stores it in view state, so
                // later reads and postbacks return that same value.
                object stored = this.ViewState["FolderGuid"];
                if (stored != null) {
                    this.guid = (Guid)stored;
                } else {
                    this.guid = Guid.NewGuid();
                    this.ViewState["FolderGuid"] = this.guid;
                }
                return guid;
            }
            set {
                this.ViewState["FolderGuid"] = value;
                this.guid = value;
            }
        }

        public string DownloadLink {
            get {
                // Reading FolderGuid here may create and store a new GUID if none exists yet.
                return this.Configuration.GenerateDownloadLink(SPContext.Current.Web, this.FolderGuid);
            }
        }

        /// <summary>
        /// Returns true only when the action ran without throwing. It returns false when the action
        /// is null or when any exception was logged, and no exception propagates to the caller.
        /// </summary>
        public static bool ExecuteInFilePointWeb(Action<SPWeb, SPUser> action) {
            if (action != null) {
                bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
                try {
                    // Turning this off makes an access-denied failure arrive as an exception in
                    // the catch block rather than being handled by SharePoint. The finally block
                    // restores the saved value.
                    SPSecurity.CatchAccessDeniedException = false;
                    string webUrl = String.Empty;
                    if (String.IsNullOrWhiteSpace(webUrl)) {
                        webUrl = ConfigurationService.GetFilePointLibraryWebUrl(SPContext.Current.Web);
                    }

                    // A different configured web is opened with new SPSite and SPWeb objects,
                    // which the using blocks dispose. The current web is reused as is.
                    if (!webUrl.Equals(SPContext.Current.Web.Url) && !String.IsNullOrWhiteSpace(webUrl)) {
                        using (SPSite elevatedSite = new SPSite(webUrl)) {
                            using (SPWeb elevatedWeb = elevatedSite.OpenWeb()) {
                                // The user is matched by exact login name. It is null when the
                                // other web has no such user, and the action must handle that.
                                var elevatedUser = elevatedWeb.AllUsers.Cast<SPUser>().FirstOrDefault(u => u.LoginName == SPContext.Current.Web.CurrentUser.LoginName);
                                action(elevatedWeb, elevatedUser);
                            }
                        }
                    } else {
                        // These context objects belong to SPContext, so they are not disposed
                        // here.
                        action(SPContext.Current.Web, SPContext.Current.Web.CurrentUser);
                    }
                    return true;
                } catch (Exception ex) {
                    LoggingService.Instance.LogUnexpected("Error getting configured filepoint web: " + ex.ToString());
                } finally {
                    SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds file info to already uploaded list
        /// </summary>
        /// <param name="info"></param>
        public void AddFileInfo(FilePointFileInfo info) {
            if (info != null) {
                // Duplicates are detected by exact, case-sensitive FileName. If the list already
                // holds "a.txt", a second "a.txt" is ignored, but "A.txt" is added.
                var duplicate = AlreadyUploadedFiles.Where(fi => fi.FileName == info.FileName).FirstOrDefault();
                if (duplicate == null) {
                    AlreadyUploadedFiles.Add(info);
                }
            }
        }

        public void FixDateTimeLocalizationError(DateTimeControl control) {
            // Prefers the user's own locale and falls back to the web's. If both settings are
            // null, the control keeps its current LocaleId.
            if (SPContext.Current.Web.CurrentUser.RegionalSettings != null) {
                control.LocaleId = (int)SPContext.Current.Web.CurrentUser.RegionalSettings.LocaleId;
            } else if (SPContext.Current.Web.RegionalSettings != null) {
                control.LocaleId = (int)SPContext.Current.Web.RegionalSettings.LocaleId;
            }
        }

        public SPFolder EnsureFolder(SPWeb web, SPUser user, Guid folderId) {
            SPFolder folder = null;
            try {
                folder = FolderService.GetFolder(web, folderId);
                // A new folder is created only when the lookup finds none or the folder no longer
                // exists. It starts with unlimited limits, zero usage, downloads allowed, uploads
                // blocked, and the FolderIsValid property set to false.
                if (folder == null || !folder.Exists) {
                    Dictionary<Guid, object> fieldValues = new Dictionary<Guid, object>();
                    fieldValues.Add(SPBuiltInFieldId.ContentTypeId, Constants.ContentTypeIds.SharedFolder);
                    fieldValues.Add(SPBuiltInFieldId.Title, folderId);
                    // DownloadLink is built from FolderGuid.
                    fieldValues.Add(Constants.Fields.Ids.ShareLink, DownloadLink);
                    fieldValues.Add(Constants.Fields.Ids.Limit, Constants.Unlimited);
                    fieldValues.Add(Constants.Fields.Ids.Usage, 0);
                    fieldValues.Add(Constants.Fields.Ids.LimitStorage, Constants.Unlimited);
                    fieldValues.Add(Constants.Fields.Ids.UsageStorage, 0);
                    fieldValues.Add(Constants.Fields.Ids.AllowDownloads, true);
                    fieldValues.Add(Constants.Fields.Ids.AllowUploads, false);

                    Dictionary<string, object> folderProperties = new Dictionary<string, object>();
                    folderProperties.Add(Constants.FolderPropertyKeys.FolderIsValid, false);

                    // The folder is created in the root and named after FolderGuid. Metadata is
                    // written only when creation returned a folder.
                    folder = FolderService.CreateFolderInRoot(web, this.FolderGuid.ToString());
                    if (folder != null) {
                        folder.UpdateFolderUnsafe(fieldValues, folderProperties);
                    }
                }
            } catch (Exception exception) {
                LoggingService.Instance.LogUnexpected("Error while creating user folder: " + exception.ToString());
            }

            // IsFormValid follows only whether a folder object exists. If the folder was returned
            // and a later metadata update threw, the form still counts as valid.
            if (folder != null) {
                this.IsFormValid = true;
            } else {
                this.IsFormValid = false;
            }
            return folder;
        }

        public bool SendMail(ShareEntity entity, string recipients, string additionalMessage, bool sendFromOwner, NotificationTemplate template) {
            try {
                string fromString = string.Empty;
                if (sendFromOwner) {
                    // If the owner is not found, or the lookup throws inside
                    // ExecuteInFilePointWeb, fromString stays empty.
                    ExecuteInFilePointWeb((web, user) => {
                        SPUser owner = entity.GetOwner(web);
                        if (owner != null) {
                            // Commas are removed because a comma separates addresses in a mail
                            // header, so "A, B" becomes "A B". The name is then wrapped as a UTF-8
                            // base64 encoded-word so non-ASCII characters survive.
                            string name = "=?utf-8?B?" + Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(owner.Name.Replace(",", string.Empty))) + "?=";
                            fromString = name + " <" + owner.Email + ">";
                        }
                    });
                }

                // Returns true only when GenerateAndSendMail reports success. A false result is
                // logged at high level, and any exception is logged, so both paths fall through to
                // return false.
                bool mailsent = NotificationService.GenerateAndSendMail(SPContext.Current.Web, template, entity, recipients, additionalMessage, new string[0], fromString, Constants.DefaultLanguages);
                if (!mailsent) {
                    LoggingService.Instance.LogHigh("Sending mails failed in ShareFileForm => SendMail()");
                } else {
                    return true;
                }


            } catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Can't create mail body. " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Derived forms can override this, and it replaces any lazily loaded Configuration with
        /// the one read from the given web.
        /// </summary>
        internal virtual void InitializeForm(SPWeb web, SPUser user) {
            this.Configuration = ConfigurationService.LoadConfiguration(web);
        }

        internal void GenerateFileList(SPFolder folder) {
            if (folder != null && folder.Exists) {
                foreach (SPFile file in folder.GetFiles()) {
                    // Items whose content type derives from Link to a Document are marked Link.
                    // Everything else, including files with no list item, is marked Old.
                    // AddFileInfo skips names already listed.
                    if (file.Item != null && file.Item.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.LinkToDocument)) {
                        AddFileInfo(new FilePointFileInfo(file, FileStatus.Link));
                    } else {
                        AddFileInfo(new FilePointFileInfo(file, FileStatus.Old));
                    }
                }
            }
        }

        internal Guid GetFolderHash() {
            // The folder name is read from the "hash" request parameter first. If that is blank,
            // it falls back to the folder of the current list item.
            string currentFolderName = HttpContext.Current.Request.Params["hash"];

            if (string.IsNullOrWhiteSpace(currentFolderName) && SPContext.Current.ListItem != null && SPContext.Current.ListItem.Folder != null) {
                currentFolderName = SPContext.Current.ListItem.Folder.Name;
            }
            Guid currentFolderGuid = Guid.Empty;
            // If the name does not parse, TryParse leaves the result at Guid.Empty. For example, a
            // hash of "abc" with no folder item returns Guid.Empty.
            Guid.TryParse(currentFolderName, out currentFolderGuid);
            return currentFolderGuid;
        }

        /// <summary>
        /// Only checkboxes registered by CreateFilePanel in this request are considered. A null
        /// entry is skipped rather than treated as selected.
        /// </summary>
        internal int[] GetSelectedFileIds() {
            List<int> ids = new List<int>();
            foreach (KeyValuePair<int, CheckBox> filecheckbox in this.fileCheckboxes) {
                if (filecheckbox.Value != null && filecheckbox.Value.Checked) {
                    ids.Add(filecheckbox.Key);
                }
            }
            return ids.ToArray();
        }

        internal int[] GetAllFileIds() {
            List<int> ids = new List<int>();
            foreach (KeyValuePair<int, CheckBox> filecheckbox in this.fileCheckboxes) {
                ids.Add(filecheckbox.Key);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Deletes every file in the folder. It does so directly when the user may delete, and
        /// through RunOnElevatedFolderWeb otherwise. Failures are logged and not rethrown.
        /// </summary>
        internal void DeleteFiles(SPFolder folder, bool userCanDelete) {
            try {
                folder.ExecuteUnsafeAction((unsafeFolder) => {
                    if (unsafeFolder != null && unsafeFolder.Exists) {
                        if (userCanDelete) {
                            unsafeFolder.DeleteFiles();
                        } else {
                            unsafeFolder.RunOnElevatedFolderWeb((elsite, elweb, elfolder) => {
                                elfolder.DeleteFiles();
                            });
                        }
                        // The file list is rebuilt from the folder, and the checkbox map is
                        // emptied. BuildFileList must run again before a selection can be read.
                        this.fileinfos = new List<FilePointFileInfo>();
                        GenerateFileList(unsafeFolder);
                        this.fileCheckboxes = new Dictionary<int, CheckBox>();
                    }
                });
            } catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Error deleting files, with exception " + ex.ToString());
            }
        }

        internal void DeleteSelectedFiles(SPFolder folder, bool userCanDelete) {
            try {
                folder.ExecuteUnsafeAction((unsafeFolder) => {
                    if (unsafeFolder != null && unsafeFolder.Exists) {

                        // The ids are captured before deletion, because the checkbox map still
                        // describes the files as they were rendered.
                        int[] removedfiles = GetSelectedFileIds();
                        if (userCanDelete) {
                            unsafeFolder.DeleteFiles(removedfiles);
                        } else {
                            unsafeFolder.RunOnElevatedFolderWeb((elsite, elweb, elfolder) => {
                                elfolder.DeleteFiles(removedfiles);
                            });
                        }
                        // Only the file list is rebuilt. The checkbox map is kept, so ids of
                        // deleted files stay in it until the panel is rendered again.
                        this.fileinfos = new List<FilePointFileInfo>();
                        GenerateFileList(unsafeFolder);
                    }
                });
            } catch (Exception ex) {
                LoggingService.Instance.LogUnexpected("Error deleting files, with exception " + ex.ToString());
            }
        }

        /// <summary>
        /// Derived forms can override this. By default it closes the dialog, or navigates when the
        /// page is not in a frame.
        /// </summary>
        internal virtual void OnCancel(object sender, EventArgs args) {
            this.Redirect();
        }

        internal void BuildFileList(Panel fileListPanel, FileModes fileMode) {
            if (fileListPanel != null) {
                fileListPanel.Controls.Clear();
                if (this.AlreadyUploadedFiles.Count > 0) {
                    // The list is sorted newest first and stored back, so later reads of
                    // AlreadyUploadedFiles see the same order.
                    this.fileinfos = this.fileinfos.OrderByDescending(fi => fi.DateCreated).ToList();
                    foreach (FilePointFileInfo fileInfo in this.fileinfos) {
                        fileListPanel.Controls.Add(this.CreateFilePanel(fileInfo, fileMode));
                    }
                }
            }
        }

        internal Panel CreateFilePanel(FilePointFileInfo info, FileModes filemode) {
            Panel filePanel = new Panel { CssClass = info.CssClass, ToolTip = info.ToolTip };
            filePanel.Attributes.Add("data-itemid", info.ItemId.ToString());
            // Checkboxes are rendered in every mode except Display. The control ID combines the
            // item id and the file name.
            if (filemode != FileModes.Display) {
                CheckBox filecheckbox = new CheckBox {
                    ID = "filecheckbox_" + info.ItemId + "_" + info.FileName,
                };
                if (!this.fileCheckboxes.ContainsKey(info.ItemId)) {
                    this.fileCheckboxes.Add(info.ItemId, filecheckbox);
                }
                filePanel.Controls.Add(filecheckbox);
            }
            if (filemode == FileModes.Download) {
                // Links open their absolute URL in a new window. Other files go through layouts
                // download.aspx, with the site-relative URL encoded, in the same window.
                string target = info.Status == FileStatus.Link ? "_blank" : "_self";
                string url = info.Status == FileStatus.Link ? info.AbsoluteUrl : "javascript:STSNavigate('" + SPContext.Current.Web.GetVersionedLayoutsUrl(false) + "/download.aspx?SourceUrl=" + System.Web.HttpUtility.UrlEncode(info.SiteRelativeUrl) + "');";
                filePanel.Controls.Add(new HyperLink {
                    Text = info.FileName,
                    NavigateUrl = url,
                    Target = target
                });
            } else {
                filePanel.Controls.Add(new Label {
                    Text = info.FileName,
                    CssClass = "name"
                });
            }

            return filePanel;
        }

        internal void Redirect() {
            // A posted Source is used only if it passes IsLocalRedirectUrl. Otherwise RedirectUrl
            // is used.
            string sourceUrl = Convert.ToString(Page.Request.Params["Source"]);
            if (String.IsNullOrWhiteSpace(sourceUrl) || !IsLocalRedirectUrl(sourceUrl)) {
                sourceUrl = this.RedirectUrl;
            }
            string sourceParameter = HttpUtility.UrlEncode(Convert.ToString(this.RedirectUrl));
            // The separator depends on whether the target already has a query. For example,
            // "/sites/a/p.aspx?x=1" becomes "/sites/a/p.aspx?x=1&Source=" followed by the encoded
            // RedirectUrl.
            string sourceString = sourceUrl.Contains("?") ? "&Source=" + sourceParameter : "?Source=" + sourceParameter;
            string redirectTo = sourceUrl + sourceString;
            // Passing true means that inside a frame the dialog is closed, and the built URL is
            // used only when the page is not framed.
            this.Redirect(redirectTo, true);
        }

        private static bool IsLocalRedirectUrl(string url) {
            // Any control character rejects the URL, including line breaks that could split it.
            if (url.Any(Char.IsControl)) {
                return false;
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri)) {
                return false;
            }
            if (!uri.IsAbsoluteUri) {
                // A relative URL must start with a single slash. "//host/x" and "/\host" are
                // rejected because browsers can treat them as pointing to another host.
                return url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\");
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
                return false;
            }
            Uri webUri;
            // An absolute URL must use http or https. Its host must equal, ignoring case, either
            // the current web's host or the host of the current request.
            if (Uri.TryCreate(SPContext.Current.Web.Url, UriKind.Absolute, out webUri) && String.Equals(uri.Host, webUri.Host, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            return HttpContext.Current != null && String.Equals(uri.Host, HttpContext.Current.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        internal void Redirect(string url, bool closeDialog) {
            // Encoding escapes quotes and backslashes, so the URL can sit safely inside both the
            // single-quoted and the double-quoted script literals below.
            string safeUrl = HttpUtility.JavaScriptStringEncode(url);
            string jsfunc = closeDialog ? "Quabeno.FilePoint.Forms.closeDialog();" : "window.frameElement.src = '" + safeUrl + "';";
            // ASP.NET registers a given type and key only once per page, so only the first
            // Redirect call in a request emits its script.
            this.ClientScript.RegisterStartupScript(this.GetType(), "DialogParentRefresh", "if(window.frameElement) { " + jsfunc + " } else { STSNavigate(\"" + safeUrl + "\"); }", true);
        }
    }
}
