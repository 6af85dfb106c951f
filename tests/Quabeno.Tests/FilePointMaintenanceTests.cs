/*
 * Runs FilePoint's maintenance timer job over a new site collection that holds one share in each
 * state, then checks the shares, groups and mail it leaves. The rules the job rests on are also
 * checked on their own: share status order, deletion date, configuration defaults and recipient
 * parsing. NewFilePointWeb and AddShare build shares the way the share form saves them and are
 * also used by FilePointFeatureTests. MailsTo filters the dropped mails by their To header.
 */
extern alias talvinia;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using talvinia::Quabeno.TalviNia;
using talvinia::Quabeno.TalviNia.Data;
using talvinia::Quabeno.TalviNia.Services;
using talvinia::Quabeno.Tools.SharePoint.Data;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>FilePoint's hourly maintenance job as the timer service runs it, and the rules it rests on.</summary>
    public class FilePointMaintenanceTests
    {
        [Fact]
        public void MaintenanceJob_RunNow_DeletesInvalidAndOldShares_ExpiresAndMailsOwner_RemovesOrphanedGroups()
        {
            // A unique owner address, so any mail to it can only come from this test.
            string owner = "maintenance-" + Guid.NewGuid().ToString("N") + "@farm.test";
            var web = NewFilePointWeb(owner);
            // Shares are deleted 7 days after their expiry date. Old, expired 10 days ago, is past
            // that and goes; Expired, expired yesterday, stays but turns inactive.
            web.AllProperties["lsfp_deleteAfterExpiryDateWasReached"] = "7";
            var valid = AddShare(web, "Valid", DateTime.Today.AddDays(5), -1, 0, true);
            var expired = AddShare(web, "Expired", DateTime.Today.AddDays(-1), -1, 0, true);
            var old = AddShare(web, "Old", DateTime.Today.AddDays(-10), -1, 0, true);
            // Limit 2 already used 2 times: the share stays and stays active, and the owner gets
            // no mail for it.
            var exhausted = AddShare(web, "Exhausted", null, 2, 2, true);
            // Marked invalid through the folder property, so the job deletes it whatever its
            // limits.
            var invalid = AddShare(web, "Invalid", null, -1, 0, false);
            // A members group tied to no share: the job removes it along with the groups of the
            // deleted Old and Invalid shares.
            web.SiteGroups.Add("FilePoint Members " + Guid.NewGuid(), web.CurrentUser, web.CurrentUser, string.Empty);

            // The job is found by the name the maintenance feature registers it under.
            SPFarm.Local.TimerService.JobDefinitions["QuabenoTalviNiaMaintenanceJob"].RunNow();

            var shares = RepositoryService.CreateShareRepository(web).GetEntities().ToDictionary(s => s.Title);
            Assert.Equal(new[] { "Exhausted", "Expired", "Valid" }, shares.Keys.OrderBy(k => k));
            Assert.True(shares["Valid"].Active);
            Assert.True(shares["Exhausted"].Active);
            Assert.False(shares["Expired"].Active);
            Assert.True(shares["Expired"].Expired);
            var groups = new[] { exhausted, expired, valid }.SelectMany(s => new[] { "FilePoint Members " + s.FolderName, "FilePoint Owners " + s.FolderName });
            Assert.Equal(groups.OrderBy(n => n), web.SiteGroups.Cast<SPGroup>().Select(g => g.Name).Where(n => n.StartsWith("FilePoint ")).OrderBy(n => n));
            // Exactly one mail to the owner, and it is for the Expired share.
            var mail = Assert.Single(MailsTo(owner));
            Assert.Contains("Subject: A limit of your share has been reached", mail);
            Assert.Contains("A limit of your share Expired has been reached", mail);
        }

        [Fact]
        public void CheckShareStatus_ExpiryGoesBeforeDownloadLimit()
        {
            // A null web and a bare entity are enough to check status alone.
            Func<DateTime?, int, int, SharingStatus> status = (timeLimit, limit, usage) =>
                FolderService.CheckShareStatus(null, new ShareEntity { TimeLimit = timeLimit, Limit = limit, Usage = usage }, false);

            // Limit -1 means no download limit, so 7 downloads still leave the share active.
            Assert.Equal(SharingStatus.Active, status(null, -1, 7));
            Assert.Equal(SharingStatus.Active, status(DateTime.Today.AddDays(1), 3, 2));
            // Usage has reached the limit of 3, so the share is disabled.
            Assert.Equal(SharingStatus.Disabled, status(null, 3, 3));
            // Both the date and the limit are past, and expiry wins over the limit.
            Assert.Equal(SharingStatus.Expired, status(DateTime.Today.AddDays(-1), 3, 3));
            // A null share is invalid.
            Assert.Equal(SharingStatus.Invalid, FolderService.CheckShareStatus(null, null, false));
        }

        [Fact]
        public void Configuration_DefaultsAndDeletionDaysAfterExpiry()
        {
            // A new web with no lsfp_ properties set, so every setting comes out at its default.
            var web = Farm.Current.Site.RootWeb.Webs.Add("configuration" + Guid.NewGuid().ToString("N"));
            var expired = new ShareEntity { TimeLimit = new DateTime(2020, 3, 1) };

            var defaults = ConfigurationService.LoadConfiguration(web);
            // The default link is the web's URL plus FileShare.aspx with the share's GUID as hash.
            Assert.Equal(web.Url + "/_layouts/15/Quabeno.TalviNia/Forms/FileShare.aspx?hash=" + Guid.Empty, defaults.GenerateDownloadLink(web, Guid.Empty));
            Assert.False(defaults.DirectDownload);
            Assert.Null(defaults.MaxDownloadCount);
            // No deletion days are configured by default, so an expired share gets no deletion
            // date.
            Assert.Null(FolderService.CalculateDeletionDate(SharingStatus.Expired, defaults, expired));

            web.AllProperties["lsfp_deleteAfterExpiryDateWasReached"] = "7";
            var configured = ConfigurationService.LoadConfiguration(web);
            // 1 March 2020 plus the 7 configured days gives 8 March 2020.
            Assert.Equal(new DateTime(2020, 3, 8), FolderService.CalculateDeletionDate(SharingStatus.Expired, configured, expired));
            // Only expired shares get a deletion date, even with days configured.
            Assert.Null(FolderService.CalculateDeletionDate(SharingStatus.Disabled, configured, expired));
        }

        [Fact]
        public void VerifyRecipients_OneInvalidAddressRejectsAll_UnlessIgnored()
        {
            // Entries are split on ";" with or without a following space, and the middle entry is
            // not an address.
            const string recipients = "anna@farm.test; not an address;bert@farm.test";

            // Strict mode: one bad entry rejects the whole list.
            Assert.Empty(NotificationService.VerfiyRecipients(recipients, false));
            // Ignoring bad entries keeps the two addresses, trimmed and in order.
            Assert.Equal(new[] { "anna@farm.test", "bert@farm.test" }, NotificationService.VerfiyRecipients(recipients, true));
            // With no recipients, SendMessage returns false.
            Assert.False(NotificationService.SendMessage(Farm.Current.Site.RootWeb, NotificationService.VerfiyRecipients(string.Empty, true), "subject", "body", null));
        }

        /// <summary>A new site collection with FilePoint activated on its root web, opened as its owner.</summary>
        internal static SPWeb NewFilePointWeb(string owner)
        {
            // The owner is passed as both login and e-mail, so the job's mails reach the same
            // address MailsTo filters on.
            var site = Farm.Current.Site.WebApplication.Sites.Add("/sites/fp" + Guid.NewGuid().ToString("N"), owner, owner);
            site.RootWeb.Features.Add(Constants.TalviNiaFeatureId);
            // Reopened with the owner's token, so CurrentUser is the owner; AddShare gives that
            // user the share's groups.
            return new SPSite(site.Url, new SPUserToken(owner)).OpenWeb();
        }

        /// <summary>A share as the share form saves it: its folder, its field values and folder properties, its groups.</summary>
        internal static ShareEntity AddShare(SPWeb web, string title, DateTime? timeLimit, int limit, int usage, bool valid)
        {
            // The lower-case GUID string is both the folder's name and the hash in the share link.
            var hash = Guid.NewGuid().ToString();
            var folder = FolderService.CreateFolderInRoot(web, hash);
            // The valid flag is a folder property, not a field; the maintenance job deletes
            // folders where it is false.
            folder.UpdateFolderUnsafe(
                new Dictionary<Guid, object> { { SPBuiltInFieldId.ContentTypeId, Constants.ContentTypeIds.SharedFolder }, { SPBuiltInFieldId.Title, title }, { Constants.Fields.Ids.AllowDownloads, true } },
                new Dictionary<string, object> { { Constants.FolderPropertyKeys.FolderIsValid, valid } });
            var repo = RepositoryService.CreateShareRepository(web);
            var share = repo.GetEntityById(folder.Item.ID);
            share.FolderName = hash;
            // Built the same way as the default download link in the configuration test.
            share.ShareLink = new UrlValue { Url = web.Url + "/_layouts/15/Quabeno.TalviNia/Forms/FileShare.aspx?hash=" + hash, Description = "Link" };
            share.TimeLimit = timeLimit;
            share.Limit = limit;
            share.Usage = usage;
            // -1 means no storage limit, shown as ∞ MB.
            share.StorageLimit = -1;
            share.Active = true;
            repo.Update(share);
            // Creates the "FilePoint Members" and "FilePoint Owners" groups named after the hash,
            // with the current user as the only owner.
            FolderService.EnsureShareGroupsAndPermissions(web, new Guid(hash), web.CurrentUser, new SPUser[0], new SPUser[0]);
            return share;
        }

        /// <summary>The mails dropped for the address, headers and decoded body.</summary>
        internal static IEnumerable<string> MailsTo(string address)
        {
            // A plain substring match on the "To: " header line.
            return MailDrop.Sent().Where(mail => mail.Contains("To: " + address));
        }
    }
}
