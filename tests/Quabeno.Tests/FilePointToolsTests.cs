/*
 * Calls FilePoint's internal helpers directly, by reflection on its assembly, and checks their
 * results on the farm's webs or on plain values. Call finds a static method by name and number of
 * arguments, Method finds one by its exact parameter types, and Invoke runs an instance method.
 * Call and Invoke unwrap TargetInvocationException, so a test sees the helper's own exception.
 * NewWeb and NewList give each test a fresh sub-web or list. ClientRequest fakes a request with a
 * chosen remote address and one extra header, and InBerlin moves the process's time zone for the
 * length of one test.
 */
extern alias talvinia;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Microsoft.SharePoint;
using talvinia::Quabeno.TalviNia;
using talvinia::Quabeno.TalviNia.Services;
using Xunit;

namespace Quabeno.Tests
{
    /// <summary>FilePoint's helper library where no page, receiver or job reaches it: its methods called as they stand, on the farm's webs.</summary>
    public class FilePointToolsTests
    {
        /// <summary>
        /// FilePoint's assembly, which holds every type the tests look up by name.
        /// </summary>
        private static readonly Assembly TalviNia = typeof(Constants).Assembly;

        [Fact]
        public void GetClientIp_ClientSendsForwardedFor_IsTheAddressTheRequestCameFrom()
        {
            var request = new HttpContext(new ClientRequest("192.0.2.10", "X-Forwarded-For", "10.1.2.3")).Request;

            Assert.Equal("192.0.2.10", Call("Quabeno.Tools.SharePoint.Extensions.HttpRequestExtensions", "GetClientIp", request));
        }

        [Fact]
        public void FieldInfo_TextsWithApostropheAmpersandOrBracket_GiveSchemasTheWebAccepts()
        {
            var web = NewWeb();
            // The mode is a static property, so the old value is saved here and put back in
            // finally, for the sake of later tests.
            var mode = TalviNia.GetType("Quabeno.Tools.SharePoint.Provisioning.Advanced.ResourceKeyService").GetProperty("CurrentResourceKeyMode");
            var oldMode = mode.GetValue(null);
            mode.SetValue(null, Enum.Parse(mode.PropertyType, "InputTextIsText"));
            try
            {
                // Both field infos get from NewFieldInfo a title, description and group holding
                // quotes, an apostrophe, an ampersand and angle brackets.
                var text = NewFieldInfo("ToolsPlan", "TextSingleLine", null);
                var taxonomy = NewFieldInfo("ToolsTopic", "TaxonomySingleClosed", Guid.NewGuid().ToString(), "Topics", "Areas");

                // The web must accept each generated schema as it stands, and read back exactly
                // the texts given.
                web.Fields.AddFieldAsXml((string)Invoke(text, "CreateFieldSchemaXml", web));
                web.Fields.AddFieldAsXml((string)Invoke(taxonomy, "CreateFieldSchemaXml", web));

                foreach (var field in new[] { web.Fields.GetFieldByInternalName("ToolsPlan"), web.Fields.GetFieldByInternalName("ToolsTopic") })
                {
                    Assert.Equal(new[] { "Tom's \"plan\"", "Q&A <draft>", "R&D" }, new[] { field.Title, field.Description, field.Group });
                }
            }
            finally
            {
                mode.SetValue(null, oldMode);
            }
        }

        [Fact]
        public void UpdateListField_FieldThatCannotToggleHidden_KeepsTheDefinitionsRequiredSetting()
        {
            var list = NewList(NewWeb(), SPListTemplateType.GenericList);
            list.Fields.AddFieldAsXml("<Field Type='Text' Name='Budget' DisplayName='Budget' />");
            var hiddenOptional = Activator.CreateInstance(TalviNia.GetType("Quabeno.Tools.SharePoint.Provisioning.Advanced.ContentTypeFieldInfo"),
                LocalizationService.Instance, "Budget", false, true, true, null, null, false, false);

            // After the update the list field must still be optional, as the list defined it.
            Call("Quabeno.Tools.SharePoint.Provisioning.Advanced.ListFieldUpdater", "UpdateListField", list, list.DefaultView, hiddenOptional, true);

            Assert.False(list.Fields.GetFieldByInternalName("Budget").Required);
        }

        [Fact]
        public void CreateUserCheckQuery_ForAGivenUser_FindsTheItemsOfThatUser()
        {
            var web = NewWeb();
            var list = NewList(web, SPListTemplateType.GenericList);
            list.Fields.AddFieldAsXml("<Field Type='User' Name='Reviewer' DisplayName='Reviewer' />");
            var reviewer = web.EnsureUser("reviewer-" + Guid.NewGuid().ToString("N") + "@farm.test");
            var item = list.AddItem();
            item["Title"] = "Plan";
            item["Reviewer"] = new SPFieldUserValue(web, reviewer.ID, reviewer.Name);
            item.Update();

            // The CAML from CreateUserCheckQuery must match the one item whose Reviewer is this
            // user.
            var items = list.GetItems(new SPQuery { Query = ProvisioningActions.CreateUserCheckQuery("Reviewer", false, reviewer) });

            Assert.Equal(new[] { "Plan" }, items.Cast<SPListItem>().Select(i => i.Title));
        }

