/*
 * Typed repository base for one SharePoint list, optionally restricted to a content type. Reads
 * build CAML queries, filtered by content type when one is set, run them against List and turn
 * each item into a new T through CreateEntity. There UpdateEntityBase fills the shared entity
 * fields and then the derived UpdateEntity fills the rest. Writes look the item up, let the
 * derived UpdateItem copy entity values onto it, and save while AllowUnsafeUpdates on the parent
 * web is switched on, putting the previous value back afterwards. ItemId links an entity to its
 * item: Add requires it unset, Update requires it set, and Delete and Recycle reset it to 0.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;

using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Extensions;
using System.Globalization;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Data
{
    public abstract class RepositoryBase<T> where T : EntityBase, new()
    {
        /// <summary>
        /// Populates all item properties with values from a entity object.
        /// </summary>
        /// <param name="item">The SPListItem object.</param>
        /// <param name="entity">The entity object.</param>
        protected abstract void UpdateItem(SPListItem item, T entity);

        /// <summary>
        /// Populates all entity properties with values from a SPListItem object.
        /// If item is <c>null</c> only permission-, property bag values and other non-SPListItem values will be applied.
        /// </summary>
        /// <param name="item">The SPListItem object (can be <c>null</c>).</param>
        /// <param name="entity">The entity object.</param>
        protected abstract void UpdateEntity(SPListItem item, T entity);

        /// <summary>
        /// Populates all entity properties of a specific version of a SPListItem object
        /// and specific properties of a SPListItem object (i.e. permission-, property bag values and other non-SPListItem values)
        /// and specific properties of a SPListItem object like ID or ContentType (but no versioned properties).
        /// </summary>
        /// <param name="version">The SPListItemVersion object.</param>
        /// <param name="item">The SPListItem object.</param>
        /// <param name="entity">The entity object.</param>
        protected abstract void UpdateEntity(SPListItemVersion version, SPListItem item, T entity);

        #region Constructors

        /// <summary>
        /// Without a content type id, no query adds a content-type filter and the derived
        /// UpdateItem leaves the content type alone.
        /// </summary>
        protected RepositoryBase(SPWeb web, string listUrl)
        {          
            this.List = web.GetListByWebRelativeUrl(listUrl);
            this.ContentTypeId = null;
        }

        /// <summary>
        /// IncludeChildContentTypes switches every content-type filter from an exact match on the
        /// list's best-matching content type to a BeginsWith prefix match on the given id.
        /// </summary>
        protected RepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
        {
            this.List = web.GetListByWebRelativeUrl(listUrl);
            this.ContentTypeId = contentTypeId;
            this.IncludeChildContentTypes = includeChildContentTypes;
        }

        protected RepositoryBase(SPList list)
        {
            this.List = list;
            this.ContentTypeId = null;
        }

        protected RepositoryBase(SPList list, SPContentTypeId contentTypeId, bool includeChildContentTypes)
        {
            this.List = list;
            this.ContentTypeId = contentTypeId;
            this.IncludeChildContentTypes = includeChildContentTypes;
        }

        #endregion
     
        #region Public methods and properties

        /// <summary>
        /// The SPList object linked with this repository.
        /// </summary>
        public SPList List { get; private set; }

        /// <summary>
        /// The SPContentTypeId linked with this repository.
        /// </summary>
        public SPContentTypeId? ContentTypeId { get; private set; }

        /// <summary>
        /// <c>true</c> if child content types of <see cref="ContentTypeId"/> are also returned when querying item collections.
        /// </summary>
        public bool IncludeChildContentTypes { get; private set; }

        /// <summary>
        /// CAML field reference collection.
        /// </summary>
        public string QueryViewFields { get; protected set; }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissions)
        {
            return this.List.DoesUserHavePermissions(user, permissions);
        }

        /// <summary>
        /// Returns null when the item is missing or is not of the repository's content type,
        /// because GetItemById queries with the content-type filter.
        /// </summary>
        public T GetEntityById(int itemId)
        {
            var item = this.GetItemById(itemId);
            if (item != null)
            {
                return this.CreateEntity(item);
            }

            return null;
        }

        /// <summary>
        /// A missing item or version id yields null. The entity's base fields come from the current
        /// item and its mapped fields from the version.
        /// </summary>
        public T GetEntityVersionById(int itemId, int versionId)
        {
            var item = this.GetItemById(itemId);
            if (item != null && item.Versions != null)
            {
                SPListItemVersion version = item.Versions.GetVersionFromID(versionId);
                if (version != null)
                {
                    return this.CreateEntityFromVersion(version, version.ListItem);
                }
            }

            return null;
        }

        public T GetEntityVersionById(int itemId, string versionLabel)
        {
            var item = this.GetItemById(itemId);
            if (item != null && item.Versions != null)
            {
                SPListItemVersion version = item.Versions.GetVersionFromLabel(versionLabel);
                if (version != null)
                {
                    return this.CreateEntityFromVersion(version, version.ListItem);
                }
            }

            return null;
        }

        /// <summary>
        /// Non-positive ids are dropped and duplicates removed; a null input or nothing left
        /// returns an empty array without running a query. Ids go into CAML In queries of up to 50
        /// values each, so 120 ids run three queries of 50, 50 and 20. Results are appended batch
        /// by batch in the order each query returns them.
        /// </summary>
        public T[] GetEntitiesByIds(IEnumerable<int> itemIds)
        {
            int[] distinctItemIds = new int[0];
            if (itemIds == null || ((distinctItemIds = (from n in itemIds where (n > 0) select n).Distinct().ToArray()).Length == 0))
            {
                return new T[0];
            }

            List<T> entities = new List<T>();
            for (int i = 0; i < distinctItemIds.Length; i += 50)
            {
                //Build CAML query string
                var itemIdString = string.Concat((from n in distinctItemIds.Skip(i).Take(50)
                                    select "<Value Type='Integer'>" + n.ToString(CultureInfo.InvariantCulture) + "</Value>"
                                   ).ToArray());
                var camlQuery = new SPQuery
                {
                    Query = "<Where><In><FieldRef Name='ID' /><Values>" + itemIdString + "</Values></In></Where>",
                    ViewAttributes = "Scope=\"RecursiveAll\" ModerationType=\"Moderator\"",
                    RowLimit = (uint)itemIdString.Length,
                    MeetingInstanceId = -2
                };
                // GetEntities(SPQuery) adds the content-type filter and the view fields to each
                // batch query.
                entities.AddRange(this.GetEntities(camlQuery));
            }

            return entities.ToArray();
        }

        /// <summary>
        /// Returns items from the list and all its subfolders (RecursiveAll), filtered to the
        /// content type when one is set.
        /// </summary>
        public virtual T[] GetEntities()
        {
            SPQuery camlQuery = new SPQuery
            {
                ViewAttributes = "Scope=\"RecursiveAll\""
            };

            //Append content type filter when necessary
            if(this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != "0x")
            {
                camlQuery.Query = string.Format("<Where><{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}></Where>",
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq", SPBuiltInFieldId.ContentTypeId,
                    this.IncludeChildContentTypes ? this.ContentTypeId.Value.ToString() : this.List.ContentTypes.BestMatch(this.ContentTypeId.Value).ToString());
            }

            return this.GetEntities(camlQuery);
        }

        /// <summary>
        /// The query is changed in place, because the content-type condition and the view fields
        /// are written into it. Passing the same SPQuery twice therefore adds the condition a
        /// second time.
        /// </summary>
        public virtual T[] GetEntities(SPQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            //Append content type filter when necessary
            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != "0x")
            {
                var originalQuery = query.Query ?? string.Empty;
                var contentTypeQuery = string.Format("<{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}>", 
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq", SPBuiltInFieldId.ContentTypeId,
                    (this.IncludeChildContentTypes ? ContentTypeId.Value.ToString() : this.List.ContentTypes.BestMatch(ContentTypeId.Value).ToString()));

                // For example, "<Where><Eq>…</Eq></Where>" becomes
                // "<Where><And>{filter}<Eq>…</Eq></And></Where>". A query without a Where element,
                // such as a bare OrderBy, gets the new Where placed in front of it.
                if (originalQuery.Contains("<Where>"))
                {
                    originalQuery = originalQuery.Replace("<Where>", "<Where><And>" + contentTypeQuery);
                    originalQuery = originalQuery.Replace("</Where>", "</And></Where>");
                }
                else
                {
                    originalQuery = "<Where>" + contentTypeQuery + "</Where>" + originalQuery;
                }

                query.Query = originalQuery;
            }

            //Append viewfields when necessary
            if (!string.IsNullOrEmpty(this.QueryViewFields))
            {
                var viewFields = this.QueryViewFields.Trim();
                if (viewFields != string.Empty)
                {
                    // ViewFieldsOnly limits each returned item to the listed fields.
                    query.ViewFields = viewFields;
                    query.ViewFieldsOnly = true;
                }
            }
            
            //Execute query configured query and convert the SPListItem to entity objects
            var items = List.GetItems(query);
            List<T> entities = new List<T>();
            foreach (SPListItem item in items)
            {
                entities.Add(this.CreateEntity(item));
            }

            return entities.ToArray();
        }

        public void Add(T entity)
        {
            this.Add(entity, null);
        }

        /// <summary>
        /// listRelativeUrl names a folder below the list root. It is trimmed of slashes and joined
        /// to the root folder URL, so the root "/sites/a/Lists/Tasks/" and "Sub/Folder/" give
        /// "/sites/a/Lists/Tasks/Sub/Folder". Null or whitespace adds the item at the root.
        /// </summary>
        public void Add(T entity, string listRelativeUrl)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Refuses an entity that is already linked to an item. Delete and Recycle reset ItemId
            // to 0, after which Add accepts the entity again.
            if (entity.ItemId > 0)
            {
                throw new ArgumentException("Entity is new and linked to an item (ItemId is set). You should build a new entity.", "entity");
            }

            #region Add item

            SPListItem item = null;
            if (!listRelativeUrl.IsNullOrWhitespace()) 
            {
                var fullUrl = this.List.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + listRelativeUrl.Trim('/');
                item = this.List.AddItem(fullUrl, SPFileSystemObjectType.File);
            }
            else
            {
                item = this.List.AddItem();
            }

            #endregion

            #region Store properties

            this.UpdateItem(item, entity);

            #endregion

            #region Save changes

            // The previous AllowUnsafeUpdates value is saved here and put back after the write
            // instead of being left switched on.
            var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;

            //Update item
            item.Update();

            // After the save, the new ID, content type, permissions and form URLs are copied back
            // to the entity. The derived UpdateEntity is not called, so mapped properties keep the
            // entity's own values.
            this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;

            //Update Entity
            this.UpdateEntityBase(item, entity);

            #endregion
        }

        /// <summary>
        /// Deletes the linked item and unlinks the entity, so the same entity can be passed to Add
        /// again.
        /// </summary>
        public void Delete(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            this.Delete(entity.ItemId);
            entity.ItemId = 0;
        }

        /// <summary>
        /// Unlike GetEntityById, this uses List.GetItemById, which applies no content-type filter.
        /// Its ArgumentException for a missing item is rethrown as ArgumentOutOfRangeException.
        /// </summary>
        public void Delete(int itemId)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("Entity cannot be linked to an item (ItemId is not set).", "entity");
            }

            SPListItem item = null;
            try
            {
                item = this.List.GetItemById(itemId);
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException("itemId", "Error deleting entity: An item with the ID '" + itemId.ToString() + "' does not exist.");
            }

            //Delete item
            var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;

            item.Delete();

            this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;
        }

        /// <summary>
        /// Returns the Guid from SPListItem.Recycle and, like Delete, resets ItemId.
        /// </summary>
        public Guid Recycle(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            var guid = this.Recycle(entity.ItemId);
            entity.ItemId = 0;

            return guid;
        }

        public Guid Recycle(int itemId)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("Entity cannot be linked to an item (ItemId is not set).", "entity");
            }

            SPListItem item = null;
            try
            {
                item = this.List.GetItemById(itemId);
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException("itemId", "Error recycling entity: An item with the ID '" + itemId.ToString() + "' does not exist.");
            }

            //Recycle item
            var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;

            Guid guid = item.Recycle();

            this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;

            return guid;
        }

        public void DeleteVersion(int itemId, int versionId)
        {
            this.DeleteOrRecycleVersion(itemId, versionId, false);
        }

        /// <summary>
        /// Recycling throws InvalidOperationException when the web's recycle bin is disabled;
        /// deleting has no such check.
        /// </summary>
        public void RecycleVersion(int itemId, int versionId)
        {
            this.DeleteOrRecycleVersion(itemId, versionId, true);
        }

        /// <summary>
        /// Does nothing when the item has no version collection, when the id matches no version, or
        /// when it matches the current version.
        /// </summary>
        public void RestoreVersion(int itemId, int versionId)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("Entity cannot be linked to an item (ItemId is not set).", "entity");
            }

            SPListItem item = null;
            try
            {
                item = this.List.GetItemById(itemId);
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException("itemId", "Error restoring entity version: An item with the ID '" + itemId.ToString() + "' does not exist.");
            }

            //Restore version
            if (item.Versions != null)
            {
                SPListItemVersion version = item.Versions.GetVersionFromID(versionId);
                if (version != null && !version.IsCurrentVersion)
                {
                    var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
                    this.List.ParentWeb.AllowUnsafeUpdates = true;

                    //Restore existing version
                    item.Versions.RestoreByID(version.VersionId);

                    this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;
                }
            }
        }

        public void Update(T entity)
        {
            this.Update(entity, false);
        }

        public void Update(T entity, bool systemUpdate)
        {
            this.Update(entity, systemUpdate, true);
        }

        /// <summary>
        /// incrementItemVersion is passed only to SystemUpdate; the plain Update path ignores it.
        /// The shorter overloads default to a plain Update.
        /// </summary>
        public void Update(T entity, bool systemUpdate, bool incrementItemVersion)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (entity.ItemId <= 0)
            {
                throw new ArgumentException("Entity cannot be linked to an item (ItemId is not set).", "entity");
            }

            SPListItem item = null;
            try
            {
                item = this.List.GetItemById(entity.ItemId);
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException("itemId", "Error updating entity: An item with the ID '" + entity.ItemId.ToString() + "' does not exist.");
            }

            #region Store properties

            // Mapped values are copied onto the freshly loaded item, overwriting its fields before
            // the save.
            this.UpdateItem(item, entity);

            #endregion

            #region Save changes

            var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;

            if (systemUpdate)
            {
                //Update item using SPListItem.SystemUpdate() method
                item.SystemUpdate(incrementItemVersion);
            }
            else
            {
                //Update item using SPListItem.Update() method
                item.Update();
            }

            this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;

            #endregion
        }

        #endregion

        #region Internal helpers

        /// <summary>
        /// Fills the EntityBase fields that every entity shares. The permission flags come from
        /// SPListItem.DoesUserHavePermissions for the current user.
        /// </summary>
        private void UpdateEntityBase(SPListItem item, T entity)
        {
            //Set single item properties
            entity.ItemId = item.ID;
            entity.ContentTypeId = (SPContentTypeId)item[SPBuiltInFieldId.ContentTypeId];

            entity.UserHasEditPermission = item.DoesUserHavePermissions(SPBasePermissions.EditListItems);
            entity.UserHasDeletePermission = item.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);

            entity.FormUrlDisplay = item.GetFormUrl(PAGETYPE.PAGE_DISPLAYFORM, true);
            entity.FormUrlEdit = item.GetFormUrl(PAGETYPE.PAGE_EDITFORM, true);
        }

        /// <summary>
        /// Filters by content type as well as by ID, so an item of another content type returns
        /// null rather than throwing. Zero or negative ids throw ArgumentException.
        /// </summary>
        private SPListItem GetItemById(int itemId)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("An item with the ID '" + itemId.ToString() + "' cannot exist.");
            }

            //Build CAML query string
            string camlQueryString = null;
            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != "0x")
            {
                camlQueryString = string.Format("<Where><And><{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}><Eq><FieldRef Name='ID' /><Value Type='Integer'>{3}</Value></Eq></And></Where>",
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq", SPBuiltInFieldId.ContentTypeId,
                    this.IncludeChildContentTypes ? this.ContentTypeId.ToString() : this.List.ContentTypes.BestMatch(this.ContentTypeId.Value).ToString(), 
                    itemId.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                camlQueryString = string.Format("<Where><Eq><FieldRef Name='ID' /><Value Type='Integer'>{0}</Value></Eq></Where>", itemId.ToString(CultureInfo.InvariantCulture));
            }

            //Execute configured query
            var query = new SPQuery
            {
                Query = camlQueryString,
                ViewAttributes = "Scope=\"RecursiveAll\" ModerationType=\"Moderator\"",
                RowLimit = 1,
                MeetingInstanceId = -2
            };
            var items = this.List.GetItems(query);
            if (items.Count <= 0)
            {
                return null;
            }

            return items[0];
        }

        /// <summary>
        /// Base fields are set first, and then the derived UpdateEntity fills the mapped
        /// properties.
        /// </summary>
        private T CreateEntity(SPListItem item)
        {
            if (item == null)
            {
                return null;
            }

            var entity = (T)Activator.CreateInstance(typeof(T));
            this.UpdateEntityBase(item, entity);
            this.UpdateEntity(item, entity);

            return entity;
        }

        private T CreateEntityFromVersion(SPListItemVersion version, SPListItem item)
        {
            if (version == null)
            {
                return null;
            }

            var entity = (T)Activator.CreateInstance(typeof(T));
            this.UpdateEntityBase(item, entity);
            this.UpdateEntity(version, item, entity);
            
            return entity;
        }

        /// <summary>
        /// Shared by DeleteVersion and RecycleVersion. The current version is never removed, and an
        /// unknown version id is silently ignored.
        /// </summary>
        private void DeleteOrRecycleVersion(int itemId, int versionId, bool recycle)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("Entity cannot be linked to an item (ItemId is not set).", "entity");
            }

            if (recycle && !this.List.ParentWeb.RecycleBinEnabled)
            {
                throw new InvalidOperationException("Cannot recycle entity because recycle bin is disabled at \"" + this.List.ParentWeb.Url);
            }

            SPListItem item = null;
            try
            {
                item = this.List.GetItemById(itemId);
            }
            catch (ArgumentException)
            {
                throw new ArgumentOutOfRangeException("itemId", "Error deleting or recycling entity version: An item with the ID '" + itemId.ToString() + "' does not exist.");
            }

            if (item.Versions != null)
            {
                SPListItemVersion version = item.Versions.GetVersionFromID(versionId);
                if (version != null && !version.IsCurrentVersion)
                {
                    var currentAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
                    this.List.ParentWeb.AllowUnsafeUpdates = true;

                    //Delete version
                    if (recycle)
                    {
                        version.Recycle();
                    }
                    else
                    {
                        version.Delete();
                    }

                    this.List.ParentWeb.AllowUnsafeUpdates = currentAllowUnsafeUpdates;
                }
            }
        }

        #endregion
    }
}
