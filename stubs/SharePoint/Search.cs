// Stand-in for SharePoint Server 2013 search (Microsoft.Office.Server.Search): a keyword query evaluated over the
// farm's site collections and webs, with the property restrictions the parts write (ContentClass, Path, AND, OR).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Server.Search.Query
{
    public enum KnownTableTypes { RelevantResults, SpecialTermResults, RefinementResults, QuerySuggestions }
    public enum SortDirection { Ascending, Descending, FQLFormula }

    public class Query : IDisposable
    {
        protected Query(SPWeb web) { Web = web; SelectProperties = new StringCollection(); RowLimit = 10; }
        internal SPWeb Web { get; private set; }
        public string QueryText { get; set; }
        public int StartRow { get; set; }
        public int RowLimit { get; set; }
        public StringCollection SelectProperties { get; private set; }
        /// <summary>
        /// These flags, SourceId and SortList are never read by this stub's ExecuteQuery, while
        /// SharePoint search applies them to the query.
        /// </summary>
        public bool EnableStemming { get; set; }
        public bool EnableQueryRules { get; set; }
        public bool EnableNicknames { get; set; }
        public bool EnablePhonetic { get; set; }
        public bool ProcessBestBets { get; set; }
        public bool ProcessPersonalFavorites { get; set; }
        public bool TrimDuplicates { get; set; }
        public bool EnableFQL { get; set; }
        public bool BypassResultTypes { get; set; }
        public bool GenerateBlockRankLog { get; set; }
        public Guid SourceId { get; set; }
        public Dictionary<string, SortDirection> SortList { get { return sortList; } }
        private readonly Dictionary<string, SortDirection> sortList = new Dictionary<string, SortDirection>();
        public void Dispose() { }
    }
    public class KeywordQuery : Query
    {
        public KeywordQuery(SPWeb web) : base(web) { }
        public KeywordQuery(SPSite site) : base(site.RootWeb) { }
    }

    public class ResultTable
    {
        internal ResultTable(DataTable table, KnownTableTypes type, int totalRows) { Table = table; TableType = type; TotalRows = totalRows; }
        public DataTable Table { get; private set; }
        public KnownTableTypes TableType { get; private set; }
        public int RowCount { get { return Table.Rows.Count; } }
        public int TotalRows { get; private set; }
    }
    public class ResultTableCollection : List<ResultTable>
    {
        public IEnumerable<ResultTable> Filter(string property, object value)
        {
            return this.Where(t => property == "TableType" && Equals(t.TableType, value));
        }
    }

    /// <summary>Runs keyword queries over the webs the querying user can open.</summary>
    public class SearchExecutor
    {
        public ResultTableCollection ExecuteQuery(Query query)
        {
            var parser = new KqlParser(query.QueryText ?? string.Empty);
            var condition = parser.Parse();
            var table = new DataTable();
            var columns = query.SelectProperties.Count > 0 ? query.SelectProperties.Cast<string>().ToList() : new List<string> { "Path", "Title" };
            foreach (var column in columns) table.Columns.Add(column, typeof(object));
            string login = query.Web.CurrentUser != null ? query.Web.CurrentUser.LoginName : null;
            var hits = new List<Dictionary<string, object>>();
            // SharePoint queries a crawled index, but this stub walks every site collection's webs
            // live at query time. So results hold only webs, never lists, items or documents, and
            // they reflect changes at once.
            foreach (var app in SPWebService.ContentService.WebApplications)
                foreach (var siteData in app.SiteData.ToList())
                {
                    var site = new SPSite(siteData, SPUserToken.SystemAccount);
                    foreach (SPWeb web in site.AllWebs)
                    {
                        var doc = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                        {
                            { "Path", web.Url }, { "SiteName", site.Url }, { "Title", web.Title }, { "Description", web.Description },
                            { "ContentClass", web.IsRootWeb ? "STS_Site" : "STS_Web" }, { "WebId", web.ID }, { "SiteId", site.ID }
                        };
                        if (!condition(doc)) continue;
                        if (login != null && !web.DoesUserHavePermissions(login, SPBasePermissions.Open | SPBasePermissions.ViewPages)) continue;
                        if (login == null) continue;
                        hits.Add(doc);
                    }
                }
            foreach (var hit in hits.Skip(query.StartRow).Take(query.RowLimit))
                table.Rows.Add(columns.Select(c => { object v; return hit.TryGetValue(c, out v) ? v : DBNull.Value; }).ToArray());
            return new ResultTableCollection { new ResultTable(table, KnownTableTypes.RelevantResults, hits.Count) };
        }

        /// <summary>Property restrictions (Name:value, Name:"value", a trailing * for a prefix), AND, OR and parentheses.</summary>
        private sealed class KqlParser
        {
            private readonly List<string> tokens;
            private int pos;
            public KqlParser(string text)
            {
                tokens = Regex.Matches(text, "\\(|\\)|\\w+:\"[^\"]*\"|[^\\s()]+").Cast<Match>().Select(m => m.Value).ToList();
            }
            public Func<IDictionary<string, object>, bool> Parse() { var c = Or(); return c ?? (d => true); }
            private Func<IDictionary<string, object>, bool> Or()
            {
                var left = And();
                while (pos < tokens.Count && tokens[pos] == "OR") { pos++; var l = left; var r = And(); left = d => l(d) || r(d); }
                return left;
            }
            private Func<IDictionary<string, object>, bool> And()
            {
                var left = Term();
                while (pos < tokens.Count && tokens[pos] != "OR" && tokens[pos] != ")")
                {
                    if (tokens[pos] == "AND") pos++;
                    var l = left; var r = Term(); left = d => l(d) && r(d);
                }
                return left;
            }
            private Func<IDictionary<string, object>, bool> Term()
            {
                string token = tokens[pos++];
                if (token == "(") { var inner = Or(); pos++; return inner; }
                if (token == "NOT") { var inner = Term(); return d => !inner(d); }
                int colon = token.IndexOf(':');
                // A bare word matches any field that contains it as a substring. SharePoint's KQL
                // matches whole tokens, so there a partial word matches only when it is written
                // with a trailing *.
                if (colon < 0) return d => d.Values.Any(v => Convert.ToString(v).IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0);
                string property = token.Substring(0, colon), value = token.Substring(colon + 1).Trim('"');
                bool prefix = value.EndsWith("*");
                if (prefix) value = value.TrimEnd('*');
                return d =>
                {
                    object v;
                    if (!d.TryGetValue(property, out v)) return false;
                    string s = Convert.ToString(v);
                    return prefix ? s.StartsWith(value, StringComparison.OrdinalIgnoreCase) : string.Equals(s.TrimEnd('/'), value.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
                };
            }
        }
    }
}
