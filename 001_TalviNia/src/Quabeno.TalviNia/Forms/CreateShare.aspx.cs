/*
 * Creates, edits and views a share, which is a SharePoint folder paired with a repository entity
 * holding its title, upload quota, download limit, expiry date, members and owners. Page_Load
 * localizes the controls and then runs RestoreValues, which reads the query string and the folder
 * for the "hash" parameter. It then runs HandleExternalCreation, loads the folder and entity, and
 * lets EvaluateConfigurationValues apply the configured caps. The save, upload and send-link
 * handlers run ValidateForm and then Save, which writes the controls back to the entity and, when
 * asked, to folder properties and permissions. The mode flags live in ViewState and FolderGuid
 * ties every step to one folder, so they must be settled before the folder is loaded.
 */
namespace Quabeno.TalviNia.Forms
{
    using Quabeno.TalviNia.Data;
    using Quabeno.TalviNia.Extensions;
    using Quabeno.TalviNia.Services;
    using Quabeno.Tools.SharePoint.Extensions;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Relies on inherited members such as FolderGuid, ExecuteInFilePointWeb, EnsureFolder,
    /// DownloadLink, Configuration and the file-list helpers to reach the share's folder and render
    /// its files.
    /// </summary>
    public class CreateShare : FilePointBaseForm
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the markup controls with the same IDs, so
        /// renaming a field requires renaming the control ID in the page markup as well.
        /// </summary>
        protected ScriptLink jquery;
        protected ScriptLink jqueryScrollTo;
        protected ScriptLink shareformscript;
        protected Label LoadingMessage;
        protected Table MainControlsTable;
        protected Label FormTitleLabel;
        protected Panel ShareStatusPanel;
        protected Label ShareStatusLabel;
        protected TableRow BasicSettingsRow;
        protected Label DisplayNameTitle;
        protected TextBox DisplayName;
        protected HyperLink GetLinkButton;
        protected Label ShareableLink;
        protected HyperLink EMailLink;
        protected Label DisplayNameValidationLabel;
        protected Panel ShareTypePanel;
        protected CheckBox AllowUpload;
        protected Label ShareModeValidationLabel;
        protected CheckBox NotifyMeCheckbox;
        protected TableRow FilesRow;
        protected FileUpload UploadFilesInput;
        protected Button UploadButton;
        protected Panel UploadedFilesPanel;
        protected Button ShowFilesHandle;
        protected CheckBox ShowFilesToggle;
        protected Button DeleteSelectedUploadedFiles;
        protected Button DownloadSelectedUploadedFiles;
        protected Label UploadedFilesHeader;
        protected CheckBox SelectAllCheckbox;
        protected Label SelectAllFilesLabel;
        protected Label DeselectAllFilesLabel;
        protected Panel UploadedFilesList;
        protected TableRow SendLinkRow;
        protected Button ShareLink;
        protected CheckBox ShowMailControlsToggle;
        protected CheckBox ShowMyEmail;
        protected Label RecipientEmailsTitle;
        protected TextBox RecipientEmailsBox;
        protected Label RecipientEmailsValidationLabel;
        protected Label RecipientEmailsDescription;
        protected Label CommentTitle;
        protected TextBox CommentBox;
        protected Button SendLinkButton;
        protected Label EmailsSentValidationLabel;
        protected TableRow AdvancedSettingsRow;
        protected Panel InvitePeopleRow;
        protected Button InvitePeople;
        protected CheckBox InvitePeopleToggle;
        protected Panel OwnerInfoPanel;
        protected Label MembersTitle;
        protected Label MembersInfoBox;
        protected Label MembersInfo;
        protected ClientPeoplePicker Members;
        protected Label MembersValidationLabel;
        protected Panel MemberInfoPanel;
        protected Label OwnersTitle;
        protected Label OwnersInfoBox;
        protected Label OwnersInfo;
        protected ClientPeoplePicker Owners;
        protected Label OwnersValidationLabel;
        protected Panel AdvancedSettingsPanel;
        protected Button AdvancedSettings;
        protected CheckBox ShowSettingsToggle;
        protected Panel ExpiryDateControls;
        protected Label ExpiryDateTitle;
        protected Label ExpiryDateDescription;
        protected CheckBox ExpiryDateUnlimitedTrigger;
        protected Panel ExpiryDateControlBlock;
        protected DateTimeControl ExpiryDateControl;
        protected Label ExpiryDateValidationLabel;
        protected Label ExpiryDateHint;
        protected Panel DownloadLimitControls;
        protected Label DownloadLimitTitle;
        protected Label DownloadLimitDescription;
        protected CheckBox DownloadLimitUnlimitedTrigger;
        protected Panel DownloadLimitControlBlock;
        protected TextBox DownloadLimit;
        protected Label DownloadLimitValidationLabel;
        protected Label DownloadLimitHint;
        protected Panel QuotaControls;
        protected Label QuotaTitle;
        protected Label QuotaDescription;
        protected CheckBox QuotaUnlimitedTrigger;
        protected Panel QuoatControlBlock;
        protected TextBox Quota;
        protected DropDownList QuotaSizeSelector;
        protected Label QuotaValidationLabel;
        protected Label QuotaHint;
        protected Panel UsageBars;
        protected Label BarUsed;
        protected Label BarTotal;
        protected Label ValueBarRemaining;
        protected Label ValueBarTotal;
        protected TableRow ButtonsRow;
        protected Button ButtonSave;
        protected Button ButtonCancel;
        protected Table ValidationTable;
        protected Label FormValidationLabel;

        /// <summary>
        /// Kept in ViewState so the flag survives postbacks; Convert.ToBoolean of a missing entry
        /// (null) yields false. RestoreValues sets it on the first request for an existing share,
        /// and ValidateForm reads it to allow a zero download limit and to check the minimal quota.
        /// </summary>
        [DefaultValue(false)]
        public bool FolderEditMode
        {
            get
            {
                return Convert.ToBoolean(ViewState["folderinEditMode"]);
            }
            set
            {
                ViewState["folderinEditMode"] = value;
            }
        }

        /// <summary>
        /// Recomputed on every Page_Load from the "view" query parameter. In view mode the save
        /// button becomes an Edit button and the pickers and limit fields are shown read-only.
        /// </summary>
        [DefaultValue(false)]
        public bool FolderInViewMode
        {
            get
            {
                return Convert.ToBoolean(ViewState["folderinViewMode"]);
            }
            set
            {
                ViewState["folderinViewMode"] = value;
            }
        }

        /// <summary>
        /// Set only by HandleExternalCreation when documents from another list were passed in. It
        /// is held in ViewState so that Save, running on a later postback, can still apply the
        /// "Ext_" title prefix.
        /// </summary>
        [DefaultValue(false)]
        public bool ExternalCall
        {
            get
            {
                return Convert.ToBoolean(ViewState["extcall"]);
            }
            set
            {
                ViewState["extcall"] = value;
            }
        }

