using Quabeno.Tools.Core.Extensions;
using Microsoft.Office.Server.Search.Administration;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quabeno.Tools.SharePoint.Search
{
    /// <summary>
    /// A wrapper class for search query execution. Builds and executes a <see cref="KeywordQuery" /> with opinionated and customised default options.
    /// </summary>
    internal class SearchQuery<T> where T : SearchResult, new()
    {
        /// <summary>
        /// Single query row-limit when SharePoint imposes such a limit in a single query call (currently 500).
        /// </summary>
        public const int SingleQueryRowLimit = 500;

        /// <summary>
        /// Map of internal managed properties to proeprties of type <see cref="SearchResult" />.
        /// </summary>
        private static Dictionary<string, PropertyInfo> managedPropertyMappings = null;

        /// <summary>
        /// Builds the managed-property mappings for the result type.
        /// </summary>
        static SearchQuery()
        {
            managedPropertyMappings = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo pi in typeof(T).GetProperties())
            {
                var mpAttr = (ManagedPropertyMappingAttribute)pi.GetCustomAttributes(typeof(ManagedPropertyMappingAttribute), false)
                    .FirstOrDefault();
                if (mpAttr != null)
                {
                    managedPropertyMappings.Add(mpAttr.ManagedPropertyName, pi);
                }
            }
        }

        public SearchQuery(SPSite contextSite)
        {
            if (contextSite == null)
            {
                throw new ArgumentNullException("contextSite");
            }

            this.ContextSite = contextSite;

            RowLimit = SingleQueryRowLimit;
            AdditionalProperties = new List<string>(managedPropertyMappings.Keys);
            Sortings = new Dictionary<string, SortDirection>();
        }

        /// <summary>
        /// Context site for search queries.
        /// </summary>
        public SPSite ContextSite { get; private set; }

        /// <summary>
        /// User-allocated limit value to be applied defined within query paging behaviour (pagination). Output per query execution is dependant on and constrained by value intricately linked to <see cref="SingleQueryRowLimit" />.
        /// </summary>
        public int RowLimit { get; set; }

        /// <summary>
        /// Additional properties that complement SearchResult properties excluded from basic managed-property mappings. Properties must exist as managed-properties in SharePoint but don't have to exist as properties in response search results per query execution. 
        /// </summary>
        public List<string> AdditionalProperties { get; private set; }

        /// <summary>
        /// Querytext to be set and used in query (free-text).
        /// </summary>
        public string QueryText { get; set; }

        public Dictionary<string, SortDirection> Sortings { get; private set; }

        /// <summary>
        /// Optional name of result source to apply in query.
        /// </summary>
        public string ResultSourceName { get; set; }

        /// <summary>
        /// Executes a query based on set properties inside this current instance of type <see cref="SearchQuery{T}" />.
        /// </summary>
        public IEnumerable<T> ExecuteQuery()
        {
            if (string.IsNullOrEmpty(this.QueryText))
            {
                throw new ArgumentNullException("QueryText");
            }

            using (KeywordQuery kwQuery = new KeywordQuery(this.ContextSite))
            {
                kwQuery.QueryText = this.QueryText;
                kwQuery.RowLimit = this.RowLimit < SingleQueryRowLimit ? this.RowLimit : SingleQueryRowLimit;
                kwQuery.TrimDuplicates = false;
                kwQuery.EnableFQL = false;      //Disable FAST Query Language

                if (!this.ResultSourceName.IsNullOrWhitespace())
                {
                    // Use the named result source
                    SearchServiceApplicationProxy searchProxy = (SearchServiceApplicationProxy)SearchServiceApplicationProxy.GetProxy(Microsoft.SharePoint.SPServiceContext.GetContext(this.ContextSite));
                    kwQuery.SourceId = searchProxy.GetResultSourceByName(this.ResultSourceName, new SearchObjectOwner(SearchObjectLevel.Ssa)).Id;
                }

                // Explicitly set the retrieved managed properties
                kwQuery.SelectProperties.AddRange(this.AdditionalProperties.ToArray());

                foreach (var pair in this.Sortings)
                {
                    kwQuery.SortList.Add(pair.Key, pair.Value);
                }

                //Execute query
                SearchExecutor se = new SearchExecutor();
                int currentRow = 0;

                List<T> result = new List<T>();

                while (currentRow < this.RowLimit)
                {
                    var resultTableCollection = se.ExecuteQuery(kwQuery);
                    var resultsTable = resultTableCollection.Filter("TableType", KnownTableTypes.RelevantResults).First();
                    string[] columns = resultsTable.Table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToArray();

                    foreach (var row in resultsTable.Table.Rows.Cast<System.Data.DataRow>())
                    {
                        T current = new T();

                        foreach (var columnName in columns)
                        {
                            var val = row.GetValueOrNull(columnName);
                            current[columnName] = val;

                            PropertyInfo pi = null;
                            if (managedPropertyMappings.TryGetValue(columnName, out pi))
                            {
                                object convVal = null;
                                var valType = val != null ? val.GetType() : null;
                                var pType = pi.PropertyType;

                                if (valType == null)
                                {
                                    convVal = null;
                                }
                                else if (valType == pType)
                                {
                                    convVal = val;
                                }
                                else if (pType == typeof(UserValue))
                                {
                                    convVal = new UserValue(Convert.ToString(val) ?? string.Empty);
                                }
                                else if (pType == typeof(UserValueCollection))
                                {
                                    convVal = new UserValueCollection(Convert.ToString(val));
                                }
                                else if (pType == typeof(UserValue[]))
                                {
                                    convVal = new UserValueCollection(Convert.ToString(val)).ToArray();
                                }
                                else if (val is IConvertible)
                                {
                                    // Use encapsulated value
                                    pType = Nullable.GetUnderlyingType(pType) ?? pType;

                                    // Attempt 1 with property type
                                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(pType);
                                    if (converter != null && converter.CanConvertFrom(valType))
                                    {
                                        convVal = converter.ConvertFrom(val);
                                    }

                                    // Attempt 2 with value type 
                                    if (convVal == null)
                                    {
                                        converter = System.ComponentModel.TypeDescriptor.GetConverter(valType);
                                        if (converter != null && converter.CanConvertTo(pType))
                                        {
                                            convVal = converter.ConvertTo(val, pType);
                                        }
                                    }

                                    // Attempt 3 with baked-in conversion
                                    if (convVal == null)
                                    {
                                        convVal = Convert.ChangeType(val, pType);
                                    }
                                }

                                // Set converted value
                                pi.SetValue(current, convVal);
                            }
                        }

                        result.Add(current);
                        currentRow++;
                    }

                    if (resultsTable.Table.Rows.Count < SingleQueryRowLimit)
                    {
                        // If the number of rows is less than 500, we know that this time SharePoint returns all the items we need.
                        break;
                    }

                    // If this SP-imposed limit in a single query is reached, we need to shift the start row back down to sensible number to get the next page with a size up to the threshold.
                    kwQuery.StartRow = currentRow;
                    kwQuery.RowLimit = currentRow + SingleQueryRowLimit > this.RowLimit ? this.RowLimit - currentRow : SingleQueryRowLimit;
                }

                return result;
            }
        }
    }
}
