/*
 * Drives RalbeTec's layout pages (Config, CreateEditNode, ImportConfig, DownloadConfig and the
 * classification dialogs) through Browser as Farm.Owner, on a sub-web created for each test. Where
 * the unlicensed page hides controls, a callback passed to Browser.Get changes controls after
 * load. It then calls non-public handlers through Handle or Raise, so the save paths run despite
 * the licence check. Draft navigation entries live in the session through SessionStateService, and
 * Draft reads them back by loading another page in the same browser. Stored results are then
 * checked through ScopeConfigService and the web's properties and features.
 */
extern alias ralbetec;

using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;
using NavigationEditor = ralbetec::Quabeno.RalbeTec.Controls.NavigationEditor;
using NavigationEntry = ralbetec::Quabeno.RalbeTec.NavigationEntry;
using NavigationEntryCollection = ralbetec::Quabeno.RalbeTec.NavigationEntryCollection;
using NavigationEntryType = ralbetec::Quabeno.RalbeTec.NavigationEntryType;
using RalbeTec = ralbetec::Quabeno.RalbeTec;
using ScopeConfigService = ralbetec::Quabeno.RalbeTec.Services.ScopeConfigService;
using SessionStateService = ralbetec::Quabeno.RalbeTec.Services.SessionStateService;

