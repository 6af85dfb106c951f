/*
 * Serves a public share page. A GUID from the hash query parameter selects a share record and its
 * SharePoint folder; the page then lists that folder's files for download and, when the share
 * allows it, accepts uploads into it. Page_Load localizes the labels, resolves the record through
 * GetEntity, checks the share status and builds the form, with SharePoint calls running inside
 * actions passed to ExecuteAction. A download takes two requests: a button or direct download
 * registers script that points #fileFrame at this same page with a files parameter, and that
 * second request takes the Download branch, which zips and serves the chosen files. Entity,
 * fileInfos and fileCheckBoxes are per-request state filled during load and read by the click
 * handlers.
 */
namespace Quabeno.TalviNia.Forms
{
    using Quabeno.TalviNia.Data;
    using Quabeno.TalviNia.Extensions;
    using Quabeno.TalviNia.Services;
    using Quabeno.Tools;
    using Quabeno.Tools.SharePoint.Extensions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Defines a Form used to handle shares for public users.
    /// </summary>
    public class FileShare : LicensedForm
    {
        /// <summary>
        /// Gets a value indicating whether anonymous access is allowed.
        /// </summary>
        /// <value>
        /// Always <c>true</c>.
        /// </value>
        protected override bool AllowAnonymousAccess
        {
            get { return true; }
        }

        /// <summary>
        /// The error overlay panel
        /// </summary>
        protected Panel ErrorOverlayPanel;

        /// <summary>
        /// The error panel
        /// </summary>
        protected Panel ErrorPanel;
        /// <summary>
        /// The error content label
        /// </summary>
        protected Label ErrorContentLabel;
        /// <summary>
        /// The error reload now link
        /// </summary>
        protected HyperLink ErrorReloadNowLink;

        /// <summary>
        /// The application wrapper
        /// </summary>
        protected Panel ApplicationWrapper;

        /// <summary>
        /// The title label
        /// </summary>
        protected Label TitleLabel;

        /// <summary>
        /// The lock message label
        /// </summary>
        protected Label LockMessageLabel;
        /// <summary>
        /// The shared by title
        /// </summary>
        protected Label SharedByTitle;

        /// <summary>
        /// The shared by
        /// </summary>
        protected Label SharedBy;

        /// <summary>
        /// The share expires title
        /// </summary>
        protected Label ShareExpiresTitle;
        /// <summary>
        /// The expiry date
        /// </summary>
        protected Label ExpiryDate;
        /// <summary>
        /// The download limit row
        /// </summary>
        protected TableRow DownloadLimitRow;
        /// <summary>
        /// The download limit title
        /// </summary>
        protected Label DownloadLimitTitle;
        /// <summary>
        /// The download limit
        /// </summary>
        protected Label DownloadLimit;

        /// <summary>
        /// The upload limit row
        /// </summary>
        protected TableRow UploadLimitRow;

        /// <summary>
        /// The upload limit title
        /// </summary>
        protected Label UploadLimitTitle;

        /// <summary>
        /// The upload limit
        /// </summary>
        protected Label UploadLimit;

        /// <summary>
        /// The allow uploads title
        /// </summary>
        protected Label AllowUploadsTitle;

        /// <summary>
        /// The allow uploads value
        /// </summary>
        protected Label AllowUploadsValue;

        /// <summary>
        /// The notification panel
        /// </summary>
        protected Panel NotificationPanel;
        /// <summary>
        /// The notification label
        /// </summary>
        protected Label NotificationLabel;

        /// <summary>
        /// The download is ready label
        /// </summary>
        protected Label DownloadIsReadyLabel;

        /// <summary>
        /// The reload count label
        /// </summary>
        protected Label ReloadCountLabel;
        /// <summary>
        /// The reload count
        /// </summary>
        protected Label ReloadCount;
        /// <summary>
        /// The seconds label
        /// </summary>
        protected Label SecondsLabel;
        /// <summary>
        /// The reload now link
        /// </summary>
        protected HyperLink ReloadNowLink;

        /// <summary>
        /// The upload controls panel
        /// </summary>
        protected Panel UploadControlsPanel;

        /// <summary>
        /// The upload files control
        /// </summary>
        protected FileUpload UploadFilesControl;

        /// <summary>
        /// The upload controls
        /// </summary>
        protected Panel UploadControls;
        /// <summary>
        /// The upload files button
        /// </summary>
        protected Button UploadFilesButton;

        /// <summary>
        /// The file table panel
        /// </summary>
        protected Panel FileTablePanel;
        /// <summary>
        /// The file list table
        /// </summary>
        protected Table FileListTable;
        /// <summary>
        /// The file select controls
        /// </summary>
        protected TableRow FileSelectControls;
        /// <summary>
        /// The select all check box
        /// </summary>
        protected CheckBox SelectAllCheckBox;
        /// <summary>
        /// The select all strings
        /// </summary>
        protected TextBox SelectAllStrings;
        /// <summary>
        /// The select all label
        /// </summary>
        protected Label SelectAllLabel;

        /// <summary>
        /// The file list validation label
        /// </summary>
        protected Label FileListValidationLabel;

        /// <summary>
        /// The download controls
        /// </summary>
        protected Panel DownloadControls;
        /// <summary>
        /// The footer buttons constrols
        /// </summary>
        protected Panel FooterButtonsConstrols;
        /// <summary>
        /// The download icon
        /// </summary>
        protected Image DownloadIcon;
        /// <summary>
        /// The download selected
        /// </summary>
        protected Button DownloadSelected;

