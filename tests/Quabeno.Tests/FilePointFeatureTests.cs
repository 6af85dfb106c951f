/*
 * Checks what FilePoint's features do to the farm from Farm.Current when SharePoint activates,
 * upgrades or removes them. On a new site this covers the columns, content type, hidden library,
 * views and a calculated formula, and after an upgrade the views, formulas and folder names. At
 * the web application it covers the farm property naming the library web and the timer job. All
 * tests share one farm and run one at a time. So a test that removes a web-application feature
 * adds it back before it ends, and later tests still find it.
 */
extern alias talvinia;

using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using talvinia::Quabeno.TalviNia;
using talvinia::Quabeno.TalviNia.Extensions;
using talvinia::Quabeno.TalviNia.Services;
using talvinia::Quabeno.Tools.SharePoint.Data;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>FilePoint's features as SharePoint activates and upgrades them: provisioning, the library web, the maintenance job.</summary>
    public class FilePointFeatureTests
    {
        /// <summary>
        /// Web-relative, with no leading slash. The content type's new and edit forms both point
        /// here, and the display form adds "?view=1".
        /// </summary>
        private const string CreateShareUrl = "_layouts/15/Quabeno.TalviNia/forms/CreateShare.aspx";
        private static readonly Guid ActionsFeatureId = new Guid("8a6395af-58fa-4a60-91f7-c1d53f9103d2");
        private static readonly Guid MaintenanceFeatureId = new Guid("6bdc9c0f-5f43-4e37-b2ff-9d5a13f86290");

        [Fact]
        public void WebFeature_Activated_ProvisionsColumnsContentTypeHiddenLibraryViewsFormsAndFormulas()
        {
            var web = FilePointMaintenanceTests.NewFilePointWeb(Farm.Owner);

            // Exactly 15 columns whose internal name starts with LSFP_ and whose group is
            // FilePoint, so adding or dropping a column in the feature changes this number.
            Assert.Equal(15, web.Fields.Cast<SPField>().Count(f => f.InternalName.StartsWith("LSFP_") && f.Group == "FilePoint"));
            var contentType = web.ContentTypes[Constants.ContentTypeIds.SharedFolder];
            Assert.Equal("FilePoint Share", contentType.Name);
            Assert.Equal(new[] { CreateShareUrl, CreateShareUrl, CreateShareUrl + "?view=1" }, new[] { contentType.NewFormUrl, contentType.EditFormUrl, contentType.DisplayFormUrl });
            Assert.True(contentType.FieldLinks["LSFP_Owners"].Required);
            var library = web.GetList(web.ServerRelativeUrl + "/TalviNiaShares");
            Assert.True(library.Hidden && library.ContentTypesEnabled);
            // BestMatch finds the library's copy of the share content type, which must keep the
            // site content type's edit form.
            Assert.Equal(CreateShareUrl, library.ContentTypes[library.ContentTypes.BestMatch(Constants.ContentTypeIds.SharedFolder)].EditFormUrl);
            Assert.Equal("All shares", library.DefaultView.Title);
            // The library may have more views than these; each of the eight names only needs to be
            // among them.
            Assert.Subset(library.Views.Cast<SPView>().Select(v => v.Title).ToHashSet(),
                new[] { "All shares", "My shares", "Shared with me", "Team shares", "Active shares", "Inactive shares", "Upload shares", "Expired shares" }.ToHashSet());
            // Limit 5 with usage 2 and no time limit: the remaining count is 5 - 2 = 3, and
            // AddShare's storage limit of -1 shows as ∞ MB.
            var share = FilePointMaintenanceTests.AddShare(web, "Formulas", null, 5, 2, true);
            Assert.Equal("3 Download(s) / ∞ MB", RepositoryService.CreateShareRepository(web).GetEntityById(share.ItemId).RemainingCalculated.ResolveCalculatedValue());
        }

        [Fact]
        public void WebFeature_Upgraded_ReappliesViewsResolvesFormulasAndRenamesFolders()
        {
            var web = FilePointMaintenanceTests.NewFilePointWeb(Farm.Owner);
            var library = web.GetList(web.ServerRelativeUrl + "/TalviNiaShares");
            library.Views.Delete(library.Views["Expired shares"].ID);
            // The folder is named "old-share" while its link carries the hash in upper case; the
            // upgrade is expected to rename the folder to the hash in its lower-case form.
            var folder = FolderService.CreateFolderInRoot(web, "old-share");
            var repo = RepositoryService.CreateShareRepository(web);
            var share = repo.GetEntityById(folder.Item.ID);
            var hash = Guid.NewGuid().ToString();
            share.ShareLink = new UrlValue { Url = "http://old.test/FileShare.aspx?hash=" + hash.ToUpperInvariant() };
            repo.Update(share);

            web.Features[Constants.TalviNiaFeatureId].Upgrade(false);

            Assert.NotNull(library.Views["Expired shares"]);
            // Only the start of the formula is checked: the branch for a download limit below
            // zero.
            Assert.StartsWith("=IF([Allow downloads],IF([Download limit]<0", ((SPFieldCalculated)library.Fields.GetFieldByInternalName("LSFP_LimitDisplay")).Formula);
            Assert.Equal(hash, repo.GetEntityById(share.ItemId).FolderName);
        }

        [Fact]
        public void ActionsFeature_Activated_StoresTheFirstFilePointWebAsLibraryWeb()
        {
            var application = Farm.Current.Site.WebApplication;
            var farm = SPFarm.Local;
            // Cleared first, so the value read afterwards can only come from this activation,
            // which is expected to store the farm site's root web.
            farm.Properties["lsfp_libraryweb"] = string.Empty;

            // Removing and re-adding runs the activation code again on the live web application.
            application.Features.Remove(ActionsFeatureId);
            application.Features.Add(ActionsFeatureId);

            Assert.Equal(Farm.Current.Site.RootWeb.Url, farm.Properties["lsfp_libraryweb"]);
        }

        [Fact]
        public void ActionsFeature_NoFilePointWeb_FailsWithLocalizedMessage()
        {
            var application = Farm.Current.Site.WebApplication;
            // ToList collects every web across all web applications with FilePoint activated
            // before any feature is removed. A lazy query would run after the removal, find
            // nothing, and leave the finally block nothing to restore.
            var webs = SPWebService.ContentService.WebApplications.SelectMany(a => a.QueryFeatures(Constants.TalviNiaFeatureId)).Select(f => (SPWeb)f.Parent).ToList();
            string libraryWeb = (string)SPFarm.Local.Properties["lsfp_libraryweb"];
            try
            {
                webs.ForEach(w => w.Features.Remove(Constants.TalviNiaFeatureId));
                SPFarm.Local.Properties["lsfp_libraryweb"] = string.Empty;
                application.Features.Remove(ActionsFeatureId);

                // Assert.Throws needs the exact type Exception; a derived exception type would
                // fail the test.
                var error = Assert.Throws<Exception>(() => application.Features.Add(ActionsFeatureId));

                Assert.Equal("No site with the feature FilePoint / " + Constants.TalviNiaFeatureId + " activated was found. Activate the feature on a site first.", error.Message);
                // A failed activation leaves no feature on the web application.
                Assert.Null(application.Features[ActionsFeatureId]);
            }
            finally
            {
                // FilePoint goes back on its webs before the actions feature is re-added;
                // otherwise that add throws just as the test expects above.
                webs.ForEach(w => w.Features.Add(Constants.TalviNiaFeatureId));
                SPFarm.Local.Properties["lsfp_libraryweb"] = libraryWeb;
                application.Features.Add(ActionsFeatureId);
            }
        }

        [Fact]
        public void MaintenanceFeature_RegistersHourlyJobOnTimerService_AndRemovesItOnDeactivation()
        {
            var application = Farm.Current.Site.WebApplication;
            var jobs = SPFarm.Local.TimerService.JobDefinitions;

            application.Features.Remove(MaintenanceFeatureId);
            // Removing the feature also deletes its job from the timer service, looked up by name.
            Assert.Null(jobs["QuabenoTalviNiaMaintenanceJob"]);
            application.Features.Add(MaintenanceFeatureId);

            // An hourly schedule whose run window spans minutes 0 to 59.
            var schedule = Assert.IsType<SPHourlySchedule>(jobs["QuabenoTalviNiaMaintenanceJob"].Schedule);
            Assert.Equal(new[] { 0, 59 }, new[] { schedule.BeginMinute, schedule.EndMinute });
            Assert.Equal("FilePoint Maintenance", jobs["QuabenoTalviNiaMaintenanceJob"].DisplayName);
        }
    }
}
