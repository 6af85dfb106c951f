/*
 * Passes the chosen files of one folder to ZipHelper.ServeFiles when the request carries both a
 * "files" list of pipe-separated ids and a "folder" GUID. Page_Load runs inside
 * FilePointBaseForm.ExecuteInFilePointWeb, resolves the folder, gets its files by id and passes
 * them on with the folder item's title.
 */
using Quabeno.TalviNia.Data;
using Quabeno.TalviNia.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

namespace Quabeno.TalviNia.Forms
{
    public class DownloadFiles : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            string fileIdsParam = Request.Params["files"];
            string folderIdString = Request.Params["folder"];

            if (!string.IsNullOrEmpty(fileIdsParam) && !string.IsNullOrEmpty(folderIdString))
            {

                FilePointBaseForm.ExecuteInFilePointWeb(delegate (SPWeb web, SPUser user)
                {
                    Guid folderId = Guid.Empty;
                    // A malformed folder value leaves folderId as Guid.Empty instead of throwing.
                    Guid.TryParse(folderIdString, out folderId);

                    SPFolder folder = FolderService.GetFolder(web, folderId);

                    if (folder != null && folder.Exists)
                    {
                        // For "3|7||12" this yields "3", "7" and "12", because doubled or trailing
                        // pipes add no empty entries.
                        string[] fileIds = fileIdsParam.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        SPFile[] files = folder.GetFilesByIds(fileIds.ToIntegerArray());

                        ZipHelper zipHelper = new ZipHelper();
                        zipHelper.ServeFiles(files, web.CurrentUser, this.Page, Convert.ToString(folder.Item[SPBuiltInFieldId.Title]));
                    }
                });

            }
        }
    }
}