        /// <summary>
        /// The localized messages
        /// </summary>
        protected Label LocalizedMessages;
        /// <summary>
        /// The file point program information
        /// </summary>
        protected HyperLink FilePointProgramInfo;
        /// <summary>
        /// The additional controls
        /// </summary>
        protected Panel AdditionalControls;

        /// <summary>
        /// Gets the hash.
        /// </summary>
        /// <value>The hash.</value>
        public Guid Hash { get; private set; }

        /// <summary>
        /// Gets the share entity.
        /// </summary>
        /// <value>The share entity.</value>
        public ShareEntity Entity { get; private set; }

        /// <summary>
        /// The file checkboxes
        /// </summary>
        List<CheckBox> fileCheckBoxes = new List<CheckBox>();

        /// <summary>
        /// The file infos
        /// </summary>
        List<FilePointFileInfo> fileInfos = new List<FilePointFileInfo>();

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // When the license check fails, the application wrapper is hidden and the error
            // overlay shows the license message.
            if (!License.IsValid)
            {
                this.ApplicationWrapper.Visible = false;
                this.DisplayErrorStatus(this.GetLicenseErrorMessage("License_Error_ExpiredExternal", true), false);
                return;
            }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Page_Load runs on every request, including postbacks and the frame request that
            // carries the files parameter, so the labels, handlers and share lookup below are set
            // up again each time.
            this.Response.Cookies.Add(FileService.GenerateCookie(false, -3600));
            this.SharedByTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_SharedBy");
            this.ShareExpiresTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_ShareExpires");
            this.SelectAllLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_SelectAll");
            // Holds the select and deselect captions in one text joined by "||", so both captions
            // reach the browser in a single field.
            this.SelectAllStrings.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_SelectAll") + "||" + LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_DeselectAll");
            this.DownloadSelected.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_DownloadSelected");
            // The click handlers are attached during Load. ASP.NET raises postback events after
            // Load, so each handler is in place for the click that caused the current request.
            this.DownloadSelected.Click += this.OnDownloadSelected;
            this.UploadFilesButton.Text = LocalizationService.Instance.GetLocalizedString("Forms_Common_Button_Upload");
            this.UploadFilesButton.Click += this.OnUploadFiles;
            this.DownloadIsReadyLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Status_DownloadIsReady");
            this.ReloadCountLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Status_ReloadingIn");
            this.SecondsLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_Seconds");
            this.ReloadNowLink.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_ReloadNow");

            // The error overlay reuses the reload caption already looked up for the notification
            // area.
            this.ErrorReloadNowLink.Text = this.ReloadNowLink.Text;

            // Four messages are packed into one label separated by " | ", in this order:
            // overwrite, file too big, long-running warning, download file too big. Anything that
            // splits this text relies on that order.
            this.LocalizedMessages.Text = LocalizationService.Instance.GetLocalizedString("Forms_Common_OverwriteFile") + " | ";
            this.LocalizedMessages.Text += LocalizationService.Instance.GetLocalizedString("Forms_Common_FileTooBig") + " | ";
            this.LocalizedMessages.Text += LocalizationService.Instance.GetLocalizedString("Forms_Common_LongRunningOperationWarning") + " | ";
            this.LocalizedMessages.Text += LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_FileTooBig");

            this.FilePointProgramInfo.Text = string.Format(
                LocalizationService.Instance.GetLocalizedString("Forms_Download_ProgramInfo"),
                "<b>" + LocalizationService.Instance.GetLocalizedString("Feature_FilePoint_Title") + "</b>");
            this.FilePointProgramInfo.NavigateUrl = "http://go.vendor.example/SharePoint";
            this.FilePointProgramInfo.Target = "_blank";

            this.AllowUploadsTitle.Text = LocalizationService.Instance.GetLocalizedString("Fields_AllowUpload_Title");

            // Hidden by default; DisplayInfoStatus makes it visible again whenever a message is
            // shown later in the same request.
            this.NotificationPanel.Visible = false;