        [Fact]
        public void ConvertSharePointFieldValue_LookupOrUserValueToNullableInteger_IsTheLookupId()
        {
            var web = NewWeb();
            // Each value is converted to int?, and the result must be the lookup id, not the text.
            Func<object, object> convert = value => Call("Quabeno.Tools.SharePoint.Extensions.ObjectExtensions", "ConvertSharePointFieldValue", value, web, typeof(int?));

            Assert.Equal(7, convert(new SPFieldLookupValue(7, "Region")));
            Assert.Equal(9, convert(new SPFieldUserValue(web, 9, "Tom")));
        }

        [Fact]
        public void EnsureListIdAsLookupListProperty_ListInTheLookupWeb_IsLinked()
        {
            var web = NewWeb();
            var lookupWeb = web.Webs.Add("regions");
            var regions = NewList(lookupWeb, SPListTemplateType.GenericList);
            // The lookup list lives in a sub-web, and the schema names it by root folder URL and
            // web id.
            web.Fields.AddFieldAsXml(string.Format("<Field Type='Lookup' Name='ToolsRegion' DisplayName='Region' List='{0}' WebId='{1}' />", regions.RootFolder.Url, lookupWeb.ID));
            var field = (SPFieldLookup)web.Fields.GetFieldByInternalName("ToolsRegion");

            Call("Quabeno.Tools.SharePoint.Extensions.SPFieldLookupExtensions", "EnsureListIdAsLookupListProperty", field, web, false);

            // After the call LookupList must hold the list's id in the braced "B" format.
            Assert.Equal(regions.ID.ToString("B"), field.LookupList);
        }

        [Fact]
        public void GetListRelativeUrl_ItemOfAGenericList_IsRelativeToTheListsRootFolder()
        {
            var list = NewList(NewWeb(), SPListTemplateType.GenericList);
            // A folder item named Plans, directly under the list's root folder.
            var folder = list.AddItem(list.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "Plans");
            folder.Update();

            Assert.Equal("/Plans", Call("Quabeno.Tools.SharePoint.Extensions.SPListItemExtensions", "GetListRelativeUrl", folder));
        }

        [Fact]
        public void DocumentSearchResult_FolderNamedLikeTheStartOfAParentSegment_SplitsAtItsOwnName()
        {
            var result = Activator.CreateInstance(TalviNia.GetType("Quabeno.Tools.SharePoint.Search.DocumentSearchResult"), true);
            var indexer = result.GetType().GetProperty("Item");
            // The path's last segment, Shared, is also the start of its parent, Shared Documents;
            // the directory must be cut at the last segment only.
            indexer.SetValue(result, "http://farm.test/Shared Documents/Shared", new object[] { "Path" });
            indexer.SetValue(result, "Shared", new object[] { "Title" });
            result.GetType().GetProperty("IsContainer").SetValue(result, true);

            // The expected directory is the parent path, with the space escaped as %20.
            Assert.Equal("http://farm.test/Shared%20Documents", Invoke(result, "GetFileDir"));
        }

        [Fact]
        public void ToUnixTimestamp_LocalTime_CountsFromTheEpochInUtc()
        {
            // The expected count is taken from DateTimeOffset, which reads the local time as
            // Berlin time.
            InBerlin(local => Assert.Equal(new DateTimeOffset(local).ToUnixTimeSeconds(), Call("Quabeno.Tools.Core.Extensions.DateTimeExtensions", "ToUnixTimestamp", local)));
        }

        [Fact]
        public void GetAllDaysUntil_AnEarlierOtherDate_KeepsItAndLeavesOutTheStartDate()
        {
            // From 5 March back to 1 March with these flags, the days expected are 1 to 4: the
            // other date is kept and the start date left out.
            var days = (IEnumerable<DateTime>)Call("Quabeno.Tools.Core.Extensions.DateTimeExtensions", "GetAllDaysUntil", new DateTime(2024, 3, 5), new DateTime(2024, 3, 1), false, true);
            Assert.Equal(new[] { 1, 2, 3, 4 }, days.Select(d => d.Day));
        }

