using System.IO;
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

            var library = web.GetList(web.ServerRelativeUrl.TrimEnd('/') + "/TalviNiaShares");
            Assert.True(library.Hidden);
            Assert.Equal(web.Url, SPFarm.Local.Properties["lsfp_libraryweb"]);
            Assert.NotNull(SPFarm.Local.TimerService.JobDefinitions["QuabenoTalviNiaMaintenanceJob"]);
            Assert.Contains("QuabenoRalbeTecTopNavigationProvider", File.ReadAllText(farm.WebConfigPath));
        }
    }
}
