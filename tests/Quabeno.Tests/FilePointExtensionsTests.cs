extern alias talvinia;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>FilePoint's helper library that no job reaches yet, called directly (its classes are internal).</summary>
    public class FilePointExtensionsTests
    {
        [Fact]
        public void XmlDocumentToString_ReadsBackInTheWritersEncoding()
        {
            var document = new XmlDocument();
            document.LoadXml("<share title=\"Müller &amp; Söhne\" />");

            var text = (string)Method("Quabeno.Tools.Core.Extensions.XmlDocumentExtensions", "ToString", typeof(XmlDocument), typeof(Encoding))
                .Invoke(null, new object[] { document, Encoding.GetEncoding("iso-8859-1") });

            Assert.Contains("title=\"Müller &amp; Söhne\"", text);
        }

        [Fact]
        public void ClientValueConverter_KeepsOneConverterPerType()
        {
            var converter = Method("Quabeno.Tools.SharePoint.ServerStub.ClientValueHelper", "GetGenericConverterMethod", typeof(Type));

            converter.Invoke(null, new object[] { typeof(List<int>) });
            var method = (MethodInfo)converter.Invoke(null, new object[] { typeof(List<string>) });

            Assert.Equal(typeof(List<string>), method.ReturnType);
        }

        [Fact]
        public void UserValueCollection_HoldsOnlyTheUsersGiven()
        {
            var type = typeof(talvinia::Quabeno.TalviNia.ArrayExtensions).Assembly.GetType("Quabeno.Tools.SharePoint.Search.UserValueCollection");

            Assert.Empty((IList)Activator.CreateInstance(type, string.Empty));
            Assert.Single((IList)Activator.CreateInstance(type, "tom@farm.test | Tom | i:0#.w|tom;"));
        }

        [Fact]
        public void IpAndUrlChecks_TakeOnlyTheWholeString()
        {
            Func<string, bool> valid = s => (bool)Method("Quabeno.Tools.Core.Extensions.StringExtensions", "IsValidV4Ip", typeof(string)).Invoke(null, new object[] { s });
            Func<string, bool> validUrl = s => (bool)Method("Quabeno.Tools.Core.Extensions.StringExtensions", "IsValidUrl", typeof(string)).Invoke(null, new object[] { s });

            Assert.True(valid("192.168.1.20"));
            Assert.False(valid("server 192.168.1.20"));
            Assert.False(valid("192.168.1.20.7"));
            Assert.True(validUrl("https://www.example.com/docs/plan.aspx?id=1"));
            Assert.False(validUrl("see https://www.example.com/docs"));
        }

        [Fact]
        public void ListSiteRelativeUrl_InASiteCollectionBelowTheRoot_LeavesOutTheSitePath()
        {
            var site = Farm.Current.Site.WebApplication.Sites.Add("/sites/fptools" + Guid.NewGuid().ToString("N"), Farm.Owner, Farm.Owner);
            var team = site.RootWeb.Webs.Add("team");
            var list = team.Lists[team.Lists.Add("Notes", string.Empty, SPListTemplateType.GenericList)];

            Assert.Equal("/team/" + list.RootFolder.Url, Method("Quabeno.Tools.SharePoint.Extensions.SPListExtensions", "GetSiteRelativeUrl", typeof(SPList)).Invoke(null, new object[] { list }));
        }

        [Fact]
        public void CollectionExtensions_AddRangeAndRemoveAll_ChangeTheCollectionItself()
        {
            var methods = typeof(talvinia::Quabeno.TalviNia.ArrayExtensions).Assembly.GetType("Quabeno.Tools.Core.Extensions.ICollectionExtensions").GetMethods();
            Func<string, bool, MethodInfo> method = (name, array) => methods.Single(m => m.Name == name && (name == "RemoveAll" || m.GetParameters()[1].ParameterType.IsArray == array));
            var titles = new List<string> { "Budget" };

            method("AddRange", true).MakeGenericMethod(typeof(string), typeof(string)).Invoke(null, new object[] { titles, new[] { "R&D <draft>" } });
            method("AddRange", false).MakeGenericMethod(typeof(string), typeof(string)).Invoke(null, new object[] { titles, new List<string> { "Draft notes" } });
            Assert.Equal(new[] { "Budget", "R&D <draft>", "Draft notes" }, titles);

            method("RemoveAll", false).MakeGenericMethod(typeof(string)).Invoke(null, new object[] { titles, new Predicate<string>(t => t.Contains("raft")) });
            Assert.Equal(new[] { "Budget" }, titles);
        }

        [Fact]
        public void DictionaryAdd_TakesZeroAsANullableKey()
        {
            var dictionary = new Dictionary<int?, List<string>>();

            Method("Quabeno.Tools.Core.Extensions.IDictionaryExtensions", "Add").MakeGenericMethod(typeof(int?), typeof(string), typeof(List<string>))
                .Invoke(null, new object[] { dictionary, 0, "R&D" });

            Assert.Equal(new[] { "R&D" }, dictionary[0]);
        }

        private static MethodInfo Method(string type, string name, params Type[] parameters)
        {
            var declaring = typeof(talvinia::Quabeno.TalviNia.ArrayExtensions).Assembly.GetType(type);
            return parameters.Length == 0 ? declaring.GetMethod(name, BindingFlags.Public | BindingFlags.Static) : declaring.GetMethod(name, parameters);
        }
    }
}
