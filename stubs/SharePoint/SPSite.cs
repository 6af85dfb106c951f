// Stand-in for SharePoint Server 2013 (site collections, webs, users and the request context): a plain in-memory
// object model that lets the project's code run. SPSite and SPWeb are opened for one user, like SharePoint's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal class SPSiteData
    {
        public Guid Id = Guid.NewGuid();
        public SPWebApplication WebApplication;
        public string ServerRelativeUrl;
        public SPWebData RootWeb;
        public readonly List<SPUserData> Users = new List<SPUserData>();
        public readonly List<SPGroupData> Groups = new List<SPGroupData>();
        public readonly HashSet<Guid> Features = new HashSet<Guid>();
        public readonly List<SPRecycleBinEntry> RecycleBin = new List<SPRecycleBinEntry>();
        public int NextPrincipalId = 1;
        public IEnumerable<SPWebData> AllWebs { get { return RootWeb.Descendants(); } }

        public SPUserData EnsureUser(string login)
        {
            if (string.IsNullOrEmpty(login)) throw new SPException("The user does not exist or is not unique.");
            var user = Users.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
            if (user != null) return user;
            string name = login.Contains("\\") ? login.Substring(login.LastIndexOf('\\') + 1) : login;
            if (name.Contains("|")) name = name.Substring(name.LastIndexOf('|') + 1);
            user = new SPUserData
            {
                Id = NextPrincipalId++, LoginName = login, Name = name.Contains("@") ? name.Substring(0, name.IndexOf('@')) : name,
                Email = name.Contains("@") ? name : string.Empty
            };
            if (login == SPUserToken.SystemAccount.LoginName) { user.Name = "System Account"; user.IsSiteAdmin = true; }
            Users.Add(user);
            return user;
        }
    }

    internal class SPWebData
    {
        public Guid Id = Guid.NewGuid();
        public SPSiteData Site;
        public SPWebData Parent;
        public string ServerRelativeUrl, Title, Description = string.Empty, MasterUrl, CustomMasterUrl;
        public uint Language = 1033;
        public bool IsMultilingual;
        public readonly List<CultureInfo> SupportedUICultures = new List<CultureInfo>();
        public readonly SPPropertyBagData Properties = new SPPropertyBagData();
        public readonly Hashtable AllProperties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        public readonly List<SPWebData> Webs = new List<SPWebData>();
        public readonly List<SPListData> Lists = new List<SPListData>();
        public readonly HashSet<Guid> Features = new HashSet<Guid>();
        public SPFieldCollection Fields;
        public SPContentTypeCollection ContentTypes;
        public List<SPRoleDefinition> RoleDefinitions;
        public SPRoleAssignmentData Assignments;
        public IEnumerable<SPWebData> Descendants() { yield return this; foreach (var w in Webs) foreach (var d in w.Descendants()) yield return d; }
        public List<SPRoleDefinition> EffectiveRoleDefinitions { get { return RoleDefinitions ?? Parent.EffectiveRoleDefinitions; } }
        public SPRoleAssignmentData EffectiveAssignments { get { return Assignments ?? Parent.EffectiveAssignments; } }
    }

    internal class SPPropertyBagData : Dictionary<string, string>
    {
        public SPPropertyBagData() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    internal class SPRecycleBinEntry { public string Url; public object Item; public Action Restore; }

    /// <summary>The identity a site or web is opened with.</summary>
    [Serializable]
    public sealed class SPUserToken
    {
        public SPUserToken(string loginName) { LoginName = loginName; }
        public string LoginName { get; private set; }
        public static SPUserToken SystemAccount { get { return new SPUserToken("SHAREPOINT\\system"); } }
        /// <summary>
        /// Just the UTF-8 bytes of the login name. In SharePoint it is an opaque serialized
        /// security token.
        /// </summary>
        public byte[] BinaryToken { get { return System.Text.Encoding.UTF8.GetBytes(LoginName); } }
    }

    /// <summary>A site collection, opened for one user.</summary>
    public class SPSite : IDisposable
    {
        internal readonly SPSiteData Data;
        internal readonly SPUserToken Token;
        private readonly string requestUrl;

        internal SPSite(SPSiteData data, SPUserToken token) { Data = data; Token = token ?? SPSecurity.CurrentToken; }
        public SPSite(string requestUrl) : this(requestUrl, null) { }
        public SPSite(string requestUrl, SPUserToken userToken) : this(FindByUrl(requestUrl), userToken) { this.requestUrl = requestUrl; }
        public SPSite(Guid id) : this(id, null) { }
        public SPSite(Guid id, SPUserToken userToken) : this(FindById(id), userToken) { }

        internal static IEnumerable<SPSiteData> AllSiteData { get { return SPWebService.ContentService.WebApplications.SelectMany(a => a.SiteData); } }
        private static SPSiteData FindById(Guid id)
        {
            var data = AllSiteData.FirstOrDefault(s => s.Id == id);
            if (data == null) throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
            return data;
        }
        internal static SPSiteData FindByUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) throw new System.IO.FileNotFoundException("The site " + url + " could not be found in the Web application.");
            var app = SPWebApplication.Lookup(uri);
            string path = HttpUtility.UrlDecode(uri.AbsolutePath).TrimEnd('/');
            var data = app == null ? null : app.SiteData.Where(s => SPUrl.IsUnder(path, s.ServerRelativeUrl)).OrderByDescending(s => s.ServerRelativeUrl.Length).FirstOrDefault();
            if (data == null) throw new System.IO.FileNotFoundException("The site " + url + " could not be found in the Web application.");
            return data;
        }
        public static bool Exists(Uri url)
        {
            try { FindByUrl(url.AbsoluteUri); return true; } catch (System.IO.FileNotFoundException) { return false; }
        }

        public Guid ID { get { return Data.Id; } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        public string Url { get { return SPUrl.Absolute(Data.WebApplication, Data.ServerRelativeUrl); } }
        public SPWebApplication WebApplication { get { return Data.WebApplication; } }
        /// <summary>
        /// Fixed at 15 here. In SharePoint it reflects the site collection's own mode, which is 14
        /// for sites still in 2010 mode.
        /// </summary>
        public int CompatibilityLevel { get { return 15; } }
        public SPUserToken UserToken { get { return Token; } }
        public SPUserToken SystemAccountToken { get { return SPUserToken.SystemAccount; } }
        public SPUser SystemAccount { get { return new SPUser(Data.EnsureUser(SPUserToken.SystemAccount.LoginName), RootWeb); } }
        public SPUser Owner { get { return new SPUser(Data.Users.First(u => u.IsSiteAdmin && u.LoginName != SPUserToken.SystemAccount.LoginName), RootWeb); } }
        public SPWeb RootWeb { get { return new SPWeb(this, Data.RootWeb); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this, Data.Features); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(this, Data.AllWebs.ToList(), null); } }
        public bool CatchAccessDeniedException { get; set; }

        /// <summary>The web the URL the site was opened with lies in; the root web when it was opened by id.</summary>
        public SPWeb OpenWeb() { return requestUrl == null ? RootWeb : OpenWeb(requestUrl, false); }
        public SPWeb OpenWeb(Guid id)
        {
            var data = Data.AllWebs.FirstOrDefault(w => w.Id == id);
            if (data == null) throw new System.IO.FileNotFoundException("There is no Web with the id " + id + ".");
            return new SPWeb(this, data);
        }
        public SPWeb OpenWeb(string url) { return OpenWeb(url, false); }
        /// <summary>Opens the web at the (server- or site-relative) URL, or the nearest web above it when not exact.</summary>
        public SPWeb OpenWeb(string url, bool requireExactUrl)
        {
            Uri abs;
            string path = Uri.TryCreate(url, UriKind.Absolute, out abs) ? HttpUtility.UrlDecode(abs.AbsolutePath) : url ?? string.Empty;
            if (!path.StartsWith("/")) path = SPUrl.Combine(Data.ServerRelativeUrl, path);
            path = path.TrimEnd('/');
            var data = Data.AllWebs.Where(w => SPUrl.IsUnder(path, w.ServerRelativeUrl)).OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
            if (requireExactUrl && (data == null || !string.Equals(data.ServerRelativeUrl.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase)))
                throw new System.IO.FileNotFoundException("There is no Web named \"" + url + "\".");
            return new SPWeb(this, data ?? Data.RootWeb);
        }
        public string MakeFullUrl(string serverRelativeUrl) { return SPUrl.Absolute(Data.WebApplication, serverRelativeUrl); }
        /// <summary>
        /// Does nothing, since all data is in memory. In SharePoint, Dispose releases the site's
        /// unmanaged resources.
        /// </summary>
        public void Dispose() { }
        public void Delete() { Data.WebApplication.SiteData.Remove(Data); }
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication application;
        internal SPSiteCollection(SPWebApplication application) { this.application = application; }
        public int Count { get { return application.SiteData.Count; } }
        public SPSite this[int index] { get { return new SPSite(application.SiteData[index], null); } }
        public SPSite this[string url] { get { return new SPSite(SPSite.FindByUrl(SPUrl.Absolute(application, url)), null); } }
        public IEnumerable<string> Names { get { return application.SiteData.Select(s => s.ServerRelativeUrl.TrimStart('/')); } }

        /// <summary>Creates a site collection at the server-relative URL with a team site root web; the owner is its administrator.</summary>
        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            string path = siteUrl.StartsWith("/") ? siteUrl : new Uri(siteUrl).AbsolutePath;
            path = path.TrimEnd('/');
            if (path.Length == 0) path = "/";
            var data = new SPSiteData { WebApplication = application, ServerRelativeUrl = path };
            data.RootWeb = SPWeb.CreateWebData(data, null, path, "Team Site", string.Empty);
            data.EnsureUser(SPUserToken.SystemAccount.LoginName);
            var owner = data.EnsureUser(ownerLogin);
            owner.IsSiteAdmin = true;
            if (!string.IsNullOrEmpty(ownerEmail)) owner.Email = ownerEmail;
            application.SiteData.Add(data);
            return new SPSite(data, null);
        }
        public IEnumerator<SPSite> GetEnumerator() { return application.SiteData.ToList().Select(s => new SPSite(s, null)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The request's site, web and list item.</summary>
    public sealed class SPContext
    {
        private SPWeb web;
        private SPSite site;
        private readonly Uri requestUrl;
        private SPContext(Uri requestUrl) { this.requestUrl = requestUrl; FormContext = new SPFormContext(); }

        /// <summary>The context of the current HTTP request: the site and web by the request URL, the user by its credentials.</summary>
        public static SPContext Current
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) return null;
                var context = http.Items["SPContext"] as SPContext;
                if (context == null)
                {
                    context = new SPContext(new Uri(http.Request.Url, http.Request.RawUrl));
                    http.Items["SPContext"] = context;
                }
                return context;
            }
        }
        public static SPContext GetContext(SPWeb web) { return new SPContext(new Uri(web.Url)) { web = web, site = web.Site }; }

        public SPSite Site
        {
            get
            {
                if (site == null) site = new SPSite(SPSite.FindByUrl(requestUrl.GetLeftPart(UriPartial.Path)), SPSecurity.RequestToken);
                return site;
            }
        }
        public SPWeb Web
        {
            get
            {
                if (web == null)
                {
                    string path = HttpUtility.UrlDecode(requestUrl.AbsolutePath);
                    int layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
                    if (layouts < 0) layouts = path.IndexOf("/_controltemplates/", StringComparison.OrdinalIgnoreCase);
                    if (layouts >= 0) path = path.Substring(0, layouts);
                    web = Site.OpenWeb(path, false);
                }
                return web;
            }
        }
        public SPList List { get { return ListItem != null ? ListItem.ParentList : null; } }
        /// <summary>The list item named by the request's List and ID parameters, if any.</summary>
        public SPListItem ListItem
        {
            get
            {
                var request = HttpContext.Current != null ? HttpContext.Current.Request : null;
                Guid listId; int id;
                if (request == null || !Guid.TryParse(request.QueryString["List"], out listId) || !int.TryParse(request.QueryString["ID"], out id)) return null;
                return Web.Lists[listId].GetItemById(id);
            }
        }
        public SPFormContext FormContext { get; private set; }
    }

    public sealed class SPFormContext
    {
        public WebControls.SPControlMode FormMode { get; set; }
    }

    /// <summary>URL helpers of the stand-in.</summary>
    internal static class SPUrl
    {
        public static string Combine(string a, string b)
        {
            return (a ?? string.Empty).TrimEnd('/') + "/" + (b ?? string.Empty).TrimStart('/');
        }
        public static bool IsUnder(string path, string root)
        {
            root = root.TrimEnd('/');
            path = path.TrimEnd('/');
            return root.Length == 0 || string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }
        public static string Absolute(SPWebApplication app, string serverRelativeUrl)
        {
            if (Uri.IsWellFormedUriString(serverRelativeUrl, UriKind.Absolute)) return serverRelativeUrl;
            string root = app.GetResponseUri(SPUrlZone.Default).GetLeftPart(UriPartial.Authority);
            string path = serverRelativeUrl == "/" ? string.Empty : serverRelativeUrl;
            return root + (path.StartsWith("/") || path.Length == 0 ? path : "/" + path);
        }
        public static string ServerRelative(string url)
        {
            Uri abs;
            return Uri.TryCreate(url, UriKind.Absolute, out abs) && abs.Scheme.StartsWith("http") ? HttpUtility.UrlDecode(abs.AbsolutePath) : url;
        }
    }
}
