// Stand-in for SharePoint Server 2013 (list items, their versions, folders and files).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }

    internal class SPItemData
    {
        public int Id;
        public Guid UniqueId = Guid.NewGuid();
        public string Name, FolderUrl;
        public bool IsFolder;
        public SPContentTypeId ContentTypeId;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public Hashtable Properties = new Hashtable();
        public byte[] Content;
        public DateTime Created = DateTime.Now, Modified = DateTime.Now;
        public int AuthorId, EditorId, Version;
        public readonly List<SPVersionData> Versions = new List<SPVersionData>();
        public SPRoleAssignmentData Assignments;
        public string ServerRelativeUrl { get { return FolderUrl + "/" + Name; } }
    }
    internal class SPVersionData
    {
        public int VersionId;
        public DateTime Created;
        public int CreatedById;
        public Dictionary<string, object> Values;
    }

    /// <summary>A list item opened through a list; changes are kept on Update().</summary>
    public class SPListItem : SPSecurableObject
    {
        internal readonly SPItemData Data;
        private readonly SPList list;
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>();
        internal bool IsNew;
        internal SPListItem(SPList list, SPItemData data) { this.list = list; Data = data; }

        public SPList ParentList { get { return list; } }
        public SPWeb Web { get { return list.ParentWeb; } }
        public int ID { get { return Data.Id; } }
        public Guid UniqueId { get { return Data.UniqueId; } }
        public string Name { get { return Data.Name; } }
        public string DisplayName { get { return Data.IsFolder || list.Data.IsLibrary ? Data.Name : Title; } }
        public string Title { get { return Convert.ToString(this["Title"]); } }
        /// <summary>The web-relative URL.</summary>
        public string Url { get { return ServerRelativeUrl.Substring(Web.ServerRelativeUrl.TrimEnd('/').Length + 1); } }
        internal string ServerRelativeUrl { get { return Data.Name == null ? Data.FolderUrl + "/" + Data.Id + "_.000" : Data.ServerRelativeUrl; } }
        public SPFileSystemObjectType FileSystemObjectType { get { return Data.IsFolder ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File; } }
        public SPFolder Folder { get { return Data.IsFolder ? new SPFolder(list, Data, Data.ServerRelativeUrl) : null; } }
        public SPFile File { get { return !Data.IsFolder && list.Data.IsLibrary ? new SPFile(this) : null; } }
        public SPContentTypeId ContentTypeId { get { return Data.ContentTypeId; } }
        public SPContentType ContentType { get { return list.ContentTypes[Data.ContentTypeId]; } }
        public SPFieldCollection Fields { get { return list.Fields; } }
        public Hashtable Properties { get { return Data.Properties; } }
        public SPListItemVersionCollection Versions { get { return new SPListItemVersionCollection(this); } }
        /// <summary>
        /// Always true here. In SharePoint it depends on whether a major version has been
        /// published.
        /// </summary>
        public bool HasPublishedVersion { get { return true; } }

        internal override SPRoleAssignmentData OwnAssignments { get { return Data.Assignments; } set { Data.Assignments = value; } }
        internal override SPSecurableObject SecurityParent
        {
            get
            {
                var folder = list.Data.Items.FirstOrDefault(i => i.IsFolder && i != Data && string.Equals(i.ServerRelativeUrl, Data.FolderUrl, StringComparison.OrdinalIgnoreCase));
                return folder != null ? (SPSecurableObject)list.Wrap(folder) : list;
            }
        }
        internal override SPWeb SecurityWeb { get { return list.ParentWeb; } }

        public object this[Guid fieldId] { get { return Get(list.Fields[fieldId]); } set { Set(list.Fields[fieldId], value); } }
        public object this[string fieldName]
        {
            get
            {
                SPField field = list.Fields.FirstOrDefault(f => f.InternalName == fieldName) ?? list.Fields.FirstOrDefault(f => f.Title == fieldName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                return Get(field);
            }
            set
            {
                SPField field = list.Fields.FirstOrDefault(f => f.InternalName == fieldName) ?? list.Fields.FirstOrDefault(f => f.Title == fieldName);
                if (field == null) throw new ArgumentException("Value does not fall within the expected range.");
                Set(field, value);
            }
        }
        public object this[int index] { get { return Get(list.Fields[index]); } set { Set(list.Fields[index], value); } }

        /// <summary>The value of a column: the built-in ones from the item, calculated ones by formula, the others as stored.</summary>
        internal object Get(SPField field)
        {
            object value;
            if (pending.TryGetValue(field.InternalName, out value)) return value;
            switch (field.InternalName)
            {
                case "ID": return Data.Id;
                case "FileLeafRef": return Data.Name;
                case "FileRef": return ServerRelativeUrl;
                case "FileDirRef": return Data.FolderUrl;
                case "FSObjType": return Data.IsFolder ? "1" : "0";
                case "UniqueId": return Data.UniqueId.ToString("B");
                case "ContentTypeId": return Data.ContentTypeId;
                case "ContentType": var ct = ContentType; return ct == null ? null : ct.Name;
                case "Created": return Data.Created;
                case "Modified": return Data.Modified;
                case "_UIVersion": return Data.Version * 512;
                case "Author": return UserValue(Data.AuthorId);
                case "Editor": return UserValue(Data.EditorId);
                case "FileSizeDisplay": return Data.Content == null ? null : Data.Content.Length.ToString(CultureInfo.InvariantCulture);
            }
            var calculated = field as SPFieldCalculated;
            if (calculated != null) return SPFormula.Evaluate(calculated, this);
            Data.Values.TryGetValue(field.InternalName, out value);
            if (field is SPFieldUser && value is string) return string.Join(";#", new SPFieldLookupValueCollection((string)value).Select(v => UserValue(v.LookupId) ?? v.ToString()));
            return value;
        }
        private string UserValue(int id)
        {
            var user = list.ParentWeb.Data.Site.Users.FirstOrDefault(u => u.Id == id);
            return user == null ? null : user.Id + ";#" + user.Name;
        }
        private void Set(SPField field, object value)
        {
            switch (field.InternalName)
            {
                case "FileLeafRef": pending["FileLeafRef"] = value == null ? null : value.ToString(); return;
                case "ContentTypeId": Data.ContentTypeId = value is SPContentTypeId ? (SPContentTypeId)value : new SPContentTypeId(Convert.ToString(value)); return;
                case "Author": case "Editor":
                    int id = value is SPFieldUserValue ? ((SPFieldUserValue)value).LookupId : value is SPUser ? ((SPUser)value).ID : new SPFieldLookupValue(Convert.ToString(value)).LookupId;
                    if (field.InternalName == "Author") Data.AuthorId = id; else Data.EditorId = id;
                    return;
                case "Created": Data.Created = Convert.ToDateTime(value, CultureInfo.InvariantCulture); return;
                case "Modified": Data.Modified = Convert.ToDateTime(value, CultureInfo.InvariantCulture); return;
            }
            if (value is SPUser) value = ((SPUser)value).ID + ";#" + ((SPUser)value).Name;
            pending[field.InternalName] = field.ToStored(value);
        }

        public void Update() { Commit(true, true); }
        public void SystemUpdate() { Commit(false, false); }
        public void SystemUpdate(bool incrementListItemVersion) { Commit(false, incrementListItemVersion); }
        public void UpdateOverwriteVersion() { Commit(true, false); }

        /// <summary>Keeps the pending values; a new item gets its id, name and (in a library folder) its place.</summary>
        private void Commit(bool touch, bool newVersion)
        {
            var token = list.ParentWeb.Site.Token;
            int userId = token != null ? list.ParentWeb.Data.Site.EnsureUser(token.LoginName).Id : 0;
            object name;
            if (pending.TryGetValue("FileLeafRef", out name)) { Rename(Convert.ToString(name)); pending.Remove("FileLeafRef"); }
            foreach (var pair in pending) Data.Values[pair.Key] = pair.Value;
            pending.Clear();
            if (IsNew)
            {
                Data.Id = list.Data.NextItemId++;
                Data.AuthorId = Data.AuthorId == 0 ? userId : Data.AuthorId;
                Data.EditorId = Data.EditorId == 0 ? userId : Data.EditorId;
                if (Data.Name == null && Data.IsFolder) Data.Name = Convert.ToString(Data.Values.ContainsKey("Title") ? Data.Values["Title"] : Data.Id);
                if (Data.Name == null && list.Data.IsLibrary) Data.Name = Data.Id + "_.000";
                list.Data.Items.Add(Data);
                IsNew = false;
            }
            else if (touch) { Data.Modified = DateTime.Now; Data.EditorId = userId; }
            // A version is recorded whether or not the list has versioning enabled. SharePoint
            // keeps just the current version when versioning is off.
            if (newVersion || Data.Versions.Count == 0)
            {
                Data.Version++;
                Data.Versions.Add(new SPVersionData { VersionId = Data.Version * 512, Created = DateTime.Now, CreatedById = userId, Values = new Dictionary<string, object>(Data.Values) });
            }
            else Data.Versions[Data.Versions.Count - 1].Values = new Dictionary<string, object>(Data.Values);
        }

        /// <summary>Renames the item; a folder's contents move with it.</summary>
        internal void Rename(string newName)
        {
            if (newName == Data.Name) return;
            if (Data.Name != null && Data.IsFolder)
            {
                string oldUrl = Data.ServerRelativeUrl, newUrl = Data.FolderUrl + "/" + newName;
                foreach (var child in list.Data.Items.Where(i => SPUrl.IsUnder(i.FolderUrl, oldUrl)))
                    child.FolderUrl = newUrl + child.FolderUrl.Substring(oldUrl.Length);
            }
            Data.Name = newName;
        }

        public void Delete()
        {
            if (Data.IsFolder) list.Data.Items.RemoveAll(i => SPUrl.IsUnder(i.FolderUrl, Data.ServerRelativeUrl));
            list.Data.Items.Remove(Data);
        }
        /// <summary>Moves the item (and a folder's contents) into the site's recycle bin.</summary>
        public Guid Recycle()
        {
            var removed = list.Data.Items.Where(i => i == Data || (Data.IsFolder && SPUrl.IsUnder(i.FolderUrl, Data.ServerRelativeUrl))).ToList();
            foreach (var item in removed) list.Data.Items.Remove(item);
            var listData = list.Data;
            list.ParentWeb.Data.Site.RecycleBin.Add(new SPRecycleBinEntry { Url = ServerRelativeUrl, Item = Data, Restore = () => listData.Items.AddRange(removed) });
            return Data.UniqueId;
        }
        public string GetFormattedValue(string fieldName) { return Fields.GetField(fieldName).GetFieldValueAsText(this[fieldName]); }
        public override bool Equals(object obj) { var i = obj as SPListItem; return i != null && i.Data == Data; }
        public override int GetHashCode() { return Data.UniqueId.GetHashCode(); }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;
        internal SPListItemCollection(SPList list, List<SPListItem> items) { this.list = list; this.items = items; }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
        public SPList List { get { return list; } }
        public SPListItem Add() { return list.AddItem(); }
        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName) { return list.AddItem(folderUrl, underlyingObjectType, leafName); }
        public SPListItem GetItemById(int id) { return list.GetItemById(id); }
        public void Delete(int index) { items[index].Delete(); items.RemoveAt(index); }
        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItemVersion
    {
        private readonly SPListItem item;
        internal readonly SPVersionData Data;
        internal SPListItemVersion(SPListItem item, SPVersionData data) { this.item = item; Data = data; }
        public SPListItem ListItem { get { return item; } }
        public int VersionId { get { return Data.VersionId; } }
        /// <summary>
        /// Only major labels are formed here, from VersionId / 512 (1536 gives "3.0"). SharePoint
        /// also gives minor labels such as "3.1".
        /// </summary>
        public string VersionLabel { get { return (Data.VersionId / 512) + ".0"; } }
        public bool IsCurrentVersion { get { return item.Data.Versions.LastOrDefault() == Data; } }
        public DateTime Created { get { return Data.Created; } }
        public SPFieldUserValue CreatedBy
        {
            get { var u = item.Web.Data.Site.Users.FirstOrDefault(x => x.Id == Data.CreatedById); return u == null ? null : new SPFieldUserValue(item.Web, u.Id, u.Name); }
        }
        public SPFieldCollection Fields { get { return item.Fields; } }
        public object this[string fieldName] { get { object v; return Data.Values.TryGetValue(fieldName, out v) ? v : null; } }
        public object this[int index] { get { return this[item.Fields[index].InternalName]; } }
        public void Delete() { item.Data.Versions.Remove(Data); }
        /// <summary>
        /// Only deletes the version. SharePoint moves it to the recycle bin.
        /// </summary>
        public void Recycle() { Delete(); }
    }

    public class SPListItemVersionCollection : IEnumerable<SPListItemVersion>
    {
        private readonly SPListItem item;
        internal SPListItemVersionCollection(SPListItem item) { this.item = item; }
        private IEnumerable<SPListItemVersion> Newest { get { return item.Data.Versions.AsEnumerable().Reverse().Select(v => new SPListItemVersion(item, v)); } }
        public int Count { get { return item.Data.Versions.Count; } }
        public SPListItemVersion this[int index] { get { return Newest.ElementAt(index); } }
        public SPListItemVersion GetVersionFromID(int versionId) { return Newest.FirstOrDefault(v => v.VersionId == versionId); }
        public SPListItemVersion GetVersionFromLabel(string versionLabel) { return Newest.FirstOrDefault(v => v.VersionLabel == versionLabel); }
        public void RestoreByID(int id)
        {
            var version = GetVersionFromID(id);
            if (version == null) throw new ArgumentException("Version not found.");
            foreach (var pair in version.Data.Values) item.Data.Values[pair.Key] = pair.Value;
            item.Update();
        }
        public IEnumerator<SPListItemVersion> GetEnumerator() { return Newest.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