namespace Quabeno.Tests
{
    /// <summary>
    /// RalbeTec's administration pages through their markup, as a signed-in user opens them (unlicensed, as every run is);
    /// what the licence check hides is driven through the page's own handler once the page has loaded.
    /// </summary>
    public class RalbeTecPagesTests
    {
        /// <summary>
        /// Path of RalbeTec's pages below a web's _layouts folder.
        /// </summary>
        private const string Pages = "/_layouts/15/Quabeno.RalbeTec/Pages/";
        private readonly Browser browser = new Browser(Farm.Owner);
        /// <summary>
        /// xUnit builds a new instance of the class per test, so every test gets its own uniquely
        /// named web.
        /// </summary>
        private readonly SPWeb web = Farm.Current.Site.RootWeb.Webs.Add("ralbetec" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void Config_ShowsTheLicenceText_CancelReturnsToSource_AndOkSavesTheScopeBehindTheCheck()
        {
            // source is the return address that both Cancel and OK redirect to.
            string url = web.ServerRelativeUrl + Pages + "Config.aspx?scope=web&source=" + web.ServerRelativeUrl + "/default.aspx";
            var page = browser.Get(url);
            Assert.Equal(200, page.Status);
            // Code 2 is the missing-licence code. The check also removes the activation checkbox
            // and the OK button from the rendered markup.
            Assert.Contains("[Code 2]", page.Text("LicenseInfoLabel"));
            Assert.DoesNotContain("ActivatedCheckBox", page.Body);
            Assert.DoesNotContain("OkButton", page.Body);

            // Cancel answers with a script redirect to source, made absolute with the web's URL.
            Assert.Contains("window.location = '" + web.Url + "/default.aspx'", browser.Post(page, "CancelButton", "Cancel").Body);

            // The callback runs after load. Controls left out of the markup can still be found on
            // the server, and the OK handler can be called directly.
            var saved = browser.Get(url, config =>
            {
                ((CheckBox)config.FindControl("ActivatedCheckBox")).Checked = true;
                ((TextBox)config.FindControl("CacheTimeoutTextbox")).Text = "15";
                // OK takes the navigation entries from the session draft stored under the web's id
                // and the user.
                SessionStateService.SetNavigationEntries(config.Session, web.ID, Farm.Owner, new NavigationEntryCollection { new NavigationEntry { Title = "Home", Type = NavigationEntryType.RootNode } });
                Handle(config, "OnOkClick");
            });
            var stored = ScopeConfigService.LoadConfiguration(web);
            Assert.True(stored.Activated);
            Assert.Equal(15, stored.CacheTimeout);
            Assert.Equal("Home", stored.NavigationEntries.Single().Title);
            // Saving an activated web configuration also activates the web-scope provider feature.
            Assert.NotNull(web.Features[RalbeTec.Constants.FeatureIds.ProviderWeb]);
            Assert.Contains("window.location = '" + web.Url + "/default.aspx'", saved.Body);
        }

        [Fact]
        public void Config_WebApplicationInheritingFromOneThatInheritsBack_IsRejected()
        {
            var current = Farm.Current.Site.WebApplication;
            // A second web application, reused if it already exists, whose configuration inherits
            // from the current one.
            var other = SPWebApplication.Lookup(new Uri("http://other.test/")) ?? SPWebService.ContentService.WebApplications.Add(new Uri("http://other.test/"), Farm.Current.WebConfigPath);
            ScopeConfigService.SaveConfiguration(other, new RalbeTec.ScopeConfigData { InheritanceScope = RalbeTec.Scopes.WebApplication, InheritanceGuid = current.Id });
            // Serialized snapshot that proves the rejected OK leaves the stored configuration
            // unchanged.
            var before = ScopeConfigService.SerializeConfig(ScopeConfigService.LoadConfiguration(current));

            Label error = null;
            var page = browser.Get(Pages + "Config.aspx?scope=webapp&scopeid=" + current.Id, config =>
            {
                ((CheckBox)config.FindControl("InheritsCheckBox")).Checked = true;
                var scope = (DropDownList)config.FindControl("InheritanceScopeDropDown");
                // The scope list gets a "webapp" item. The scope-changed handler then fills the
                // parent list, from which the other web application is picked.
                scope.Items.Add("webapp");
                Handle(config, "OnInheritanceScopeChanged");
                ((DropDownList)config.FindControl("InheritanceParentDropDown")).SelectedValue = other.Id.ToString();
                Handle(config, "OnOkClick");
                error = (Label)config.FindControl("InheritanceParentError");
            });

            // The cycle is reported at the parent list. No redirect script is written, and the
            // stored configuration stays as it was.
            Assert.Equal("The selected web application already inherits its navigation from this one. Choose another web application.", error.Text);
            Assert.Equal(before, ScopeConfigService.SerializeConfig(ScopeConfigService.LoadConfiguration(current)));
            Assert.DoesNotContain("window.location", page.Body);
        }

        [Fact]
        public void NavigationEditor_SelectsMovesAndDeletesDraftNodes_AndLinksTheNodeDialog()
        {
            NavigationEntryCollection draft = null;
            string addRoot = null, edit = null, info = null, infoUrl = null, confirm = null;
            browser.Get(web.ServerRelativeUrl + Pages + "Config.aspx?scope=web", config =>
            {
                var editor = (NavigationEditor)config.FindControl("navigationEditor");
                var entries = new NavigationEntryCollection { new NavigationEntry { Title = "A", Type = NavigationEntryType.RootNode }, new NavigationEntry { Title = "R&D <draft>", Url = "/r&d", Type = NavigationEntryType.RootNode } };
                editor.ScopeId = web.ID;
                editor.NavigationEntries = entries;
                // The tree is built from the two entries the editor now holds for the web's scope.
                editor.LoadNavigationTree(entries);
                var tree = (TreeView)editor.FindControl("navigationViewer");
                tree.Nodes[1].Select();
                // Raised by reflection because no postback takes place. The info labels then
                // describe the selected second node.
                Raise(tree, typeof(TreeView), "OnSelectedNodeChanged");
                info = ((Label)editor.FindControl("infoLabelNameValue")).Text;
                infoUrl = ((Label)editor.FindControl("infoLabelUrlValue")).Text;
                confirm = ((LinkButton)editor.FindControl("deleteNode")).OnClientClick;
                edit = ((LinkButton)editor.FindControl("editSelectedNode")).OnClientClick;
                Raise(editor.FindControl("moveUp"), typeof(LinkButton), "OnClick");
                Raise(editor.FindControl("deleteNode"), typeof(LinkButton), "OnClick");
                addRoot = ((LinkButton)editor.FindControl("addNewRoot")).OnClientClick;
                draft = editor.NavigationEntries;
            });

            // The labels show the title and URL HTML-encoded.
            Assert.Equal(new[] { "R&amp;D &lt;draft&gt;", "/r&amp;d" }, new[] { info, infoUrl });
            Assert.Contains("LS.NavigationEditor.linkConfirm(this, ", confirm);
            // The edit link opens CreateEditNode in edit mode for this scope and the selected
            // node.
            Assert.Contains("LS.NavigationEditor.openDialog('" + web.ServerRelativeUrl + Pages + "CreateEditNode.aspx?mode=e&scopeid=" + web.ID + "&nodeid=", edit);
            // The add-root link uses mode=n and type=r, without a node id.
            Assert.Contains(Pages + "CreateEditNode.aspx?mode=n&type=r&scopeid=" + web.ID + "'", addRoot);
            Assert.Equal("A", draft.Single().Title);
        }

        [Fact]
        public void CreateEditNode_WritesANewRootItsSubNodeAndAnEditIntoTheDraft()
        {
            string dialog = web.ServerRelativeUrl + Pages + "CreateEditNode.aspx?scopeid=" + web.ID;
            // Fields are posted under their control names. The 1031 field sets the localized
            // title, and "on" checks the new-tab box.
            var saved = browser.Post(browser.Get(dialog + "&mode=n&type=r"), "OkButton", "OK", "nodeName_ValueControl", "Home",
                "nodeNameLocalization1031_ValueControl", "Start", "nodeUrl_ValueControl", "/home", "nodeNewTab_ValueControl", "on");
            // The script is written only on success; the failure test asserts it is absent.
            Assert.Contains("LS.NavigationEditor.commitNodeData();", saved.Body);
            var root = Draft().Single();

            // type=s with parentnodeid adds a static sub-node under the root.
            browser.Post(browser.Get(dialog + "&mode=n&type=s&parentnodeid=" + root.Id), "OkButton", "OK", "nodeName_ValueControl", "News", "nodeUrl_ValueControl", "/home/news");
            var edit = browser.Get(dialog + "&mode=e&nodeid=" + root.Id);
            // Edit mode prefills the stored name.
            Assert.Contains("value=\"Home\"", edit.Body);
            // The edit renames the root. Its type, new-tab flag, localization and child survive,
            // as asserted below.
            browser.Post(edit, "OkButton", "OK", "nodeName_ValueControl", "Welcome", "nodeUrl_ValueControl", "/home");

            root = Draft().Single();
            Assert.Equal(new object[] { "Welcome", NavigationEntryType.RootNode, true, "Start" }, new object[] { root.Title, root.Type, root.NewTab, root.Localizations.Single(l => l.LCID == 1031).Title });
            Assert.Equal(new object[] { "News", "/home/news", NavigationEntryType.StaticSubNode }, new object[] { root.Children.Single().Title, root.Children.Single().Url, root.Children.Single().Type });
        }

        [Fact]
        public void FormRow_ShowsItsTitleAndDescriptionAsText()
        {
            // GetTableRow is non-public on FormPageBase and is invoked on a CreateEditNode
            // instance.
            var getTableRow = typeof(RalbeTec.Forms.FormPageBase).GetMethod("GetTableRow", BindingFlags.NonPublic | BindingFlags.Instance);
            var row = (TableRow)getTableRow.Invoke(new RalbeTec.Pages.CreateEditNode(), new object[] { "nodeName", "R&D <draft>", "Tom's \"plan\"", new TextBox(), false });

            var html = new System.IO.StringWriter();
            row.Cells[0].RenderControl(new HtmlTextWriter(html));

            // Both strings are HTML-encoded. The description becomes the cell's title attribute
            // and the title the non-wrapping text.
            Assert.Contains("title=\"Tom&#39;s &quot;plan&quot;\"><nobr>R&amp;D &lt;draft&gt;</nobr>", html.ToString());
        }

        [Fact]
        public void CreateEditNode_EmptyNameAndMalformedUrl_ShowTheirMessagesAndWriteNothing()
        {
            // Only "home" is posted, which has no leading slash or scheme. Both the required
            // validator of the name and the format validator of the URL fire.
            var page = browser.Post(browser.Get(web.ServerRelativeUrl + Pages + "CreateEditNode.aspx?mode=n&type=r&scopeid=" + web.ID), "OkButton", "OK", "nodeUrl_ValueControl", "home");

            Assert.Equal("You must specify a value for this required field.", page.Text("nodeName_ValueControl_Validator"));
            Assert.Equal("Enter a valid URL.", page.Text("nodeUrl_ValueControl_ExpValidator"));
            Assert.DoesNotContain("commitNodeData", page.Body);
            // An empty draft shows that nothing reached the session.
            Assert.Empty(Draft());
        }

        [Fact]
        public void ImportConfig_Opens_AndUnlicensedItsImportSavesNothing()
        {
            var page = browser.Get(web.ServerRelativeUrl + Pages + "ImportConfig.aspx?scope=web&scopeid=" + web.ID);
            Assert.Contains("type=\"file\" name=\"FileUploadControl\"", page.Body);

            // Import without a chosen file while unlicensed: status 200 and an empty error label.
            var imported = browser.Post(page, "OkButton", "Import");

            Assert.Equal(200, imported.Status);
            Assert.Equal(string.Empty, imported.Text("ErrorLabel"));
            // The web property that holds a scope configuration stays unset, so nothing was saved.
            Assert.Null(web.Properties["ls_linkpoint_scope_config"]);
        }

        [Fact]
        public void DownloadConfig_UnlicensedReturnsAnEmptyPage_AndWithoutScopeIdFails()
        {
            var download = browser.Get(web.ServerRelativeUrl + Pages + "DownloadConfig.aspx?scope=web&scopeid=" + web.ID);
            Assert.Equal(200, download.Status);
            // While unlicensed the download has an empty body and no attachment header.
            Assert.Empty(download.Bytes);
            Assert.Null(download.Header("content-disposition"));

            // Without scopeid the page fails with status 500.
            Assert.Equal(500, browser.Get(web.ServerRelativeUrl + Pages + "DownloadConfig.aspx?scope=web").Status);
        }

        [Fact]
        public void ExportedConfiguration_ImportsIntoAnotherScope_AndAFileThatIsNotXmlIsRejected()
        {
            // Stored directly through the service, which the licence-checked pages are not
            // involved in.
            ScopeConfigService.SaveConfiguration(web, new RalbeTec.ScopeConfigData { Inherits = false, CacheTimeout = 5, NavigationEntries = new NavigationEntryCollection { new NavigationEntry { Title = "Home" } } });
            // The export is the serialized configuration of the web's own scope.
            string exported = ScopeConfigService.SerializeConfig(ScopeConfigService.LoadConfigurationByScope(web, RalbeTec.Scopes.Web, web.ID));
            var target = Farm.Current.Site.RootWeb.Webs.Add("import" + Guid.NewGuid().ToString("N"));

            // The deserialized data is stored under the target web's scope and id.
            ScopeConfigService.SaveConfigurationByScope(target, ScopeConfigService.DeserializeConfig(exported), RalbeTec.Scopes.Web, target.ID);

            Assert.Equal("Home", ScopeConfigService.LoadConfiguration(target).NavigationEntries.Single().Title);
            // ThrowsAny accepts InvalidOperationException or any exception derived from it.
            Assert.ThrowsAny<InvalidOperationException>(() => ScopeConfigService.DeserializeConfig("Home;/home"));
        }

        [Fact]
        public void ImportedInheritance_IsCheckedAndFixedForTheTargetScope()
        {
            var import = new RalbeTec.Pages.ImportConfig();
            var check = typeof(RalbeTec.Pages.ImportConfig).GetMethod("CheckAndFixInheritance", BindingFlags.NonPublic | BindingFlags.Instance);
            // Sets the inheritance of the given configuration, then calls the private
            // CheckAndFixInheritance for the web or the web application scope.
            Func<RalbeTec.Scopes, RalbeTec.Scopes, Guid, RalbeTec.ScopeConfigData, string> result = (scope, inherits, target, config) =>
            {
                config.InheritanceScope = inherits;
                config.InheritanceGuid = target;
                // The scope id is the web's id for web scope, otherwise the web application's id.
                return (string)check.Invoke(import, new object[] { web, scope, scope == RalbeTec.Scopes.Web ? web.ID : web.Site.WebApplication.Id, config });
            };
            var site = new RalbeTec.ScopeConfigData();

            // Site inheritance with an unknown id is accepted, with a null message, and the id is
            // corrected to the web's own site collection.
            Assert.Null(result(RalbeTec.Scopes.Web, RalbeTec.Scopes.Site, Guid.NewGuid(), site));
            Assert.Equal(web.Site.ID, site.InheritanceGuid);
            // Undefined scope with an empty id gives no source to inherit from.
            Assert.Equal("The settings in the file do not say where to inherit from.", result(RalbeTec.Scopes.Web, RalbeTec.Scopes.Undefined, Guid.Empty, new RalbeTec.ScopeConfigData()));
            // A web application cannot inherit from a web, which lies below it.
            Assert.Equal("The settings in the file inherit from a scope that is not above this one.", result(RalbeTec.Scopes.WebApplication, RalbeTec.Scopes.Web, web.ID, new RalbeTec.ScopeConfigData()));
            // A web application may not name itself as parent.
            Assert.Equal("A web application cannot inherit from itself.", result(RalbeTec.Scopes.WebApplication, RalbeTec.Scopes.WebApplication, web.Site.WebApplication.Id, new RalbeTec.ScopeConfigData()));
        }

        [Fact]
        public void ClassificationDialogs_OpenWithTheirOkAndCancelButtons()
        {
            foreach (var name in new[] { "DefineClassifications", "SetClassifications" })
            {
                var page = browser.Get(web.ServerRelativeUrl + Pages + name + ".aspx");
                Assert.Equal(200, page.Status);
                Assert.Contains("name=\"OkButton\"", page.Body);
                Assert.Contains("name=\"CancelButton\"", page.Body);
            }
        }

        private NavigationEntryCollection Draft()
        {
            NavigationEntryCollection draft = null;
            // Read inside a request of the same browser, so the page shares the session the
            // dialogs wrote to.
            browser.Get(web.ServerRelativeUrl + Pages + "DefineClassifications.aspx", page => draft = SessionStateService.GetNavigationEntries(page.Session, web.ID, Farm.Owner));
            return draft;
        }

        private static void Handle(Page page, string handler)
        {
            // Calls a non-public handler of the page with a null sender and empty arguments.
            page.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
        }

        private static void Raise(Control control, Type type, string onEvent)
        {
            // Looks up the protected On method taking a single EventArgs on the given control
            // type, so the event fires without a postback.
            type.GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null).Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