        /// <summary>
        /// Returns true when the entity was written, or when the user lacks edit permission and
        /// nothing is written, so callers such as the upload handler carry on. Returns false when
        /// ExecuteInFilePointWeb reports failure or an exception is thrown. With setPermissions
        /// false only the entity is updated; with true the folder's name, title and flags and the
        /// share groups are updated as well.
        /// </summary>
        public bool Save(bool setPermissions)
        {
            var valid = false;

            try
            {
                var result = ExecuteInFilePointWeb((filepointWeb, user) =>
                {
                    var title = DisplayName.Text.Trim();

                    // Obtains the folder for FolderGuid through EnsureFolder. The entity is only
                    // touched when both the folder and the share repository are available.
                    var folder = EnsureFolder(filepointWeb, user, FolderGuid);

                    var repo = RepositoryService.CreateShareRepository(filepointWeb);
                    if (repo != null && folder != null)
                    {
                        var entity = repo.GetEntityByHash(FolderGuid);
                        // Users without edit rights cannot change settings. Reporting success here
                        // keeps upload and send-link flows going for them without writing
                        // anything.
                        if (entity.UserHasEditPermission == false)
                        {
                            valid = true;
                            return;
                        }

                        // HandleExternalCreation prefills the title with the folder GUID. If the
                        // user left it unchanged, the stored title gets an "Ext_" prefix so it
                        // differs from the folder name: a title equal to the GUID string g is
                        // stored as "Ext_" + g.
                        if (this.ExternalCall)
                        {
                            if (FolderGuid.ToString() == title)
                            {
                                title = "Ext_" + title;
                            }
                        }

                        entity.Title = title;
                        // The folder name is always the GUID string. The display title is kept
                        // separately, so renaming a share never renames its folder.
                        entity.FolderName = FolderGuid.ToString();
                        entity.ShareLink = new Tools.SharePoint.Data.UrlValue
                        {
                            Url = this.DownloadLink,
                            Description = "Link"
                        };
                        entity.AllowUploads = this.AllowUpload.Checked;

                        // CalculateQuotaFromTextfield returns bytes, so UpdateUploadQuota receives
                        // a byte count. Only the unlimited checkbox stores Constants.Unlimited.
                        if (this.QuotaUnlimitedTrigger.Checked == false)
                        {
                            entity.UpdateUploadQuota(filepointWeb, this.CalculateQuotaFromTextfield());
                        }
                        else
                        {
                            entity.StorageLimit = Constants.Unlimited;
                        }

                        // The field holds remaining downloads, while the entity stores an absolute
                        // count. For example, with Usage 3 and the field set to 5, Limit becomes
                        // 8, leaving 5 more downloads. Text that does not parse falls back to
                        // unlimited instead of failing.
                        if (this.DownloadLimitUnlimitedTrigger.Checked == false)
                        {
                            var limit = 0;
                            if (Int32.TryParse(this.DownloadLimit.Text, out limit))
                            {
                                entity.Limit = (entity.Usage) + limit;
                            }
                            else
                            {
                                entity.Limit = Constants.Unlimited;
                            }
                        }
                        else
                        {
                            entity.Limit = Constants.Unlimited;
                        }

                        // With a configured maximum of days and no date picked, the configured
                        // latest date is stored. When that cap exists, EvaluateConfigurationValues
                        // hides and unchecks the unlimited box, so a picked date reaches the last
                        // branch. Without a cap, the unlimited box clears the time limit. Only the
                        // date part of the selection is kept.
                        if (Configuration.MaxDaysUntilExpiry != null && this.ExpiryDateControl.IsDateEmpty)
                        {
                            var maxExpire = Configuration.GetMaxExpiryDate(entity);
                            if (maxExpire != null)
                            {
                                entity.TimeLimit = maxExpire.Value;
                            }
                        }
                        else if (this.ExpiryDateUnlimitedTrigger.Checked == true)
                        {
                            entity.TimeLimit = null;
                        }
                        else
                        {
                            entity.TimeLimit = this.ExpiryDateControl.IsDateEmpty ? (DateTime?)null : this.ExpiryDateControl.SelectedDate.Date;
                        }

                        // Each picker entry's login is resolved to an SPUser of the share web
                        // through EnsureUser. The users collected in members and owners supply the
                        // IDs stored on the entity and the arrays passed to the permission update
                        // below.
                        List<SPUser> allMembers = new List<SPUser>();
                        List<SPUser> members = new List<SPUser>();
                        List<SPUser> owners = new List<SPUser>();

                        foreach (var memberEntity in this.Members.AllEntities)
                        {
                            SPUser memberUser = null;

                            if (!allMembers.Any(u => u.LoginName == memberEntity.Key))
                            {
                                memberUser = filepointWeb.EnsureUser(memberEntity.Key);
                                allMembers.Add(user);
                            }
                            else
                            {
                                memberUser = allMembers.FirstOrDefault(u => u.LoginName == memberEntity.Key);
                            }

                            if (memberUser != null)
                            {
                                members.Add(memberUser);
                            }
                        }

                        foreach (var ownerEntity in this.Owners.AllEntities)
                        {
                            SPUser ownerUser = null;

                            if (!allMembers.Any(u => u.LoginName == ownerEntity.Key))
                            {
                                ownerUser = filepointWeb.EnsureUser(ownerEntity.Key);
                                allMembers.Add(user);
                            }
                            else
                            {
                                ownerUser = allMembers.FirstOrDefault(u => u.LoginName == ownerEntity.Key);
                            }

                            if (ownerUser != null)
                            {
                                owners.Add(ownerUser);
                            }
                        }

                        entity.MemberIds = members.Select(m => m.ID).ToArray();
                        entity.OwnerIds = owners.Select(o => o.ID).ToArray();
                        
                        // Computed after Limit and TimeLimit have been set, so both flags reflect
                        // the values just taken from the form. A share with no remaining downloads
                        // becomes inactive.
                        entity.Active = entity.GetLimitRemaining() != 0;
                        entity.Expired = entity.IsExpired();

                        // The entity is persisted before any folder change, so a failure in the
                        // permission block still leaves the new settings stored.
                        repo.Update(entity);
                        if (setPermissions)
                        {
                            // Reloads the folder through the folder id stored on the entity before
                            // writing its properties, instead of reusing the instance obtained
                            // earlier.
                            folder = FolderService.GetFolder(filepointWeb, entity.GetFolderId());

                            Dictionary<Guid, object> folderProperties = new Dictionary<Guid, object>();
                            // The folder's leaf name stays the GUID string while its Title field
                            // carries the display title.
                            folderProperties.Add(SPBuiltInFieldId.FileLeafRef, FolderGuid.ToString());
                            folderProperties.Add(SPBuiltInFieldId.Title, title);

                            Dictionary<string, object> customProperties = new Dictionary<string, object>();
                            // FolderIsValid=true marks the folder as saved. OnCancel deletes any
                            // folder without this flag, and this branch is the only place that
                            // sets it, so a share counts as created only after a save with
                            // permissions.
                            customProperties.Add(Constants.FolderPropertyKeys.FolderIsValid, true);
                            customProperties.Add(Constants.FolderPropertyKeys.NotifyCreator, this.NotifyMeCheckbox.Checked);
                            customProperties.Add(Constants.FolderPropertyKeys.UseCreatorEmail, this.ShowMyEmail.Checked);

                            folder.UpdateFolderUnsafe(folderProperties, customProperties);

                            // Builds or updates the share's groups and permissions from the
                            // resolved owners and members, together with the current user.
                            FolderService.EnsureShareGroupsAndPermissions(filepointWeb, FolderGuid, user, owners.ToArray(), members.ToArray());
                        }
                    }
                });

                // A false result from ExecuteInFilePointWeb is returned as is, without setting the
                // error label.
                if (result == false)
                {
                    return false;
                }

                valid = true;
            }
            catch (Exception e)
            {
                // Any exception inside the save shows the generic save-failed text and is logged
                // with its full details. The method then returns false unless the read-only early
                // exit had already set valid.
                this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SaveFailed");
                LoggingService.Instance.LogUnexpected("Error saving item: " + e.ToString());
            }

            return valid;
        }

