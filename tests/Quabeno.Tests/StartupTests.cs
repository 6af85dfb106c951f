/*
 * Checks a farm after startup: the hidden library, the farm property, the maintenance job and the
 * web.config entry left by the feature receivers, then the timer job page's request digest check.
 * The second test reuses one fetched page for a post with an empty digest, which must be refused
 * with 403, and a post with the page's own digest, which must run the job.
 */
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>The start: both parts' features install and activate on a new site and leave what their receivers set up.</summary>
    public class StartupTests
    {
        [Fact]
        public void Start_ActivatesBothPartsFeatures_AndLeavesWhatTheirReceiversSetUp()
        {
            var farm = Farm.Current;
            var web = farm.Site.RootWeb;

            // TrimEnd keeps the path from starting with a double slash when the root web's
            // server-relative URL is "/".
            var library = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/TalviNiaShares");
            Assert.True(library.Hidden);
            Assert.Equal(web.Url, SPFarm.Local.Properties["lsfp_libraryweb"]);
            Assert.NotNull(SPFarm.Local.TimerService.JobDefinitions["QuabenoTalviNiaMaintenanceJob"]);
            Assert.Contains("QuabenoRalbeTecTopNavigationProvider", File.ReadAllText(farm.WebConfigPath));
        }

        [Fact]
        public void TimerJobs_RunNow_RunsFromThePagesForm_NotFromAPostWithoutItsDigest()
        {
            var administrator = new Browser(Farm.Owner);
            var page = administrator.Get("/_admin/TimerJobs.ashx");
            string digest = Regex.Match(page.Body, "name=\"__REQUESTDIGEST\" value=\"([^\"]*)\"").Groups[1].Value;

            // The job must not run on this post, otherwise the later success message could not be
            // told apart from it.
            var foreign = administrator.Post(page, "job", "QuabenoTalviNiaMaintenanceJob", "__REQUESTDIGEST", string.Empty);
            Assert.Equal(403, foreign.Status);
            Assert.DoesNotContain("Ran QuabenoTalviNiaMaintenanceJob", foreign.Body);

            var ran = administrator.Post(page, "job", "QuabenoTalviNiaMaintenanceJob", "__REQUESTDIGEST", digest);
            Assert.Contains("Ran QuabenoTalviNiaMaintenanceJob", ran.Body);
        }
    }
}