            // parse hash property in query string
            try
            {
                // There are three outcomes. A missing or empty value shows IDInvalid; a value that
                // is not a GUID logs and shows IDInvalid with EntityNotFound; a valid GUID is
                // looked up.
                string stringHash = this.Request.QueryString["hash"];

                if (!string.IsNullOrEmpty(stringHash))
                {
                    // Hash is reset first so that it stays Guid.Empty if parsing fails.
                    this.Hash = Guid.Empty;

                    Guid guidHash;

                    if (Guid.TryParse(stringHash, out guidHash))
                    {
                        this.Hash = guidHash;

                        // GetEntity sets Entity only when the folder, repository and record for
                        // this hash all exist. Otherwise Entity stays null and the else branch
                        // below reports the invalid ID.
                        this.GetEntity();

                        if (this.Entity != null)
                        {
                            this.ExecuteAction((SPSite site, SPWeb web) =>
                            {
                                // The status decides what the page shows. Each non-active status
                                // replaces the form with the error overlay, only Active builds the
                                // interface, and any other value leaves the page as it is.
                                SharingStatus status = FolderService.CheckShareStatus(web, this.Entity, true);

                                switch (status)
                                {
                                    case SharingStatus.Disabled:
                                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_NotShared"), false);
                                        break;
                                    case SharingStatus.Invalid:
                                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                                        break;
                                    case SharingStatus.Expired:
                                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_DownloadExpired"), false);
                                        break;
                                    case SharingStatus.ExpiredSendNotification:
                                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_DownloadExpired"), false);
                                        // Shows the same message as Expired, but this status also
                                        // mails the owner through SendExpiredNotification.
                                        this.SendExpiredNotification();
                                        break;
                                    case SharingStatus.Active:
                                        this.LoadInterface(web);
                                        var config = ConfigurationService.LoadConfiguration(web);
                                        // On a first, non-postback request with DirectDownload
                                        // configured, every file is downloaded at once. Postbacks
                                        // from the page's buttons skip this, so their own download
                                        // logic runs alone.
                                        if (config.DirectDownload && !this.IsPostBack)
                                        {
                                            this.DownloadAllFiles();
                                        }

                                        break;
                                    default: break;
                                }
                            });
                        }
                        else
                        {
                            // Reached when the hash parsed but no share record was set. This
                            // message overwrites any message GetEntity may have set.
                            this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                        }
                    }
                    else
                    {
                        // Reached when the hash value is present but is not a GUID.
                        LoggingService.Instance.LogHigh("Entity not found in DownloadFileForm => Page_Load()");
                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid") + "<br/>" + LocalizationService.Instance.GetLocalizedString("Forms_Common_Error_EntityNotFound"), false);
                    }
                }
                else
                {
                    this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                }
            }
            catch (ThreadAbortException)
            {
                // this exception is always thrown because the page is finished
            }
            catch (Exception ex)
            {
                // Any other failure during lookup or rendering ends in the same invalid-ID
                // message, and the exception text is logged.
                this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                LoggingService.Instance.LogUnexpected("Error retrieving hash url parameter: " + ex.ToString());
            }
        }

        /// <summary>
        /// Loads the interface.
        /// </summary>
        /// <param name="web">The web.</param>
        private void LoadInterface(SPWeb web)
        {
            // check if id querystring is set
            string fileIdsString = this.Request.Params["files"];

            // Download file
            if (!string.IsNullOrEmpty(fileIdsString))
            {
                // Split treats each '_' character as a separator and drops empty pieces, so
                // "12__15__" becomes { "12", "15" }; a single underscore also separates IDs.
                string[] fileIds = fileIdsString.Split("__".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // This branch is the frame request set up by RegisterDownloadScript; it serves the
                // files instead of building the form.
                this.Download(fileIds);
            }
            else
            {
                // Show download form
                this.EnableDownloadControls(true);
                // Upload controls are shown only when the share allows uploads.
                this.EnableUploadControls(this.Entity.AllowUploads);
                // GenerateFileList must run before SetFormValues, whose call to
                // BuildFileControlList turns the collected fileInfos into table rows.
                this.GenerateFileList(web);
                this.SetFormValues(web);
            }
        }

        /// <summary>
        /// Enables the download controls.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        private void EnableDownloadControls(bool enable)
        {
            this.DownloadControls.Visible = enable;
        }

        /// <summary>
        /// Enables the upload controls.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        private void EnableUploadControls(bool enable)
        {
            this.UploadControlsPanel.Visible = enable;
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        private void GetEntity()
        {
            // Resolves the share in two steps: the folder by hash, then the repository record by
            // hash. A missing folder ends silently with Entity left null, while a missing
            // repository or record also shows the invalid-ID overlay.
            this.ExecuteAction((SPSite site, SPWeb web) =>
            {
                SPFolder folder = FolderService.GetFolder(web, this.Hash);
                if (folder != null)
                {
                    var repo = RepositoryService.CreateShareRepository(web);
                    if (repo != null)
                    {
                        ShareEntity entity = repo.GetEntityByHash(this.Hash);

                        if (entity != null)
                        {
                            // The stored storage usage is refreshed from the folder's current size
                            // and saved with repo.Update on every lookup, so quota figures start
                            // from the real size.
                            this.Entity = entity;

                            // sync file size
                            this.Entity.StorageUsage = folder.GetSize();
                            repo.Update(this.Entity);
                        }
                        else
                        {
                            this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                        }
                    }
                    else
                    {
                        this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_IDInvalid"), false);
                    }
                }
            });
        }

        /// <summary>
        /// Executes the action with elevated rights. 
        /// </summary>
        /// <param name="action">The action.</param>
        private void ExecuteAction(Action<SPSite, SPWeb> action)
        {
            // A null action does nothing. Callers such as IsUploadAllowed and IsDownloadAllowed
            // set local variables inside the action and read them after this returns, so they
            // depend on the action running before the call returns.
            if (action != null)
            {
                // The action receives the site and web that RunAsElevatedUnsafeUpdate supplies for
                // the current context web; every SPWeb passed to other methods of this class comes
                // from here.
                SPContext.Current.Web.RunAsElevatedUnsafeUpdate((SPSite elvSite, SPWeb elvWeb) =>
                {
                    action.Invoke(elvSite, elvWeb);
                });
            }
        }

        /// <summary>
        /// Sets values for all form fields.
        /// </summary>
        /// <param name="web">The web.</param>
        private void SetFormValues(SPWeb web)
        {
            // The title gains " / " plus the upload title further down when uploads are allowed.
            this.Title = LocalizationService.Instance.GetLocalizedString("Forms_Download_Title");

            // The icon is embedded inline as a base64 PNG data URI, so the browser makes no
            // separate image request.
            this.DownloadIcon.ImageUrl = "data:image/png;base64," + ResourceService.GetImageAsBase64("icon_download.png");

            this.DownloadLimitTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_DownloadLimit");
            // Shows the remaining download count as formatted by the share entity.
            this.DownloadLimit.Text = this.Entity.GetLimitRemainingDisplayString();

            if (this.Entity.AllowUploads)
            {
                // The folder size is refreshed before the remaining quota text is built, so the
                // figure reflects the current contents.
                this.Entity.UpdateFolderSize(web);

                this.Title = this.Title + " / " + LocalizationService.Instance.GetLocalizedString("Forms_Download_TitleUpload");

                this.UploadLimitTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_Quota");
                this.UploadLimit.Text = this.Entity.GetStorageLimitRemainingDisplayString();
            }
            else
            {
                // Without uploads, both the upload buttons and the quota row are hidden; the
                // surrounding panel was already toggled by EnableUploadControls.
                this.UploadControls.Visible = false;
                this.UploadLimitRow.Visible = false;
            }

            // The yes and no texts come from the core localization service rather than from the
            // form strings.
            this.AllowUploadsValue.Text = this.Entity.AllowUploads ? LocalizationCoreService.Instance.GetLocalizedString("fld_yes") : LocalizationCoreService.Instance.GetLocalizedString("fld_no");

            SPUser user = this.Entity.GetOwner(web);
            // The owner's name is HTML-encoded because label text is rendered as markup; a missing
            // owner leaves the field empty.
            this.SharedBy.Text = user == null ? string.Empty : HttpUtility.HtmlEncode(user.Name);

            // A share without a time limit shows the NoExpiryDate text; otherwise the date uses
            // the current culture's short date format.
            DateTime? expiry = this.Entity.TimeLimit;
            if (expiry != null && expiry.HasValue)
            {
                this.ExpiryDate.Text = expiry.Value.ToShortDateString();
            }
            else
            {
                this.ExpiryDate.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_NoExpiryDate");
            }

            // Passing 0 counts only the files already in the folder.
            this.UpdatePageTitle(web, 0);

            this.BuildFileControlList();
        }

        /// <summary>
        /// Updates the page title.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="additionalFileCount">The additional file count.</param>
        private void UpdatePageTitle(SPWeb web, int additionalFileCount)
        {
            // The localized title is a format string whose {0} receives the HTML-encoded share
            // title. The folder's file count text is appended in parentheses, and
            // additionalFileCount goes to GetFileCountDisplayText; both callers here pass 0.
            string title = LocalizationService.Instance.GetLocalizedString("Forms_Share_Title");
            title = string.Format(title, HttpUtility.HtmlEncode(this.Entity.Title));

            this.TitleLabel.Text = title + " (" + this.Entity.GetAssignedFolder(web).GetFileCountDisplayText(additionalFileCount) + ")";
        }

        /// <summary>
        /// Buildsthe file control list.
        /// </summary>
        private void BuildFileControlList()
        {
            // With no files, the select-all row is hidden and the table is left unchanged.
            if (this.fileInfos.Count > 0)
            {
                this.FileSelectControls.Visible = true;

                // The first row holds the column headers. It is kept and every other row removed,
                // so this method can run again after an upload without duplicating entries.
                TableRow labelRow = this.FileListTable.Rows[0];
                this.FileListTable.Rows.Clear();
                this.FileListTable.Rows.Add(labelRow);

                foreach (FilePointFileInfo fileInfo in this.fileInfos)
                {
                    // Only accessible files get a row; each inaccessible one adds a line to the
                    // validation label instead.
                    if (fileInfo.IsAccessible)
                    {
                        this.FileListTable.Rows.Add(this.BuildFileEntry(fileInfo));
                    }
                    else
                    {
                        // The name is HTML-encoded with any ".aspx" removed before it goes into
                        // the message, and a null name gives an empty string.
                        string errorFileName = fileInfo.FileName != null ? HttpUtility.HtmlEncode(fileInfo.FileName.Replace(".aspx", string.Empty)) : string.Empty;
                        string fileName = string.Format(
                            LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FileAccess"),
                            errorFileName);
                        this.FileListValidationLabel.Text += fileName + "<br>";
                    }
                }
            }
            else
            {
                this.FileSelectControls.Visible = false;
            }
        }

        /// <summary>
        /// Builds the file entry.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        /// <returns>Returns a row that represents a file entry.</returns>
        private TableRow BuildFileEntry(FilePointFileInfo fileInfo)
        {
            bool isUserDocument = true;

            TableRow row = new TableRow() { CssClass = "lsfp-fileentry" };

            if (!isUserDocument)
            {
                row.CssClass += " lsfp-normal-cursor";
            }

            if (isUserDocument)
            {
                TableCell checkboxCell = new TableCell() { CssClass = "lsfp-file-checkbox" };

                // The checkbox ID is the item ID plus "_checkbox", so item 42 gives "42_checkbox".
                // OnDownloadSelected strips the suffix to recover the ID, and because the ID is
                // the same on every request, the posted checked state maps back to the box.
                CheckBox checkbox = new CheckBox() { ID = fileInfo.ItemId + "_checkbox" };
                checkboxCell.Controls.Add(checkbox);
                row.Cells.Add(checkboxCell);

                // Kept in fileCheckBoxes so the click handlers can read or reset the boxes without
                // searching the table.
                this.fileCheckBoxes.Add(checkbox);
            }

            TableCell cell = new TableCell() { CssClass = "lsfp-file-name" };

            Label filenameLabel = new Label() { Text = HttpUtility.HtmlEncode(fileInfo.FileName) };
            cell.Controls.Add(filenameLabel);
            row.Cells.Add(cell);
            row.ToolTip = fileInfo.ToolTip;

            // The icon is chosen by extension without the dot, so "report.pdf" asks for "pdf"; a
            // name without an extension passes an empty string.
            TableCell fileIconCell = new TableCell() { CssClass = "lsfp-file-icon " + fileInfo.CssClass };
            fileIconCell.Controls.Add(new Image
            {
                ImageUrl = "data:image/png;base64," + ResourceService.GetFileIconAsBase64(Path.GetExtension(fileInfo.FileName).Trim('.')),
            });
            row.Cells.Add(fileIconCell);

            TableCell fileSizeCell = new TableCell() { CssClass = "lsfp-file-size" };
            fileSizeCell.Controls.Add(new Label() { Text = fileInfo.FileSizeDisplay });
            row.Cells.Add(fileSizeCell);

            TableCell dateCell = new TableCell() { CssClass = "lsfp-file-date" };
            // The creation date is printed with the current UI culture's short date pattern, which
            // can differ from the culture used for the expiry date.
            dateCell.Controls.Add(new Label() { Text = fileInfo.DateCreated.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentUICulture.DateTimeFormat) });
            row.Cells.Add(dateCell);

            return row;
        }

        /// <summary>
        /// Gets the files in the current folder.
        /// </summary>
        /// <param name="web">The web.</param>
        private void GenerateFileList(SPWeb web)
        {
            if (this.Entity != null)
            {
                SPUser owner = this.Entity.GetOwner(web);
                // Each file in the assigned folder becomes a FilePointFileInfo marked Old and tied
                // to the share owner.
                SPFile[] currentFiles = this.Entity.GetAssignedFolder(web).GetFiles();

                foreach (SPFile file in currentFiles)
                {
                    this.fileInfos.Add(new FilePointFileInfo(file, owner, FileStatus.Old, true));
                }

                // Sorted newest first by creation date; OnUploadFiles re-sorts the same way after
                // adding each new file.
                this.fileInfos = this.fileInfos.OrderByDescending(fi => fi.DateCreated).ToList();
            }
        }

        /// <summary>
        /// Displays an error status in the UI.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> appends the last message.</param>
        private void DisplayErrorStatus(string message, bool append)
        {
            // Removing " lsfp-hidden" from the CSS class makes the overlay visible; once the
            // marker is gone, later calls leave the class unchanged.
            this.ErrorOverlayPanel.CssClass = this.ErrorOverlayPanel.CssClass.Replace(" lsfp-hidden", string.Empty);

            // With append, the new message goes on a new line after the current text; without it,
            // the text is replaced.
            if (append)
            {
                this.ErrorContentLabel.Text = this.ErrorContentLabel.Text + "<br>" + message;
            }
            else
            {
                this.ErrorContentLabel.Text = message;
            }
        }

        /// <summary>
        /// Displays an info status.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="append">if set to <c>true</c> appends the last message.</param>
        /// <param name="cssClass">The CSS class.</param>
        private void DisplayInfoStatus(string message, bool append, string cssClass)
        {
            // The CSS class is rebuilt from the base class and the given one on each call, so the
            // panel takes the style of the latest call, such as "error" or "info".
            string classes = "lsfp-notification-panel " + cssClass;

            this.NotificationPanel.CssClass = classes;
            this.NotificationPanel.Visible = true;

            if (append)
            {
                // Each appended message ends with "<br/>", so several upload errors stack one per
                // line.
                this.NotificationLabel.Text = this.NotificationLabel.Text + message + "<br/>";
            }
            else
            {
                this.NotificationLabel.Text = message;
            }
        }

        /// <summary>
        /// Hides the info panel.
        /// </summary>
        private void HideInfoPanel()
        {
            // Used after an upload that finished without errors, which hides any earlier message
            // in the panel.
            this.NotificationPanel.Visible = false;
        }

        /// <summary>
        /// Registers the download script.
        /// </summary>
        /// <param name="fileIds">The file ids.</param>
        private void RegisterDownloadScript(string fileIds)
        {
            // The URL is relative to the current page, for example "?hash=<guid>&files=3__7__", so
            // the frame loads this same page and LoadInterface takes its Download branch.
            string url = "?hash=" + this.Hash + "&files=" + fileIds;

            // javascript to initiate download
            string triggerDownload = "$(document).ready(function(){" +
                "$('.lsfp-lockoverlay').show();" +
                "Quabeno.FilePoint.checkDownload();" +
                "$('#fileFrame').attr('src', '" + url + "');" +
                    "});";

            // ClientScript ignores a second block with the same type and key in one request, so
            // only the first download script registered here is emitted.
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "TALVINIATRIGGERDOWNLOAD", triggerDownload, true);
        }

        /// <summary>
        /// Handles all files in the download list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDownloadAll(object sender, EventArgs args)
        {
            this.DownloadAllFiles();
        }

        /// <summary>
        /// Downloads all files.
        /// </summary>
        private void DownloadAllFiles()
        {
            // Unchecks every box first, so the form shows no selection after a full download.
            this.ResetCheckboxes();

            this.ExecuteAction((SPSite site, SPWeb web) =>
            {
                if (this.Entity != null)
                {
                    // The IDs of all files in the folder are joined, each followed by "__", so
                    // items 3 and 7 give "3__7__", matching the split in LoadInterface.
                    string fileIds = string.Empty;
                    SPFile[] files = this.Entity.GetAssignedFolder(web).GetFiles();

                    foreach (SPFile file in files)
                    {
                        fileIds += file.Item.ID + "__";
                    }

                    // The whole batch counts as one download against the share's limit.
                    if (this.IsDownloadAllowed(1))
                    {
                        // Convert.ToBoolean turns a missing (null) property into false, so
                        // notifications go out only when the folder property holds a true value.
                        var notificationsActive = Convert.ToBoolean(this.Entity.GetAssignedFolder(web).Properties[Constants.FolderPropertyKeys.NotifyCreator]);
                        if (notificationsActive)
                        {
                            NotificationService.SendNotificationToOwner(web, this.Entity, NotificationTemplate.DownloadNotification, files.Select(f => Path.GetFileName(f.Name)).ToArray(), Constants.DefaultLanguages);
                        }

                        this.RegisterDownloadScript(fileIds);
                    }
                }
            });
        }

        /// <summary>
        /// Handles selected files.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnDownloadSelected(object sender, EventArgs args)
        {
            // Without an entity, the click does nothing.
            if (this.Entity != null)
            {
                string fileIds = string.Empty;
                List<string> fileNames = new List<string>();

                foreach (CheckBox checkbox in this.fileCheckBoxes)
                {
                    if (checkbox.Checked)
                    {
                        // Removing "_checkbox" from "42_checkbox" gives "42", which is appended as
                        // "42__".
                        string idString = checkbox.ID.Replace("_checkbox", string.Empty);
                        fileIds += idString + "__";

                        // The file name is found by comparing the item ID as text; a box with no
                        // matching entry adds an empty name to the notification list.
                        var fileInfo = this.fileInfos.FirstOrDefault(fi => fi.ItemId.ToString() == idString);
                        fileNames.Add(fileInfo != null ? fileInfo.FileName : string.Empty);
                    }
                }

                // The allowance check runs before the selection is tested. When nothing is
                // checked, the NoFilesSelected message below replaces the success message that
                // IsDownloadAllowed has set.
                if (this.IsDownloadAllowed(1))
                {
                    this.ExecuteAction((SPSite site, SPWeb web) =>
                    {
                        var notificationsActive = Convert.ToBoolean(this.Entity.GetAssignedFolder(web).Properties[Constants.FolderPropertyKeys.NotifyCreator]);
                        if (notificationsActive)
                        {
                            NotificationService.SendNotificationToOwner(web, this.Entity, NotificationTemplate.DownloadNotification, fileNames.ToArray(), Constants.DefaultLanguages);
                        }
                    });

                    if (string.IsNullOrEmpty(fileIds))
                    {
                        this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_NoFilesSelected"), false, "error");
                    }
                    else
                    {
                        // The boxes are cleared before the download script is registered, so the
                        // form comes back unselected.
                        this.ResetCheckboxes();
                        this.RegisterDownloadScript(fileIds);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the files.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnUploadFiles(object sender, EventArgs args)
        {
            // Without an entity, or without posted files, only an error or info message is shown.
            if (this.Entity != null)
            {
                if (this.UploadFilesControl != null && this.UploadFilesControl.HasFiles)
                {
                    // get folder
                    SPFolder folder = null;
                    SPUser owner = null;

                    this.ExecuteAction((SPSite site, SPWeb web) =>
                    {
                        // Get the assigned folder
                        folder = this.Entity.GetAssignedFolder(web);
                        // The folder is the upload target, and the owner's login name is passed to
                        // the extension check and to every upload call.
                        owner = this.Entity.GetOwner(web);

                        // check if folder has been initialised correctly
                        if (folder != null && owner != null)
                        {
                            // Clear status message
                            this.NotificationLabel.Text = string.Empty;

                            // isValid turns false on any rejected file. Each rejection is appended
                            // to the notification label, which is why that label is emptied just
                            // above.
                            bool isValid = true;

                            // futureFileSize is the net growth of the folder: a new file adds its
                            // full length, while a replaced file adds only the size difference,
                            // which can be negative. Replacing a 1,000-byte file with 1,500 bytes
                            // adds 500; with 400 bytes it adds -600.
                            long futureFileSize = 0;

                            // verify extensions
                            List<string> uploadedFiles = new List<string>();
                            // This first pass only validates names and totals sizes; nothing is
                            // written until every posted file has been checked.
                            foreach (HttpPostedFile file in this.UploadFilesControl.PostedFiles)
                            {
                                string fileName = Path.GetFileName(file.FileName);
                                uploadedFiles.Add(fileName);

                                // A file is rejected when its extension is not allowed for the
                                // owner or its name is longer than 128 characters; a rejected file
                                // adds nothing to futureFileSize.
                                if (!FileService.IsUserUploadAllowed(folder, owner.LoginName, Path.GetExtension(file.FileName)))
                                {
                                    isValid = false;
                                    this.DisplayInfoStatus("Status " + HttpUtility.HtmlEncode(fileName) + ": " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FileTypeInvalid"), true, "error");
                                }
                                else if (fileName.Length > 128)
                                {
                                    isValid = false;
                                    this.DisplayInfoStatus("Status " + HttpUtility.HtmlEncode(fileName) + ": " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_NameTooLong"), true, "error");
                                }
                                else
                                {
                                    // Existing files are matched by exact file name against the
                                    // list built in GenerateFileList.
                                    FilePointFileInfo existingFile = this.GetFileInfo(fileName);

                                    if (existingFile == null)
                                    {
                                        futureFileSize += file.ContentLength;
                                    }
                                    else
                                    {
                                        // A replacement of the same size leaves the total
                                        // unchanged.
                                        if (existingFile.FileSizeBytes != file.ContentLength)
                                        {
                                            long difference = file.ContentLength - existingFile.FileSizeBytes;
                                            futureFileSize += difference;
                                        }
                                    }
                                }
                            }

                            // IsUploadAllowed runs before isValid is tested. If the quota is
                            // exceeded, its message replaces the per-file messages because it does
                            // not append. Uploads happen only when both checks pass.
                            if (this.IsUploadAllowed(futureFileSize) && isValid)
                            {
                                // lock UI for upload
                                this.LockMessageLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_FileIsUploading");

                                string errorFileNames = string.Empty;
                                int countFilesUploaded = 0;
                                foreach (HttpPostedFile file in this.UploadFilesControl.PostedFiles)
                                {
                                    string uploadFileName = Path.GetFileName(file.FileName);
                                    // Each posted file is uploaded to the assigned folder with the
                                    // share link URL and the owner's login name; the Status of the
                                    // result reports the outcome per file.
                                    FilePointFileInfo uploadResult = FileService.UploadFileToFolder(web, this.Entity, this.Page, folder, file, this.Entity.ShareLink.Url, owner.LoginName, true, true);
                                    // A name not yet listed adds a new entry and re-sorts the list
                                    // newest first. A known name has its entry updated in place
                                    // with SetValues, so a replaced file does not appear twice.
                                    FilePointFileInfo existingFile = this.GetFileInfo(uploadFileName);
                                    if (existingFile == null)
                                    {
                                        this.fileInfos.Add(uploadResult);
                                        this.fileInfos = this.fileInfos.OrderByDescending(fi => fi.DateCreated).ToList();
                                        countFilesUploaded++;
                                    }
                                    else
                                    {
                                        existingFile.SetValues(uploadResult);
                                    }

                                    // Only zero-size and general errors produce a message; other
                                    // statuses pass silently.
                                    switch (uploadResult.Status)
                                    {
                                        case FileStatus.ErrorInvalidFileSizeIsZero:
                                            errorFileNames += "Status " + HttpUtility.HtmlEncode(uploadFileName) + ": " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SizeIsZero");
                                            break;
                                        case FileStatus.Error:
                                            errorFileNames += "Status " + HttpUtility.HtmlEncode(uploadFileName) + ": " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_ErrorUploading");
                                            break;
                                    }
                                }

                                // The file count in the title is refreshed after the uploads.
                                this.UpdatePageTitle(web, 0);

                                // If any upload failed, all collected errors are shown; otherwise
                                // the panel is hidden.
                                if (!string.IsNullOrEmpty(errorFileNames))
                                {
                                    this.DisplayInfoStatus(errorFileNames, true, "error");
                                }
                                else
                                {
                                    this.HideInfoPanel();
                                }

                                // The folder size is refreshed before the remaining quota text is
                                // rebuilt; for unlimited storage the label keeps its earlier text.
                                this.Entity.UpdateFolderSize(web);

                                if (this.Entity.StorageLimit != Constants.Unlimited)
                                {
                                    this.UploadLimit.Text = this.Entity.GetStorageLimitRemainingDisplayString();
                                }

                                // javascript to unlock the UI
                                string js = "$('.lsfp-lockoverlay').hide();";
                                // Hides the lock overlay on the client once the page comes back.
                                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "TalviNiaUnlockUI", js, true);

                                // Rebuilds the table from the updated fileInfos so that new files
                                // get rows.
                                this.BuildFileControlList();
                            }
                        }
                        else
                        {
                            this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_ErrorUploading"), false, "error");
                        }
                    });
                }
                else
                {
                    this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Common_Error_NoFilesSelected"), false, "info");
                }
            }
            else
            {
                this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_ErrorUploading"), false, "error");
            }
        }

        /// <summary>
        /// Resets the checkboxes.
        /// </summary>
        private void ResetCheckboxes()
        {
            // Unchecks every file box and the select-all box, and sets the select-all caption back
            // to its select text.
            this.fileCheckBoxes.ForEach(cb => cb.Checked = false);
            this.SelectAllCheckBox.Checked = false;
            this.SelectAllLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_SelectAll");
        }

        /// <summary>
        /// Gets the file information by name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Returns a <see cref="FilePointFileInfo"/> if a fileinfo instance with the given filename exists; otherwise <c>null</c>.</returns>
        private FilePointFileInfo GetFileInfo(string fileName)
        {
            // The == comparison is ordinal and case-sensitive, so "Report.pdf" and "report.pdf"
            // count as different files; the first match wins.
            FilePointFileInfo existingFile = this.fileInfos.Where(fi => fi.FileName == fileName).FirstOrDefault();

            return existingFile;
        }

        /// <summary>
        /// Determines whether the remaining storge space is sufficient for an upload.
        /// </summary>
        /// <param name="fileSize">Size of the file.</param>
        /// <returns>Returns a boolean indicating whethers an upload is allowed or not.</returns>
        private bool IsUploadAllowed(long fileSize)
        {
            // The result stays false when there is no entity or no storage limit value; only the
            // action below can set it to true.
            bool isAllowed = false;

            if (this.Entity != null)
            {
                if (this.Entity.StorageLimit != null)
                {
                    this.ExecuteAction((SPSite site, SPWeb web) =>
                    {
                        SPFolder folder = this.Entity.GetAssignedFolder(web);
                        // With a limit of 10,000 bytes, a folder of 8,000 and a fileSize of 1,500,
                        // the difference is 500 and the upload is allowed. A fileSize of 2,500
                        // gives -500, which is refused unless the limit equals
                        // Constants.Unlimited. A negative fileSize from replacements lowers the
                        // projected size.
                        var difference = this.Entity.StorageLimit.Value - (folder.GetSize() + fileSize);
                        if (difference >= 0 || this.Entity.StorageLimit == Constants.Unlimited)
                        {
                            isAllowed = true;
                        }
                        else
                        {
                            // the size of one or more files exceedes the storage limit
                            this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_FileTooBig"), false, "error");
                        }
                    });
                }
            }

            return isAllowed;
        }

        /// <summary>
        /// Determines whether the limit on downloads is sufficient for a download.
        /// </summary>
        /// <param name="fileCount">The file count.</param>
        /// <returns>Returns true if a download is allowed; otherwise false.</returns>
        private bool IsDownloadAllowed(int fileCount)
        {
            // Only the action below can set the result to true; a missing entity or download limit
            // shows the DownloadingItem error overlay and returns false.
            bool isAllowed = false;

            if (this.Entity != null && this.Entity.Limit != null)
            {
                this.ExecuteAction((SPSite site, SPWeb web) =>
                {
                    // With a limit of 5, a usage of 4 and a fileCount of 1, the difference is 0,
                    // so the download is allowed and 0 is shown as remaining. A usage of 5 gives
                    // -1, which is refused unless the limit equals Constants.Unlimited.
                    int difference = this.Entity.Limit.Value - (this.Entity.Usage + fileCount);
                    if (difference < 0 && this.Entity.Limit != Constants.Unlimited)
                    {
                        // the remaining download limit is exhausted
                        this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_TooManyDownloads"), false, "error");
                    }
                    else
                    {
                        // success
                        this.DisplayInfoStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Status_FileDownloaded"), false, "info");
                        // The remaining-count label changes only for limited shares.
                        if (this.Entity.Limit != Constants.Unlimited)
                        {
                            this.DownloadLimit.Text = difference.ToString();
                        }

                        // Usage is not raised here; Download raises it in the frame request that
                        // actually serves the files.
                        isAllowed = true;
                    }
                });
            }
            else
            {
                this.DisplayErrorStatus(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_DownloadingItem"), false);
            }

            return isAllowed;
        }

        /// <summary>
        /// Handles downloading the files.
        /// </summary>
        /// <param name="fileIds">The file ids.</param>
        private void Download(string[] fileIds)
        {
            // Runs in the frame request. Nothing happens when no IDs were parsed, when the entity
            // is missing, or when the owner or folder cannot be resolved.
            this.ExecuteAction((SPSite site, SPWeb web) =>
            {
                if (fileIds != null && fileIds.Length > 0)
                {
                    if (this.Entity != null)
                    {
                        SPUser owner = this.Entity.GetOwner(web);
                        SPFolder folder = this.Entity.GetAssignedFolder(web);

                        if (owner != null && folder != null)
                        {
                            // Increment usage (for statistics)
                            this.Entity.Usage += 1;

                            // Usage is raised by one before the remaining limit is checked, so
                            // this request already counts against it.
                            if (this.Entity.GetLimitRemaining() < 0 && this.Entity.Limit != Constants.Unlimited)
                            {
                                // The error is passed both to the client through
                                // RegisterShowErrorFromIFrameScript and to this page's own
                                // overlay.
                                string errorString = LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_DownloadLimitReached");

                                this.RegisterShowErrorFromIFrameScript(errorString);
                                this.DisplayErrorStatus(errorString, false);
                            }
                            else
                            {
                                this.Entity.UpdateFolderSize(web);
                                // When this download uses up the limit, the share status is
                                // checked again and the owner is notified; the files are still
                                // served.
                                if (this.Entity.GetLimitRemaining() == 0)
                                {
                                    FolderService.CheckShareStatus(web, this.Entity, true);
                                    this.SendExpiredNotification();
                                }

                                // The string IDs are converted to integers and resolved against
                                // the share's assigned folder.
                                SPFile[] files = folder.GetFilesByIds(fileIds.ToIntegerArray());

                                // The archive is named after the share title, or after the hash
                                // when the title is empty.
                                string fileName = string.IsNullOrEmpty(this.Entity.Title) ? this.Hash.ToString() : this.Entity.Title;
                                ZipHelper fileServer = new ZipHelper();
                                // ZipHelper serves the files through this page. A false result
                                // registers the frame error script and writes a log entry.
                                bool result = fileServer.ServeFiles(files, owner, this.Page, fileName);
                                if (!result)
                                {
                                    this.RegisterShowErrorFromIFrameScript(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_DownloadingItem"));
                                    LoggingService.Instance.LogHigh("Error resolving single link to document.");
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Registers the error script.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        private void RegisterShowErrorFromIFrameScript(string errorMessage)
        {
            // The message is placed inside single quotes in the script and passed to
            // showErrorFromIFrame once the document is ready.
            string js = "$(document).ready(function(){Quabeno.FilePoint.showErrorFromIFrame('" + errorMessage + "');});";
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "IFRAMEERROR", js, true);
        }

        /// <summary>
        /// Sends the expired notification.
        /// </summary>
        private void SendExpiredNotification()
        {
            this.ExecuteAction((SPSite site, SPWeb web) =>
            {
                // The ShareLimitReached template is sent with an empty file list; a failed send is
                // only logged and does not change the page.
                bool notificationResult = NotificationService.SendNotificationToOwner(web, this.Entity, NotificationTemplate.ShareLimitReached, new string[] { }, Constants.DefaultLanguages);
                if (!notificationResult)
                {
                    LoggingService.Instance.LogHigh("Error notification mail");
                }
            });
        }
    }
}