        [Fact]
        public void XmlDocumentToString_ReadsBackInTheWritersEncoding()
        {
            var document = new XmlDocument();
            document.LoadXml("<share title=\"Müller &amp; Söhne\" />");

            // ToString is picked by exact parameter types, since its name alone doesn't single it
            // out.
            var text = (string)Method("Quabeno.Tools.Core.Extensions.XmlDocumentExtensions", "ToString", typeof(XmlDocument), typeof(Encoding))
                .Invoke(null, new object[] { document, Encoding.GetEncoding("iso-8859-1") });

            // The umlauts and the escaped ampersand must read back unchanged after being written
            // as ISO-8859-1.
            Assert.Contains("title=\"Müller &amp; Söhne\"", text);
        }

        [Fact]
        public void ClientValueConverter_KeepsOneConverterPerType()
        {
            var converter = Method("Quabeno.Tools.SharePoint.ServerStub.ClientValueHelper", "GetGenericConverterMethod", typeof(Type));

            // A converter for List<int> is asked for first, so the next lookup has to tell it
            // apart from List<string>.
            converter.Invoke(null, new object[] { typeof(List<int>) });
            var method = (MethodInfo)converter.Invoke(null, new object[] { typeof(List<string>) });

            Assert.Equal(typeof(List<string>), method.ReturnType);
        }

        [Fact]
        public void UserValueCollection_HoldsOnlyTheUsersGiven()
        {
            var type = TalviNia.GetType("Quabeno.Tools.SharePoint.Search.UserValueCollection");

            // An empty string gives an empty collection, and one entry in the user format gives
            // one item.
            Assert.Empty((IList)Activator.CreateInstance(type, string.Empty));
            Assert.Single((IList)Activator.CreateInstance(type, "tom@farm.test | Tom | i:0#.w|tom;"));
        }

        [Fact]
        public void IpAndUrlChecks_TakeOnlyTheWholeString()
        {
            // Both checks are fetched by their single string parameter.
            Func<string, bool> valid = s => (bool)Method("Quabeno.Tools.Core.Extensions.StringExtensions", "IsValidV4Ip", typeof(string)).Invoke(null, new object[] { s });
            Func<string, bool> validUrl = s => (bool)Method("Quabeno.Tools.Core.Extensions.StringExtensions", "IsValidUrl", typeof(string)).Invoke(null, new object[] { s });

            Assert.True(valid("192.168.1.20"));
            // Text around the address, or a fifth part, must make the check fail.
            Assert.False(valid("server 192.168.1.20"));
            Assert.False(valid("192.168.1.20.7"));
            Assert.True(validUrl("https://www.example.com/docs/plan.aspx?id=1"));
            Assert.False(validUrl("see https://www.example.com/docs"));
        }

        [Fact]
        public void ListSiteRelativeUrl_InASiteCollectionBelowTheRoot_LeavesOutTheSitePath()
        {
            // A new site collection below /sites, with a unique path, whose sub-web holds the
            // list.
            var site = Farm.Current.Site.WebApplication.Sites.Add("/sites/fptools" + Guid.NewGuid().ToString("N"), Farm.Owner, Farm.Owner);
            var team = site.RootWeb.Webs.Add("team");
            var list = team.Lists[team.Lists.Add("Notes", string.Empty, SPListTemplateType.GenericList)];

            // The expected URL starts at the sub-web and leaves out the /sites path.
            Assert.Equal("/team/" + list.RootFolder.Url, Method("Quabeno.Tools.SharePoint.Extensions.SPListExtensions", "GetSiteRelativeUrl", typeof(SPList)).Invoke(null, new object[] { list }));
        }

        [Fact]
        public void CollectionExtensions_AddRangeAndRemoveAll_ChangeTheCollectionItself()
        {
            var methods = TalviNia.GetType("Quabeno.Tools.Core.Extensions.ICollectionExtensions").GetMethods();
            // AddRange overloads are told apart by whether their second parameter is an array;
            // RemoveAll is found by name alone.
            Func<string, bool, MethodInfo> method = (name, array) => methods.Single(m => m.Name == name && (name == "RemoveAll" || m.GetParameters()[1].ParameterType.IsArray == array));
            var titles = new List<string> { "Budget" };

            // Both AddRange calls need two type arguments; here both are string.
            method("AddRange", true).MakeGenericMethod(typeof(string), typeof(string)).Invoke(null, new object[] { titles, new[] { "R&D <draft>" } });
            method("AddRange", false).MakeGenericMethod(typeof(string), typeof(string)).Invoke(null, new object[] { titles, new List<string> { "Draft notes" } });
            Assert.Equal(new[] { "Budget", "R&D <draft>", "Draft notes" }, titles);

            // The predicate matches the two entries holding "raft", so only Budget stays.
            method("RemoveAll", false).MakeGenericMethod(typeof(string)).Invoke(null, new object[] { titles, new Predicate<string>(t => t.Contains("raft")) });
            Assert.Equal(new[] { "Budget" }, titles);
        }

