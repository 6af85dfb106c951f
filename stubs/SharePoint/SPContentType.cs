// Stand-in for SharePoint Server 2013 (content types and their ids).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    /// <summary>A content type id: a child's id starts with its parent's.</summary>
    [Serializable]
    public struct SPContentTypeId : IComparable
    {
        private readonly string id;
        /// <summary>
        /// Any string is accepted here and null becomes 0x, unlike SharePoint, which rejects a
        /// string that is not a valid content type id.
        /// </summary>
        public SPContentTypeId(string id) { this.id = (id ?? "0x").ToUpperInvariant().Replace("0X", "0x"); }
        public static readonly SPContentTypeId Empty = new SPContentTypeId("0x");
        public static SPContentTypeId Root { get { return Empty; } }
        public SPContentTypeId Parent
        {
            get
            {
                string s = ToString();
                if (s.Length <= 4) return Empty;
                // a child is "00" + 32 hex digits, or two hex digits
                if (s.Length >= 36 && s.Substring(s.Length - 34, 2) == "00") return new SPContentTypeId(s.Substring(0, s.Length - 34));
                return new SPContentTypeId(s.Substring(0, s.Length - 2));
            }
        }
        public bool IsChildOf(SPContentTypeId other) { return ToString().StartsWith(other.ToString(), StringComparison.OrdinalIgnoreCase); }
        public bool IsParentOf(SPContentTypeId other) { return other.IsChildOf(this); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase); }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is SPContentTypeId && this == (SPContentTypeId)obj; }
        public override int GetHashCode() { return ToString().ToUpperInvariant().GetHashCode(); }
        public int CompareTo(object obj) { return string.Compare(ToString(), obj == null ? null : obj.ToString(), StringComparison.OrdinalIgnoreCase); }
        public override string ToString() { return id ?? "0x"; }
        internal SPContentTypeId NewChild() { return new SPContentTypeId(ToString() + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()); }
    }

    public static class SPBuiltInContentTypeId
    {
        public static readonly SPContentTypeId System = new SPContentTypeId("0x");
        public static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        public static readonly SPContentTypeId LinkToDocument = new SPContentTypeId("0x01010A");
        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
        public static readonly SPContentTypeId Task = new SPContentTypeId("0x0108");
        public static readonly SPContentTypeId Event = new SPContentTypeId("0x0102");
        public static readonly SPContentTypeId WorkflowHistory = new SPContentTypeId("0x0109");
    }

    public class SPContentType
    {
        internal SPContentTypeCollection Owner;
        public SPContentType(SPContentType parentContentType, SPContentTypeCollection parentCollection, string name)
            : this(parentContentType.Id.NewChild(), parentCollection, name) { }
        public SPContentType(SPContentTypeId contentTypeId, SPContentTypeCollection contentTypes, string name)
        {
            Id = contentTypeId;
            Owner = contentTypes;
            Name = name;
            FieldLinks = new SPFieldLinkCollection();
            Description = string.Empty;
            var parent = contentTypes == null ? null : FindParent(contentTypes);
            if (parent != null)
            {
                foreach (var link in parent.FieldLinks) FieldLinks.Add(link);
                Group = parent.Group;
                NewFormUrl = parent.NewFormUrl; EditFormUrl = parent.EditFormUrl; DisplayFormUrl = parent.DisplayFormUrl;
            }
        }
        private SPContentType FindParent(SPContentTypeCollection collection)
        {
            for (var id = Id.Parent; id.ToString().Length >= 2; id = id.Parent)
            {
                var hit = collection.Find(id);
                if (hit != null) return hit;
                if (id.ToString() == "0x") break;
            }
            return null;
        }

        public SPContentTypeId Id { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public bool Sealed { get; set; }
        public string NewFormUrl { get; set; }
        public string EditFormUrl { get; set; }
        public string DisplayFormUrl { get; set; }
        public SPFieldLinkCollection FieldLinks { get; private set; }
        public SPContentType Parent
        {
            get
            {
                if (Owner == null) return null;
                var parent = FindParent(Owner);
                if (parent == null && Owner.ListData != null) parent = FindParentIn(Owner.ListData.Web);
                return parent;
            }
        }
        private SPContentType FindParentIn(SPWebData web)
        {
            for (var w = web; w != null; w = w.Parent)
            {
                var hit = FindParent(w.ContentTypes);
                if (hit != null) return hit;
            }
            return null;
        }
        public SPList ParentList { get { return Owner != null && Owner.ListData != null ? Owner.ListContext : null; } }
        public SPWeb ParentWeb { get { return Owner == null ? null : Owner.Web; } }
        /// <summary>The columns the field links name, from the list or the webs above.</summary>
        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(Owner == null ? null : Owner.ListData, Owner == null ? null : Owner.WebData) { ContentType = this, ListContext = ParentList }; }
        }
        internal List<SPField> ResolveFields()
        {
            var result = new List<SPField>();
            foreach (var link in FieldLinks)
            {
                SPField field = null;
                if (Owner != null && Owner.ListData != null) field = Owner.ListData.Fields.FirstOrDefault(f => f.Id == link.Id);
                for (var w = Owner == null ? null : Owner.ListData != null ? Owner.ListData.Web : Owner.WebData; field == null && w != null; w = w.Parent)
                    field = w.Fields.FirstOrDefault(f => f.Id == link.Id);
                if (field != null) result.Add(field);
            }
            return result;
        }
        public void Update() { Update(false); }
        /// <summary>Keeps the changes; with updateChildren the field links and forms reach the list content types derived from it.</summary>
        public void Update(bool updateChildren)
        {
            // ReadOnly and Sealed are not checked here, unlike SharePoint, which throws when
            // updating such a content type; with updateChildren only the derived list content
            // types are changed, while SharePoint also pushes the changes to derived site content
            // types; without it nothing is saved beyond the in-memory object.
            if (!updateChildren || Owner == null || Owner.WebData == null) return;
            foreach (var web in Owner.WebData.Descendants())
                foreach (var list in web.Lists)
                    foreach (var child in list.ContentTypes.Where(c => c.Id.IsChildOf(Id) && c.Id != Id))
                    {
                        foreach (var link in FieldLinks)
                        {
                            child.FieldLinks.Add(link);
                            if (!list.Fields.Contains(link.Id)) { var f = ResolveFields().FirstOrDefault(x => x.Id == link.Id); if (f != null) list.Fields.Add(f); }
                        }
                        child.NewFormUrl = NewFormUrl; child.EditFormUrl = EditFormUrl; child.DisplayFormUrl = DisplayFormUrl;
                    }
        }
        /// <summary>
        /// The content type is removed even when lists or other content types still use or derive
        /// from it, unlike SharePoint, which refuses to delete a content type that is in use.
        /// </summary>
        public void Delete() { if (Owner != null) Owner.Remove(this); }

        internal static void AddBuiltInContentTypes(SPContentTypeCollection types)
        {
            var system = new SPContentType(SPBuiltInContentTypeId.System, types, "System") { Group = "_Hidden" };
            types.Attach(system);
            Action<SPContentTypeId, string, Guid[]> add = (id, name, fields) =>
            {
                var ct = new SPContentType(id, types, name) { Group = "_Hidden" };
                foreach (var f in fields) ct.FieldLinks.Add(new SPFieldLink(types.WebData.Fields[f]));
                types.Attach(ct);
            };
            add(SPBuiltInContentTypeId.Item, "Item", new[] { SPBuiltInFieldId.Title });
            add(SPBuiltInContentTypeId.Document, "Document", new[] { SPBuiltInFieldId.FileLeafRef });
            add(SPBuiltInContentTypeId.LinkToDocument, "Link to a Document", new[] { SPBuiltInFieldId.URL });
            add(SPBuiltInContentTypeId.Folder, "Folder", new[] { SPBuiltInFieldId.FileLeafRef });
            add(SPBuiltInContentTypeId.Task, "Task", new[] { SPBuiltInFieldId.TaskDueDate, SPBuiltInFieldId.TaskStatus });
            add(SPBuiltInContentTypeId.Event, "Event", new Guid[0]);
            add(SPBuiltInContentTypeId.WorkflowHistory, "Workflow History", new Guid[0]);
        }
    }

    /// <summary>The content types of a web or a list.</summary>
    public class SPContentTypeCollection : IEnumerable<SPContentType>
    {
        private readonly List<SPContentType> types = new List<SPContentType>();
        internal readonly SPListData ListData;
        internal readonly SPWebData WebData;
        internal SPList ListContext;
        internal SPContentTypeCollection(SPListData list, SPWebData web) { ListData = list; WebData = web; }

        internal SPWeb Web { get { return ListContext != null ? ListContext.ParentWeb : WebData != null ? new SPWeb(new SPSite(WebData.Site, null), WebData) : null; } }
        internal void Attach(SPContentType type) { if (type.Owner == null) type.Owner = this; types.Add(type); }
        internal void Remove(SPContentType type) { types.Remove(type); }
        internal SPContentType Find(SPContentTypeId id) { return types.FirstOrDefault(t => t.Id == id); }

        public int Count { get { return types.Count; } }
        public SPContentType this[int index] { get { return types[index]; } }
        public SPContentType this[SPContentTypeId id] { get { return Find(id); } }
        public SPContentType this[string name] { get { return types.FirstOrDefault(t => t.Name == name); } }

        /// <summary>Adds a site content type (to a web) or a list content type derived from one (to a list, with its columns).</summary>
        public SPContentType Add(SPContentType contentType)
        {
            if (ListData == null)
            {
                if (Find(contentType.Id) != null) throw new SPException("A duplicate content type \"" + contentType.Name + "\" was found.");
                contentType.Name = SPUtility.GetLocalizedString(contentType.Name, null, WebData.Language);
                contentType.Description = SPUtility.GetLocalizedString(contentType.Description, null, WebData.Language);
                contentType.Group = SPUtility.GetLocalizedString(contentType.Group, null, WebData.Language);
                contentType.Owner = this;
                types.Add(contentType);
                return contentType;
            }
            var listType = new SPContentType(contentType.Id.NewChild(), this, contentType.Name)
            {
                Description = contentType.Description, Group = contentType.Group,
                NewFormUrl = contentType.NewFormUrl, EditFormUrl = contentType.EditFormUrl, DisplayFormUrl = contentType.DisplayFormUrl
            };
            foreach (var link in contentType.FieldLinks) listType.FieldLinks.Add(link);
            foreach (var field in contentType.ResolveFields()) if (!ListData.Fields.Contains(field.Id)) ListData.Fields.Add(field);
            types.Add(listType);
            return listType;
        }
        /// <summary>The content type with the id, else the nearest one derived from it, else the nearest one it derives from.</summary>
        public SPContentTypeId BestMatch(SPContentTypeId contentTypeId)
        {
            var exact = Find(contentTypeId);
            if (exact != null) return exact.Id;
            var child = types.Where(t => t.Id.IsChildOf(contentTypeId)).OrderBy(t => t.Id.ToString().Length).FirstOrDefault();
            if (child != null) return child.Id;
            var parent = types.Where(t => contentTypeId.IsChildOf(t.Id)).OrderByDescending(t => t.Id.ToString().Length).FirstOrDefault();
            return parent != null ? parent.Id : SPContentTypeId.Empty;
        }
        public void Delete(SPContentTypeId id) { types.RemoveAll(t => t.Id == id); }
        public IEnumerator<SPContentType> GetEnumerator() { return types.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
