/*
 * Describes one file for display: its name, URLs, size, creation date, item ID and status, plus
 * the CSS class and localized tooltip that the status selects. Each constructor begins from the
 * status-only one, which sets defaults, and then fills in what it can from a SharePoint file or an
 * uploaded HTTP file. The owner-aware constructor resolves link-to-document files to their target
 * and copies the outcome into itself through SetValues. IsAccessible then combines status,
 * existence and item ID.
 */
using Quabeno.TalviNia.Services;
using Microsoft.SharePoint;
using System;
using System.Web;

namespace Quabeno.TalviNia.Data
{
    public class FilePointFileInfo
    {
        /// <summary>
        /// Sets empty defaults and the error class, then picks class and tooltip by status.
        /// Statuses without a case, such as InsufficientRights, keep the error class and an empty
        /// tooltip.
        /// </summary>
        public FilePointFileInfo(FileStatus status)
        {
            Status = status;
            FileName = string.Empty;
            FileExists = false;
            SiteRelativeUrl = string.Empty;
            AbsoluteUrl = string.Empty;
            FileSizeBytes = 0;
            FileSizeDisplay = string.Empty;
            ToolTip = string.Empty;
            CssClass = "lsfp-uploaded-file error";
            switch (status)
            {
                case FileStatus.Success:
                    CssClass = "lsfp-uploaded-file deleteable success";
                    break;
                case FileStatus.Old:
                    CssClass = "lsfp-uploaded-file deleteable old";
                    break;
                case FileStatus.Link:
                    CssClass = "lsfp-uploaded-file deleteable link";
                    break;
                case FileStatus.ErrorInvalidFileSizeIsZero:
                    CssClass = "lsfp-uploaded-file error";
                    ToolTip = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_SizeIsZero");
                    break;
                case FileStatus.Error:
                    CssClass = "lsfp-uploaded-file error";
                    ToolTip = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_ErrorUploading");
                    break;
                case FileStatus.ErrorInvalidFileType:
                    CssClass = "lsfp-uploaded-file error";
                    ToolTip = LocalizationService.Instance.GetLocalizedString("Forms_Share_Error_FileTypeInvalid");
                    break;
                default:
                    break;
            }
            // Defaults to today's local date with no time part; the SharePoint-file constructor
            // replaces it with the file's creation time.
            DateCreated = DateTime.Now.Date;
        }
        /// <summary>
        /// A constructor cannot replace itself, so the result is built in a local instance and
        /// copied in by SetValues at the end.
        /// </summary>
        public FilePointFileInfo(SPFile file, SPUser owner, FileStatus status, bool resolveIfLink) 
        {
            // create default "success"
            FilePointFileInfo info = new FilePointFileInfo(status);

            // remove aspx extension check if it is a link and should be resolved
            bool docIsLink = Services.FileService.IsLinkToDocument(file);
            if (docIsLink && resolveIfLink)
            {
                // When the link resolves, the callback describes the target file with Link status
                // but keeps the link item's own ID. When resolution fails, the link file itself is
                // described as InsufficientRights.
                if (!Services.FileService.ResolveLinkToDocument(file, owner, resolvedFile =>
                    {
                        info = new FilePointFileInfo(resolvedFile, FileStatus.Link);
                        info.ItemId = file.Item != null ? file.Item.ID : 0;
                    }))
                    info = new FilePointFileInfo(file, FileStatus.InsufficientRights);
            }
            else
                info = new FilePointFileInfo(file, status);

            SetValues(info);
        }
        public FilePointFileInfo(SPFile file, FileStatus status)
            : this(status)
        {
            if (file != null)
            {
                // Link files show their name without .aspx. Replace drops every occurrence, so
                // Report.docx.aspx becomes Report.docx.
                if (status == FileStatus.Link)
                    FileName = file.Name.Replace(".aspx", string.Empty);
                else
                    FileName = file.Name;

                FileExists = file.Exists;
                SiteRelativeUrl = file.Url;

                if (file.ParentFolder != null)
                {
                    ParentFolderName = file.ParentFolder.Name;

                    // Joins the web URL and the file's site-relative URL with a slash. Without a
                    // parent folder the absolute URL stays empty from the defaults.
                    if (file.ParentFolder.ParentWeb != null)
                        AbsoluteUrl = file.ParentFolder.ParentWeb.Url + "/" + file.Url;
                    else
                        AbsoluteUrl = string.Empty;
                }
                else
                    ParentFolderName = string.Empty;

                FileSizeBytes = file.Length;
                FileSizeDisplay = file.GenerateFileSizeDisplayText();
                DateCreated = file.TimeCreated;
                ItemId = file.Item != null ? file.Item.ID : 0;
            }
        }
        /// <summary>
        /// Describes an upload not yet stored in SharePoint. It has no URL or folder, counts as not
        /// existing and gets item ID -1, so IsAccessible is false for it.
        /// </summary>
        public FilePointFileInfo(HttpPostedFile file, FileStatus status)
            : this(status)
        {
            if (file != null)
            {
                if (status == FileStatus.Link)
                    FileName = file.FileName.Replace(".aspx", string.Empty);
                else
                    FileName = file.FileName;

                FileExists = false;
                SiteRelativeUrl = string.Empty;
                ParentFolderName = string.Empty;
                FileSizeBytes = file.ContentLength;
                FileSizeDisplay = string.Empty;
                DateCreated = DateTime.Now.Date;
                ItemId = -1;
            }
        }
        public String FileName { get; set; }
        public Boolean FileExists { get; private set; }
        public String SiteRelativeUrl { get; private set; }
        public String AbsoluteUrl { get; private set; }
        public String FileSizeDisplay { get; private set; }
        public long FileSizeBytes { get; private set; }
        public String CssClass { get; private set; }
        public String ToolTip { get; private set; }
        public DateTime DateCreated { get; private set; }
        public FileStatus Status { get; private set; }
        public String ParentFolderName { get; private set; }
        /// <summary>
        /// True only for Link, Old or Success status on an existing file with a positive item ID.
        /// Error statuses and unsaved uploads never pass.
        /// </summary>
        public bool IsAccessible
        {
            get
            {
                return (Status == FileStatus.Link || Status == FileStatus.Old || Status == FileStatus.Success) && (FileExists && ItemId > 0);
            }
        }
        public int ItemId { get; private set; }
        /// <summary>
        /// Copies every property from another instance; a null argument leaves this one unchanged.
        /// </summary>
        public void SetValues(FilePointFileInfo info)
        {
            if (info != null)
            {
                FileName = info.FileName;
                FileExists = info.FileExists;
                SiteRelativeUrl = info.SiteRelativeUrl;
                AbsoluteUrl = info.AbsoluteUrl;
                FileSizeDisplay = info.FileSizeDisplay;
                FileSizeBytes = info.FileSizeBytes;
                CssClass = info.CssClass;
                ToolTip = info.ToolTip;
                Status = info.Status;
                ParentFolderName = info.ParentFolderName;
                DateCreated = info.DateCreated;
                ItemId = info.ItemId;
            }
        }
    }
}
