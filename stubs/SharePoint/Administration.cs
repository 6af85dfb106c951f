// Stand-in for SharePoint Server 2013 (Microsoft.SharePoint.Administration): a plain in-memory farm that lets the
// project's code run. Only the types and members the project calls; the farm lives as long as the host process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>An object kept by the farm: a name, an id and a property bag.</summary>
    public class SPPersistedObject
    {
        public SPPersistedObject() { Id = Guid.NewGuid(); Properties = new Hashtable(); }
        public SPPersistedObject(string name, SPPersistedObject parent) : this() { Name = name; Parent = parent; }
        public Guid Id { get; internal set; }
        public virtual string Name { get; set; }
        public virtual string DisplayName { get { return Name; } }
        public SPPersistedObject Parent { get; internal set; }
        public Hashtable Properties { get; private set; }
        public SPFarm Farm { get { return SPFarm.Local; } }
        /// <summary>
        /// Update and Delete do nothing in this stub, so nothing here outlives the process;
        /// SharePoint's versions write the object to, or remove it from, the farm's configuration
        /// database.
        /// </summary>
        public virtual void Update() { }
        public virtual void Update(bool ensure) { Update(); }
        public virtual void Delete() { }
    }

    /// <summary>The one farm of this process.</summary>
    public sealed class SPFarm : SPPersistedObject
    {
        private static readonly SPFarm local = new SPFarm();
        private SPFarm()
        {
            Name = "Farm";
            Services = new SPServiceCollection();
            TimerService = new SPTimerService();
            Services.Add(TimerService);
            Services.Add(SPWebService.CreateContentService());
            // The farm always has exactly one server, the local machine in the single-server role,
            // whereas SharePoint reads the farm's servers from its configuration.
            Servers = new SPServerCollection { new SPServer(Environment.MachineName, SPServerRole.SingleServer) };
            FeatureDefinitions = new SPFeatureDefinitionCollection();
        }
        public static SPFarm Local { get { return local; } }
        /// <summary>
        /// A fixed build is always returned, whereas SharePoint reports the build installed on the
        /// farm.
        /// </summary>
        public Version BuildVersion { get { return new Version(15, 0, 4569, 1000); } }
        public SPServiceCollection Services { get; private set; }
        public SPTimerService TimerService { get; private set; }
        public SPServerCollection Servers { get; private set; }
        public SPFeatureDefinitionCollection FeatureDefinitions { get; private set; }
        /// <summary>The installed products: SharePoint Foundation only.</summary>
        public IEnumerable<Guid> Products { get { return new Guid[0]; } }
        public SPServiceProxyCollection ServiceProxies { get { return proxies; } }
        private readonly SPServiceProxyCollection proxies = new SPServiceProxyCollection();
        public T GetObject<T>(Guid id) where T : class { return GetObject(id) as T; }
        /// <summary>
        /// Only the farm itself, its services, their timer jobs and the content service's web
        /// applications are found, and any other id gives null; SharePoint looks up any persisted
        /// object in the configuration database.
        /// </summary>
        public object GetObject(Guid id)
        {
            if (id == Id) return this;
            foreach (SPService service in Services)
            {
                if (service.Id == id) return service;
                foreach (SPJobDefinition job in service.JobDefinitions) if (job.Id == id) return job;
            }
            return SPWebService.ContentService.WebApplications.FirstOrDefault(w => w.Id == id);
        }
    }

    public class SPServer : SPPersistedObject
    {
        public SPServer(string name, SPServerRole role) : base(name, SPFarm.Local) { Role = role; ServiceInstances = new List<SPServiceInstance>(); }
        public SPServerRole Role { get; set; }
        public List<SPServiceInstance> ServiceInstances { get; private set; }
        public string Address { get { return Name; } }
    }
    public class SPServerCollection : List<SPServer> { }
    public enum SPServerRole { Invalid, WebFrontEnd, Application, SingleServer }
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }
    public class SPServiceInstance : SPPersistedObject { public SPObjectStatus Status { get; set; } }
    public class SPWebServiceInstance : SPServiceInstance { }

    /// <summary>A farm service; holds the timer job definitions that run on it.</summary>
    public class SPService : SPPersistedObject
    {
        public SPService() { JobDefinitions = new SPJobDefinitionCollection(); }
        public SPService(string name, SPFarm farm) : base(name, farm) { JobDefinitions = new SPJobDefinitionCollection(); }
        public SPJobDefinitionCollection JobDefinitions { get; private set; }
    }
    public class SPServiceCollection : List<SPService>
    {
        public T GetValue<T>() where T : SPService { return this.OfType<T>().FirstOrDefault(); }
        public T GetValue<T>(string name) where T : SPService { return this.OfType<T>().FirstOrDefault(s => s.Name == name); }
    }
    public sealed class SPTimerService : SPService { public SPTimerService() : base("SPTimerV4", null) { } }

    public class SPJobDefinitionCollection : List<SPJobDefinition>
    {
        public SPJobDefinition this[string name] { get { return this.FirstOrDefault(j => j.Name == name); } }
    }
    public enum SPJobLockType { None, ContentDatabase, Job }

    /// <summary>A timer job. Update() registers it on its service; RunNow() executes it at once, as the timer service's account.</summary>
    public abstract class SPJobDefinition : SPPersistedObject
    {
        protected SPJobDefinition() { }
        protected SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType) : base(name, service)
        {
            Service = service; Server = server; LockType = lockType;
        }
        public SPService Service { get; private set; }
        public SPServer Server { get; private set; }
        public SPJobLockType LockType { get; private set; }
        public string Title { get; set; }
        public virtual string Description { get { return string.Empty; } }
        public override string DisplayName { get { return Title ?? Name; } }
        public SPSchedule Schedule { get; set; }
        public DateTime LastRunTime { get; private set; }
        public virtual void Execute(Guid targetInstanceId) { }
        /// <summary>
        /// Registering only puts the job in its service's in-memory list, replacing one of the same
        /// name; SharePoint persists the job and its timer service runs it on its Schedule, which
        /// nothing in this stub does.
        /// </summary>
        public override void Update()
        {
            if (Service != null && !Service.JobDefinitions.Contains(this))
            {
                Service.JobDefinitions.RemoveAll(j => j.Name == Name);
                Service.JobDefinitions.Add(this);
            }
        }
        public override void Delete() { if (Service != null) Service.JobDefinitions.Remove(this); }
        /// <summary>
        /// The job runs at once and synchronously on the calling thread, whereas SharePoint's
        /// RunNow only asks the timer service to run the job soon, in the timer service's own
        /// process.
        /// </summary>
        public void RunNow() { LastRunTime = DateTime.Now; SPSecurity.RunWithElevatedPrivileges(() => Execute(Guid.Empty)); }
    }
    public abstract class SPSchedule { }
    public class SPHourlySchedule : SPSchedule
    {
        public int BeginMinute { get; set; }
        public int EndMinute { get; set; }
    }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }
    public class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone) { Uri = uri; UrlZone = zone; }
        public Uri Uri { get; private set; }
        public SPUrlZone UrlZone { get; private set; }
        public string IncomingUrl { get { return Uri.AbsoluteUri.TrimEnd('/'); } }
        public static SPAlternateUrl Lookup(Uri uri)
        {
            foreach (var app in SPWebService.ContentService.WebApplications)
                foreach (var url in app.AlternateUrls)
                    if (Uri.Compare(url.Uri, uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0) return url;
            return null;
        }
    }
    public class SPAlternateUrlCollection : List<SPAlternateUrl>
    {
        public SPAlternateUrl GetResponseUrl(SPUrlZone zone) { return this.FirstOrDefault(u => u.UrlZone == zone) ?? this.FirstOrDefault(); }
    }

    /// <summary>The content web service: its web applications and the web.config modifications applied to them.</summary>
    public class SPWebService : SPService
    {
        internal static SPWebService CreateContentService() { return new SPWebService("", null); }
        public SPWebService(string name, SPFarm farm) : base(name, farm)
        {
            WebApplications = new SPWebApplicationCollection(this);
            WebConfigModifications = new Collection<SPWebConfigModification>();
            Features = new SPFeatureCollection(this);
        }
        public static SPWebService ContentService { get { return SPFarm.Local.Services.GetValue<SPWebService>(); } }
        /// <summary>
        /// This returns the content service, while SharePoint returns the separate web service of
        /// Central Administration.
        /// </summary>
        public static SPWebService AdministrationService { get { return ContentService; } }
        public SPWebApplicationCollection WebApplications { get; private set; }
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }
        public SPFeatureCollection Features { get; private set; }
        /// <summary>
        /// Empty here, while SharePoint copies application content such as resources and help files
        /// to the local server.
        /// </summary>
        public void ApplyApplicationContentToLocalServer() { }
        /// <summary>Applies the modifications of the service and of each web application to the web application's web.config.</summary>
        public void ApplyWebConfigModifications()
        {
            // The changes are written at once to each web application's web.config on this
            // machine, while SharePoint runs a timer job that applies them on every server of the
            // farm.
            foreach (var app in WebApplications) app.ApplyWebConfig(WebConfigModifications);
        }
    }
    public class SPWebServiceCollection : List<SPWebService>
    {
        public SPWebServiceCollection(SPFarm farm) { AddRange(farm.Services.OfType<SPWebService>()); }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType { EnsureChildNode, EnsureAttribute, EnsureSection }
        public SPWebConfigModification() { }
        public SPWebConfigModification(string name, string path) { Name = name; Path = path; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A web application: its site collections, features and web.config file.</summary>
    public class SPWebApplication : SPPersistedObject
    {
        internal readonly List<SPSiteData> SiteData = new List<SPSiteData>();
        public SPWebApplication(string name, SPWebService service, Uri url, string webConfigPath) : base(name, service)
        {
            WebService = service;
            AlternateUrls = new SPAlternateUrlCollection { new SPAlternateUrl(url, SPUrlZone.Default) };
            WebConfigPath = webConfigPath;
            Features = new SPFeatureCollection(this);
            WebConfigModifications = new Collection<SPWebConfigModification>();
            BlockedFileExtensions = new Collection<string> { "ade", "adp", "app", "asa", "ashx", "asmx", "asp", "bas", "bat", "cdx", "cer", "chm", "class", "cmd", "com", "config", "cpl", "crt", "csh", "dll", "exe", "fxp", "hlp", "hta", "htr", "htw", "ida", "idc", "idq", "ins", "isp", "its", "jse", "json", "ksh", "lnk", "mad", "maf", "mag", "mam", "maq", "mar", "mas", "mat", "mau", "mav", "maw", "mcf", "mda", "mdb", "mde", "mdt", "mdw", "mdz", "msc", "msh", "msh1", "msh1xml", "msh2", "msh2xml", "mshxml", "msi", "msp", "mst", "ops", "pcd", "pif", "prf", "prg", "printer", "pst", "reg", "rem", "scf", "scr", "sct", "shb", "shs", "shtm", "shtml", "soap", "stm", "svc", "url", "vb", "vbe", "vbs", "ws", "wsc", "wsf", "wsh" };
            WebFileExtensions = new Collection<string> { "ascx", "asmx", "aspx", "htc", "jar", "master", "swf", "xap", "xsf" };
        }
        public SPWebService WebService { get; private set; }
        public SPAlternateUrlCollection AlternateUrls { get; private set; }
        /// <summary>The web.config file the modifications are applied to.</summary>
        public string WebConfigPath { get; set; }
        public SPFeatureCollection Features { get; private set; }
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }
        public Collection<string> BlockedFileExtensions { get; private set; }
        public Collection<string> WebFileExtensions { get; private set; }
        public SPJobDefinitionCollection JobDefinitions { get { return jobs; } }
        private readonly SPJobDefinitionCollection jobs = new SPJobDefinitionCollection();
        public SPSiteCollection Sites { get { return new SPSiteCollection(this); } }
        public Uri GetResponseUri(SPUrlZone zone) { return AlternateUrls.GetResponseUrl(zone).Uri; }
        public Uri GetResponseUri(SPUrlZone zone, string path) { return new Uri(GetResponseUri(zone), path); }
        public static SPWebApplication Lookup(Uri uri)
        {
            var alt = SPAlternateUrl.Lookup(uri);
            return SPWebService.ContentService.WebApplications.FirstOrDefault(a => a.AlternateUrls.Contains(alt));
        }

        /// <summary>Finds every activated feature with the given definition in the web application's sites and webs.</summary>
        public SPFeatureQueryResultCollection QueryFeatures(Guid featureId)
        {
            var result = new SPFeatureQueryResultCollection();
            foreach (var site in SiteData)
            {
                var s = new SPSite(site, SPUserToken.SystemAccount);
                if (s.Features[featureId] != null) result.Add(s.Features[featureId]);
                foreach (SPWeb web in s.AllWebs)
                    if (web.Features[featureId] != null) result.Add(web.Features[featureId]);
            }
            return result;
        }

        /// <summary>
        /// This record is kept only in memory, so after the process restarts, a modification that
        /// was dropped is no longer removed from web.config; SharePoint keeps this record with the
        /// web application in its configuration database.
        /// </summary>
        private readonly List<SPWebConfigModification> applied = new List<SPWebConfigModification>();

        /// <summary>
        /// Brings web.config in line with the modifications: a child node is found by its Name (an XPath below Path) and
        /// added or replaced; one applied before and no longer wanted is removed. The file is written only when it changes.
        /// </summary>
        internal void ApplyWebConfig(IEnumerable<SPWebConfigModification> serviceModifications)
        {
            if (string.IsNullOrEmpty(WebConfigPath) || !File.Exists(WebConfigPath)) return;
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(WebConfigPath);
            string before = doc.OuterXml;
            // Only EnsureChildNode modifications are applied, and EnsureAttribute and
            // EnsureSection ones are skipped, whereas SharePoint applies all three types.
            var wanted = serviceModifications.Concat(WebConfigModifications)
                .Where(m => m.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode).OrderBy(m => m.Sequence).ToList();
            foreach (var old in applied.Where(o => !wanted.Any(m => m.Path == o.Path && m.Name == o.Name)))
            {
                var node = doc.SelectSingleNode(old.Path + "/" + old.Name);
                if (node != null) node.ParentNode.RemoveChild(node);
            }
            foreach (var mod in wanted)
            {
                var parent = EnsurePath(doc, mod.Path);
                var fragment = new XmlDocument();
                fragment.LoadXml(mod.Value);
                var node = doc.ImportNode(fragment.DocumentElement, true);
                var existing = parent.SelectSingleNode(mod.Name);
                if (existing == null) parent.AppendChild(node);
                else if (existing.OuterXml != node.OuterXml) parent.ReplaceChild(node, existing);
            }
            applied.Clear();
            applied.AddRange(wanted);
            if (doc.OuterXml != before) doc.Save(WebConfigPath);
        }

        private static XmlElement EnsurePath(XmlDocument doc, string path)
        {
            XmlNode current = doc;
            foreach (var part in path.Split('/'))
            {
                var next = current.SelectSingleNode(part) as XmlElement;
                if (next == null) { next = doc.CreateElement(part); current.AppendChild(next); }
                current = next;
            }
            return (XmlElement)current;
        }
    }
    public class SPWebApplicationCollection : List<SPWebApplication>
    {
        private readonly SPWebService service;
        internal SPWebApplicationCollection(SPWebService service) { this.service = service; }
        /// <summary>Creates a web application answering on the URL, whose web.config lies at the path.</summary>
        public SPWebApplication Add(Uri url, string webConfigPath)
        {
            var app = new SPWebApplication(url.Host, service, url, webConfigPath);
            Add(app);
            return app;
        }
        public SPWebApplication this[Guid id] { get { return this.FirstOrDefault(a => a.Id == id); } }
    }
    public sealed class SPAdministrationWebApplication : SPWebApplication
    {
        private SPAdministrationWebApplication() : base("Central Administration", SPWebService.ContentService, new Uri("http://localhost/"), null) { }
        /// <summary>
        /// Always null in this stub, unlike SharePoint, which returns the farm's Central
        /// Administration web application.
        /// </summary>
        public static SPAdministrationWebApplication GetInstanceLocalToFarm(SPFarm farm) { return null; }
    }
}
