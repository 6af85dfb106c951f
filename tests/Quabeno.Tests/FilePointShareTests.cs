extern alias talvinia;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Xunit;
using talvinia::Quabeno.TalviNia.Data;
using talvinia::Quabeno.TalviNia.Extensions;
using talvinia::Quabeno.TalviNia.Forms;
using talvinia::Quabeno.TalviNia.Services;
using talvinia::Quabeno.TalviNia.WebParts;
using talvinia::Quabeno.TalviNia;
using FileShare = talvinia::Quabeno.TalviNia.Forms.FileShare;

namespace Quabeno.Tests
{
    /// <summary>
    /// FilePoint's share pages behind their licence check (the farm has no licence): the handlers the pages call once past
    /// it — saving and sending from CreateShare, uploading, the recipients' download, DownloadFiles and the web part's delete.
    /// </summary>
    public class FilePointShareTests
    {
        private const string Layouts = "http://farm.test/_layouts/15/Quabeno.TalviNia/";

        [Fact]
        public void CreateShare_Save_StoresTheShareItsLimitsAndItsGroups()
        {
            var page = NewSharePage("Quarterly figures");
            page.Control<ClientPeoplePicker>("Members").AllEntities.Add(new PickerEntity { Key = "member@farm.test" });
            page.Control<CheckBox>("NotifyMeCheckbox").Checked = true;

            Assert.True(page.ValidateForm());
            Assert.True(page.Save(true));

            var web = SPContext.Current.Web;
            var share = Repository().GetEntityByHash(page.FolderGuid);
            Assert.Equal("Quarterly figures", share.Title);
            Assert.Equal(3, share.Limit);
            Assert.Equal(5L * 1048576, share.StorageLimit);
            Assert.Equal(new[] { "member@farm.test" }, share.Members.Select(m => m.User.LoginName));
            var folder = share.GetAssignedFolder(web);
            Assert.True((bool)folder.Properties["LSFP_FolderIsValid"]);
            Assert.True((bool)folder.Properties["LSFP_NotifyMe"]);
            var groups = web.SiteGroups.Cast<SPGroup>().Where(g => g.Name.EndsWith(page.FolderGuid.ToString())).ToList();
            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Users.Cast<SPUser>().Any(u => u.LoginName == "member@farm.test"));
        }

        [Fact]
        public void CreateShare_EditAndView_ShowTheSavedShare()
        {
            var share = SavedShare("Board papers", "3");

            var request = FarmRequest.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName, Farm.Owner);
            var edit = FarmPage.Create<CreateShare>();
            request.Run(edit);
            Assert.Equal(Text("Forms_Title_EditShare"), edit.Control<Label>("FormTitleLabel").Text);
            Assert.Equal("Board papers", edit.Control<TextBox>("DisplayName").Text);
            Assert.Equal("3", edit.Control<TextBox>("DownloadLimit").Text);
            Assert.Equal(new[] { "member@farm.test" }, edit.Control<ClientPeoplePicker>("Members").AllEntities.Select(e => e.Key));

