/*
 * Creates search schema managed properties and maps crawled properties to them on every search
 * service application the farm proxies, driven by a list of SearchMapping descriptions. For each
 * application proxy, Map opens the schema of its search application and handles each description
 * in turn. It gets or finds the crawled property, finds or creates the managed property, and adds
 * a mapping only if the managed property does not already map a crawled property of that name.
 * Progress goes to the supplied logging service at Medium severity, and any exception ends the
 * whole run with one Unexpected entry. SearchMapping carries the names, types and the flags
 * applied to newly created managed properties.
 */
using System;
using System.Collections.Generic;
using Quabeno.Tools.Core.Extensions;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.SharePoint.Administration;

namespace Quabeno.Tools.SharePoint.Services.SearchProperties
{
    internal static class SearchMappingService
    {
        /// <summary>
        /// Running Map again with the same list adds no second mapping, because existing managed
        /// properties and mappings are reused. The summary counts only mappings added in this call,
        /// across all applications: two applications each needing one mapping report "Created 2
        /// mappings."
        /// </summary>
        public static void Map(Quabeno.Tools.SharePoint.Services.Logging.LoggingServiceBase logger, IEnumerable<SearchMapping> searchMappings, bool verboseLogging = false)
        {
            // The logger is required because every outcome, failures included, is reported only
            // through it. searchMappings is not checked; a null list fails on the first proxy and
            // is logged by the catch below.
            if (logger == null) throw new ArgumentNullException();

            bool mappingCreated = false;
            int numberOfMappings = 0;

            try
            {
                // Walks every application proxy of the farm's search query service proxy and
                // reaches the search application behind each one through its id.
                foreach (SearchServiceApplicationProxy searchApplicationProxy in SPFarm.Local.ServiceProxies.GetValue<SearchQueryAndSiteSettingsServiceProxy>().ApplicationProxies)
                {
                    Schema schema = new Schema(SearchService.Service.SearchApplications.GetValue<SearchServiceApplication>(searchApplicationProxy.GetSearchServiceApplicationInfo().SearchServiceApplicationId));

                    foreach (SearchMapping mapping in searchMappings)
                    {
                        // The proxy name prefix appears only in verbose mode; otherwise messages
                        // from different applications look the same.
                        string proxyName = verboseLogging ? string.Format("SearchApplicationProxy '{0}':  ", searchApplicationProxy.Name) : string.Empty;

                        logger.LogMedium(string.Format("{0}Trying to create and map ManagedProperty '{1}' and CrawledProperty '{2}'.", proxyName, mapping.ManagedProperty, mapping.CrawledProperty));


                        if (verboseLogging) logger.LogMedium(string.Format(mapping.DefaultCategory ? "{0}Getting or creating default CrawledProperty '{1}'." : "{0}Getting CrawledProperty '{1}'.", proxyName, mapping.CrawledProperty));

                        CrawledProperty crawledProperty;
                        // Default category: the crawled property in the "SharePoint" category is
                        // created if absent, and the category is then updated.
                        if (mapping.DefaultCategory)
                        {
                            Category category = schema.AllCategories["SharePoint"];
                            crawledProperty = category.CreateOrGetCrawledProperty(mapping.CrawledProperty, false, mapping.CrawledPropertyPropset);
                            category.Update();
                        }
                        else
                        {                            
                            List<CrawledProperty> foundCrawledProperties = new List<CrawledProperty>();

                            // Every category is asked for the property by propset and name; a
                            // category that throws is treated as not having it.
                            foreach (Category category in schema.AllCategories)
                            {
                                try
                                {
                                    foundCrawledProperties.Add(category.GetCrawledProperty(mapping.CrawledPropertyPropset, mapping.CrawledProperty));
                                }
                                catch { }
                            }

                            // The description is skipped unless exactly one category holds the
                            // property. Skipped entries are logged but do not stop the run or
                            // count toward the total.
                            if (foundCrawledProperties.Count == 0)
                            {
                                logger.LogMedium(string.Format("{0}Error getting CrawledProperty '{1}' (PropSet: {2}): Not found in search schema categories.", proxyName, mapping.CrawledProperty, mapping.CrawledPropertyPropset));
                                continue;
                            }
                            else if (foundCrawledProperties.Count > 1)
                            {
                                logger.LogMedium(string.Format("{0}Error getting CrawledProperty '{1}' (PropSet: {2}): Multiple properties found in search schema categories.", proxyName, mapping.CrawledProperty, mapping.CrawledPropertyPropset));
                                continue;
                            }
                            crawledProperty = foundCrawledProperties[0];
                        }

                        {
                            ManagedProperty managedProperty = null;

                            // An existing managed property is reused as it is; the flags in the
                            // SearchMapping apply only when the property is created here.
                            if (schema.AllManagedProperties.Contains(mapping.ManagedProperty))
                            {
                                if (verboseLogging) logger.LogMedium(string.Format("{0}ManagedProperty '{1}' already exists.", proxyName, mapping.ManagedProperty));
                                // Contains is followed by this loop, which picks the object by an
                                // exact, case-sensitive Equals on the name.
                                foreach (ManagedProperty managedPropertyTemp in schema.AllManagedProperties)
                                {
                                    if (managedPropertyTemp.Name.Equals(mapping.ManagedProperty))
                                    {
                                        managedProperty = managedPropertyTemp;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (verboseLogging) logger.LogMedium(string.Format("{0}Creating ManagedProperty '{1}'.", proxyName, mapping.ManagedProperty));
                                managedProperty = schema.AllManagedProperties.Create(mapping.ManagedProperty, mapping.ManagedPropertyDataType);

                                managedProperty.Searchable = mapping.Searchable;
                                managedProperty.Queryable = mapping.Queryable;
                                managedProperty.Retrievable = mapping.Retrievable;
                                managedProperty.OverrideValueOfHasMultipleValues = mapping.HasMultipleValues;
                                managedProperty.HasMultipleValues = mapping.HasMultipleValues;
                                managedProperty.RespectPriority = mapping.RespectPriority;
                                managedProperty.Refinable = mapping.Refinable;
                                managedProperty.Sortable = mapping.Sortable;
                                managedProperty.SafeForAnonymous = mapping.SafeForAnonymous;
                                managedProperty.TokenNormalization = mapping.TokenNormalization;
                            }

                            // Reset for each description, because the flag is declared outside
                            // both loops.
                            mappingCreated = false;

                            // A mapping counts as existing when any current mapping has the same
                            // crawled property name; the propset is not compared.
                            foreach (Mapping mappingTemp in managedProperty.GetMappings())
                            {
                                if (mappingTemp.CrawledPropertyName == crawledProperty.Name)
                                {
                                    mappingCreated = true;
                                    break;
                                }
                            }

                            if (!mappingCreated)
                            {
                                logger.LogMedium(string.Format("{0}Creating mapping '{1}' <-> '{2}'.", proxyName, mapping.ManagedProperty, mapping.CrawledProperty));

                                // The mappings are fetched again, extended and written back with
                                // SetMappings. Update then saves the managed property, including
                                // the flags set on a newly created one.
                                MappingCollection mappings = managedProperty.GetMappings();

                                mappings.Add(new Mapping
                                {
                                    CrawledPropset = crawledProperty.Propset,
                                    CrawledPropertyName = crawledProperty.Name,
                                    ManagedPid = managedProperty.PID
                                });

                                managedProperty.SetMappings(mappings);

                                managedProperty.Update();

                                numberOfMappings++;
                            }
                            else
                            {
                                logger.LogMedium(string.Format("{0}Mapping '{1}' <-> '{2}' already exists.", proxyName, mapping.ManagedProperty, mapping.CrawledProperty));
                            }
                        }
                    }
                }

                {
                    // Example with one application: three descriptions, one already mapped and one
                    // not found, give "Created 1 mappings." plus the note that a full crawl is
                    // needed.
                    string verboseOutput = string.Format("Created {0} mappings.", numberOfMappings);
                    if (numberOfMappings > 0) verboseOutput += " A full crawl is needed before any new search results are shown.";
                    logger.LogMedium(verboseOutput);
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere skips the remaining descriptions and applications and the
                // summary. Earlier Update calls are not undone here.
                logger.LogUnexpected(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Describes one managed-to-crawled property mapping. The names, data type, propset and
    /// category choice have internal setters, while the flags for a new managed property can be set
    /// publicly.
    /// </summary>
    internal class SearchMapping
    {
        public SearchMapping(string managedProperty, ManagedDataType managedPropertyDataType, string crawledProperty, Guid crawledPropertyPropset, bool defaultCategory)
        {
            // Rejects the description when either name fails the IsNullOrWhitespace check; the
            // ArgumentNullException carries no parameter name.
            if (managedProperty.IsNullOrWhitespace() || crawledProperty.IsNullOrWhitespace()) throw new ArgumentNullException();

            ManagedProperty = managedProperty;
            ManagedPropertyDataType = managedPropertyDataType;
            CrawledProperty = crawledProperty;
            CrawledPropertyPropset = crawledPropertyPropset;
            DefaultCategory = defaultCategory;

            // Defaults for a created managed property: queryable, retrievable and sortable, with
            // priority and token normalization on; not searchable, refinable, multi-valued or safe
            // for anonymous.
            Searchable = false;
            Queryable = true;
            Retrievable = true;
            HasMultipleValues = false;
            RespectPriority = true;
            Refinable = false;
            Sortable = true;
            SafeForAnonymous = false;
            TokenNormalization = true;
        }

        public string ManagedProperty { get; internal set; }
        public ManagedDataType ManagedPropertyDataType { get; internal set; }
        public string CrawledProperty { get; internal set; }
        /// <summary>
        /// Passed as the propset both when searching all categories and when creating the property
        /// in the "SharePoint" category.
        /// </summary>
        public Guid CrawledPropertyPropset { get; internal set; }

        // Set true to get CrawledProperty from "SharePoint" category - Set false to search all categories for CrawledPropertyPropset and CrawledProperty when creating mapping.
        public bool DefaultCategory { get; internal set; }
        
        public bool Searchable { get; set; }
        public bool Queryable { get; set; }
        public bool Retrievable { get; set; }
        public bool HasMultipleValues { get; set; }
        public bool RespectPriority { get; set; }
        public bool Refinable { get; set; }
        public bool Sortable { get; set; }
        public bool SafeForAnonymous { get; set; }
        public bool TokenNormalization { get; set; }
    }
}
