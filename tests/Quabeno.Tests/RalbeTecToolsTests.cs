/*
 * Tests internal extension methods of the helper library by reflection, looking each type up by
 * full name in the assembly that holds TopNavigationProvider and invoking its static methods with
 * no target. The Library field is the one shared piece of state, and the Call helper is the usual
 * route for methods with a single overload. Tests that need SharePoint objects create them in
 * Farm.Current, and client requests and local times come from FilePointToolsTests helpers.
 */
extern alias ralbetec;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Xunit;
using TopNavigationProvider = ralbetec::Quabeno.RalbeTec.NavigationProviders.TopNavigationProvider;

namespace Quabeno.Tests
{
    /// <summary>The helper library RalbeTec ships: its internal extension methods, called directly as no job reaches them.</summary>
    public class RalbeTecToolsTests
    {
        /// <summary>
        /// The aliased type only serves to reach its assembly, where the internal extension classes
        /// are found by name.
        /// </summary>
        private static readonly Assembly Library = typeof(TopNavigationProvider).Assembly;

        [Fact]
        public void CollectionExtensions_AddRangeAndRemoveAll_ChangeTheCollectionItself()
        {
            // Passing true makes GetType throw when the type is missing, so a rename fails here
            // rather than with a null reference.
            var methods = Library.GetType("Quabeno.Tools.Core.Extensions.ICollectionExtensions", true).GetMethods();
            // The two AddRange overloads differ only in whether their second parameter is an
            // array, and both take two type arguments.
            var addValues = methods.Single(m => m.Name == "AddRange" && m.GetParameters()[1].ParameterType.IsArray).MakeGenericMethod(typeof(string), typeof(string));
            var addEnumerable = methods.Single(m => m.Name == "AddRange" && !m.GetParameters()[1].ParameterType.IsArray).MakeGenericMethod(typeof(string), typeof(string));
            var removeAll = methods.Single(m => m.Name == "RemoveAll").MakeGenericMethod(typeof(string));
            var titles = new List<string> { "Budget" };

            addValues.Invoke(null, new object[] { titles, new[] { "R&D <draft>" } });
            addEnumerable.Invoke(null, new object[] { titles, new List<string> { "Tom's \"plan\"", "Draft notes" } });
            Assert.Equal(new[] { "Budget", "R&D <draft>", "Tom's \"plan\"", "Draft notes" }, titles);

            removeAll.Invoke(null, new object[] { titles, new Predicate<string>(t => t.Contains("raft")) });
            Assert.Equal(new[] { "Budget", "Tom's \"plan\"" }, titles);
        }

        [Fact]
        public void GetAllDaysUntil_AnEarlierOtherDate_KeepsItAndLeavesOutTheStartDate()
        {
            // Starting on 5 March with an earlier other date of 1 March and these flags yields
            // days 1 to 4: the other date is kept and the start day is left out.
            var days = (IEnumerable<DateTime>)Call("Quabeno.Tools.Core.Extensions.DateTimeExtensions", "GetAllDaysUntil", new DateTime(2024, 3, 5), new DateTime(2024, 3, 1), false, true);
            Assert.Equal(new[] { 1, 2, 3, 4 }, days.Select(d => d.Day));
        }

        [Fact]
        public void ToUnixTimestamp_LocalTime_CountsFromTheEpochInUtc()
        {
            // The expected count comes from a DateTimeOffset built from the same local value,
            // which applies the local offset before counting seconds.
            FilePointToolsTests.InBerlin(local => Assert.Equal(new DateTimeOffset(local).ToUnixTimeSeconds(), Call("Quabeno.Tools.Core.Extensions.DateTimeExtensions", "ToUnixTimestamp", local)));
        }

        [Fact]
        public void GetClientIp_ClientSendsForwardedFor_IsTheAddressTheRequestCameFrom()
        {
            // The request's own address differs from the forwarded header, so the assertion shows
            // which of the two the method returns.
            var request = new HttpContext(new FilePointToolsTests.ClientRequest("192.0.2.10", "X-Forwarded-For", "10.1.2.3")).Request;

            Assert.Equal("192.0.2.10", Call("Quabeno.Tools.SharePoint.Extensions.HttpRequestExtensions", "GetClientIp", request));
        }

        [Fact]
        public void IpAndUrlChecks_TakeOnlyTheWholeString()
        {
            const string strings = "Quabeno.Tools.Core.Extensions.StringExtensions";
            Assert.True((bool)Call(strings, "IsValidV4Ip", "10.0.0.1"));
            // A fifth octet and a leading word both fail, so a match on part of the string is not
            // enough.
            Assert.False((bool)Call(strings, "IsValidV4Ip", "10.0.0.1.5"));
            Assert.False((bool)Call(strings, "IsValidV4Ip", "server 10.0.0.1"));
            Assert.True((bool)Call(strings, "IsValidUrl", "https://www.example.com/docs/plan.aspx?id=1"));
            Assert.False((bool)Call(strings, "IsValidUrl", "see https://www.example.com/docs"));
            Assert.False((bool)Call(strings, "IsValidUrl", "https://www.example.com/R&D <draft>"));
        }

        [Fact]
        public void XmlDocumentToString_ReadsBackInTheWritersEncoding()
        {
            var document = new XmlDocument();
            document.LoadXml("<navigation title=\"Müller &amp; Söhne\" />");

            // Parameter types are given because asking for "ToString" by name alone would also
            // match the ToString every type inherits.
            var text = Library.GetType("Quabeno.Tools.Core.Extensions.XmlDocumentExtensions", true).GetMethod("ToString", new[] { typeof(XmlDocument), typeof(Encoding) })
                .Invoke(null, new object[] { document, Encoding.GetEncoding("iso-8859-1") });

            Assert.Contains("title=\"Müller &amp; Söhne\"", (string)text);
        }

        [Fact]
        public void ListSiteRelativeUrl_InASiteCollectionBelowTheRoot_LeavesOutTheSitePath()
        {
            // A fresh GUID in the path gives each run its own site collection below the root.
            var site = Farm.Current.Site.WebApplication.Sites.Add("/sites/tools" + Guid.NewGuid().ToString("N"), Farm.Owner, Farm.Owner);
            var team = site.RootWeb.Webs.Add("team");
            var list = team.Lists[team.Lists.Add("Notes", string.Empty, SPListTemplateType.GenericList)];

            Assert.Equal("/team/" + list.RootFolder.Url, Call("Quabeno.Tools.SharePoint.Extensions.SPListExtensions", "GetSiteRelativeUrl", list));
        }

        /// <summary>
        /// Type.GetMethod by name alone throws AmbiguousMatchException when a name is overloaded,
        /// so overloaded methods are resolved by hand in the tests instead.
        /// </summary>
        private static object Call(string type, string method, params object[] arguments)
        {
            return Library.GetType(type, true).GetMethod(method).Invoke(null, arguments);
        }
    }
}
