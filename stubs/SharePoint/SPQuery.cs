// Stand-in for SharePoint Server 2013 (views, SPQuery and the CAML the parts write, and calculated column formulas).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public class SPView
    {
        private readonly SPListData list;
        internal SPView(SPListData list, Guid id, string title, string url, StringCollection fields, string query, uint rowLimit, bool paged, bool defaultView)
        {
            this.list = list; ID = id; Title = title; PageName = url; Query = query ?? string.Empty; RowLimit = rowLimit; Paged = paged; DefaultView = defaultView;
            ViewFields = new SPViewFieldCollection();
            if (fields != null) foreach (var f in fields) ViewFields.Add(f);
            Scope = SPViewScope.Default;
        }
        internal string PageName;
        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Url { get { return list.RootFolderUrl.Substring(list.Web.ServerRelativeUrl.TrimEnd('/').Length + 1) + "/" + PageName; } }
        public string ServerRelativeUrl { get { return list.RootFolderUrl + "/" + PageName; } }
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public bool Paged { get; set; }
        public bool DefaultView { get; set; }
        public bool Hidden { get; set; }
        public SPViewScope Scope { get; set; }
        public SPViewFieldCollection ViewFields { get; private set; }
        public string Joins { get; set; }
        public string ProjectedFields { get; set; }
        public string Aggregations { get; set; }
        public string AggregationsStatus { get; set; }
        public SPList ParentList { get { return new SPList(new SPWeb(new SPSite(list.Web.Site, null), list.Web), list); } }
        /// <summary>
        /// In this stub, Update only clears DefaultView on the list's other views. Every other
        /// property change takes effect as soon as it is set, because the view is held in memory.
        /// SharePoint keeps changes to a view pending until Update writes them.
        /// </summary>
        public void Update() { if (DefaultView) foreach (var v in list.Views) if (v != this) v.DefaultView = false; }
        public void Delete() { list.Views.Remove(this); }
    }
    public enum SPViewScope { Default, Recursive, RecursiveAll, FilesOnly }

    public class SPViewFieldCollection : IEnumerable
    {
        private readonly List<string> names = new List<string>();
        public int Count { get { return names.Count; } }
        public string this[int index] { get { return names[index]; } }
        public bool Exists(string strField) { return names.Contains(strField); }
        public void Add(string strField) { if (!names.Contains(strField)) names.Add(strField); }
        public void Add(SPField field) { Add(field.InternalName); }
        public void Delete(string strField) { names.Remove(strField); }
        public void Delete(SPField field) { names.Remove(field.InternalName); }
        public void DeleteAll() { names.Clear(); }
        public void MoveFieldTo(string strField, int index) { names.Remove(strField); names.Insert(Math.Min(index, names.Count), strField); }
        public StringCollection ToStringCollection() { var c = new StringCollection(); c.AddRange(names.ToArray()); return c; }
        public string SchemaXml { get { return "<ViewFields>" + string.Concat(names.Select(n => "<FieldRef Name=\"" + n + "\" />")) + "</ViewFields>"; } }
        public IEnumerator GetEnumerator() { return names.ToList().GetEnumerator(); }
    }

    public class SPViewCollection : IEnumerable<SPView>
    {
        private readonly SPList list;
        internal SPViewCollection(SPList list) { this.list = list; }
        public int Count { get { return list.Data.Views.Count; } }
        public SPView this[int index] { get { return list.Data.Views[index]; } }
        public SPView this[Guid id]
        {
            get
            {
                var v = list.Data.Views.FirstOrDefault(x => x.ID == id);
                if (v == null) throw new ArgumentException("Value does not fall within the expected range.");
                return v;
            }
        }
        public SPView this[string title]
        {
            get
            {
                var v = list.Data.Views.FirstOrDefault(x => x.Title == title);
                if (v == null) throw new ArgumentException("Value does not fall within the expected range.");
                return v;
            }
        }
        /// <summary>Creates a view page of the list; a title with resource tokens is resolved in the web's language.</summary>
        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            string title = SPUtility.GetLocalizedString(strViewName, null, list.ParentWeb.Language);
            string page = title.Replace(" ", string.Empty) + (title.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".aspx");
            if (list.Data.IsLibrary) page = "Forms/" + page;
            var view = new SPView(list.Data, Guid.NewGuid(), title, page, strCollViewFields, strQuery, iRowLimit, bPaged, bMakeViewDefault);
            if (bMakeViewDefault) foreach (var v in list.Data.Views) v.DefaultView = false;
            list.Data.Views.Add(view);
            return view;
        }
        public void Delete(Guid viewId) { list.Data.Views.RemoveAll(v => v.ID == viewId); }
        public IEnumerator<SPView> GetEnumerator() { return list.Data.Views.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SPQuery
    {
        public SPQuery() { Query = string.Empty; ViewAttributes = string.Empty; }
        public SPQuery(SPView view) : this()
        {
            Query = view.Query; RowLimit = view.RowLimit; ViewFields = view.ViewFields.SchemaXml;
            if (view.Scope != SPViewScope.Default) ViewAttributes = "Scope=\"" + view.Scope + "\"";
        }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public bool ViewFieldsOnly { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public bool DatesInUtc { get; set; }
        public int MeetingInstanceId { get; set; }
        public SPFolder Folder { get; set; }
        public bool IncludeMandatoryColumns { get; set; }
    }

    /// <summary>Runs a query for the site's user: the items they may view in the scope (folder, Recursive, RecursiveAll, FilesOnly), Where, OrderBy and RowLimit.</summary>
    internal static class SPCaml
    {
        /// <summary>
        /// Only Folder, ViewAttributes' Scope, Query and RowLimit shape the result. ViewFields,
        /// ViewFieldsOnly, DatesInUtc, MeetingInstanceId and IncludeMandatoryColumns are ignored.
        /// Each item comes back whole and in local time, unlike SharePoint, which limits the fields
        /// returned and gives UTC dates when DatesInUtc is set.
        /// </summary>
        public static List<SPListItem> Run(SPList list, SPQuery query)
        {
            string folder = query.Folder != null ? query.Folder.ServerRelativeUrl : list.Data.RootFolderUrl;
            var scope = Regex.Match(query.ViewAttributes ?? string.Empty, "Scope\\s*=\\s*[\"']?(\\w+)").Groups[1].Value;
            IEnumerable<SPItemData> candidates = list.Data.Items;
            switch (scope)
            {
                case "Recursive": candidates = candidates.Where(i => !i.IsFolder && SPUrl.IsUnder(i.FolderUrl, folder)); break;
                case "RecursiveAll": candidates = candidates.Where(i => SPUrl.IsUnder(i.FolderUrl, folder)); break;
                case "FilesOnly": candidates = candidates.Where(i => !i.IsFolder && string.Equals(i.FolderUrl, folder, StringComparison.OrdinalIgnoreCase)); break;
                default: candidates = candidates.Where(i => string.Equals(i.FolderUrl, folder, StringComparison.OrdinalIgnoreCase)); break;
            }
            var items = candidates.Select(list.Wrap).Where(i => i.DoesUserHavePermissions(SPBasePermissions.ViewListItems)).ToList();
            var doc = new XmlDocument();
            doc.LoadXml("<Query>" + StripQueryElement(query.Query) + "</Query>");
            var where = doc.DocumentElement.SelectSingleNode("Where") as XmlElement;
            if (where != null && where.FirstChild is XmlElement)
            {
                var condition = (XmlElement)where.ChildNodes.OfType<XmlElement>().First();
                items = items.Where(i => Matches(i, condition)).ToList();
            }
            var orderBy = doc.DocumentElement.SelectSingleNode("OrderBy") as XmlElement;
            if (orderBy != null)
            {
                IOrderedEnumerable<SPListItem> ordered = null;
                foreach (XmlElement fieldRef in orderBy.ChildNodes.OfType<XmlElement>())
                {
                    var f = fieldRef;
                    bool descending = string.Equals(f.GetAttribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<SPListItem, object> key = i => SortKey(Value(i, f));
                    ordered = ordered == null
                        ? (descending ? items.OrderByDescending(key, Comparer.Instance) : items.OrderBy(key, Comparer.Instance))
                        : (descending ? ordered.ThenByDescending(key, Comparer.Instance) : ordered.ThenBy(key, Comparer.Instance));
                }
                if (ordered != null) items = ordered.ToList();
            }
            else items = items.OrderBy(i => i.ID).ToList();
            if (query.RowLimit > 0) items = items.Take((int)query.RowLimit).ToList();
            return items;
        }

        private static string StripQueryElement(string query)
        {
            query = (query ?? string.Empty).Trim();
            if (query.StartsWith("<Query>")) query = query.Substring(7, query.Length - 15);
            return query;
        }

        private sealed class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new Comparer();
            public int Compare(object x, object y)
            {
                if (x == null) return y == null ? 0 : -1;
                if (y == null) return 1;
                if (x.GetType() == y.GetType() && x is IComparable) return ((IComparable)x).CompareTo(y);
                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }

        private static object SortKey(object value)
        {
            if (value is string) { var s = (string)value; int sep = s.IndexOf(";#", StringComparison.Ordinal); return sep >= 0 ? s.Substring(sep + 2) : s; }
            return value;
        }

        private static SPField Field(SPListItem item, XmlElement fieldRef)
        {
            string name = fieldRef.GetAttribute("Name"), id = fieldRef.GetAttribute("ID");
            Guid guid;
            if (id.Length > 0)
            {
                if (!Guid.TryParse(id, out guid)) throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields.");
                return item.ParentList.Fields[guid];
            }
            var field = item.ParentList.Fields.FirstOrDefault(f => f.InternalName == name);
            if (field == null) throw new SPException("One or more field types are not installed properly. Go to the list settings page to delete these fields.");
            return field;
        }
        private static object Value(SPListItem item, XmlElement fieldRef) { return item.Get(Field(item, fieldRef)); }

        private static bool Matches(SPListItem item, XmlElement condition)
        {
            var children = condition.ChildNodes.OfType<XmlElement>().ToList();
            switch (condition.Name)
            {
                case "And": return children.All(c => Matches(item, c));
                case "Or": return children.Any(c => Matches(item, c));
            }
            var fieldRef = children.First(c => c.Name == "FieldRef");
            var field = Field(item, fieldRef);
            var actual = item.Get(field);
            bool lookupId = string.Equals(fieldRef.GetAttribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            switch (condition.Name)
            {
                case "IsNull": return IsEmpty(actual);
                case "IsNotNull": return !IsEmpty(actual);
                case "In":
                    var values = condition.SelectNodes("Values/Value").OfType<XmlElement>();
                    return values.Any(v => Compare(item, field, actual, v, lookupId) == 0);
            }
            var valueElement = children.FirstOrDefault(c => c.Name == "Value");
            if (valueElement == null) return false;
            if (IsEmpty(actual)) return condition.Name == "Neq";
            switch (condition.Name)
            {
                case "Eq": return Compare(item, field, actual, valueElement, lookupId) == 0;
                case "Neq": return Compare(item, field, actual, valueElement, lookupId) != 0;
                case "Lt": return Compare(item, field, actual, valueElement, lookupId) < 0;
                case "Leq": return Compare(item, field, actual, valueElement, lookupId) <= 0;
                case "Gt": return Compare(item, field, actual, valueElement, lookupId) > 0;
                case "Geq": return Compare(item, field, actual, valueElement, lookupId) >= 0;
                case "Contains": return Text(actual).IndexOf(valueElement.InnerText, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return Text(actual).StartsWith(valueElement.InnerText, StringComparison.OrdinalIgnoreCase);
            }
            // Any CAML comparison other than And, Or, IsNull, IsNotNull, In, Eq, Neq, Lt, Leq, Gt,
            // Geq, Contains and BeginsWith throws here. SharePoint also accepts elements such as
            // DateRangesOverlap and Membership.
            throw new SPException("The CAML element <" + condition.Name + "> is not supported.");
        }

        private static bool IsEmpty(object value) { return value == null || (value is string && ((string)value).Length == 0); }
        private static string Text(object value) { return Convert.ToString(value is SPContentTypeId ? value.ToString() : value, CultureInfo.InvariantCulture); }

        /// <summary>Compares the item's value with a CAML Value; a user or lookup column compares by id (or by name), a multi-value one by membership.</summary>
        private static int Compare(SPListItem item, SPField field, object actual, XmlElement valueElement, bool lookupId)
        {
            string expected = valueElement.InnerText;
            if (valueElement.SelectSingleNode("UserID") != null)
            {
                var token = item.Web.Site.Token;
                expected = token == null ? "-1" : item.Web.Data.Site.EnsureUser(token.LoginName).Id.ToString(CultureInfo.InvariantCulture);
                lookupId = true;
            }
            // A Today element gives today's date without reading its OffsetDays attribute.
            // SharePoint shifts the date by that many days, so a query with an offset matches
            // other items in this stub.
            if (valueElement.SelectSingleNode("Today") != null) expected = DateTime.Today.ToString("s", CultureInfo.InvariantCulture);
            string type = valueElement.GetAttribute("Type");
            if (field is SPFieldLookup || field.Type == SPFieldType.User || field.Type == SPFieldType.Lookup)
            {
                var pairs = new SPFieldLookupValueCollection(Text(actual));
                bool byId = lookupId || type == "Integer" || type == "Lookup" && Regex.IsMatch(expected, "^\\d+$");
                return pairs.Any(p => byId ? p.LookupId.ToString(CultureInfo.InvariantCulture) == expected : string.Equals(p.LookupValue, expected, StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
            }
            if (actual is bool) return ((bool)actual ? 1 : 0).CompareTo(expected == "1" || SPField.IsTrue(expected) ? 1 : 0);
            if (actual is int || actual is double)
            {
                double e;
                if (!double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out e)) return 1;
                return Convert.ToDouble(actual, CultureInfo.InvariantCulture).CompareTo(e);
            }
            if (actual is DateTime)
            {
                DateTime e;
                if (!DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.None, out e)) return 1;
                bool dateOnly = !string.Equals(valueElement.GetAttribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
                return dateOnly ? ((DateTime)actual).Date.CompareTo(e.Date) : ((DateTime)actual).CompareTo(e);
            }
            if (actual is SPContentTypeId) return string.Compare(actual.ToString(), expected, StringComparison.OrdinalIgnoreCase);
            return string.Compare(Text(actual), expected, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Evaluates the calculated-column formulas the parts write: IF/WENN, MAX, ROUNDDOWN/ABRUNDEN, &amp;, arithmetic, comparisons.</summary>
    internal sealed class SPFormula
    {
        private readonly string text;
        private readonly SPListItem item;
        private int pos;
        private SPFormula(string text, SPListItem item) { this.text = text; this.item = item; }

        public static object Evaluate(SPFieldCalculated field, SPListItem item)
        {
            string formula = System.Net.WebUtility.HtmlDecode(System.Net.WebUtility.HtmlDecode(field.Formula ?? string.Empty)).Trim();
            if (formula.StartsWith("=")) formula = formula.Substring(1);
            if (formula.Length == 0) return null;
            try
            {
                var result = new SPFormula(formula, item).Concat();
                string prefix = field.OutputType == SPFieldType.Number ? "float;#" : field.OutputType == SPFieldType.Boolean ? "boolean;#" : "string;#";
                return prefix + Convert.ToString(result is double ? Math.Round((double)result, 10) : result, CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return "error;##VALUE!"; }
        }

        private void Skip() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }
        private bool Take(string token)
        {
            Skip();
            if (string.CompareOrdinal(text, pos, token, 0, token.Length) != 0) return false;
            pos += token.Length;
            return true;
        }
        private object Concat()
        {
            var left = Comparison();
            while (Take("&")) left = AsText(left) + AsText(Comparison());
            return left;
        }
        private object Comparison()
        {
            var left = Additive();
            foreach (var op in new[] { "<=", ">=", "<>", "<", ">", "=" })
                if (Take(op))
                {
                    var right = Additive();
                    int c = left is string || right is string ? string.Compare(AsText(left), AsText(right), StringComparison.OrdinalIgnoreCase) : AsNumber(left).CompareTo(AsNumber(right));
                    switch (op) { case "<=": return c <= 0; case ">=": return c >= 0; case "<>": return c != 0; case "<": return c < 0; case ">": return c > 0; default: return c == 0; }
                }
            return left;
        }
        private object Additive()
        {
            var left = Multiplicative();
            while (true)
            {
                if (Take("+")) left = AsNumber(left) + AsNumber(Multiplicative());
                else if (Take("-")) left = AsNumber(left) - AsNumber(Multiplicative());
                else return left;
            }
        }
        /// <summary>
        /// Division by zero yields a double infinity here, and the formula's text then holds that
        /// infinity. SharePoint gives the #DIV/0! error value instead.
        /// </summary>
        private object Multiplicative()
        {
            var left = Unary();
            while (true)
            {
                if (Take("*")) left = AsNumber(left) * AsNumber(Unary());
                else if (Take("/")) left = AsNumber(left) / AsNumber(Unary());
                else return left;
            }
        }
        private object Unary() { return Take("-") ? -AsNumber(Primary()) : Primary(); }
        private object Primary()
        {
            Skip();
            if (Take("(")) { var v = Concat(); Take(")"); return v; }
            if (Take("\"")) { int end = text.IndexOf('"', pos); var s = text.Substring(pos, end - pos); pos = end + 1; return s; }
            if (Take("["))
            {
                int end = text.IndexOf(']', pos);
                string name = text.Substring(pos, end - pos);
                pos = end + 1;
                var field = item.ParentList.Fields.FirstOrDefault(f => f.InternalName == name) ?? item.ParentList.Fields[name];
                var value = item.Get(field);
                return value is int ? (double)(int)value : value ?? (field.Type == SPFieldType.Number || field.Type == SPFieldType.Integer ? (object)0d : string.Empty);
            }
            var number = Regex.Match(text.Substring(pos), "^\\d+(\\.\\d+)?");
            if (number.Success) { pos += number.Length; return double.Parse(number.Value, CultureInfo.InvariantCulture); }
            var name2 = Regex.Match(text.Substring(pos), "^[A-Za-z]+");
            if (!name2.Success) throw new FormatException("Unexpected text in formula at " + pos);
            pos += name2.Length;
            string function = name2.Value.ToUpperInvariant();
            if (function == "TRUE" || function == "WAHR") return true;
            if (function == "FALSE" || function == "FALSCH") return false;
            Take("(");
            var values = new List<object>();
            if (function == "IF" || function == "WENN")
            {
                bool condition = AsBool(Concat());
                Separator(); object a = null, b = false;
                if (condition) { a = Concat(); if (Separator()) SkipArgument(); }
                else { SkipArgument(); if (Separator()) b = Concat(); }
                Take(")");
                return condition ? a : b;
            }
            do { values.Add(Concat()); } while (Separator());
            Take(")");
            switch (function)
            {
                case "MAX": return values.Select(AsNumber).Max();
                case "MIN": return values.Select(AsNumber).Min();
                case "ROUNDDOWN": case "ABRUNDEN":
                    double factor = Math.Pow(10, values.Count > 1 ? AsNumber(values[1]) : 0);
                    return Math.Truncate(AsNumber(values[0]) * factor) / factor;
                case "AND": case "UND": return values.All(AsBool);
                case "OR": case "ODER": return values.Any(AsBool);
                case "NOT": case "NICHT": return !AsBool(values[0]);
            }
            throw new FormatException("Unknown function " + function);
        }
        private bool Separator() { return Take(",") || Take(";"); }
        private void SkipArgument()
        {
            int depth = 0; bool quoted = false;
            for (; pos < text.Length; pos++)
            {
                char c = text[pos];
                if (c == '"') quoted = !quoted;
                if (quoted) continue;
                if (c == '(') depth++;
                else if (c == ')') { if (depth == 0) return; depth--; }
                else if ((c == ',' || c == ';') && depth == 0) return;
            }
        }
        private static double AsNumber(object value)
        {
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is double) return (double)value;
            var s = Convert.ToString(value, CultureInfo.InvariantCulture);
            return s.Length == 0 ? 0 : double.Parse(s, CultureInfo.InvariantCulture);
        }
        private static bool AsBool(object value) { return value is bool ? (bool)value : AsNumber(value) != 0; }
        private static string AsText(object value)
        {
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
