// Stand-in for SharePoint Server 2013 (lists and libraries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104,
        Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109, WorkflowHistory = 140, GanttTasks = 150,
        WorkflowTask = 171, TasksWithTimelineAndHierarchy = 171 + 0
    }
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    internal class SPListData
    {
        public Guid Id = Guid.NewGuid(), RootFolderId = Guid.NewGuid();
        public SPWebData Web;
        public string Title, Description = string.Empty, RootFolderName, ImageUrl = "/_layouts/15/images/itdl.png";
        public SPListTemplateType TemplateType;
        public bool Hidden, ContentTypesEnabled, EnableFolderCreation = true, EnableVersioning, EnableAttachments, DisableGridEditing, NavigateForFormsPages;
        public int ReadSecurity = 1, WriteSecurity = 1, NextItemId = 1;
        public SPFieldCollection Fields;
        public SPContentTypeCollection ContentTypes;
        public readonly List<SPView> Views = new List<SPView>();
        public readonly List<SPItemData> Items = new List<SPItemData>();
        public readonly Hashtable RootFolderProperties = new Hashtable();
        public SPRoleAssignmentData Assignments;
        public bool IsLibrary { get { return TemplateType == SPListTemplateType.DocumentLibrary || TemplateType == SPListTemplateType.PictureLibrary; } }
        public string RootFolderUrl { get { return SPUrl.Combine(Web.ServerRelativeUrl, RootFolderName); } }
    }

    /// <summary>A list or library, opened through a web.</summary>
    public class SPList : SPSecurableObject
    {
        internal readonly SPListData Data;
        private readonly SPWeb web;
        internal SPList(SPWeb web, SPListData data) { this.web = web; Data = data; }
        internal SPListItem Wrap(SPItemData item) { return new SPListItem(this, item); }

        public Guid ID { get { return Data.Id; } }
        public string Title { get { return Data.Title; } set { Data.Title = value; } }
        public string Description { get { return Data.Description; } set { Data.Description = value; } }
        public SPWeb ParentWeb { get { return web; } }
        public string ParentWebUrl { get { return web.ServerRelativeUrl; } }
        public SPListTemplateType BaseTemplate { get { return Data.TemplateType; } }
        public SPBaseType BaseType { get { return Data.IsLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; } }
        public bool Hidden { get { return Data.Hidden; } set { Data.Hidden = value; } }
        public bool ContentTypesEnabled { get { return Data.ContentTypesEnabled; } set { Data.ContentTypesEnabled = value; } }
        public bool EnableFolderCreation { get { return Data.EnableFolderCreation; } set { Data.EnableFolderCreation = value; } }
        public bool EnableVersioning { get { return Data.EnableVersioning; } set { Data.EnableVersioning = value; } }
        public bool EnableAttachments { get { return Data.EnableAttachments; } set { Data.EnableAttachments = value; } }
        public bool DisableGridEditing { get { return Data.DisableGridEditing; } set { Data.DisableGridEditing = value; } }
        public bool NavigateForFormsPages { get { return Data.NavigateForFormsPages; } set { Data.NavigateForFormsPages = value; } }
        public int ReadSecurity { get { return Data.ReadSecurity; } set { Data.ReadSecurity = value; } }
        public int WriteSecurity { get { return Data.WriteSecurity; } set { Data.WriteSecurity = value; } }
        public string ImageUrl { get { return Data.ImageUrl; } }
        public int ItemCount { get { return Data.Items.Count; } }
        public SPFolder RootFolder { get { return new SPFolder(this, null, Data.RootFolderUrl); } }
        public SPFieldCollection Fields { get { Data.Fields.ListContext = this; return Data.Fields; } }
        public SPContentTypeCollection ContentTypes { get { Data.ContentTypes.ListContext = this; return Data.ContentTypes; } }
        public SPViewCollection Views { get { return new SPViewCollection(this); } }
        public SPView DefaultView { get { return Data.Views.FirstOrDefault(v => v.DefaultView) ?? Data.Views.FirstOrDefault(); } }
        public string DefaultViewUrl { get { var v = DefaultView; return v == null ? Data.RootFolderUrl : v.ServerRelativeUrl; } }
        /// <summary>
        /// Each read gives a new, empty collection, and its Add does nothing, so no index is ever
        /// kept. In SharePoint, adding a field to FieldIndexes indexes that column of the list.
        /// </summary>
        public SPFieldIndexCollection FieldIndexes { get { return new SPFieldIndexCollection(); } }
        /// <summary>
        /// Each read gives a new, empty collection, so receivers added to it are not registered and
        /// are lost. SharePoint stores them with the list and runs them on item events.
        /// </summary>
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(); } }
        /// <summary>
        /// Each read gives a new, empty collection. SharePoint lists the workflows associated with
        /// the list.
        /// </summary>
        public SPWorkflowAssociationCollection WorkflowAssociations { get { return new SPWorkflowAssociationCollection(); } }
        /// <summary>All items below the root folder, folders left out.</summary>
        public SPListItemCollection Items { get { return GetItems(new SPQuery { ViewAttributes = "Scope=\"Recursive\"" }); } }
        public SPListItemCollection Folders { get { return new SPListItemCollection(this, Data.Items.Where(i => i.IsFolder).Select(Wrap).ToList()); } }

        internal override SPRoleAssignmentData OwnAssignments { get { return Data.Assignments; } set { Data.Assignments = value; } }
        internal override SPSecurableObject SecurityParent { get { return web; } }
        internal override SPWeb SecurityWeb { get { return web; } }

        public SPListItem GetItemById(int id)
        {
            var item = Data.Items.FirstOrDefault(i => i.Id == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return Wrap(item);
        }
        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            var item = Data.Items.FirstOrDefault(i => i.UniqueId == uniqueId);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return Wrap(item);
        }
        public SPListItemCollection GetItems(SPQuery query) { return new SPListItemCollection(this, SPCaml.Run(this, query)); }
        public SPListItemCollection GetItems(SPView view) { return GetItems(new SPQuery(view)); }
        /// <summary>
        /// The field names are ignored and every item is returned, as by Items. SharePoint limits
        /// the loaded fields to the named ones.
        /// </summary>
        public SPListItemCollection GetItems(params string[] fields) { return Items; }
        public SPListItem AddItem() { return AddItem(Data.RootFolderUrl, SPFileSystemObjectType.File, null); }
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType) { return AddItem(folderUrl, underlyingObjectType, null); }
        /// <summary>A new item (or folder) in the folder; it is kept on Update().</summary>
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            string folder = string.IsNullOrEmpty(folderUrl) ? Data.RootFolderUrl : folderUrl.StartsWith("/") ? folderUrl : SPUrl.Combine(web.ServerRelativeUrl, folderUrl);
            var data = new SPItemData { FolderUrl = folder.TrimEnd('/'), IsFolder = underlyingObjectType == SPFileSystemObjectType.Folder, Name = leafName };
            data.ContentTypeId = data.IsFolder ? SPBuiltInContentTypeId.Folder : Data.IsLibrary ? SPBuiltInContentTypeId.Document : SPBuiltInContentTypeId.Item;
            var best = Data.ContentTypes.BestMatch(data.ContentTypeId);
            if (best != SPContentTypeId.Empty) data.ContentTypeId = best;
            return new SPListItem(this, data) { IsNew = true };
        }
        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask) { return DoesUserHavePermissions(user.LoginName, permissionMask); }
        /// <summary>
        /// Does nothing here: the property setters write straight into the shared list data, so
        /// changes show at once. In SharePoint they are saved only by Update.
        /// </summary>
        public void Update() { }
        public void Update(bool bFromMigration) { }
        public void Delete() { web.Data.Lists.Remove(Data); }
        public override bool Equals(object obj) { var l = obj as SPList; return l != null && l.Data == Data; }
        public override int GetHashCode() { return Data.Id.GetHashCode(); }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, SPListData data) : base(web, data) { }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }
        private List<SPListData> Lists { get { return web.Data.Lists; } }
        internal static SPList Wrap(SPWeb web, SPListData data) { return data.IsLibrary ? new SPDocumentLibrary(web, data) : new SPList(web, data); }
        public int Count { get { return Lists.Count; } }
        public SPList this[int index] { get { return Wrap(web, Lists[index]); } }
        public SPList this[Guid id]
        {
            get
            {
                var data = Lists.FirstOrDefault(l => l.Id == id);
                if (data == null) throw new SPException("List does not exist.");
                return Wrap(web, data);
            }
        }
        public SPList this[string title]
        {
            get
            {
                var data = Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                if (data == null) throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                return Wrap(web, data);
            }
        }
        public SPList TryGetList(string listTitle) { var d = Lists.FirstOrDefault(l => l.Title == listTitle); return d == null ? null : Wrap(web, d); }
        public Guid Add(string title, string description, SPListTemplateType templateType) { return Add(title, description, title.Replace(" ", string.Empty), null, (int)templateType, "100"); }
        /// <summary>Creates a list at the web-relative URL; resource tokens in title and description are resolved in the web's language.</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            if (Lists.Any(l => string.Equals(l.RootFolderName, url, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            var data = new SPListData
            {
                Web = web.Data, RootFolderName = url.Trim('/'), TemplateType = (SPListTemplateType)templateType,
                Title = SPUtility.GetLocalizedString(title, null, web.Language), Description = SPUtility.GetLocalizedString(description, null, web.Language) ?? string.Empty
            };
            data.Fields = new SPFieldCollection(data, null);
            foreach (var id in SPField.ListBaseFields) data.Fields.Add(web.Site.RootWeb.Fields[id]);
            data.ContentTypes = new SPContentTypeCollection(data, null);
            var root = web.Site.RootWeb.ContentTypes;
            data.ContentTypes.Add(root[data.IsLibrary ? SPBuiltInContentTypeId.Document : SPBuiltInContentTypeId.Item]);
            data.ContentTypes.Add(root[SPBuiltInContentTypeId.Folder]);
            data.Views.Add(new SPView(data, Guid.NewGuid(), "All Items", (data.IsLibrary ? "Forms/" : string.Empty) + "AllItems.aspx", new StringCollection { "Title" }, string.Empty, 30, true, true));
            Lists.Add(data);
            return data.Id;
        }
        public void Delete(Guid id) { Lists.RemoveAll(l => l.Id == id); }
        public IEnumerator<SPList> GetEnumerator() { return Lists.ToList().Select(l => Wrap(web, l)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFieldIndex { public Guid Id { get; set; } }
    public class SPFieldIndexCollection : List<SPFieldIndex>
    {
        public void Add(SPField field) { }
    }

    public enum SPEventReceiverType { ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003 }
    public class SPEventReceiverDefinition
    {
        public Guid Id { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public SPEventReceiverType Type { get; set; }
        public int SequenceNumber { get; set; }
        /// <summary>
        /// Update and Delete do nothing in this stub. SharePoint saves or removes the receiver
        /// registration.
        /// </summary>
        public void Update() { }
        public void Delete() { }
    }
    public class SPEventReceiverDefinitionCollection : List<SPEventReceiverDefinition>
    {
        public void Add(SPEventReceiverType receiverType, string assembly, string className) { Add(new SPEventReceiverDefinition { Type = receiverType, Assembly = assembly, Class = className }); }
        public SPEventReceiverDefinition Add() { var d = new SPEventReceiverDefinition { Id = Guid.NewGuid() }; Add(d); return d; }
    }
    public class SPItemEventDataCollection : Hashtable { }
    public abstract class SPItemEventReceiver { }
}
