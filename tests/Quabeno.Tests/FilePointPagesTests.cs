extern alias talvinia;

using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using talvinia::Quabeno.TalviNia.Services;

namespace Quabeno.Tests
{
    /// <summary>
    /// FilePoint's pages through their markup in the running example (unlicensed): each opens at the URL the code builds,
    /// with the scripts and styles it registers, and shows what an unlicensed farm shows.
    /// </summary>
    public class FilePointPagesTests : IClassFixture<ExampleHost>
    {
        private const string Layouts = "/_layouts/15/Quabeno.TalviNia/";
        private const string User = "admin@localhost";
        private readonly ExampleHost host;

        public FilePointPagesTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public void CreateShare_OpensForASignedInUser_WithTheFormHiddenBehindTheLicenceText()
        {
            var page = host.Request(Layouts + "forms/CreateShare.aspx", User);

            Assert.Equal(200, page.Status);
            Assert.Contains(HttpUtility.HtmlEncode(LocalizationService.Instance.GetLocalizedString("License_Error_ExpiredInternal")), page.Text);
            Assert.DoesNotContain("id=\"MainControlsTable\"", page.Text);
            AssertServed(page.Text);
            Assert.Equal(401, host.Request(Layouts + "forms/CreateShare.aspx", null).Status);
        }

        [Fact]
        public void FileShare_OpensAnonymously_WithTheShareHiddenBehindTheLicenceText()
        {
            var page = host.Request(Layouts + "Forms/FileShare.aspx?hash=" + Guid.NewGuid(), null);

            Assert.Equal(200, page.Status);
            Assert.Contains(HttpUtility.HtmlEncode(LocalizationService.Instance.GetLocalizedString("License_Error_ExpiredExternal")), page.Text);
            Assert.DoesNotContain("id=\"ApplicationWrapper\"", page.Text);
            AssertServed(page.Text);
        }

        [Fact]
        public void DownloadFiles_OpensForASignedInUser_AndStreamsNothingForAnUnknownShare()
        {
            var page = host.Request(Layouts + "forms/DownloadFiles.aspx?folder=" + Guid.NewGuid() + "&files=1|2", User);

            Assert.Equal(200, page.Status);
            Assert.Contains("<body></body>", page.Text);
            Assert.Equal(401, host.Request(Layouts + "forms/DownloadFiles.aspx?folder=" + Guid.NewGuid() + "&files=1", null).Status);
        }

        [Fact]
        public void ShareViewWebPart_OnTheHomePage_ShowsOneButtonPerView_AndTheChosenViewAfterItsButton()
        {
            var home = host.Request("/", User);

            Assert.Equal(200, home.Status);
            Assert.Contains(Layouts + "forms/CreateShare.aspx?adl=1&amp;aul=0", home.Text);
            AssertServed(home.Text);
            var views = Regex.Matches(home.Text, "__doPostBack\\(&#39;(ShareViewWebPart\\$ViewID_[^&]+)&#39;");
            Assert.True(views.Count > 1);
            string last = views[views.Count - 1].Groups[1].Value;

            var chosen = host.Request("/default.aspx", User, "__EVENTTARGET=" + HttpUtility.UrlEncode(last) + "&__EVENTARGUMENT="
                + "&__VIEWSTATE=" + HttpUtility.UrlEncode(Hidden(home.Text, "__VIEWSTATE")) + "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(Hidden(home.Text, "__EVENTVALIDATION")));

            Assert.Equal(200, chosen.Status);
            Assert.Contains("id=\"" + last.Replace('$', '_') + "\" class=\"lsfp-viewbutton selected\"", chosen.Text);
        }

        /// <summary>Every script and style sheet of FilePoint the page links is there.</summary>
        private void AssertServed(string html)
        {
            foreach (Match link in Regex.Matches(html, "(?:src|href)=\"(" + Regex.Escape(Layouts) + "(?:js|css)/[^\"]+)\""))
            {
                Assert.Equal(200, host.Request(link.Groups[1].Value, null).Status);
            }
        }

        private static string Hidden(string html, string name)
        {
            return Regex.Match(html, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