            request = FarmRequest.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName + "&view=1", Farm.Owner);
            var view = FarmPage.Create<CreateShare>();
            request.Run(view);
            Assert.Equal(Text("Forms_Title_ViewShare"), view.Control<Label>("FormTitleLabel").Text);
            Assert.False(view.Control<TextBox>("DisplayName").Enabled);
        }

        [Fact]
        public void CreateShare_Validate_NamesEachFieldInError()
        {
            var page = NewSharePage(" ");
            page.Control<TextBox>("RecipientEmailsBox").Text = "no address";
            page.Control<TextBox>("DownloadLimit").Text = "many";

            Assert.False(page.ValidateForm());
            Assert.Equal(Text("Forms_Common_Error_FieldIsRequired"), page.Control<Label>("DisplayNameValidationLabel").Text);
            Assert.Equal(Text("Forms_Share_Error_EMailInvalid"), page.Control<Label>("RecipientEmailsValidationLabel").Text);
            Assert.Equal(Text("Forms_Share_Error_LimitInvalid"), page.Control<Label>("DownloadLimitValidationLabel").Text);

            page = NewSharePage("No downloads");
            page.Control<TextBox>("DownloadLimit").Text = "0";
            Assert.False(page.ValidateForm());
            Assert.Equal(string.Format(Text("Forms_Share_Error_Limit_Too_Small"), "1"), page.Control<Label>("DownloadLimitValidationLabel").Text);
        }

        [Fact]
        public void CreateShare_SendLink_MailsTheLinkFromTheOwnerToTheRecipients()
        {
            var page = NewSharePage("Contracts");
            page.Control<TextBox>("RecipientEmailsBox").Text = "anna@example.test; ben@example.test";
            page.Control<TextBox>("CommentBox").Text = "Please sign";
            page.Control<CheckBox>("ShowMyEmail").Checked = true;
            MailDrop.Clear();

            page.Raise("OnSendLink");

            Assert.Equal(Text("Forms_Share_EmailSuccess"), page.Control<Label>("EmailsSentValidationLabel").Text);
            var mail = Assert.Single(MailDrop.Sent());
            Assert.Contains("anna@example.test", mail);
            Assert.Contains("ben@example.test", mail);
            Assert.Contains("<" + Farm.Owner + ">", mail);
            Assert.Contains("Please sign", mail);
            Assert.Contains("FileShare.aspx?hash=" + page.FolderGuid, mail);
        }

        [Fact]
        public void FileShare_Upload_StoresTheRecipientsFileAndTellsTheOwner()
        {
            var share = SavedShare("Returns", "1");
            FarmRequest.Upload(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName, null, new KeyValuePair<string, byte[]>("answer.txt", Encoding.UTF8.GetBytes("signed")));
            MailDrop.Clear();

            FilePointFileInfo uploaded = null;
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                var web = new SPSite(Farm.Current.Url.ToString()).OpenWeb();
                uploaded = FileService.UploadFileToFolder(web, share, null, share.GetAssignedFolder(web), HttpContext.Current.Request.Files[0], share.ShareLink.Url, share.GetOwner(web).LoginName, true, true);
            });

            Assert.Equal(FileStatus.Success, uploaded.Status);
            var file = share.GetAssignedFolder(SPContext.Current.Web).GetFiles().Single();
            Assert.Equal("answer.txt", file.Name);
            Assert.Equal("signed", Encoding.UTF8.GetString(file.OpenBinary()));
            var mail = Assert.Single(MailDrop.Sent());
            Assert.Contains("To: " + Farm.Owner, mail);
            Assert.Contains("answer.txt", mail);
        }

        [Fact]
        public void FileShare_DownloadOfChosenFiles_StreamsThemZipped_AndTheLastAllowedOneClosesTheShare()
        {
            var share = SavedShare("Photos", "1", "a.txt", "b.txt", "c.txt");
            var ids = share.GetAssignedFolder(SPContext.Current.Web).GetFiles().Where(f => f.Name != "b.txt").Select(f => f.Item.ID);
            MailDrop.Clear();

            var response = FarmRequest.Get(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName + "&files=" + string.Join("__", ids), null)
                .Run(FarmPage.Create<FileShare>());

            Assert.Contains(".zip", response.Headers["Content-Disposition"]);
            using (var zip = new ZipArchive(new MemoryStream(response.Body.ToArray())))
            {
                Assert.Equal(new[] { "a.txt", "c.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                Assert.Equal("c.txt content", new StreamReader(zip.GetEntry("c.txt").Open()).ReadToEnd());
            }
            var stored = Repository().GetEntityByHash(share.GetFolderId());
            Assert.Equal(1, stored.Usage);
            Assert.False(stored.Active);
            Assert.Contains("To: " + Farm.Owner, Assert.Single(MailDrop.Sent()));
        }

        [Fact]
        public void DownloadFiles_OneChosenFile_StreamsTheFileItself()
        {
            var share = SavedShare("Manual", "3", "manual.pdf", "notes.txt");
            var file = share.GetAssignedFolder(SPContext.Current.Web).GetFiles().Single(f => f.Name == "manual.pdf");

            var response = FarmRequest.Get(Layouts + "forms/DownloadFiles.aspx?folder=" + share.FolderName + "&files=" + file.Item.ID, Farm.Owner)
                .Run(new DownloadFiles());

            Assert.Contains("filename=\"manual.pdf\"", response.Headers["Content-Disposition"]);
            Assert.Equal("manual.pdf content", response.Text);
        }

        [Fact]
        public void ShareViewWebPart_Delete_RemovesTheShareAndItsGroups()
        {
            var share = SavedShare("Old drafts", "3");
            var shown = FarmRequest.Get("http://farm.test/default.aspx", Farm.Owner).Run(HomePage());
            Assert.Contains(">Old drafts</a>", shown.Text);

            var postback = new NameValueCollection
            {
                { "__EVENTTARGET", "ShareViewWebPart$deleteItem_" + share.ItemId },
                { "__EVENTARGUMENT", string.Empty },
                { "__VIEWSTATE", Hidden(shown.Text, "__VIEWSTATE") },
                { "__EVENTVALIDATION", Hidden(shown.Text, "__EVENTVALIDATION") },
            };
            var after = FarmRequest.Post("http://farm.test/default.aspx", Farm.Owner, postback).Run(HomePage());

            Assert.DoesNotContain(">Old drafts</a>", after.Text);
            Assert.Null(Repository().GetEntityByHash(share.GetFolderId()));
            Assert.DoesNotContain(SPContext.Current.Web.SiteGroups.Cast<SPGroup>(), g => g.Name.Contains(share.FolderName));
        }

        private static string Text(string key)
        {
            return LocalizationService.Instance.GetLocalizedString(key);
        }

        /// <summary>The example's home page as far as the share list web part needs it.</summary>
        private static Page HomePage()
        {
            var page = FarmPage.Create<Page>();
            page.FindControl("form").Controls.Add(new FilePointShareViewWebPart { ID = "ShareViewWebPart" });
            return page;
        }

        private static string Hidden(string html, string name)
        {
            return Regex.Match(html, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        private static ShareRepository Repository()
        {
            return RepositoryService.CreateShareRepository(SPContext.Current.Web);
        }

        /// <summary>A share saved on CreateShare by its owner (a member, notify me set), with files named as given ("name content" in each).</summary>
        private static ShareEntity SavedShare(string title, string downloads, params string[] files)
        {
            var page = NewSharePage(title);
            page.Control<ClientPeoplePicker>("Members").AllEntities.Add(new PickerEntity { Key = "member@farm.test" });
            page.Control<TextBox>("DownloadLimit").Text = downloads;
            page.Control<CheckBox>("NotifyMeCheckbox").Checked = true;
            Assert.True(page.Save(true));
            var share = Repository().GetEntityByHash(page.FolderGuid);
            foreach (var file in files)
            {
                share.GetAssignedFolder(SPContext.Current.Web).Files.Add(file, Encoding.UTF8.GetBytes(file + " content"));
            }
            return share;
        }

        /// <summary>A new share on CreateShare as its owner fills it in: a title, 3 downloads, 5 MB, no expiry date.</summary>
        private static CreateShare NewSharePage(string title)
        {
            FarmRequest.Get(Layouts + "forms/CreateShare.aspx", Farm.Owner);
            var page = FarmPage.Create<CreateShare>();
            page.Control<DropDownList>("QuotaSizeSelector").Items.Add("MB");
            page.Control<DropDownList>("QuotaSizeSelector").Items.Add("GB");
            page.Control<TextBox>("DisplayName").Text = title;
            page.Control<TextBox>("DownloadLimit").Text = "3";
            page.Control<TextBox>("Quota").Text = "5";
            page.Control<CheckBox>("ExpiryDateUnlimitedTrigger").Checked = true;
            return page;
        }
    }
}
