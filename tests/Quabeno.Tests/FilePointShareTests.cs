/*
 * Drives FilePoint's share pages in process and checks what they leave behind: each test opens
 * CreateShare, FileShare, DownloadFiles or the home page through a Browser as the owner, an
 * anonymous visitor or another account, then reads back the share repository, the share's folder,
 * site groups, the mail in MailDrop or the raw response. Most tests start from OnNewShare, which
 * fills a new share with 3 downloads, 5 MB and no expiry date and hands the page to the test.
 * SavedShare builds on OnNewShare by saving with one member and then adding files. Shares are
 * found again through Repository by the GUID the page held. Because the mail drop is shared,
 * MailDrop.Clear is called just before the step whose mail is counted.
 */
extern alias talvinia;

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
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
using talvinia::Quabeno.TalviNia;

namespace Quabeno.Tests
{
    /// <summary>
    /// FilePoint's share pages behind their licence check (the farm has no licence): the handlers the pages call once past
    /// it — saving and sending from CreateShare, uploading, the recipients' download, DownloadFiles and the web part's delete.
    /// </summary>
    public class FilePointShareTests
    {
        /// <summary>
        /// Server-relative folder of the application pages; every page URL below is built on it.
        /// </summary>
        private const string Layouts = "/_layouts/15/Quabeno.TalviNia/";
        /// <summary>
        /// Signed in as the farm owner, who creates every share in these tests.
        /// </summary>
        private readonly Browser browser = new Browser(Farm.Owner);
        /// <summary>
        /// Carries no user, and stands for a recipient who reaches FileShare.aspx through the link
        /// alone.
        /// </summary>
        private readonly Browser anonymous = new Browser(null);
        /// <summary>
        /// Root web of the test site collection; shares, their folders and their groups are all
        /// read back from it.
        /// </summary>
        private readonly SPWeb web = Farm.Current.Site.RootWeb;

        [Fact]
        public void CreateShare_Save_StoresTheShareItsLimitsAndItsGroups()
        {
            // The page exists only inside the callback, so the share's GUID is copied out there
            // and used after Get returns.
            var hash = Guid.Empty;
            OnNewShare("Quarterly figures", page =>
            {
                Control<ClientPeoplePicker>(page, "Members").AllEntities.Add(new PickerEntity { Key = "member@farm.test" });
                Control<CheckBox>(page, "NotifyMeCheckbox").Checked = true;
                Assert.True(page.ValidateForm());
                Assert.True(page.Save(true));
                hash = page.FolderGuid;
            });

            var share = Repository().GetEntityByHash(hash);
            Assert.Equal("Quarterly figures", share.Title);
            // Both limits are OnNewShare's defaults: 3 downloads, and 5 MB stored in bytes (5 ×
            // 1048576 = 5242880).
            Assert.Equal(3, share.Limit);
            Assert.Equal(5L * 1048576, share.StorageLimit);
            Assert.Equal(new[] { "member@farm.test" }, share.Members.Select(m => m.User.LoginName));
            var folder = share.GetAssignedFolder(web);
            Assert.True((bool)folder.Properties["LSFP_FolderIsValid"]);
            Assert.True((bool)folder.Properties["LSFP_NotifyMe"]);
            // The share's groups are found by their names ending in the share GUID; two are
            // expected, and one of them must hold the member.
            var groups = web.SiteGroups.Cast<SPGroup>().Where(g => g.Name.EndsWith(hash.ToString())).ToList();
            Assert.Equal(2, groups.Count);
            Assert.Contains(groups, g => g.Users.Cast<SPUser>().Any(u => u.LoginName == "member@farm.test"));
        }

