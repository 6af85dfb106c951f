// Stand-in for SharePoint Server 2013 (webs): a web opened for one user, over the farm's in-memory data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>A web, opened for the user of its site.</summary>
    public class SPWeb : SPSecurableObject, IDisposable
    {
        internal readonly SPWebData Data;
        private readonly SPSite site;

        internal SPWeb(SPSite site, SPWebData data) { this.site = site; Data = data; }

        internal static SPWebData CreateWebData(SPSiteData site, SPWebData parent, string serverRelativeUrl, string title, string description)
        {
            var data = new SPWebData { Site = site, Parent = parent, ServerRelativeUrl = serverRelativeUrl, Title = title, Description = description ?? string.Empty };
            if (parent == null)
            {
                data.Fields = new SPFieldCollection(null, data);
                SPField.AddBuiltInSiteColumns(data.Fields);
                data.ContentTypes = new SPContentTypeCollection(null, data);
                SPContentType.AddBuiltInContentTypes(data.ContentTypes);
                data.RoleDefinitions = SPRoleDefinition.CreateDefaults();
                data.Assignments = new SPRoleAssignmentData();
            }
            else
            {
                data.Fields = new SPFieldCollection(null, data);
                data.ContentTypes = new SPContentTypeCollection(null, data);
                data.Language = parent.Language;
            }
            return data;
        }

        public Guid ID { get { return Data.Id; } }
        public bool Exists { get { return Data.Site.AllWebs.Contains(Data); } }
        public string Title { get { return Data.Title; } set { Data.Title = value; } }
        public string Description { get { return Data.Description; } set { Data.Description = value; } }
        public string Name { get { return Data.ServerRelativeUrl.TrimEnd('/').Split('/').Last(); } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        public string Url { get { return SPUrl.Absolute(Data.Site.WebApplication, Data.ServerRelativeUrl).TrimEnd('/'); } }
        public SPSite Site { get { return site; } }
        public bool IsRootWeb { get { return Data.Parent == null; } }
        public SPWeb ParentWeb { get { return Data.Parent == null ? null : new SPWeb(site, Data.Parent); } }
        public Guid ParentWebId { get { return Data.Parent == null ? Guid.Empty : Data.Parent.Id; } }
        public uint Language { get { return Data.Language; } set { Data.Language = value; } }
        public CultureInfo UICulture { get { return CultureInfo.CurrentUICulture; } }
        public CultureInfo Locale { get { return new CultureInfo((int)Data.Language); } }
        public bool IsMultilingual { get { return Data.IsMultilingual; } set { Data.IsMultilingual = value; } }
        public IEnumerable<CultureInfo> SupportedUICultures { get { return Data.SupportedUICultures.Count == 0 ? new[] { new CultureInfo((int)Data.Language) } : Data.SupportedUICultures.ToArray(); } }
        public void AddSupportedUICulture(CultureInfo culture) { if (!Data.SupportedUICultures.Contains(culture)) Data.SupportedUICultures.Add(culture); }
        public string MasterUrl { get { return Data.MasterUrl; } set { Data.MasterUrl = value; } }
        public string CustomMasterUrl { get { return Data.CustomMasterUrl; } set { Data.CustomMasterUrl = value; } }
        public bool AllowUnsafeUpdates { get; set; }
        public bool RecycleBinEnabled { get { return true; } }
        public SPRegionalSettings RegionalSettings { get { return new SPRegionalSettings(Data.Language); } }
        public SPPropertyBag Properties { get { return new SPPropertyBag(Data.Properties); } }
        public Hashtable AllProperties { get { return Data.AllProperties; } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this, Data.Features); } }
        public SPWebCollection Webs { get { return new SPWebCollection(site, Data.Webs, this); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPFieldCollection Fields { get { return Data.Fields; } }
        /// <summary>The site columns of this web and of the webs above it.</summary>
        public SPFieldCollection AvailableFields
        {
            get
            {
                var all = new SPFieldCollection(null, Data);
                for (var w = Data; w != null; w = w.Parent) foreach (SPField f in w.Fields) if (!all.Contains(f.Id)) all.Attach(f);
                return all;
            }
        }
        public SPContentTypeCollection ContentTypes { get { return Data.ContentTypes; } }
        public SPContentTypeCollection AvailableContentTypes
        {
            get
            {
                var all = new SPContentTypeCollection(null, Data);
                for (var w = Data; w != null; w = w.Parent) foreach (SPContentType c in w.ContentTypes) all.Attach(c);
                return all;
            }
        }
        public SPWorkflowTemplateCollection WorkflowTemplates { get { return new SPWorkflowTemplateCollection(); } }

        public SPUser CurrentUser
        {
            get { return site.Token == null ? null : new SPUser(Data.Site.EnsureUser(site.Token.LoginName), this); }
        }
        public SPUser SiteAdministrator { get { return site.Owner; } }
        public SPUserCollection AllUsers { get { return new SPUserCollection(this, Data.Site.Users); } }
        public SPUserCollection SiteUsers { get { return AllUsers; } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(this, Data.Site.Groups); } }
        public SPGroupCollection Groups { get { return SiteGroups; } }
        public SPUser EnsureUser(string logonName) { return new SPUser(Data.Site.EnsureUser(logonName), this); }

        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(this, Data.EffectiveRoleDefinitions); } }
        public bool HasUniqueRoleDefinitions { get { return Data.RoleDefinitions != null; } }

        internal override SPRoleAssignmentData OwnAssignments { get { return Data.Assignments; } set { Data.Assignments = value; } }
        internal override SPSecurableObject SecurityParent { get { return ParentWeb; } }
        internal override SPWeb SecurityWeb { get { return this; } }

        public SPList GetList(string strUrl)
        {
            string url = SPUrl.ServerRelative(strUrl).TrimEnd('/');
            var list = Data.Lists.FirstOrDefault(l => SPUrl.IsUnder(url, SPUrl.Combine(Data.ServerRelativeUrl, l.RootFolderName)));
            if (list == null)
            {
                var web = Data.Site.AllWebs.Where(w => SPUrl.IsUnder(url, w.ServerRelativeUrl)).OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
                list = web == null ? null : web.Lists.FirstOrDefault(l => SPUrl.IsUnder(url, SPUrl.Combine(web.ServerRelativeUrl, l.RootFolderName)));
                if (list != null) return new SPList(new SPWeb(site, web), list);
                throw new System.IO.FileNotFoundException("List '" + strUrl + "' does not exist at site with URL '" + Url + "'.");
            }
            return new SPList(this, list);
        }
        public SPList GetListFromUrl(string pageUrl) { return GetList(pageUrl); }

        /// <summary>The folder at the web- or server-relative URL; Exists is false when there is none.</summary>
        public SPFolder GetFolder(string strUrl)
        {
            string url = ToServerRelative(strUrl);
            foreach (var list in Data.Lists)
            {
                string root = SPUrl.Combine(Data.ServerRelativeUrl, list.RootFolderName);
                if (string.Equals(url, root, StringComparison.OrdinalIgnoreCase)) return new SPFolder(new SPList(this, list), null, url);
                if (SPUrl.IsUnder(url, root))
                {
                    var item = list.Items.FirstOrDefault(i => i.IsFolder && string.Equals(i.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
                    return item != null ? new SPFolder(new SPList(this, list), item, url) : new SPFolder(this, url);
                }
            }
            return new SPFolder(this, url);
        }
        public SPFolder GetFolder(Guid uniqueId)
        {
            foreach (var list in Data.Lists)
            {
                if (list.RootFolderId == uniqueId) return new SPFolder(new SPList(this, list), null, SPUrl.Combine(Data.ServerRelativeUrl, list.RootFolderName));
                var item = list.Items.FirstOrDefault(i => i.IsFolder && i.UniqueId == uniqueId);
                if (item != null) return new SPFolder(new SPList(this, list), item, item.ServerRelativeUrl);
            }
            return new SPFolder(this, string.Empty);
        }
        public SPFolder RootFolder { get { return new SPFolder(this, Data.ServerRelativeUrl); } }
        public SPFile GetFile(string strUrl)
        {
            string url = ToServerRelative(strUrl);
            foreach (var list in Data.Lists)
            {
                var item = list.Items.FirstOrDefault(i => !i.IsFolder && string.Equals(i.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
                if (item != null) return new SPFile(new SPList(this, list).Wrap(item));
                var view = list.Views.FirstOrDefault(v => string.Equals(v.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
                if (view != null) return new SPFile(this, view);
            }
            return new SPFile(this, url);
        }
        public SPFile GetFile(Guid uniqueId)
        {
            foreach (var list in Data.Lists)
            {
                var item = list.Items.FirstOrDefault(i => !i.IsFolder && i.UniqueId == uniqueId);
                if (item != null) return new SPFile(new SPList(this, list).Wrap(item));
            }
            return new SPFile(this, string.Empty);
        }
        public object GetObject(string strUrl)
        {
            var file = GetFile(strUrl);
            if (file.Exists) return file;
            var folder = GetFolder(strUrl);
            if (folder.Exists) return folder.Item != null ? (object)folder : folder.DocumentLibrary ?? (object)folder;
            try { return GetList(strUrl); } catch (System.IO.FileNotFoundException) { return null; }
        }
        private string ToServerRelative(string url)
        {
            url = SPUrl.ServerRelative(url ?? string.Empty);
            return (url.StartsWith("/") ? url : SPUrl.Combine(Data.ServerRelativeUrl, url)).TrimEnd('/');
        }

        public void Update() { }
        public void Delete() { if (Data.Parent != null) Data.Parent.Webs.Remove(Data); }
        public void Dispose() { }
        public override bool Equals(object obj) { var other = obj as SPWeb; return other != null && other.Data == Data; }
        public override int GetHashCode() { return Data.Id.GetHashCode(); }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly SPSite site;
        private readonly List<SPWebData> webs;
        private readonly SPWeb parent;
        internal SPWebCollection(SPSite site, List<SPWebData> webs, SPWeb parent) { this.site = site; this.webs = webs; this.parent = parent; }
        public int Count { get { return webs.Count; } }
        public SPWeb this[int index] { get { return new SPWeb(site, webs[index]); } }
        public SPWeb this[Guid id] { get { var d = webs.FirstOrDefault(w => w.Id == id); return d == null ? null : new SPWeb(site, d); } }
        public SPWeb this[string name] { get { return this.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public IEnumerable<string> Names { get { return this.Select(w => w.Name); } }
        /// <summary>Creates a sub-web of the parent web, inheriting its permissions unless useUniquePermissions.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            if (parent == null) throw new InvalidOperationException("Webs can only be added below a web.");
            var data = SPWeb.CreateWebData(parent.Data.Site, parent.Data, SPUrl.Combine(parent.ServerRelativeUrl, strWebUrl), strTitle, strDescription);
            data.Language = nLCID;
            parent.Data.Webs.Add(data);
            var web = new SPWeb(site, data);
            if (useUniquePermissions) web.BreakRoleInheritance(true);
            return web;
        }
        public SPWeb Add(string strWebUrl) { return Add(strWebUrl, strWebUrl, string.Empty, parent.Language, "STS#0", false, false); }
        public IEnumerator<SPWeb> GetEnumerator() { return webs.ToList().Select(w => new SPWeb(site, w)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A web's property bag; kept on Update().</summary>
    public class SPPropertyBag : IEnumerable
    {
        private readonly SPPropertyBagData data;
        private readonly Dictionary<string, string> pending;
        internal SPPropertyBag(SPPropertyBagData data) { this.data = data; pending = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase); }
        public string this[string key]
        {
            get { string v; return pending.TryGetValue(key, out v) ? v : null; }
            set { pending[key] = value; }
        }
        public bool ContainsKey(string key) { return pending.ContainsKey(key); }
        public void Add(string key, string value) { pending.Add(key, value); }
        public void Remove(string key) { pending.Remove(key); }
        public ICollection Keys { get { return pending.Keys; } }
        public int Count { get { return pending.Count; } }
        public void Update()
        {
            data.Clear();
            foreach (var pair in pending) if (pair.Value != null) data[pair.Key] = pair.Value;
        }
        public IEnumerator GetEnumerator() { return pending.GetEnumerator(); }
    }

    public enum SPCalendarType { None = 0, Gregorian = 1, Japan = 3, Taiwan = 4, Korea = 5, Hijri = 6, Thai = 7, Hebrew = 8, GregorianMEFrench = 9, GregorianArabic = 10, GregorianXLITEnglish = 11, GregorianXLITFrench = 12, KoreaJapanLunar = 14, ChineseLunar = 15, SakaEra = 16, UmAlQura = 23 }

    public class SPRegionalSettings
    {
        internal SPRegionalSettings(uint localeId) { LocaleId = localeId; TimeZone = new SPTimeZone(); }
        public uint LocaleId { get; set; }
        public short CalendarType { get { return (short)SPCalendarType.Gregorian; } }
        public short AdjustHijriDays { get { return 0; } }
        public bool Time24 { get { return new CultureInfo((int)LocaleId).DateTimeFormat.ShortTimePattern.Contains("H"); } }
        public uint FirstDayOfWeek { get { return (uint)new CultureInfo((int)LocaleId).DateTimeFormat.FirstDayOfWeek; } }
        public short FirstWeekOfYear { get { return (short)new CultureInfo((int)LocaleId).DateTimeFormat.CalendarWeekRule; } }
        public bool ShowWeeks { get { return false; } }
        public SPTimeZone TimeZone { get; private set; }
    }
    /// <summary>The server's local time zone.</summary>
    public class SPTimeZone
    {
        public ushort ID { get { return 0; } }
        public DateTime UTCToLocalTime(DateTime date) { return date.ToLocalTime(); }
        public DateTime LocalTimeToUTC(DateTime date) { return date.ToUniversalTime(); }
    }

    public class SPLanguage
    {
        internal SPLanguage(int lcid) { LCID = lcid; }
        public int LCID { get; private set; }
        public string DisplayName { get { return new CultureInfo(LCID).DisplayName; } }
        public string Name { get { return new CultureInfo(LCID).Name; } }
    }
    public class SPLanguageCollection : List<SPLanguage> { }
    /// <summary>The installed language packs: English and German (the languages the parts ship texts for).</summary>
    public static class SPLanguageSettings
    {
        public static SPLanguageCollection GetGlobalInstalledLanguages(int compatibilityLevel)
        {
            return new SPLanguageCollection { new SPLanguage(1033), new SPLanguage(1031) };
        }
    }

    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception innerException) : base(message, innerException) { }
    }
}