        /// <summary>
        /// Checks every section rather than stopping at the first error, so several messages can
        /// appear at once. Each failure writes to its own label and checks ShowSettingsToggle or
        /// ShowMailControlsToggle, so the panel holding the error is open after the postback. Only
        /// an unparsable download limit ends the checks early.
        /// </summary>
        public bool ValidateForm()
        {
            var isValid = true;
            ExecuteInFilePointWeb((web, user) =>
            {
                var title = Convert.ToString(this.DisplayName.Text).Trim();
                var folder = FolderService.GetFolder(web, this.FolderGuid);
                // The entity may be null when no folder exists yet. It is only used in the
                // edit-mode quota check, which requires a folder.
                var entity = RepositoryService.GetEntityFromFolder(folder);

                // A title equal to the localized "Title" caption counts as empty, the same as a
                // blank field.
                if (string.IsNullOrWhiteSpace(title) || title.Equals(LocalizationCoreService.Instance.GetLocalizedString("Title")))
                {
                    isValid = false;
                    this.DisplayNameValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Common_Error_FieldIsRequired");
                }

                // The quota is compared in megabytes. When "GB" is selected the value is
                // multiplied by 1024, so 2 GB becomes 2048 before the negative and maximum checks.
                if (this.QuotaUnlimitedTrigger.Checked == false)
                {
                    long quotaLimit = 0;
                    if (long.TryParse(this.Quota.Text, out quotaLimit) == false)
                    {
                        this.QuotaValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitInvalid");
                        isValid = false;
                        this.ShowSettingsToggle.Checked = true;
                    }
                    else
                    {
                        if (this.QuotaSizeSelector.SelectedValue.Equals("GB"))
                        {
                            quotaLimit = quotaLimit * 1024;
                        }

                        if (quotaLimit < 0)
                        {
                            this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitNegative");
                            isValid = false;
                            this.ShowSettingsToggle.Checked = true;
                        }

                        // MaxQuota is compared with the megabyte value computed above.
                        if (Configuration.MaxQuota != null)
                        {
                            if (quotaLimit > Configuration.MaxQuota.Value)
                            {
                                this.QuotaValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitMaximum");
                                isValid = false;
                                this.ShowSettingsToggle.Checked = true;
                            }
                        }

                        // When editing, the quota may not drop below what the folder's files
                        // already need. The megabyte value is first multiplied by
                        // Constants.MegaByteInBytes, so 10 MB becomes 10 × MegaByteInBytes bytes,
                        // and then compared with GetMinimalQuota. The message reports the minimum
                        // in megabytes.
                        if (folder != null && this.FolderEditMode)
                        {
                            // Check if the quota is too small.
                            long minimalQuota = entity.GetMinimalQuota(folder);
                            quotaLimit = quotaLimit * Constants.MegaByteInBytes;

                            if (quotaLimit < minimalQuota)
                            {
                                var minQuotaError = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Request_Error_QuotaTooSmall"), entity.GetMinimalQuotaInMegaByte(folder));
                                this.QuotaValidationLabel.Text = minQuotaError;
                                isValid = false;
                                this.ShowSettingsToggle.Checked = true;
                            }
                        }
                    }
                }

                // Unless the expiry is unlimited, the date control must hold a valid, non-empty
                // date. This branch sets no message text of its own; it only opens the settings
                // panel.
                if (this.ExpiryDateUnlimitedTrigger.Checked == false)
                {
                    if (!this.ExpiryDateControl.IsValid || this.ExpiryDateControl.IsDateEmpty)
                    {
                        isValid = false;
                        this.ShowSettingsToggle.Checked = true;
                    }
                }

                // Recipients are checked only when something was typed. An empty result from
                // VerfiyRecipients means not one address was accepted.
                if (!string.IsNullOrEmpty(this.RecipientEmailsBox.Text))
                {
                    if (NotificationService.VerfiyRecipients(this.RecipientEmailsBox.Text, false).Length == 0)
                    {
                        this.RecipientEmailsValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_EMailInvalid");
                        this.ShowMailControlsToggle.Checked = true;
                        isValid = false;
                    }
                }

                if (this.DownloadLimitUnlimitedTrigger.Checked == false)
                {
                    var downloadLimit = 0;
                    // An unparsable value returns from the lambda at once, so the range checks
                    // below never see the zero that TryParse leaves in downloadLimit.
                    if (Int32.TryParse(this.DownloadLimit.Text, out downloadLimit) == false)
                    {
                        this.DownloadLimitValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitInvalid");
                        isValid = false;
                        this.ShowSettingsToggle.Checked = true;
                        return;
                    }

                    if (downloadLimit < 0)
                    {
                        this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitNegative");
                        isValid = false;
                        this.ShowSettingsToggle.Checked = true;
                    }

                    if (Configuration.MaxDownloadCount != null)
                    {
                        if (downloadLimit > Configuration.MaxDownloadCount.Value)
                        {
                            this.DownloadLimitValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_LimitMaximum");
                            isValid = false;
                            this.ShowSettingsToggle.Checked = true;
                        }
                    }

                    // Zero is accepted only when editing or viewing an existing share. A new share
                    // needs at least one download, and the "1" fills the placeholder in the
                    // localized message.
                    if (downloadLimit == 0 && FolderEditMode == false && FolderInViewMode == false)
                    {
                        this.DownloadLimitValidationLabel.Text = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_Limit_Too_Small"), "1");
                        isValid = false;
                        this.ShowSettingsToggle.Checked = true;
                    }
                }
            });

            return isValid;
        }

        /// <summary>
        /// Called from RestoreValues after FolderGuid has been taken from the hash, so DownloadLink
        /// already points at the restored share. The mailto link fills the subject from a localized
        /// string and puts the download link in the body.
        /// </summary>
        internal override void InitializeForm(SPWeb web, SPUser user)
        {
            base.InitializeForm(web, user);

            this.ShareableLink.Text = this.DownloadLink;
            this.EMailLink.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_MailLink_Title");
            this.EMailLink.NavigateUrl = "mailto:?subject=" + LocalizationService.Instance.GetLocalizedString("Mails_Subject_Share_Created") + "&body=" + this.DownloadLink;
        }

