// Stand-in for SharePoint Server 2013 (field value types and their stored text forms).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>"id;#value".</summary>
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue() { }
        public SPFieldLookupValue(int lookupId, string lookupValue) { LookupId = lookupId; LookupValue = lookupValue; }
        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue)) return;
            int sep = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (sep < 0) { if (int.TryParse(fieldValue, out id)) LookupId = id; else LookupValue = fieldValue; return; }
            int.TryParse(fieldValue.Substring(0, sep), out id);
            LookupId = id;
            LookupValue = fieldValue.Substring(sep + 2);
        }
        public int LookupId { get; set; }
        public string LookupValue { get; protected set; }
        public override string ToString() { return LookupId + ";#" + (LookupValue ?? string.Empty); }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection() { }
        public SPFieldLookupValueCollection(string fieldValue)
        {
            foreach (var pair in SplitPairs(fieldValue)) Add(new SPFieldLookupValue(pair));
        }
        internal static IEnumerable<string> SplitPairs(string value)
        {
            if (string.IsNullOrEmpty(value)) yield break;
            var parts = value.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2) yield return parts[i] + ";#" + parts[i + 1];
            if (parts.Length % 2 == 1 && parts[parts.Length - 1].Length > 0) yield return parts[parts.Length - 1];
        }
        public override string ToString() { return string.Join(";#", this.Select(v => v.ToString())); }
    }

    /// <summary>A user value: "id;#name", with the user resolved in the web.</summary>
    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb web;
        public SPFieldUserValue() { }
        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue) { this.web = web; }
        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue) : base(lookupId, lookupValue) { this.web = web; }
        public SPUser User
        {
            get
            {
                if (web == null) return null;
                var data = web.Data.Site.Users.FirstOrDefault(u => u.Id == LookupId);
                return data == null ? null : new SPUser(data, web);
            }
        }
        /// <summary>
        /// SipAddress here is the e-mail of the resolved user, or empty when the user is not found.
        /// In SharePoint it is the user's own SIP address, which can differ from the e-mail.
        /// </summary>
        public string SipAddress { get { return User != null ? User.Email : string.Empty; } }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection() { }
        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            foreach (var pair in SPFieldLookupValueCollection.SplitPairs(fieldValue)) Add(new SPFieldUserValue(web, pair));
        }
        public override string ToString() { return string.Join(";#", this.Select(v => v.ToString())); }
    }

    /// <summary>"url, description".</summary>
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue() { }
        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue)) return;
            int sep = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            Url = sep < 0 ? fieldValue : fieldValue.Substring(0, sep);
            Description = sep < 0 ? fieldValue : fieldValue.Substring(sep + 2);
        }
        public string Url { get; set; }
        public string Description { get; set; }
        public override string ToString() { return Url == null ? string.Empty : Url + ", " + (Description ?? Url); }
    }

    /// <summary>";#a;#b;#".</summary>
    public class SPFieldMultiChoiceValue
    {
        private readonly List<string> choices = new List<string>();
        public SPFieldMultiChoiceValue() { }
        public SPFieldMultiChoiceValue(string fieldValue)
        {
            if (fieldValue != null) choices.AddRange(fieldValue.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
        }
        public int Count { get { return choices.Count; } }
        public string this[int index] { get { return choices[index]; } }
        public void Add(string choice) { choices.Add(choice); }
        public override string ToString() { return choices.Count == 0 ? string.Empty : ";#" + string.Join(";#", choices) + ";#"; }
    }

    public class SPFieldMultiColumnValue
    {
        private readonly List<string> values = new List<string>();
        public SPFieldMultiColumnValue() { }
        public SPFieldMultiColumnValue(string fieldValue)
        {
            if (fieldValue != null) values.AddRange(fieldValue.Split(new[] { ";#" }, StringSplitOptions.None).Skip(1).Reverse().Skip(1).Reverse());
        }
        public int Count { get { return values.Count; } }
        public string this[int index] { get { return values[index]; } set { values[index] = value; } }
        public void Add(string value) { values.Add(value); }
        public override string ToString() { return ";#" + string.Join(";#", values) + ";#"; }
    }

    public class SPFieldRatingScaleValue : SPFieldMultiColumnValue
    {
        public SPFieldRatingScaleValue() { }
        public SPFieldRatingScaleValue(string fieldValue) : base(fieldValue) { }
    }
}
