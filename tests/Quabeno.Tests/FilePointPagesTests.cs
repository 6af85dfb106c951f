/*
 * Opens FilePoint's pages through Browser, as the farm owner and as an anonymous visitor, and
 * checks what an unlicensed farm shows. The forms render the licence error text in place of their
 * controls. AssertServed then fetches every FilePoint script and style sheet the page links and
 * expects each to load. The web-part tests post a view button back, or change the web part through
 * Browser's load hook before it renders.
 */
extern alias talvinia;

using System;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using talvinia::Quabeno.TalviNia.Services;
using talvinia::Quabeno.TalviNia.WebParts;

namespace Quabeno.Tests
{
    /// <summary>
    /// FilePoint's pages through their markup (unlicensed): each opens at the URL the code builds, with the scripts and styles
    /// it registers, and shows what an unlicensed farm shows.
    /// </summary>
    public class FilePointPagesTests
    {
        /// <summary>
        /// Server-relative with a leading slash, unlike the web-relative form URL in
        /// FilePointFeatureTests.
        /// </summary>
        private const string Layouts = "/_layouts/15/Quabeno.TalviNia/";
        private readonly Browser browser = new Browser(Farm.Owner);
        /// <summary>
        /// No login, so requests carry no authorization header.
        /// </summary>
        private readonly Browser anonymous = new Browser(null);

        [Fact]
        public void CreateShare_OpensForASignedInUser_WithTheFormHiddenBehindTheLicenceText()
        {
            var page = browser.Get(Layouts + "forms/CreateShare.aspx");

            Assert.Equal(200, page.Status);
            // The page HTML-encodes the localized text, so it is encoded here too before
            // searching.
            Assert.Contains(HttpUtility.HtmlEncode(LocalizationService.Instance.GetLocalizedString("License_Error_ExpiredInternal")), page.Body);
            Assert.DoesNotContain("id=\"MainControlsTable\"", page.Body);
            AssertServed(page.Body);
            // The same form refuses an anonymous request with 401.
            Assert.Equal(401, anonymous.Get(Layouts + "forms/CreateShare.aspx").Status);
        }

        [Fact]
        public void FileShare_OpensAnonymously_WithTheShareHiddenBehindTheLicenceText()
        {
            // A random hash names no share, yet the page still loads with the external licence
            // text.
            var page = anonymous.Get(Layouts + "Forms/FileShare.aspx?hash=" + Guid.NewGuid());

            Assert.Equal(200, page.Status);
            Assert.Contains(HttpUtility.HtmlEncode(LocalizationService.Instance.GetLocalizedString("License_Error_ExpiredExternal")), page.Body);
            Assert.DoesNotContain("id=\"ApplicationWrapper\"", page.Body);
            AssertServed(page.Body);
        }

        [Fact]
        public void DownloadFiles_OpensForASignedInUser_AndStreamsNothingForAnUnknownShare()
        {
            var page = browser.Get(Layouts + "forms/DownloadFiles.aspx?folder=" + Guid.NewGuid() + "&files=1|2");

            Assert.Equal(200, page.Status);
            // For an unknown folder the page streams no files and renders an empty body.
            Assert.Contains("<body></body>", page.Body);
            Assert.Equal(401, anonymous.Get(Layouts + "forms/DownloadFiles.aspx?folder=" + Guid.NewGuid() + "&files=1").Status);
        }

        [Fact]
        public void ShareViewWebPart_OnTheHomePage_ShowsOneButtonPerView_AndTheChosenViewAfterItsButton()
        {
            var home = browser.Get("/default.aspx");

            Assert.Equal(200, home.Status);
            // "&amp;" because the link sits in an HTML attribute.
            Assert.Contains(Layouts + "forms/CreateShare.aspx?adl=1&amp;aul=0", home.Body);
            AssertServed(home.Body);
            // Captures each view button's postback target, such as a name starting
            // "ShareViewWebPart$ViewID_", between the encoded quotes &#39;.
            var views = Regex.Matches(home.Body, "__doPostBack\\(&#39;(ShareViewWebPart\\$ViewID_[^&]+)&#39;");
            Assert.True(views.Count > 1);
            string last = views[views.Count - 1].Groups[1].Value;

            // Setting __EVENTTARGET to the button's name acts as clicking it; every other field
            // goes back as the page rendered it.
            var chosen = browser.Post(home, "__EVENTTARGET", last);

            Assert.Equal(200, chosen.Status);
            // The button's client ID is its name with "$" turned into "_", and the chosen one
            // carries the "selected" class.
            Assert.Contains("id=\"" + last.Replace('$', '_') + "\" class=\"lsfp-viewbutton selected\"", chosen.Body);
        }

        [Fact]
        public void ShareViewWebPart_AllowedViewsMatchingNoView_ShowsTheTableHeadOnly()
        {
            // The hook runs at LoadComplete, before rendering, and sets a view name that matches
            // none of the library's views.
            var home = browser.Get("/default.aspx", page => ((FilePointShareViewWebPart)page.FindControl("ShareViewWebPart")).AllowedListViews = "Archived shares");

            Assert.Equal(200, home.Status);
            Assert.DoesNotContain("ViewID_", home.Body);
            // With no views the table still renders, down to its header row.
            Assert.Matches("<table class=\"lsfp-viewwebpart\"[^>]*>\\s*<tr>\\s*<th", home.Body);
        }

        /// <summary>Every script and style sheet of FilePoint the page links is there.</summary>
        private void AssertServed(string html)
        {
            // Only links under FilePoint's layouts folder in js/ or css/ are checked; other
            // scripts and styles on the page are skipped.
            foreach (Match link in Regex.Matches(html, "(?:src|href)=\"(" + Regex.Escape(Layouts) + "(?:js|css)/[^\"]+)\""))
            {
                // Requested anonymously, so these files must load without signing in.
                Assert.Equal(200, anonymous.Get(link.Groups[1].Value).Status);
            }
        }
    }
}