        [Fact]
        public void DictionaryAdd_TakesZeroAsANullableKey()
        {
            var dictionary = new Dictionary<int?, List<string>>();

            // With no parameter types, Method looks up the public static Add by name alone.
            Method("Quabeno.Tools.Core.Extensions.IDictionaryExtensions", "Add").MakeGenericMethod(typeof(int?), typeof(string), typeof(List<string>))
                .Invoke(null, new object[] { dictionary, 0, "R&D" });

            // Key 0 becomes a real entry, holding the value in a new list.
            Assert.Equal(new[] { "R&D" }, dictionary[0]);
        }

        private static SPWeb NewWeb()
        {
            // A sub-web of the root web with a unique name, so each test gets its own web.
            return Farm.Current.Site.RootWeb.Webs.Add("tools" + Guid.NewGuid().ToString("N"));
        }

        private static SPList NewList(SPWeb web, SPListTemplateType template)
        {
            // Every list is titled Tasks at Lists/Tasks, so each call needs a web of its own.
            return web.Lists[web.Lists.Add("Tasks", string.Empty, "Lists/Tasks", null, (int)template, "100")];
        }

        private static object NewFieldInfo(string internalName, string fieldType, string defaultValue, params string[] choiceKeys)
        {
            var type = TalviNia.GetType("Quabeno.Tools.SharePoint.Provisioning.Advanced.FieldInfo");
            var typeEnum = TalviNia.GetType("Quabeno.Tools.SharePoint.Provisioning.Advanced.FieldTypes+FieldType");
            // The texts are fixed, so the field tests can compare them after a round trip.
            return Activator.CreateInstance(type, LocalizationService.Instance, internalName, "R&D", "Tom's \"plan\"", "Q&A <draft>", Guid.NewGuid(),
                Enum.Parse(typeEnum, fieldType), defaultValue, choiceKeys);
        }

        /// <summary>Runs the test on a local time of a zone away from UTC (this machine's zone may be UTC).</summary>
        internal static void InBerlin(Action<DateTime> test)
        {
            // The old TZ value, which may be null, is put back in finally.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // Drops the cached zone data, so the local zone is read again from TZ.
            TimeZoneInfo.ClearCachedData();
            try
            {
                // 9:30 on 15 January 2024, a winter date, given as local time.
                test(new DateTime(2024, 1, 15, 9, 30, 0, DateTimeKind.Local));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>An internal static method of FilePoint's assembly by its type, name and parameter types.</summary>
        private static MethodInfo Method(string type, string name, params Type[] parameters)
        {
            var declaring = TalviNia.GetType(type);
            // With no parameter types, the method is found by name among public static methods; if
            // there are several with that name, GetMethod throws.
            return parameters.Length == 0 ? declaring.GetMethod(name, BindingFlags.Public | BindingFlags.Static) : declaring.GetMethod(name, parameters);
        }

        /// <summary>Calls an internal static method of FilePoint's assembly by its type, name and number of arguments.</summary>
        private static object Call(string typeName, string method, params object[] args)
        {
            // Throws if the type is missing; Single fails unless exactly one non-generic method
            // has the name and the number of arguments.
            var target = TalviNia.GetType(typeName, true).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Single(m => m.Name == method && !m.IsGenericMethod && m.GetParameters().Length == args.Length);
            return Unwrapped(() => target.Invoke(null, args));
        }

        private static object Invoke(object instance, string method, params object[] args)
        {
            // Only public methods are searched, and the match is by name and number of arguments.
            var target = instance.GetType().GetMethods().Single(m => m.Name == method && m.GetParameters().Length == args.Length);
            return Unwrapped(() => target.Invoke(instance, args));
        }

        private static object Unwrapped(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                // Throws the helper's own exception again, with its original stack trace, in place
                // of the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A request from a client at an address, with one more header.</summary>
        internal sealed class ClientRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The remote address, and the name and value of the one extra header.
            /// </summary>
            private readonly string address, header, value;

            /// <summary>
            /// An empty page and query, with all output thrown away.
            /// </summary>
            public ClientRequest(string address, string header, string value) : base(string.Empty, string.Empty, TextWriter.Null)
            {
                this.address = address;
                this.header = header;
                this.value = value;
            }

            public override string GetRemoteAddress() { return address; }
            /// <summary>
            /// Header names are matched without regard to case, and any other header is absent.
            /// </summary>
            public override string GetUnknownRequestHeader(string name) { return string.Equals(name, header, StringComparison.OrdinalIgnoreCase) ? value : null; }
            /// <summary>
            /// Lists only the one extra header.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders() { return new[] { new[] { header, value } }; }
        }
    }
}
