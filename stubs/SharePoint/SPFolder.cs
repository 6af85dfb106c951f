// Stand-in for SharePoint Server 2013 (folders and files with their bytes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>A folder: a list's root folder, a folder item, or (not existing) a URL with nothing there.</summary>
    public class SPFolder
    {
        private readonly SPList list;
        private readonly SPItemData item;
        private readonly SPWeb web;
        private readonly string url;
        internal SPFolder(SPList list, SPItemData item, string serverRelativeUrl) { this.list = list; this.item = item; web = list.ParentWeb; url = serverRelativeUrl.TrimEnd('/'); }
        internal SPFolder(SPWeb web, string serverRelativeUrl) { this.web = web; url = serverRelativeUrl.TrimEnd('/'); }

        public bool Exists { get { return list != null && (item == null ? list.ParentWeb.Data.Lists.Contains(list.Data) : list.Data.Items.Contains(item)); } }
        public string Name { get { return item != null ? item.Name : url.Split('/').Last(); } }
        public string ServerRelativeUrl { get { return item != null ? item.ServerRelativeUrl : url.Length == 0 ? "/" : url; } }
        public string Url { get { string s = ServerRelativeUrl, w = web.ServerRelativeUrl.TrimEnd('/'); return s.Length > w.Length ? s.Substring(w.Length + 1) : string.Empty; } }
        public SPListItem Item { get { return item == null ? null : list.Wrap(item); } }
        public SPWeb ParentWeb { get { return web; } }
        public Guid ParentListId { get { return list == null ? Guid.Empty : list.ID; } }
        public Guid UniqueId { get { return item != null ? item.UniqueId : list != null ? list.Data.RootFolderId : Guid.Empty; } }
        public SPDocumentLibrary DocumentLibrary { get { return list as SPDocumentLibrary; } }
        public SPFolder ParentFolder
        {
            get
            {
                if (item == null) return web.RootFolder;
                return web.GetFolder(item.FolderUrl);
            }
        }
        /// <summary>The folder's property bag (kept with the folder).</summary>
        public Hashtable Properties { get { return item != null ? item.Properties : list != null ? list.Data.RootFolderProperties : new Hashtable(); } }
        public string WelcomePage { get; set; }
        private IEnumerable<SPItemData> Children { get { return list == null ? Enumerable.Empty<SPItemData>() : list.Data.Items.Where(i => string.Equals(i.FolderUrl, ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)); } }
        public int ItemCount { get { return Children.Count(); } }
        public SPFileCollection Files { get { return new SPFileCollection(this); } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }
        internal SPList List { get { return list; } }

        /// <summary>
        /// Update does nothing in this stub, unlike SharePoint, which saves the folder's changes;
        /// WelcomePage therefore lives only on this SPFolder object, and Properties changes last
        /// only where the table belongs to an item or list.
        /// </summary>
        public void Update() { }
        public void Delete() { if (item != null) list.Wrap(item).Delete(); }
        public Guid Recycle() { return item != null ? list.Wrap(item).Recycle() : Guid.Empty; }
        /// <summary>Moves (renames) the folder to the new URL in the same list.</summary>
        public void MoveTo(string strNewUrl)
        {
            if (item == null) throw new InvalidOperationException("A root folder cannot be moved.");
            string target = strNewUrl.StartsWith("/") ? strNewUrl : SPUrl.Combine(web.ServerRelativeUrl, strNewUrl);
            string folder = target.Substring(0, target.LastIndexOf('/'));
            var wrapped = list.Wrap(item);
            wrapped.Rename(target.Substring(target.LastIndexOf('/') + 1));
            item.FolderUrl = folder;
        }
        internal SPListItem AddItem(bool isFolder, string name)
        {
            if (list == null || !Exists) throw new FileNotFoundException("The folder " + url + " does not exist.");
            var newItem = list.AddItem(ServerRelativeUrl, isFolder ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File, name);
            return newItem;
        }
        internal IEnumerable<SPItemData> ChildItems { get { return Children; } }
    }

    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPFolder parent;
        internal SPFolderCollection(SPFolder parent) { this.parent = parent; }
        private IEnumerable<SPFolder> Folders { get { return parent.ChildItems.Where(i => i.IsFolder).Select(i => new SPFolder(parent.List, i, i.ServerRelativeUrl)); } }
        public int Count { get { return Folders.Count(); } }
        public SPFolder this[int index] { get { return Folders.ElementAt(index); } }
        public SPFolder this[string name] { get { return Folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        /// <summary>Creates a folder (the URL's last segment) in this folder.</summary>
        public SPFolder Add(string strUrl)
        {
            // Only the last segment of the URL is used and the folder is always made inside this
            // folder, whereas SharePoint takes the whole URL as the new folder's location.
            string name = strUrl.TrimEnd('/').Split('/').Last();
            var existing = this[name];
            if (existing != null) return existing;
            var item = parent.AddItem(true, name);
            item.Update();
            return item.Folder;
        }
        public IEnumerator<SPFolder> GetEnumerator() { return Folders.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A file in a library, with its bytes.</summary>
    public class SPFile
    {
        private readonly SPListItem item;
        private readonly SPWeb web;
        private readonly string url;
        internal SPFile(SPListItem item) { this.item = item; web = item.Web; }
        private readonly SPView view;
        internal SPFile(SPWeb web, string serverRelativeUrl) { this.web = web; url = serverRelativeUrl; }
        /// <summary>A list view's page.</summary>
        internal SPFile(SPWeb web, SPView view) : this(web, view.ServerRelativeUrl) { this.view = view; }

        public bool Exists { get { return view != null ? view.ParentList.Views.Contains(view) : item != null && item.ParentList.Data.Items.Contains(item.Data); } }
        public string Name { get { return item != null ? item.Data.Name : url.Split('/').Last(); } }
        public string ServerRelativeUrl { get { return item != null ? item.Data.ServerRelativeUrl : url; } }
        public string Url { get { return item != null ? item.Url : url; } }
        public SPListItem Item { get { return item; } }
        public SPWeb Web { get { return web; } }
        public Guid UniqueId { get { return item != null ? item.UniqueId : Guid.Empty; } }
        public long Length { get { return item != null && item.Data.Content != null ? item.Data.Content.LongLength : 0; } }
        public DateTime TimeCreated { get { return item != null ? item.Data.Created.ToUniversalTime() : DateTime.MinValue; } }
        public DateTime TimeLastModified { get { return item != null ? item.Data.Modified.ToUniversalTime() : DateTime.MinValue; } }
        public string Title { get { return item == null ? null : Convert.ToString(item["Title"]); } }
        public SPUser Author { get { return UserById(item == null ? 0 : item.Data.AuthorId); } }
        public SPUser ModifiedBy { get { return UserById(item == null ? 0 : item.Data.EditorId); } }
        private SPUser UserById(int id) { var u = web.Data.Site.Users.FirstOrDefault(x => x.Id == id); return u == null ? null : new SPUser(u, web); }
        public SPFolder ParentFolder { get { return web.GetFolder(item != null ? item.Data.FolderUrl : url.Substring(0, Math.Max(0, url.LastIndexOf('/')))); } }
        public SPDocumentLibrary DocumentLibrary { get { return item == null ? null : item.ParentList as SPDocumentLibrary; } }
        public Hashtable Properties { get { return item != null ? item.Data.Properties : new Hashtable(); } }

        public byte[] OpenBinary()
        {
            if (!Exists) throw new FileNotFoundException("File Not Found.", url);
            if (!item.DoesUserHavePermissions(SPBasePermissions.OpenItems)) throw new UnauthorizedAccessException("Access denied.");
            return (byte[])(item.Data.Content ?? new byte[0]).Clone();
        }
        public Stream OpenBinaryStream() { return new MemoryStream(OpenBinary(), false); }
        public void SaveBinary(byte[] file) { item.Data.Content = (byte[])file.Clone(); item.Data.Modified = DateTime.Now; }
        public void Delete() { if (item != null) item.Delete(); }
        public Guid Recycle() { return item != null ? item.Recycle() : Guid.Empty; }
        public void MoveTo(string newUrl) { MoveTo(newUrl, false); }
        /// <summary>Moves the file to another URL in the same library.</summary>
        public void MoveTo(string newUrl, bool bOverWrite)
        {
            if (view != null)
            {
                string root = view.ServerRelativeUrl.Substring(0, view.ServerRelativeUrl.Length - view.PageName.Length);
                string page = newUrl.StartsWith("/") ? newUrl : SPUrl.Combine(web.ServerRelativeUrl, newUrl);
                if (!page.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new SPException("A view page can only move within its list.");
                view.PageName = page.Substring(root.Length);
                return;
            }
            string target = newUrl.StartsWith("/") ? newUrl : SPUrl.Combine(web.ServerRelativeUrl, newUrl);
            var existing = item.ParentList.Data.Items.FirstOrDefault(i => i != item.Data && string.Equals(i.ServerRelativeUrl, target, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!bOverWrite) throw new SPException("A file with the name " + target + " already exists.");
                item.ParentList.Data.Items.Remove(existing);
            }
            item.Data.FolderUrl = target.Substring(0, target.LastIndexOf('/'));
            item.Data.Name = target.Substring(target.LastIndexOf('/') + 1);
        }
    }

    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPFolder folder;
        internal SPFileCollection(SPFolder folder) { this.folder = folder; }
        private IEnumerable<SPFile> Files { get { return folder.ChildItems.Where(i => !i.IsFolder).Select(i => new SPFile(folder.List.Wrap(i))); } }
        public int Count { get { return Files.Count(); } }
        public SPFile this[int index] { get { return Files.ElementAt(index); } }
        public SPFile this[string urlOfFile]
        {
            get
            {
                string name = urlOfFile.Split('/').Last();
                var file = Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (file == null) throw new ArgumentException("The file " + urlOfFile + " does not exist.");
                return file;
            }
        }
        public SPFile Add(string urlOfFile, byte[] file) { return Add(urlOfFile, file, false); }
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite) { return Add(urlOfFile, new MemoryStream(file), null, overwrite); }
        public SPFile Add(string urlOfFile, Stream file, bool overwrite) { return Add(urlOfFile, file, null, overwrite); }
        /// <summary>
        /// requireWebFilePermissions is ignored in this stub, whereas SharePoint uses it to decide
        /// which permissions the upload requires.
        /// </summary>
        public SPFile Add(string urlOfFile, Stream file, Hashtable properties, bool overwrite, bool requireWebFilePermissions) { return Add(urlOfFile, file, properties, overwrite); }
        /// <summary>Stores the stream's bytes as a file of this folder; its properties are set as item values where a column has that name.</summary>
        public SPFile Add(string urlOfFile, Stream file, Hashtable properties, bool overwrite)
        {
            // Only the last URL segment is used, so the file always goes into this folder whatever
            // path the URL names, whereas SharePoint places it at the URL given.
            string name = urlOfFile.Split('/').Last();
            var existing = Files.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null && !overwrite) throw new SPException("A file with the name " + existing.ServerRelativeUrl + " already exists.");
            var buffer = new MemoryStream();
            file.CopyTo(buffer);
            SPListItem item;
            if (existing != null) { item = existing.Item; item.Data.Content = buffer.ToArray(); }
            else
            {
                item = folder.AddItem(false, name);
                item.Data.Content = buffer.ToArray();
            }
            if (properties != null)
                foreach (DictionaryEntry p in properties)
                {
                    string key = Convert.ToString(p.Key);
                    if (folder.List.Fields.ContainsField(key)) item[key] = p.Value; else item.Data.Properties[key] = p.Value;
                }
            item.Update();
            return item.File;
        }
        public void Delete(string urlOfFile) { this[urlOfFile].Delete(); }
        public IEnumerator<SPFile> GetEnumerator() { return Files.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