        [Fact]
        public void CreateShare_EditAndView_ShowTheSavedShare()
        {
            var share = SavedShare("Board papers", "3");

            // Opening by hash alone gives the edit form, filled from the stored share.
            browser.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName, edit =>
            {
                Assert.Equal(Text("Forms_Title_EditShare"), Control<Label>(edit, "FormTitleLabel").Text);
                Assert.Equal("Board papers", Control<TextBox>(edit, "DisplayName").Text);
                Assert.Equal("3", Control<TextBox>(edit, "DownloadLimit").Text);
                Assert.Equal(new[] { "member@farm.test" }, Control<ClientPeoplePicker>(edit, "Members").AllEntities.Select(e => e.Key));
            });
            // Adding view=1 gives the read-only form, where the fields are disabled.
            browser.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName + "&view=1", view =>
            {
                Assert.Equal(Text("Forms_Title_ViewShare"), Control<Label>(view, "FormTitleLabel").Text);
                Assert.False(Control<TextBox>(view, "DisplayName").Enabled);
                // In view mode the members appear as labels with the class lsfp-member-view beside
                // the picker, not as picker entries.
                Assert.Equal(new[] { "member" }, view.FindControl("Members").Parent.Controls.OfType<Label>().Where(l => l.CssClass == "lsfp-member-view").Select(l => l.Text));
            });
        }

        [Fact]
        public void CreateShare_ShareWithoutStorageLimit_ShowsItUnlimited()
        {
            var share = SavedShare("No quota", "3");
            // Clearing the limit and writing it back gives a share with no storage limit, which
            // the form must show as unbounded.
            share.StorageLimit = null;
            Repository().Update(share);

            browser.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName, edit =>
            {
                Assert.Equal("∞ " + Text("Forms_Share_Total_Title"), Control<Label>(edit, "ValueBarTotal").Text);
                Assert.Equal("∞ " + Text("Forms_Share_Remaining_Title"), Control<Label>(edit, "ValueBarRemaining").Text);
            });
        }

        [Fact]
        public void CreateShare_DeletingFiles_KeepsAnUnlimitedQuota_AndEmptiesTheFileList()
        {
            var share = SavedShare("Drafts", "3", "a.txt", "b.txt");
            browser.Get(Layouts + "forms/CreateShare.aspx?hash=" + share.FolderName, edit =>
            {
                var page = (CreateShare)edit;
                // The unlimited box is checked while Quota still holds 5; the stored -1 asserted
                // below shows that the box wins over the text.
                Control<CheckBox>(page, "QuotaUnlimitedTrigger").Checked = true;
                Control<TextBox>(page, "Quota").Text = "5";
                Assert.True(page.Save(false));
                // The private delete handler is called by reflection, with the page as its sender.
                typeof(CreateShare).GetMethod("OnDeleteSelectedFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { page, EventArgs.Empty });
                Assert.Equal(-1L, Repository().GetEntityByHash(page.FolderGuid).StorageLimit);

                Assert.Equal(2, page.AlreadyUploadedFiles.Count);
                // DeleteFiles takes the share's folder and true; the page's list of uploaded files
                // must go from the two added files to none.
                typeof(FilePointBaseForm).GetMethod("DeleteFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { share.GetAssignedFolder(web), true });
                Assert.Empty(page.AlreadyUploadedFiles);
            });
        }

        [Fact]
        public void CreateShare_Validate_NamesEachFieldInError()
        {
            // A title of one space must count as missing, the same as an empty one.
            OnNewShare(" ", page =>
            {
                Control<TextBox>(page, "RecipientEmailsBox").Text = "no address";
                Control<TextBox>(page, "DownloadLimit").Text = "many";
                Assert.False(page.ValidateForm());
                Assert.Equal(Text("Forms_Common_Error_FieldIsRequired"), Control<Label>(page, "DisplayNameValidationLabel").Text);
                Assert.Equal(Text("Forms_Share_Error_EMailInvalid"), Control<Label>(page, "RecipientEmailsValidationLabel").Text);
                Assert.Equal(Text("Forms_Share_Error_LimitInvalid"), Control<Label>(page, "DownloadLimitValidationLabel").Text);
            });
            // A limit of 0 is a valid number but falls below the minimum of 1, which the message
            // names.
            OnNewShare("No downloads", page =>
            {
                Control<TextBox>(page, "DownloadLimit").Text = "0";
                Assert.False(page.ValidateForm());
                Assert.Equal(string.Format(Text("Forms_Share_Error_Limit_Too_Small"), "1"), Control<Label>(page, "DownloadLimitValidationLabel").Text);
            });
        }

        [Fact]
        public void CreateShare_SendLink_MailsTheLinkFromTheOwnerToTheRecipients()
        {
            var hash = Guid.Empty;
            OnNewShare("Contracts", page =>
            {
                // The two recipients are given in one box, separated by a semicolon.
                Control<TextBox>(page, "RecipientEmailsBox").Text = "anna@example.test; ben@example.test";
                Control<TextBox>(page, "CommentBox").Text = "Please sign";
                // With this box checked, the owner's address must appear in angle brackets in the
                // mail.
                Control<CheckBox>(page, "ShowMyEmail").Checked = true;
                MailDrop.Clear();
                // The private send handler is called by reflection, with the page as its sender.
                typeof(CreateShare).GetMethod("OnSendLink", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { page, EventArgs.Empty });
                Assert.Equal(Text("Forms_Share_EmailSuccess"), Control<Label>(page, "EmailsSentValidationLabel").Text);
                hash = page.FolderGuid;
            });

            // Both recipients are expected in one single mail, not one mail each.
            var mail = Assert.Single(MailDrop.Sent());
            Assert.Contains("anna@example.test", mail);
            Assert.Contains("ben@example.test", mail);
            Assert.Contains("<" + Farm.Owner + ">", mail);
            Assert.Contains("Please sign", mail);
            Assert.Contains("FileShare.aspx?hash=" + hash, mail);
        }

        [Fact]
        public void CreateShare_FromChosenDocumentsAndLinks_LinksEachDocument()
        {
            // The library gets a unique name so that repeated runs on the same web don't clash.
            var library = web.Lists[web.Lists.Add("Drop off " + Guid.NewGuid().ToString("N"), string.Empty, SPListTemplateType.DocumentLibrary)];
            // The Link to a Document content type must be on the library before Link can give an
            // item that type.
            library.ContentTypes.Add(web.AvailableContentTypes[SPBuiltInContentTypeId.LinkToDocument]);
            var link = Link(library, library.RootFolder, web.Url + "/" + library.RootFolder.Files.Add("budget.txt", Encoding.UTF8.GetBytes("budget")).Url);
            var document = library.RootFolder.Files.Add("plan.txt", Encoding.UTF8.GetBytes("plan"));

            // FileIDs joins item ids with "__"; a link and a plain document are both expected in
            // the share folder as .aspx links named after the target file.
            browser.Get(Layouts + "forms/CreateShare.aspx?ListID=" + library.ID + "&FileIDs=" + link.Item.ID + "__" + document.Item.ID, page =>
                Assert.Equal(new[] { "budget.txt.aspx", "plan.txt.aspx" }, FolderService.GetFolder(web, ((CreateShare)page).FolderGuid).GetFiles().Select(f => f.Name).OrderBy(n => n)));
        }

        [Fact]
        public void FileShare_Upload_StoresTheRecipientsFileAndTellsTheOwner()
        {
            var share = SavedShare("Returns", "1");
            MailDrop.Clear();

            // Each upload posts the file anonymously, then stores it under elevated privileges
            // through a web of a new SPSite, with the owner named for the notice.
            Func<string, FileStatus> upload = name =>
            {
                FilePointFileInfo uploaded = null;
                anonymous.Upload(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName, name, Encoding.UTF8.GetBytes("signed"), page =>
                    SPSecurity.RunWithElevatedPrivileges(() =>
                    {
                        var elevated = new SPSite(Farm.Current.Url.ToString()).OpenWeb();
                        uploaded = FileService.UploadFileToFolder(elevated, share, page, share.GetAssignedFolder(elevated), page.Request.Files[0], share.ShareLink.Url, share.GetOwner(elevated).LoginName, true, true);
                    }));
                return uploaded.Status;
            };

            Assert.Equal(FileStatus.Success, upload("answer.txt"));
            // The upper-case .EXE extension is still refused as an invalid file type.
            Assert.Equal(FileStatus.ErrorInvalidFileType, upload("Setup.EXE"));
            // After both uploads, only the accepted file is in the share folder.
            var file = share.GetAssignedFolder(web).GetFiles().Single();
            Assert.Equal("answer.txt", file.Name);
            Assert.Equal("signed", Encoding.UTF8.GetString(file.OpenBinary()));
            // Across both uploads exactly one mail goes out, to the owner, naming the accepted
            // file.
            var mail = Assert.Single(MailDrop.Sent());
            Assert.Contains("To: " + Farm.Owner, mail);
            Assert.Contains("answer.txt", mail);
        }

        [Fact]
        public void FileShare_DirectDownload_StartsOnOpeningOnly_UnderTheTitleAsText()
        {
            // The title holds & and < so that the test can check it is HTML-encoded on the page.
            var share = SavedShare("R&D <draft>", "3", "plan.txt");
            // Direct download is switched on as a property of the shared root web, and the finally
            // block switches it off again.
            web.AllProperties["lsfp_directdownload"] = "True";
            web.Update();
            try
            {
                MailDrop.Clear();
                var opened = anonymous.Get(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName, page =>
                    Assert.StartsWith(string.Format(Text("Forms_Share_Title"), "R&amp;D &lt;draft&gt;"), Control<Label>(page, "TitleLabel").Text));
                // The opened page must carry a download of its one file as &files=<item id>__.
                Assert.Contains("&files=" + share.GetAssignedFolder(web).GetFiles().Single().Item.ID + "__", opened.Body);
                // Opening the share mails the owner once.
                Assert.Contains("To: " + Farm.Owner, Assert.Single(MailDrop.Sent()));

                MailDrop.Clear();
                // Posting the opened page back answers 200 but sends no mail.
                Assert.Equal(200, anonymous.Post(opened).Status);
                Assert.Empty(MailDrop.Sent());
            }
            finally
            {
                web.AllProperties["lsfp_directdownload"] = "False";
                web.Update();
            }
        }

        [Fact]
        public void FileShare_DownloadOfChosenFiles_StreamsThemZipped_AndTheLastAllowedOneClosesTheShare()
        {
            // The limit is 1 download, so the one download below uses the share up.
            var share = SavedShare("Photos", "1", "a.txt", "b.txt", "c.txt");
            // Two of the three files are chosen, to show that only the chosen ones are packed.
            var ids = share.GetAssignedFolder(web).GetFiles().Where(f => f.Name != "b.txt").Select(f => f.Item.ID);
            MailDrop.Clear();

            // Several ids are joined with "__", and the asserts below expect them to come back as
            // a zip.
            var response = anonymous.Get(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName + "&files=" + string.Join("__", ids));

            Assert.Contains(".zip", response.Header("Content-Disposition"));
            using (var zip = new ZipArchive(new MemoryStream(response.Bytes)))
            {
                Assert.Equal(new[] { "a.txt", "c.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                Assert.Equal("c.txt content", new StreamReader(zip.GetEntry("c.txt").Open()).ReadToEnd());
            }
            var stored = Repository().GetEntityByHash(share.GetFolderId());
            // Usage 1 reaches the limit of 1, so the share must also be inactive.
            Assert.Equal(1, stored.Usage);
            Assert.False(stored.Active);
            Assert.Contains("To: " + Farm.Owner, Assert.Single(MailDrop.Sent()));
        }

        [Fact]
        public void FileShare_DownloadOfALinkWhoseDocumentIsGone_ShowsTheDownloadError()
        {
            var share = SavedShare("Drafts", "3", "draft.txt");
            var folder = share.GetAssignedFolder(web);
            var draft = folder.GetFiles().Single();
            // The link sits in the share's own folder and points at the draft, which is then
            // deleted, so the link leads nowhere.
            var link = Link(web.Lists[folder.ParentListId], folder, web.Url + "/" + draft.Url);
            draft.Delete();

            var response = anonymous.Get(Layouts + "Forms/FileShare.aspx?hash=" + share.FolderName + "&files=" + link.Item.ID);

            // The error reaches the page as a showErrorFromIFrame script call carrying the
            // localized message.
            Assert.Contains("showErrorFromIFrame('" + Text("Forms_Download_Error_DownloadingItem") + "')", response.Body);
        }

        [Fact]
        public void DownloadFiles_OneChosenFile_StreamsTheFileItself()
        {
            var share = SavedShare("Manual", "3", "manual.pdf", "notes.txt");
            var file = share.GetAssignedFolder(web).GetFiles().Single(f => f.Name == "manual.pdf");

            // With one id, the file is expected as itself, not zipped.
            var response = browser.Get(Layouts + "forms/DownloadFiles.aspx?folder=" + share.FolderName + "&files=" + file.Item.ID);

            Assert.Contains("filename=\"manual.pdf\"", response.Header("Content-Disposition"));
            Assert.Equal("manual.pdf content", response.Body);
            // An account that is neither owner nor member must not get the file's content.
            Assert.DoesNotContain("manual.pdf content", new Browser("outsider@farm.test").Get(Layouts + "forms/DownloadFiles.aspx?folder=" + share.FolderName + "&files=" + file.Item.ID).Body);
        }

        [Fact]
        public void ShareViewWebPart_Delete_RemovesTheShareAndItsGroups()
        {
            var share = SavedShare("Old drafts", "3");
            // The share list must show on the home page for the owner and the member only.
            var shown = browser.Get("/default.aspx");
            Assert.Contains(">Old drafts</a>", shown.Body);
            Assert.Contains(">Old drafts</a>", new Browser("member@farm.test").Get("/default.aspx").Body);
            Assert.DoesNotContain(">Old drafts</a>", new Browser("outsider@farm.test").Get("/default.aspx").Body);

            // A postback whose __EVENTTARGET names the web part's delete control for this item
            // deletes the share.
            var after = browser.Post(shown, "__EVENTTARGET", "ShareViewWebPart$deleteItem_" + share.ItemId);

            Assert.DoesNotContain(">Old drafts</a>", after.Body);
            Assert.Null(Repository().GetEntityByHash(share.GetFolderId()));
            // No site group may still carry the share's GUID in its name.
            Assert.DoesNotContain(web.SiteGroups.Cast<SPGroup>(), g => g.Name.Contains(share.FolderName));
        }

        [Fact]
        public void ShareViewWebPart_AndTheShareView_ShowTitleAndPeopleAsText_AndTheEditLinksComeBackToThePage()
        {
            var hash = Guid.Empty;
            // The member's display name holds < and &, to check it is encoded wherever it is
            // shown.
            web.EnsureUser("rd.member@farm.test").Name = "Member <R&D>";
            OnNewShare("R&D <draft>", page =>
            {
                Control<ClientPeoplePicker>(page, "Members").AllEntities.Add(new PickerEntity { Key = "rd.member@farm.test" });
                Assert.True(page.Save(true));
                hash = page.FolderGuid;
            });

            // The query holds an apostrophe and an escaped space, which must survive into the
            // dialog's Source parameter.
            var home = browser.Get("/default.aspx?note=Tom's%20plan");

            Assert.Contains(">R&amp;D &lt;draft&gt;</a>", home.Body);
            Assert.Contains(" | Member &lt;R&amp;D&gt; | ", home.Body);
            // a browser unescapes a javascript: link once before it runs it
            var script = Uri.UnescapeDataString(HttpUtility.HtmlDecode(Regex.Match(home.Body, "href=\"javascript:([^\"]*" + hash + "[^\"]*view=1[^\"]*)\"").Groups[1].Value));
            // The decoded script must be exactly one openSPDialog call with one quoted URL; a
            // stray apostrophe would end the string early.
            var dialog = Regex.Match(script, "^Quabeno\\.FilePoint\\.WebParts\\.ShareView\\.openSPDialog\\('','([^']*)'\\);$");
            Assert.True(dialog.Success, script);
            // The dialog's Source must lead back to the home page with its query unchanged.
            Assert.EndsWith("/default.aspx?note=Tom's%20plan", HttpUtility.ParseQueryString(new Uri(Farm.Current.Url, dialog.Groups[1].Value).Query)["Source"]);
            browser.Get(Layouts + "forms/CreateShare.aspx?hash=" + hash + "&view=1", view =>
                Assert.Equal(new[] { "Member &lt;R&amp;D&gt;" }, view.FindControl("Members").Parent.Controls.OfType<Label>().Where(l => l.CssClass == "lsfp-member-view").Select(l => l.Text)));
        }

        /// <summary>
        /// Expected texts come from the application's localization service, not from literals.
        /// </summary>
        private static string Text(string key)
        {
            return LocalizationService.Instance.GetLocalizedString(key);
        }

        /// <summary>
        /// Gives null when no control has the id; a control of another type fails at the cast.
        /// </summary>
        private static T Control<T>(Page page, string id) where T : Control
        {
            return (T)page.FindControl(id);
        }

        /// <summary>
        /// A new repository on the root web on each call.
        /// </summary>
        private ShareRepository Repository()
        {
            return RepositoryService.CreateShareRepository(web);
        }

        /// <summary>A "Link to a Document" item in the folder of the library that points at the URL.</summary>
        private static SPFile Link(SPList library, SPFolder folder, string url)
        {
            // The link starts as an empty .aspx file; the lines below give it the library's Link
            // to a Document type and the target URL.
            var link = folder.Files.Add(Guid.NewGuid().ToString("N") + ".aspx", new byte[0]);
            link.Item[SPBuiltInFieldId.ContentTypeId] = library.ContentTypes.BestMatch(SPBuiltInContentTypeId.LinkToDocument);
            link.Item[SPBuiltInFieldId.URL] = new SPFieldUrlValue { Url = url };
            link.Item.Update();
            return link;
        }

        /// <summary>A share saved on CreateShare by its owner (a member, notify me set), with files named as given ("name content" in each).</summary>
        private ShareEntity SavedShare(string title, string downloads, params string[] files)
        {
            var hash = Guid.Empty;
            OnNewShare(title, page =>
            {
                Control<ClientPeoplePicker>(page, "Members").AllEntities.Add(new PickerEntity { Key = "member@farm.test" });
                Control<TextBox>(page, "DownloadLimit").Text = downloads;
                Control<CheckBox>(page, "NotifyMeCheckbox").Checked = true;
                Assert.True(page.Save(true));
                hash = page.FolderGuid;
            });
            var share = Repository().GetEntityByHash(hash);
            foreach (var file in files)
            {
                // The files go straight into the folder after the save, not through the upload
                // page.
                share.GetAssignedFolder(web).Files.Add(file, Encoding.UTF8.GetBytes(file + " content"));
            }
            return share;
        }

        /// <summary>Acts on a new share on CreateShare once its owner has filled it in: a title, 3 downloads, 5 MB, no expiry date.</summary>
        private void OnNewShare(string title, Action<CreateShare> act)
        {
            // The filled form is given to act inside the Get callback; callers that need the share
            // afterwards copy FolderGuid out of the page there.
            browser.Get(Layouts + "forms/CreateShare.aspx", page =>
            {
                Control<TextBox>(page, "DisplayName").Text = title;
                Control<CheckBox>(page, "DownloadLimitUnlimitedTrigger").Checked = false;
                Control<TextBox>(page, "DownloadLimit").Text = "3";
                Control<CheckBox>(page, "QuotaUnlimitedTrigger").Checked = false;
                Control<TextBox>(page, "Quota").Text = "5";
                Control<CheckBox>(page, "ExpiryDateUnlimitedTrigger").Checked = true;
                act((CreateShare)page);
            });
        }
    }
}
