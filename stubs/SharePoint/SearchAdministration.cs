// Stand-in for SharePoint Server 2013 search administration (Microsoft.Office.Server.Search.Administration):
// this farm has no search service application; the types exist so the library code that maps properties compiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public sealed class SPServiceContext
    {
        private SPServiceContext(SPSite site) { Site = site; }
        public SPSite Site { get; private set; }
        public static SPServiceContext GetContext(SPSite site) { return new SPServiceContext(site); }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationProxy : SPPersistedObject { }
    public class SPServiceProxy : SPPersistedObject
    {
        public SPServiceProxy() { ApplicationProxies = new List<SPServiceApplicationProxy>(); }
        public List<SPServiceApplicationProxy> ApplicationProxies { get; private set; }
    }
    public class SPServiceProxyCollection : List<SPServiceProxy>
    {
        public T GetValue<T>() where T : SPServiceProxy { return this.OfType<T>().FirstOrDefault(); }
    }
}

namespace Microsoft.Office.Server.Search.Administration
{
    public enum SearchObjectLevel { SPWeb, SPSite, SPSiteSubscription, Ssa }
    public enum ManagedDataType { Unsupported = 0, Text = 1, Integer = 2, Decimal = 3, DateTime = 4, YesNo = 5, Binary = 6, Double = 7 }

    public class SearchObjectOwner
    {
        public SearchObjectOwner(SearchObjectLevel level) { Level = level; }
        public SearchObjectLevel Level { get; private set; }
    }
    public class Source
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
    public class SearchServiceApplicationInfo { public Guid SearchServiceApplicationId { get; set; } }
    public class SearchServiceApplicationProxy : SPServiceApplicationProxy
    {
        /// <summary>
        /// Always null here, so callers find no search service application. SharePoint returns the
        /// search proxy connected to the given context.
        /// </summary>
        public static SPServiceApplicationProxy GetProxy(SPServiceContext serviceContext) { return null; }
        public Source GetResultSourceByName(string name, SearchObjectOwner owner) { return null; }
        public SearchServiceApplicationInfo GetSearchServiceApplicationInfo() { return new SearchServiceApplicationInfo(); }
    }
    public class SearchQueryAndSiteSettingsServiceProxy : SPServiceProxy { }
    public class SearchServiceApplication : SPPersistedObject { }
    public class SearchServiceApplicationCollection : List<SearchServiceApplication>
    {
        public T GetValue<T>(Guid id) where T : SearchServiceApplication { return this.OfType<T>().FirstOrDefault(a => a.Id == id); }
    }
    public class SearchService : SPService
    {
        public SearchService() { SearchApplications = new SearchServiceApplicationCollection(); }
        public static SearchService Service { get { return SPFarm.Local.Services.GetValue<SearchService>(); } }
        public SearchServiceApplicationCollection SearchApplications { get; private set; }
    }

    public class Schema
    {
        /// <summary>
        /// The application argument is ignored, and every new Schema starts empty. SharePoint loads
        /// the application's existing crawled-property categories and managed properties.
        /// </summary>
        public Schema(SearchServiceApplication application) { AllCategories = new CategoryCollection(); AllManagedProperties = new ManagedPropertyCollection(); }
        public CategoryCollection AllCategories { get; private set; }
        public ManagedPropertyCollection AllManagedProperties { get; private set; }
    }
    public class Category
    {
        private readonly List<CrawledProperty> properties = new List<CrawledProperty>();
        public string Name { get; set; }
        public CrawledProperty CreateOrGetCrawledProperty(string propertyName, bool isNameEnum, Guid propset)
        {
            var p = GetCrawledProperty(propset, propertyName);
            if (p == null) { p = new CrawledProperty { Name = propertyName, Propset = propset }; properties.Add(p); }
            return p;
        }
        public void Update() { }
        public CrawledProperty GetCrawledProperty(Guid propset, string name) { return properties.FirstOrDefault(p => p.Propset == propset && p.Name == name); }
    }
    public class CategoryCollection : List<Category>
    {
        public Category this[string name] { get { return this.FirstOrDefault(c => c.Name == name); } }
    }
    public class CrawledProperty
    {
        public string Name { get; set; }
        public Guid Propset { get; set; }
    }
    public class ManagedProperty
    {
        private MappingCollection mappings = new MappingCollection();
        public string Name { get; set; }
        public int PID { get; set; }
        public ManagedDataType ManagedType { get; set; }
        public bool Searchable { get; set; }
        public bool Queryable { get; set; }
        public bool Retrievable { get; set; }
        public bool OverrideValueOfHasMultipleValues { get; set; }
        public bool HasMultipleValues { get; set; }
        public bool RespectPriority { get; set; }
        public bool Refinable { get; set; }
        public bool Sortable { get; set; }
        public bool SafeForAnonymous { get; set; }
        public bool TokenNormalization { get; set; }
        public MappingCollection GetMappings() { return mappings; }
        public void SetMappings(MappingCollection value) { mappings = value; }
        /// <summary>
        /// Does nothing here, because property values take effect as soon as they are set.
        /// SharePoint writes a managed property's changes to the schema only when Update is called.
        /// </summary>
        public void Update() { }
    }
    public class ManagedPropertyCollection : List<ManagedProperty>
    {
        public bool Contains(string name) { return this.Any(p => p.Name == name); }
        public ManagedProperty Create(string name, ManagedDataType type)
        {
            var p = new ManagedProperty { Name = name, ManagedType = type, PID = Count + 1 };
            Add(p);
            return p;
        }
    }
    public class Mapping
    {
        public Guid CrawledPropset { get; set; }
        public string CrawledPropertyName { get; set; }
        public int ManagedPid { get; set; }
    }
    public class MappingCollection : List<Mapping> { }
}