        /// <summary>
        /// A folder created for a new share but never saved with permissions lacks
        /// FolderIsValid=true, so cancelling deletes it. Saved shares are left alone, and the base
        /// handler then finishes the cancel.
        /// </summary>
        internal override void OnCancel(object sender, EventArgs args)
        {
            ExecuteInFilePointWeb((web, user) =>
            {
                var folder = FolderService.GetFolder(web, this.FolderGuid);
                if (folder != null)
                {
                    if (Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.FolderIsValid]) == false)
                    {
                        FolderService.DeleteFolder(web, this.FolderGuid);
                    }
                }
            });

            base.OnCancel(sender, args);
        }

        /// <summary>
        /// Hides the main table when the form is invalid, for example after RestoreValues found no
        /// folder for the hash, or when the license check fails. Otherwise it applies the date
        /// localization fix to the expiry control.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (this.IsFormValid)
            {
                FixDateTimeLocalizationError(this.ExpiryDateControl);
            }
            else
            {
                this.MainControlsTable.Visible = false;
            }

            if (License.IsValid == false)
            {
                this.MainControlsTable.Visible = false;
                this.FormValidationLabel.Text = GetLicenseErrorMessage("License_Error_ExpiredInternal", false);
            }
        }

        /// <summary>
        /// The order matters. Labels are localized and cleared, then RestoreValues settles
        /// FolderGuid and edit mode, HandleExternalCreation runs, and only then is the folder
        /// loaded and the mode title chosen. Handlers are attached on every request because ASP.NET
        /// drops event wiring between requests, and postback events fire after Page_Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any non-blank "view" parameter selects view mode.
            if (string.IsNullOrWhiteSpace(Request["view"]) == false)
            {
                this.FolderInViewMode = true;
            }
            else
            {
                this.FolderInViewMode = false;
            }

            this.UploadedFilesHeader.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Header_UploadedFiles");
            this.GetLinkButton.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_GetLink_Title");
            this.AllowUpload.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_AllowUploads_Title");
            this.DisplayNameTitle.Text = LocalizationCoreService.Instance.GetLocalizedString("Title");
            this.QuotaTitle.Text = LocalizationService.Instance.GetLocalizedString("Fields_UploadQuota_Title");
            this.QuotaDescription.Text = LocalizationService.Instance.GetLocalizedString("Fields_RemainingUploadQuota_Description");
            this.DownloadLimitTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Header_RemainingDownloads");
            this.DownloadLimitDescription.Text = LocalizationService.Instance.GetLocalizedString("Fields_Limit_Description");
            this.ExpiryDateTitle.Text = LocalizationService.Instance.GetLocalizedString("Fields_TimeLimit_Title");
            this.ExpiryDateDescription.Text = LocalizationService.Instance.GetLocalizedString("Fields_TimeLimit_Description");
            this.RecipientEmailsTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Recipients_Title");
            this.RecipientEmailsDescription.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Recipients_Description");
            this.ShareLink.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Share_Link_Title");
            this.NotifyMeCheckbox.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_NotifyMe_Title");
            this.ShowMyEmail.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_ShowMyEmail");
            this.AdvancedSettings.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_AdvancedSettings_Title");
            this.CommentTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Comment_Title");
            this.UploadedFilesHeader.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Header_UploadedFiles");

            this.UploadButton.Click += OnUploadFiles;
            this.SendLinkButton.Text = LocalizationService.Instance.GetLocalizedString("Forms_Common_SendLinkAsMail_Title");
            this.SendLinkButton.Click += OnSendLink;

            this.InvitePeople.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_InvitePeople_Title");
            this.MembersTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Members_Title");
            this.MembersInfo.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Members_Info");

            this.OwnersTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Owners_Title");
            this.OwnersInfo.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Owners_Info");

            // In view mode the save button becomes an Edit button, and OnEdit reloads the page
            // without "view".
            if (this.FolderInViewMode == false)
            {
                this.ButtonSave.Text = LocalizationCoreService.Instance.GetLocalizedString("save_15");
                this.ButtonSave.Click += OnSave;
            }
            else
            {
                this.ButtonSave.Text = LocalizationCoreService.Instance.GetLocalizedString("Edit");
                this.ButtonSave.Click += OnEdit;
            }

            this.ButtonCancel.Text = LocalizationCoreService.Instance.GetLocalizedString("cui_ButListFormCancel");
            this.ButtonCancel.Click += OnCancel;

            this.DeleteSelectedUploadedFiles.Text = LocalizationService.Instance.GetLocalizedString("Forms_Common_Button_DeleteSelectedFiles");
            this.DeleteSelectedUploadedFiles.Click += new EventHandler(OnDeleteSelectedFiles);
            this.SelectAllFilesLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_SelectAll");
            this.DeselectAllFilesLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_DeselectAll");

            this.DownloadSelectedUploadedFiles.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Button_DownloadSelected");

            this.DownloadLimitUnlimitedTrigger.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_NoLimitSet");
            this.QuotaUnlimitedTrigger.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_NoLimitSet");
            this.ExpiryDateUnlimitedTrigger.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Header_NoLimitSet");
            // Messages from the previous postback are cleared here. ValidateForm and the handlers
            // fill them again during event processing, which runs after Page_Load.
            this.DisplayNameValidationLabel.Text = string.Empty;
            this.DownloadLimitValidationLabel.Text = string.Empty;
            this.RecipientEmailsValidationLabel.Text = string.Empty;
            this.ExpiryDateValidationLabel.Text = string.Empty;
            this.QuotaValidationLabel.Text = string.Empty;
            this.ShareModeValidationLabel.Text = string.Empty;

            // Must run before the folder is loaded below, because it sets FolderGuid from the
            // "hash" parameter and switches on edit mode.
            this.RestoreValues();

            HandleExternalCreation();

            ExecuteInFilePointWeb((web, user) =>
            {
                var folder = EnsureFolder(web, user, FolderGuid);
                if (folder != null)
                {
                    var entity = RepositoryService.GetEntityFromFolder(folder);
                    // The unlimited checkboxes are taken from the entity only on the first
                    // request. On postbacks the user's choice is kept. A stored limit of zero or
                    // less checks the box.
                    if (entity != null && Page.IsPostBack == false)
                    {
                        this.DownloadLimitUnlimitedTrigger.Checked = entity.Limit <= 0;
                        this.QuotaUnlimitedTrigger.Checked = entity.StorageLimit <= 0;
                        this.ExpiryDateUnlimitedTrigger.Checked = entity.TimeLimit == null;
                    }

                    GenerateFileList(folder);
                    BuildFileList(UploadedFilesList, FileModes.Manage);
                    // May override the checkboxes set above: each configured cap hides and
                    // unchecks the matching unlimited box.
                    EvaluateConfigurationValues(web, entity);
                    UpdateUsedLabel(folder);

                    var layoutsUrl = SPContext.Current.Web.GetVersionedLayoutsUrl(false);
                    // The URL ends with an open "files=" parameter and is exposed through the
                    // data-url attribute of the download button, so the selected files can be
                    // appended on the page.
                    var selectedDownloadBasePath = layoutsUrl + "/Quabeno.TalviNia/forms/DownloadFiles.aspx?folder=" + this.FolderGuid.ToString() + "&files=";
                    this.DownloadSelectedUploadedFiles.Attributes.Add("data-url", selectedDownloadBasePath);
                    // Users without edit permission get a title naming the share. The share title
                    // is HTML-encoded because it is user input rendered into a label.
                    if (entity != null && entity.UserHasEditPermission == false)
                    {
                        this.FormTitleLabel.Text = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Share_ManageFiles"), HttpUtility.HtmlEncode(entity.Title));
                        return;
                    }
                }
                else
                {
                    // Without a folder, the user must be allowed to add items to the shares list.
                    // A missing list or missing permission hides the form and stops here.
                    var list = web.TryGetList("TalviNiaShares");
                    if (list != null)
                    {
                        if (list.DoesUserHavePermissions(SPBasePermissions.AddListItems) == false)
                        {
                            this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_NoPermission");
                            this.MainControlsTable.Visible = false;
                            return;
                        }
                    }
                    else
                    {
                        this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_NoPermission");
                        this.MainControlsTable.Visible = false;
                        return;
                    }
                }
            });

            // View mode is tested first, so a share opened with "view" shows the view title even
            // though RestoreValues also set edit mode.
            if (this.FolderInViewMode)
            {
                this.FormTitleLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Title_ViewShare");
                this.MembersTitle.Text = LocalizationService.Instance.GetLocalizedString("Fields_Members_Title");
                this.OwnersTitle.Text = LocalizationService.Instance.GetLocalizedString("Forms_View_Owners_Title");
                this.NotifyMeCheckbox.Enabled = false;
                this.ShowMyEmail.Enabled = false;
                this.UsageBars.Visible = true;
            }
            else if (this.FolderEditMode)
            {
                this.FormTitleLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Title_EditShare");
                this.UsageBars.Visible = true;
            }
            else
            {
                this.FormTitleLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Title_NewShare");
                this.UsageBars.Visible = false;
            }

            CheckFilePanelStatus();
        }

        /// <summary>
        /// Returns the quota in bytes, or -1 for a negative entry. The text is parsed with
        /// NumberStyles.Float in the web's UI culture. For example, 2 with "GB" gives 2 × 1024 =
        /// 2048 MB and then 2048 × MegaByteInBytes bytes. Text that does not parse returns 0, not
        /// -1, because TryParse resets its out value on failure.
        /// </summary>
        private long CalculateQuotaFromTextfield()
        {
            var quota = -1L;
            if (long.TryParse(this.Quota.Text, NumberStyles.Float, SPContext.Current.Web.UICulture, out quota))
            {
                if (quota <= -1)
                {
                    return -1;
                }
                else
                {
                    if (this.QuotaSizeSelector.SelectedItem.Value.Equals("GB"))
                    {
                        quota = quota * 1024;
                    }

                    quota = quota * Constants.MegaByteInBytes;
                }
            }

            return quota;
        }

        /// <summary>
        /// Applies the configured caps (deletion after expiry, maximum days, maximum downloads,
        /// maximum quota) to the hints and controls and hides each unlimited checkbox whose cap
        /// exists. On the first request it also fills the fields from the entity. entity is null
        /// for a new share, and every entity-dependent step checks for that except the call to
        /// GetMaxExpiryDate.
        /// </summary>
        private void EvaluateConfigurationValues(SPWeb web, ShareEntity entity)
        {
            this.ExpiryDateHint.Text = string.Empty;
            this.DownloadLimitHint.Text = string.Empty;
            this.QuotaHint.Text = string.Empty;
            // The earliest selectable expiry is tomorrow, so a share cannot expire on the day it
            // is set.
            this.ExpiryDateControl.MinDate = DateTime.Now.Date.AddDays(1);

            if (Configuration.DeleteAfterExpired != null)
            {
                this.ExpiryDateHint.Text = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Hint_ExpiryDateWithDeletion"), Configuration.DeleteAfterExpired.Value);
            }

            if (Configuration.MaxDaysUntilExpiry != null)
            {
                var maxExpire = Configuration.GetMaxExpiryDate(entity);
                if (maxExpire.HasValue)
                {
                    this.ExpiryDateControl.MaxDate = maxExpire.Value;
                    if (!this.Page.IsPostBack)
                    {
                        // The maximum date is preselected only on the first request, so a date
                        // picked by the user survives postbacks.
                        this.ExpiryDateControl.SelectedDate = maxExpire.Value;
                    }

                    // The hint is appended after an HTML line break, so it is rendered as markup
                    // under any deletion hint.
                    this.ExpiryDateHint.Text += "<br>" + string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Hint_MaxExpiryDate"), maxExpire.Value.Date.ToShortDateString());
                }

                this.ExpiryDateUnlimitedTrigger.Checked = false;
                this.ExpiryDateUnlimitedTrigger.Visible = false;
            }
            else
            {
                // With no configured cap, the picker allows dates up to one year ahead.
                this.ExpiryDateControl.MaxDate = DateTime.Now.AddYears(1);
            }

            if (entity != null && !this.Page.IsPostBack)
            {
                // A stored expiry date replaces the preselected maximum on the first request.
                if (entity.TimeLimit != null && entity.TimeLimit.HasValue)
                {
                    this.ExpiryDateControl.SelectedDate = entity.TimeLimit.Value;

                }

                // The checkbox is visible only when no maximum expiry is configured. Otherwise it
                // has already been forced off above.
                if (this.ExpiryDateUnlimitedTrigger.Visible)
                {
                    this.ExpiryDateUnlimitedTrigger.Checked = entity.TimeLimit == null;
                }
            }

            if (Configuration.MaxDownloadCount != null)
            {
                this.DownloadLimitHint.Text = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Hint_MaxDownloads"), Configuration.MaxDownloadCount.Value);
                this.DownloadLimitUnlimitedTrigger.Visible = false;
                this.DownloadLimitUnlimitedTrigger.Checked = false;
            }

            if (entity != null && !this.Page.IsPostBack)
            {
                var text = string.Empty;
                // The field shows remaining downloads, and Save adds Usage back when storing. A
                // share with no limit, or an unlimited one, shows the configured maximum when
                // there is one. A share with neither a limit nor a maximum leaves the field empty.
                if (entity.Limit == null && Configuration.MaxDownloadCount != null)
                {
                    text = Configuration.MaxDownloadCount.Value.ToString();
                }
                else if (entity.Limit != null && entity.Limit.Value == Constants.Unlimited && Configuration.MaxDownloadCount != null)
                {
                    text = Configuration.MaxDownloadCount.Value.ToString();
                }
                else if (entity.Limit != null)
                {
                    text = entity.GetLimitRemaining().ToString();
                }

                this.DownloadLimit.Text = text;
                this.DownloadLimitUnlimitedTrigger.Checked = entity.Limit == Constants.Unlimited;
            }

            if (Configuration.MaxQuota != null)
            {
                // Runs on every request, not only the first. An existing share with no quota, a
                // negative quota or one above the cap is written back at the cap. MaxQuota is in
                // megabytes, and 1048576 (1024 × 1024) turns it into bytes.
                if (entity != null && (entity.StorageLimit == null || (entity.GetStorageLimitInMegaByte() > Configuration.MaxQuota.Value)
                    || (entity.StorageLimit.Value < 0)))
                {
                    entity.UpdateUploadQuota(web, (Configuration.MaxQuota.Value * 1048576L));
                }

                // The unit selector is fixed to its first entry and disabled, and the quota field
                // then shows the megabyte value filled below.
                this.QuotaSizeSelector.SelectedIndex = 0;
                this.QuotaSizeSelector.Enabled = false;
                this.QuotaHint.Text = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Hint_MaxQuota"), Configuration.MaxQuota.Value);
                this.QuotaUnlimitedTrigger.Checked = false;
                this.QuotaUnlimitedTrigger.Visible = false;
            }

            if (entity != null && !this.Page.IsPostBack)
            {
                var text = string.Empty;
                // Shows the quota in megabytes. When the stored quota is missing or unlimited and
                // a cap exists, the field shows the cap instead.
                if (entity.StorageLimit == null && Configuration.MaxQuota != null)
                {
                    text = Configuration.MaxQuota.Value.ToString();
                }
                else if (entity.StorageLimit != null && entity.StorageLimit.Value == Constants.Unlimited && Configuration.MaxQuota != null)
                {
                    text = Configuration.MaxQuota.Value.ToString();
                }
                else if (entity.StorageLimit != null)
                {
                    var megaBytes = entity.GetStorageLimitInMegaByte();
                    text = megaBytes.ToString();
                }

                this.Quota.Text = text;
                this.QuotaUnlimitedTrigger.Checked = entity.StorageLimit == Constants.Unlimited;
            }
        }

        private void OnSendLink(object sender, EventArgs e)
        {
            this.SendLinkToUsers();
        }

        /// <summary>
        /// Handles a call from another document library that passes ListID and FileIDs. On the
        /// first request it titles the share with its folder GUID and creates links in the folder
        /// to the chosen documents. Link items are resolved to the documents they point to, and
        /// RedirectUrl is set to that library's root folder. A failure marks the form invalid and
        /// adds a not-found message.
        /// </summary>
        private void HandleExternalCreation()
        {
            var externalCall = false;
            var listGuid = Guid.Empty;
            int[] fileIds = { };
            if (Guid.TryParse(Request.Params["ListID"], out listGuid) == true)
            {
                // FileIDs is read only when ListID parses as a GUID. Ids are separated by "__",
                // and empty parts and non-positive numbers are dropped, so "5__12__" yields 5 and
                // 12. Without at least one id the call is not treated as external.
                var splittedIds = Request.Params["FileIDs"].Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
                fileIds = splittedIds.ToIntegerArray();
                fileIds = fileIds.Where(id => id > 0).ToArray();
                if (fileIds.Length > 0)
                {
                    externalCall = true;
                }
            }

            if (this.Page.IsPostBack == false)
            {
                if (externalCall)
                {
                    this.ExternalCall = true;
                    var result = ExecuteInFilePointWeb((web, user) =>
                    {
                        try
                        {
                            // The GUID title is what Save later detects in order to add the "Ext_"
                            // prefix.
                            this.DisplayName.Text = this.FolderGuid.ToString();
                            var folder = this.EnsureFolder(web, user, this.FolderGuid);

                            var extRepo = RepositoryService.CreateExternalDocumentRepository(SPContext.Current.Web, listGuid);
                            var linkRepo = RepositoryService.CreateDocumentLinkRepository(SPContext.Current.Web, listGuid);

                            if (extRepo != null && linkRepo != null)
                            {
                                RedirectUrl = SPContext.Current.Web.Url.TrimEnd('/') + "/" + extRepo.List.RootFolder.Url;
                                var docEntities = extRepo.GetEntitiesByIds(fileIds);

                                // Remove links and resolve them to the linked document.
                                var linkIds = new List<int>();
                                var cleanedEntities = new List<Tools.SharePoint.Data.DocumentEntity>();
                                foreach (var entity in docEntities)
                                {
                                    // Items whose content type derives from Link to a Document are
                                    // not linked directly. Their ids are collected and loaded
                                    // through the link repository, and the rest are linked as
                                    // plain documents.
                                    if (entity.ContentTypeId.IsChildOf(SPBuiltInContentTypeId.LinkToDocument))
                                    {
                                        linkIds.Add(entity.ItemId);
                                    }
                                    else
                                    {
                                        cleanedEntities.Add(entity);
                                    }
                                }

                                docEntities = cleanedEntities.ToArray();

                                var linkEntities = linkRepo.GetEntitiesByIds(linkIds.ToArray());
                                var results = FileService.CreateLinksInFolder(folder, SPContext.Current.Web, docEntities, linkEntities);
                                // Each message returned by the link creation is appended to the
                                // form label on its own line.
                                foreach (var message in results)
                                {
                                    this.FormValidationLabel.Text += "<br />" + message;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.IsFormValid = false;
                            this.FormValidationLabel.Text += "<br />" + LocalizationService.Instance.GetLocalizedString("Forms_Common_Error_EntityNotFound");
                            LoggingService.Instance.LogUnexpected("Error accessing external document library with id " + listGuid + " in web " + SPContext.Current.Web.Url + " with exception " + ex.ToString());
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Restores the UI state that GenerateRedirectUrl puts into the query string before a
        /// long-running upload. The "invite", "settings" and "files" flags only need to be present,
        /// whatever their value. It then loads the share named by the hash, fills the controls
        /// once, and calls InitializeForm whether or not a hash was given.
        /// </summary>
        private void RestoreValues()
        {
            var hash = GetFolderHash();
            SPFolder folder = null;

            // Restore values from query string.
            if (!string.IsNullOrEmpty(Request["recipients"]))
            {
                this.ShowMailControlsToggle.Checked = true;
                // Uri.UnescapeDataString reverses the Uri.EscapeDataString applied in
                // GenerateRedirectUrl.
                this.RecipientEmailsBox.Text = Uri.UnescapeDataString(Request["recipients"]);
            }

            if (!string.IsNullOrEmpty(Request["message"]))
            {
                this.CommentBox.Text = Uri.UnescapeDataString(Request["message"]);
            }

            if (Request["invite"] != null)
            {
                this.InvitePeopleToggle.Checked = true;
            }

            if (Request["settings"] != null)
            {
                this.ShowSettingsToggle.Checked = true;
            }

            if (Request["files"] != null)
            {
                this.ShowFilesToggle.Checked = true;
            }

            ExecuteInFilePointWeb((web, user) =>
            {
                if (Guid.Empty != hash)
                {
                    folder = FolderService.GetFolder(web, hash);
                    if (folder != null)
                    {
                        // From here on every method works on the folder named by the hash.
                        this.FolderGuid = hash;
                        var entity = RepositoryService.GetEntityFromFolder(folder);
                        if (entity != null && this.Page.IsPostBack == false)
                        {
                            this.NotifyMeCheckbox.Checked = Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.NotifyCreator]);
                            this.ShowMyEmail.Checked = Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.UseCreatorEmail]);

                            if (entity.UserHasEditPermission)
                            {
                                this.AllowUpload.Checked = entity.AllowUploads;
                                this.DisplayName.Text = entity.Title;
                            }

                            // Users without edit rights see only the file area. All settings,
                            // invite, send-link and status rows and the save button are hidden.
                            if (entity.UserHasEditPermission == false)
                            {
                                this.NotifyMeCheckbox.Visible = false;
                                this.AdvancedSettingsRow.Visible = false;
                                this.BasicSettingsRow.Visible = false;
                                this.InvitePeopleRow.Visible = false;
                                this.SendLinkRow.Visible = false;
                                this.ShareStatusPanel.Visible = false;
                                this.ButtonSave.Visible = false;
                            }

                            // Set only on the first request, but kept in ViewState for the
                            // postbacks that follow.
                            this.FolderEditMode = true;
                            this.RestoreMembersAndOwners(entity);
                        }
                    }
                    else
                    {
                        // An unknown hash invalidates the form, and CreateChildControls then hides
                        // the main table. The message includes the hash.
                        IsFormValid = false;
                        var validationText = string.Format(LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FolderNotFound"), hash);
                        this.FormValidationLabel.Text += "<br />" + validationText;
                    }
                }

                this.InitializeForm(web, user);
            });
        }

        /// <summary>
        /// Adds the stored members and owners to the pickers by login name, skipping logins already
        /// present and empty names, then validates each picker so the added entries are resolved.
        /// In view mode the pickers are hidden and replaced by labels with HTML-encoded display
        /// names, or a "no users" label, and every limit control is disabled.
        /// </summary>
        private void RestoreMembersAndOwners(ShareEntity entity)
        {
            if (entity != null)
            {
                if (entity.Members != null)
                {
                    foreach (var member in entity.Members)
                    {
                        if (this.Members.AllEntities.Any(pe => pe.Key.Equals(member.User.LoginName)) == false)
                        {
                            var userName = member.User != null ? member.User.LoginName : string.Empty;
                            if (!string.IsNullOrWhiteSpace(userName))
                            {
                                this.Members.AllEntities.Add(new PickerEntity { Key = userName });
                            }
                        }
                    }

                    this.Members.Validate();
                }

                if (entity.Owners != null)
                {
                    foreach (var owner in entity.Owners)
                    {
                        if (this.Owners.AllEntities.Any(pe => pe.Key.Equals(owner.User.LoginName)) == false)
                        {
                            var userName = owner.User != null ? owner.User.LoginName : string.Empty;
                            if (!string.IsNullOrWhiteSpace(userName))
                            {
                                this.Owners.AllEntities.Add(new PickerEntity { Key = userName });
                            }
                        }
                    }

                    this.Owners.Validate();
                }

                if (this.FolderInViewMode)
                {
                    this.DisplayName.Enabled = false;
                    this.AllowUpload.Enabled = false;
                    this.Members.Visible = false;
                    if (entity.Members != null && entity.Members.Count > 0)
                    {
                        foreach (var member in entity.Members)
                        {
                            // The labels are added to the picker's parent, so they appear where
                            // the hidden picker would have been.
                            this.Members.Parent.Controls.Add(new Label
                                {
                                    Text = HttpUtility.HtmlEncode(member.LookupValue),
                                    CssClass = "lsfp-member-view",
                                    Width = new Unit(100, UnitType.Percentage)
                                });
                        }
                    }
                    else
                    {
                        this.Members.Parent.Controls.Add(new Label
                            {
                                Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_NoUsersAssigned"),
                            });
                    }

                    this.Owners.Visible = false;
                    if (entity.Owners != null && entity.Owners.Count > 0)
                    {
                        foreach (var owner in entity.Owners)
                        {
                            this.Owners.Parent.Controls.Add(new Label
                                {
                                    Text = HttpUtility.HtmlEncode(owner.LookupValue),
                                    CssClass = "lsfp-owner-view",
                                    Width = new Unit(100, UnitType.Percentage)
                                });
                        }
                    }
                    else
                    {
                        this.Owners.Parent.Controls.Add(new Label
                            {
                                Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_NoUsersAssigned"),
                            });
                    }

                    this.ExpiryDateUnlimitedTrigger.Enabled = false;
                    this.ExpiryDateControl.Enabled = false;
                    this.QuotaUnlimitedTrigger.Enabled = false;
                    this.Quota.Enabled = false;
                    this.QuotaSizeSelector.Enabled = false;
                    this.DownloadLimitUnlimitedTrigger.Enabled = false;
                    this.DownloadLimit.Enabled = false;
                }
            }
        }

        /// <summary>
        /// A validation failure leaves the messages written by ValidateForm in place. Only a failed
        /// save adds the save-failed text and a log entry. Success leaves the page through
        /// Redirect.
        /// </summary>
        private void OnSave(object sender, EventArgs args)
        {
            if (this.ValidateForm())
            {
                var success = this.Save(true);
                if (success)
                {
                    this.Redirect();
                }
                else
                {
                    this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SaveFailed");
                    LoggingService.Instance.LogHigh("Error saving item.");
                }
            }
        }

        /// <summary>
        /// Reloads the page with only the hash. Dropping "view" lets the next request open in edit
        /// mode.
        /// </summary>
        private void OnEdit(object sender, EventArgs args)
        {
            SPUtility.Redirect(SPContext.Current.Web.GetVersionedLayoutsUrl(false) + "/Quabeno.TalviNia/forms/CreateShare.aspx?hash=" + this.FolderGuid.ToString(), SPRedirectFlags.Default, HttpContext.Current);
        }

        /// <summary>
        /// Outside view mode the share is validated and saved without touching permissions before
        /// mailing, so the link points at current settings. With an empty recipients box nothing is
        /// mailed and the success text is still shown. When mail is attempted, its result decides
        /// between the success and failure texts.
        /// </summary>
        private bool SendLinkToUsers()
        {
            var success = false;

            if (!this.FolderInViewMode)
            {
                if (this.ValidateForm() && this.Save(false))
                {
                    success = true;
                }
            }
            else
            {
                success = true;
            }

            if (success)
            {
                this.EmailsSentValidationLabel.Text = string.Empty;
                this.EmailsSentValidationLabel.CssClass = "ms-formvalidation";
                if (!string.IsNullOrWhiteSpace(this.RecipientEmailsBox.Text))
                {
                    ExecuteInFilePointWeb((web, user) =>
                    {
                        var folder = FolderService.GetFolder(web, this.FolderGuid);
                        if (folder != null)
                        {
                            var entity = RepositoryService.GetEntityFromFolder(folder);
                            // The mail result replaces success. If the folder cannot be found,
                            // success stays true.
                            success = this.SendMail(entity, this.RecipientEmailsBox.Text, this.CommentBox.Text, this.ShowMyEmail.Checked, NotificationTemplate.FilesWereShared);
                        }
                    });
                }

                if (success)
                {
                    this.EmailsSentValidationLabel.CssClass = "ms-formvalidation success";
                    this.EmailsSentValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_EmailSuccess");
                }
                else
                {
                    this.EmailsSentValidationLabel.CssClass = "ms-formvalidation";
                    this.EmailsSentValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SendingMailFailed");
                }
            }

            return success;
        }

        /// <summary>
        /// Outside view mode the share is validated and saved first. A validation failure cancels
        /// the upload, while a save failure is only logged. The combined size is then checked
        /// against the remaining quota unless storage is unlimited. After the files are handled,
        /// the quota, file list and usage bar are refreshed, and a script unlocks the form.
        /// </summary>
        private void OnUploadFiles(object sender, EventArgs args)
        {
            if (!this.FolderInViewMode)
            {
                if (this.ValidateForm())
                {
                    var success = this.Save(false);
                    if (success == false)
                    {
                        LoggingService.Instance.LogHigh("Error saving Share on upload.");
                    }
                }
                else
                {
                    return;
                }
            }

            if (this.UploadFilesInput != null && this.UploadFilesInput.HasFiles)
            {
                this.LoadingMessage.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_FileIsUploading");
                ExecuteInFilePointWeb((web, user) =>
                {
                    var folder = EnsureFolder(web, user, this.FolderGuid);
                    var shareEntity = RepositoryService.GetEntityFromFolder(folder);
                    var success = true;
                    FilePointFileInfo fileInfo = null;

                    long totalSize = 0;

                    // Sums the bytes of all posted files. Three 2 MB files give 6 MB, which must
                    // fit in GetStorageLimitRemaining before any of them is stored.
                    foreach (var postedFile in this.UploadFilesInput.PostedFiles)
                    {
                        totalSize += postedFile.ContentLength;
                    }

                    if (shareEntity.GetStorageLimitRemaining() < totalSize)
                    {
                        if (shareEntity.StorageLimit != Constants.Unlimited)
                        {
                            FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_FileTooBig");
                            return;
                        }
                    }

                    // Removes a too-big message left from an earlier attempt, now that this batch
                    // fits.
                    FormValidationLabel.Text = FormValidationLabel.Text.Replace(LocalizationService.Instance.GetLocalizedString("Forms_Download_Error_FileTooBig"), string.Empty);

                    foreach (var postedFile in this.UploadFilesInput.PostedFiles)
                    {
                        var redirectUrl = string.Empty;
                        // Once success turns false it stays false, so this file and every later
                        // one in the batch get the save-failed text instead of being uploaded.
                        if (postedFile.ContentLength >= Constants.UploadLimitFileSize)
                        {
                            success = false;
                        }
                        else if (postedFile.ContentLength >= (Constants.LongOperationSizeThreshold))
                        {
                            // Files at or above the long-operation threshold trigger another save.
                            // A redirect URL is built so that the page can come back to this share
                            // with its UI state restored.
                            if (success)
                            {
                                try
                                {
                                    if (!this.FolderInViewMode)
                                    {
                                        if (shareEntity.UserHasEditPermission)
                                        {
                                            var saved = this.Save(false);
                                            if (saved)
                                            {
                                                folder = FolderService.GetFolder(web, this.FolderGuid);
                                                redirectUrl = GenerateRedirectUrl(web);
                                            }
                                            else
                                            {
                                                success = false;
                                                this.UploadFilesInput = new FileUpload
                                                    {
                                                        ID = this.UploadFilesInput.ID
                                                    };
                                                this.FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SaveFailed");
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LoggingService.Instance.LogUnexpected("Error saving folder information before long running operation with exception " + ex.ToString());
                                }
                            }
                        }

                        if (success)
                        {
                            // redirectUrl is empty for files below the long-operation threshold.
                            fileInfo = FileService.UploadFileToFolder(web, shareEntity, this.Page, folder, postedFile, redirectUrl, SPContext.Current.Web.CurrentUser.LoginName, shareEntity.UserHasEditPermission, false);
                        }
                        else
                        {
                            FormValidationLabel.Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SaveFailed");
                        }

                        this.AddFileInfo(fileInfo);
                    }

                    folder = FolderService.GetFolder(web, this.FolderGuid);
                    // Recomputes the quota after the upload, using Constants.Unlimited or the byte
                    // value from the quota field.
                    shareEntity.UpdateUploadQuota(web, this.QuotaUnlimitedTrigger.Checked ? Constants.Unlimited : this.CalculateQuotaFromTextfield());

                    GenerateFileList(folder);
                    BuildFileList(UploadedFilesList, FileModes.Manage);
                    UpdateUsedLabel(folder);
                    CheckFilePanelStatus();
                });

                // Registered on every request that posted files, including a rejected batch, so
                // the page's lock is always released.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "TalviNiaUnlockUI", "Quabeno.FilePoint.Forms.unlockForm();", true);
            }
        }

        /// <summary>
        /// Builds a link back to this page for the current share. It carries the recipients and
        /// comment (escaped, and only when recipients were typed), the panel flags, dialog mode and
        /// Source, which RestoreValues reads back.
        /// </summary>
        private string GenerateRedirectUrl(SPWeb web)
        {
            var redirectUrl = string.Empty;
            redirectUrl = SPContext.Current.Web.GetVersionedLayoutsUrl(false) + "/Quabeno.TalviNia/forms/CreateShare.aspx" + "?hash=" + this.FolderGuid.ToString();
            if (!string.IsNullOrWhiteSpace(this.RecipientEmailsBox.Text))
            {
                redirectUrl += "&recipients=" + Uri.EscapeDataString(this.RecipientEmailsBox.Text);
                redirectUrl += "&message=" + Uri.EscapeDataString(this.CommentBox.Text);
            }

            if (this.InvitePeopleToggle.Checked)
            {
                redirectUrl += "&invite=1";
            }

            if (this.ShowFilesToggle.Checked)
            {
                redirectUrl += "&files=1";
            }

            if (this.ShowSettingsToggle.Checked)
            {
                redirectUrl += "&settings=1";
            }

            if (!string.IsNullOrEmpty(Request.Params["IsDlg"]))
            {
                redirectUrl += "&IsDlg=1";
            }

            var source = Request.Params["Source"];
            if (!string.IsNullOrEmpty(source))
            {
                redirectUrl += "&Source=" + Uri.EscapeDataString(source);
            }

            return redirectUrl;
        }

        /// <summary>
        /// Deletes the selected files as far as the user's delete permission allows, then
        /// recomputes the quota and usage bar. AlreadyUploadedFiles is reset before
        /// GenerateFileList so removed files do not linger. The list and panel are rebuilt even
        /// when the folder was not found.
        /// </summary>
        private void OnDeleteSelectedFiles(object sender, EventArgs args)
        {
            ExecuteInFilePointWeb((web, user) =>
            {
                var folder = FolderService.GetFolder(web, this.FolderGuid);
                if (folder != null && folder.Exists)
                {
                    var shareEntity = RepositoryService.GetEntityFromFolder(folder);
                    DeleteSelectedFiles(folder, shareEntity.UserHasDeletePermission);
                    shareEntity.UpdateUploadQuota(web, this.QuotaUnlimitedTrigger.Checked ? Constants.Unlimited : this.CalculateQuotaFromTextfield());
                    UpdateUsedLabel(folder);
                    this.AlreadyUploadedFiles = new List<FilePointFileInfo>();
                    GenerateFileList(folder);
                }
                else
                {
                    LoggingService.Instance.LogHigh("Error deleting selected files, folder " + this.FolderGuid.ToString() + " not found.");
                }
            });

            BuildFileList(UploadedFilesList, FileModes.Manage);
            CheckFilePanelStatus();
        }

        /// <summary>
        /// The bar width is usage divided by limit, capped at 1. For example, 30 MB used of 120 MB
        /// gives 0.25 and a width of 25%. A missing, unlimited or non-positive limit leaves the bar
        /// at 0%.
        /// </summary>
        private void UpdateUsedLabel(SPFolder folder)
        {
            if (folder != null && folder.Exists)
            {
                var entity = RepositoryService.GetEntityFromFolder(folder);
                if (entity != null)
                {
                    this.ValueBarTotal.Text = entity.GetStorageLimitDisplayString() + " " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Total_Title");
                    this.BarUsed.Text = entity.GetStorageUsageDisplayString() + " " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Usage_Title");
                    float realUsagePercentage = 0;
                    if (entity.StorageLimit != null && entity.StorageLimit > Constants.Unlimited)
                    {
                        if (entity.StorageLimit != null && entity.StorageLimit > 0)
                        {
                            float storageUsage = entity.StorageUsage;
                            realUsagePercentage = storageUsage / entity.StorageLimit.Value;
                            if (realUsagePercentage > 1)
                            {
                                realUsagePercentage = 1;
                            }
                        }
                    }

                    this.BarUsed.Width = new Unit(Math.Round(realUsagePercentage * 100), UnitType.Percentage);
                    this.ValueBarRemaining.Text = entity.GetStorageLimitRemainingDisplayString() + " " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Remaining_Title");
                }
            }
        }

        /// <summary>
        /// The uploaded-files panel is shown only when files exist, with the handle reading the
        /// file count followed by the localized files caption.
        /// </summary>
        private void CheckFilePanelStatus()
        {
            if (this.AlreadyUploadedFiles.Count > 0)
            {
                this.UploadedFilesPanel.Visible = true;
                this.ShowFilesHandle.Text = this.AlreadyUploadedFiles.Count.ToString() + " " + LocalizationService.Instance.GetLocalizedString("Forms_Share_Files_Title");
            }
            else
            {
                this.UploadedFilesPanel.Visible = false;
            }
        }
    }
}
