/*
 * Maps the items of one SharePoint list to entity objects of type T, optionally limited to one
 * content type. Reads build CAML queries, and when a non-root content type is set they add a
 * content type condition: BeginsWith on the configured id when child types are included, otherwise
 * Eq on the list's best match for that id. Every item read is turned into an entity by
 * CreateEntity, which fills the shared base fields first and then calls the subclass hook
 * UpdateEntity. Writes look the item up, let the subclass copy entity values into it through
 * UpdateItem, and save it with AllowUnsafeUpdates set to true on the parent web, then set back to
 * its earlier value.
 */
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Quabeno.Tools.SharePoint.Data
{
    /// <summary>
    /// T needs a parameterless constructor because CreateEntity builds each entity with new T()
    /// before filling it.
    /// </summary>
    internal abstract class RepositoryBase<T> where T : EntityBase, new()
    {
        public SPList List { get; private set; }

        public SPContentTypeId? ContentTypeId { get; private set; }

        public bool IncludeChildContentTypes { get; private set; }

        /// <summary>
        /// When this is not blank, GetEntities(SPQuery) sets it as the query's ViewFields with
        /// ViewFieldsOnly, so only the listed fields come back for UpdateEntity to read.
        /// </summary>
        public string QueryViewFields { get; protected set; }

        protected RepositoryBase(SPWeb web, string listUrl)
        {
            this.List = web.GetListByWebRelativeUrl(listUrl);
            // A null content type id turns off all content type filtering, and
            // IncludeChildContentTypes keeps its default of false.
            this.ContentTypeId = null;
        }

        /// <summary>
        /// Passing the root content type id here behaves like passing none, because every query
        /// builder skips the filter when the id equals SPContentTypeId.Root.
        /// </summary>
        protected RepositoryBase(SPWeb web, string listUrl, SPContentTypeId contentTypeId, bool includeChildContentTypes)
        {
            this.List = web.GetListByWebRelativeUrl(listUrl);
            this.ContentTypeId = contentTypeId;
            this.IncludeChildContentTypes = includeChildContentTypes;
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissions)
        {
            return this.List.DoesUserHavePermissions(user, permissions);
        }

        /// <summary>
        /// Returns null when no item matches, including an existing item of another content type,
        /// because the private GetItemById applies the content type filter. An itemId of zero or
        /// less throws ArgumentException.
        /// </summary>
        public T GetEntityById(Int32 itemId)
        {
            SPListItem item = this.GetItemById(itemId);
            return item != null ? this.CreateEntity(item) : default(T);
        }

        /// <summary>
        /// The item is found with the same content type filter, and the chosen version's ListItem
        /// is mapped like a normal item. Null comes back when the item, its version collection or
        /// that version is missing.
        /// </summary>
        public T GetEntityVersionById(Int32 itemId, Int32 versionId)
        {
            SPListItem item = this.GetItemById(itemId);
            if (item != null && item.Versions != null)
            {
                var version = item.Versions.GetVersionFromID(versionId);
                if (version != null && version.ListItem != null)
                {
                    return this.CreateEntity(version.ListItem);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Same as the id overload, but the version is picked by its label through
        /// GetVersionFromLabel.
        /// </summary>
        public T GetEntityVersionById(Int32 itemId, String versionLabel)
        {
            SPListItem item = this.GetItemById(itemId);
            if (item != null && item.Versions != null)
            {
                var version = item.Versions.GetVersionFromLabel(versionLabel);
                if (version != null && version.ListItem != null)
                {
                    return this.CreateEntity(version.ListItem);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Ids of zero or less are dropped and duplicates removed, and an empty or null input
        /// returns an empty array without querying. The rest are queried in batches of 50 with an
        /// In condition. For example, 120 distinct ids give batches starting at 0, 50 and 100 with
        /// 50, 50 and 20 ids, so three queries. Results are appended batch by batch and do not
        /// follow the input order.
        /// </summary>
        public T[] GetEntitiesByIds(IEnumerable<Int32> itemIds)
        {
            Int32[] idItems;
            if (itemIds == null || (idItems = itemIds.Where(n => n > 0).Distinct().ToArray()).Length == 0)
            {
                return new T[0];
            }

            var results = new List<T>();

            for (var index = 0; index < idItems.Length; index += 50)
            {
                var idItemsSpan = idItems.Skip(index).Take(50);
                // InvariantCulture keeps the numbers free of culture-specific formatting inside
                // the CAML values.
                var idItemsValues = String.Concat(
                    idItemsSpan.Select((n) => "<Value Type='Integer'>" + n.ToString(CultureInfo.InvariantCulture) + "</Value>").ToArray());

                var query = new SPQuery()
                {
                    Query = "<Where><In><FieldRef Name='ID' /><Values>" + idItemsValues + "</Values></In></Where>"
                };
                // Each batch query goes through GetEntities(SPQuery), which adds the content type
                // condition and view fields to it.
                results.AddRange(this.GetEntities(query));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Copies entity values into the list item before it is saved; Add and Update call it just
        /// before saving.
        /// </summary>
        protected abstract void UpdateItem(SPListItem item, T entity);

        /// <summary>
        /// Fills the subclass fields from the item; CreateEntity calls it after the base fields are
        /// already set.
        /// </summary>
        protected abstract void UpdateEntity(SPListItem item, T entity);

        /// <summary>
        /// With no content type filter the query has no Where text at all, so GetEntities(SPQuery)
        /// runs it unfiltered.
        /// </summary>
        public virtual T[] GetEntities()
        {
            SPQuery query = new SPQuery();

            // The ids are compared as strings, and the root content type counts as no filter. In
            // Eq mode, BestMatch turns the configured id into the list's matching content type id,
            // so the list's own copy is matched exactly.
            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != SPContentTypeId.Root.ToString())
            {
                query.Query = String.Format("<Where><{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}></Where>",
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq",
                    SPBuiltInFieldId.ContentTypeId.ToString(),
                    this.IncludeChildContentTypes ? this.ContentTypeId.Value.ToString() : this.List.ContentTypes.BestMatch(this.ContentTypeId.Value).ToString());
            }

            return this.GetEntities(query);
        }

        /// <summary>
        /// The passed query object is changed in place (Query, ViewFields, ViewFieldsOnly), so a
        /// caller reusing it sees those changes.
        /// </summary>
        public virtual T[] GetEntities(SPQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            //Check the ContentTypeId

            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != SPContentTypeId.Root.ToString())
            {
                String queryXml = query.Query ?? String.Empty;

                String subQuery = String.Format("<{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}>",
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq",
                    SPBuiltInFieldId.ContentTypeId.ToString(),
                    this.IncludeChildContentTypes ? this.ContentTypeId.Value.ToString() : this.List.ContentTypes.BestMatch(this.ContentTypeId.Value).ToString());

                // An existing Where gets the content type condition as the first operand of a new
                // And. For example, <Where><Eq>A</Eq></Where> becomes
                // <Where><And>F<Eq>A</Eq></And></Where>. Without a Where, one is placed before any
                // other text such as an OrderBy.
                if (queryXml.Contains("<Where>"))
                {
                    queryXml = queryXml.Replace("<Where>", "<Where><And>" + subQuery);
                    queryXml = queryXml.Replace("</Where>", "</And></Where>");
                }
                else
                {
                    queryXml = "<Where>" + subQuery + "</Where>" + queryXml;
                }

                query.Query = queryXml;
            }

            //Check the ViewFields
            if (!String.IsNullOrEmpty(this.QueryViewFields) && this.QueryViewFields.Trim() != String.Empty)
            {
                query.ViewFields = this.QueryViewFields.Trim();
                query.ViewFieldsOnly = true;
            }

            //Query the items
            var items = this.List.GetItems(query);
            var result = new List<T>();

            // Each returned row goes through CreateEntity, so base and subclass fields are filled
            // the same way as for single-item reads.
            foreach(SPListItem item in items)
            {
                result.Add(this.CreateEntity(item));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only entities whose ItemId is zero or less can be added. After the save,
        /// UpdateEntityBase writes the new ID, content type, permissions and form URLs back into
        /// the same entity, but UpdateEntity is not called again.
        /// </summary>
        public void Add(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (entity.ItemId > 0)
            {
                throw new ArgumentException("Entity is new and linked to an item (ItemId is set). You should build a new entity.", "entity");
            }

            //Add new item to the list
            SPListItem item = this.List.AddItem();
            this.UpdateItem(item, entity);

            // AllowUnsafeUpdates is set to true just around the save, and the earlier value is put
            // back right after it.
            Boolean origAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;
            item.Update();
            this.List.ParentWeb.AllowUnsafeUpdates = origAllowUnsafeUpdates;

            this.UpdateEntityBase(item, entity);
        }

        public void Delete(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            this.Delete(entity.ItemId);
            // Resetting ItemId to 0 leaves the entity in the state that Add accepts.
            entity.ItemId = 0;
        }

        /// <summary>
        /// This uses the list's own GetItemById, so no content type filter applies here. The
        /// ArgumentException it raises for a missing id is rethrown as ArgumentOutOfRangeException.
        /// </summary>
        public void Delete(Int32 itemId)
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
                throw new ArgumentOutOfRangeException("itemId", "An item with the ID '" + itemId + "' does not exist.");
            }

            Boolean origAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;
            item.Delete();
            this.List.ParentWeb.AllowUnsafeUpdates = origAllowUnsafeUpdates;
        }

        /// <summary>
        /// Does nothing when the version id is not found or names the current version; only older
        /// versions are deleted.
        /// </summary>
        public void DeleteVersion(Int32 itemId, Int32 versionId)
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
                throw new ArgumentOutOfRangeException("itemId", "An item with the ID '" + itemId + "' does not exist.");
            }

            if (item.Versions != null)
            {
                var version = item.Versions.GetVersionFromID(versionId);
                if (version != null && !version.IsCurrentVersion)
                {
                    Boolean origAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
                    this.List.ParentWeb.AllowUnsafeUpdates = true;
                    version.Delete();
                    this.List.ParentWeb.AllowUnsafeUpdates = origAllowUnsafeUpdates;
                }
            }
        }

        /// <summary>
        /// Restoring is skipped quietly for an unknown version id or the current version, as in
        /// DeleteVersion.
        /// </summary>
        public void RestoreVersion(Int32 itemId, Int32 versionId)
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
                throw new ArgumentOutOfRangeException("itemId", "An item with the ID '" + itemId + "' does not exist.");
            }

            if (item.Versions != null)
            {
                var version = item.Versions.GetVersionFromID(versionId);
                if (version != null && !version.IsCurrentVersion)
                {
                    Boolean origAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
                    this.List.ParentWeb.AllowUnsafeUpdates = true;
                    item.Versions.RestoreByID(version.VersionId);
                    this.List.ParentWeb.AllowUnsafeUpdates = origAllowUnsafeUpdates;
                }
            }
        }

        /// <summary>
        /// Saves as a normal update, so Modified and Editor change.
        /// </summary>
        public void Update(T entity)
        {
            this.Update(entity, false);
        }

        /// <summary>
        /// Defaults incrementItemVersion to true for the system update path.
        /// </summary>
        public void Update(T entity, Boolean systemUpdate)
        {
            this.Update(entity, systemUpdate, true);
        }

        /// <summary>
        /// The item is loaded without the content type filter, filled through UpdateItem, then
        /// saved with SystemUpdate(incrementItemVersion) or Update. The entity is not refreshed
        /// from the saved item afterward.
        /// </summary>
        public void Update(T entity, Boolean systemUpdate, Boolean incrementItemVersion)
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
                throw new ArgumentOutOfRangeException("itemId", "An item with the ID '" + entity.ItemId + "' does not exist.");
            }

            this.UpdateItem(item, entity);

            Boolean origAllowUnsafeUpdates = this.List.ParentWeb.AllowUnsafeUpdates;
            this.List.ParentWeb.AllowUnsafeUpdates = true;
            if (systemUpdate)
            {
                item.SystemUpdate(incrementItemVersion);
            }
            else
            {
                item.Update();
            }
            this.List.ParentWeb.AllowUnsafeUpdates = origAllowUnsafeUpdates;
        }

        /// <summary>
        /// Sets the fields every entity shares. The permission flags are checked on the item for
        /// the current user of its context, and the form URLs are requested as full URLs.
        /// </summary>
        private void UpdateEntityBase(SPListItem item, T entity)
        {
            entity.ItemId = item.ID;
            entity.ContentTypeId = (SPContentTypeId)item[SPBuiltInFieldId.ContentTypeId];
            entity.UserHasEditPermission = item.DoesUserHavePermissions(SPBasePermissions.EditListItems);
            entity.UserHasDeletePermission = item.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);
            entity.FormUrlDisplay = item.GetFormUrl(PAGETYPE.PAGE_DISPLAYFORM, true);
            entity.FormUrlEdit = item.GetFormUrl(PAGETYPE.PAGE_EDITFORM, true);
        }

        /// <summary>
        /// Unlike SPList.GetItemById, this applies the content type filter and returns null instead
        /// of throwing when nothing matches. Scope RecursiveAll also finds items inside folders,
        /// ModerationType Moderator is set on the view, and RowLimit 1 stops after the first match.
        /// </summary>
        private SPListItem GetItemById(int itemId)
        {
            if (itemId <= 0)
            {
                throw new ArgumentException("An item with the ID '" + itemId + "' cannot exist.");
            }

            var xml = String.Empty;

            //Build a CAML Query
            if (this.ContentTypeId != null && this.ContentTypeId.Value.ToString() != SPContentTypeId.Root.ToString())
            {
                xml = String.Format(@"<Where><And><{0}><FieldRef ID='{1}' /><Value Type='ContentTypeId'>{2}</Value></{0}><Eq><FieldRef Name='ID' /><Value Type='Integer'>{3}</Value></Eq></And></Where>",
                    this.IncludeChildContentTypes ? "BeginsWith" : "Eq",
                    SPBuiltInFieldId.ContentTypeId.ToString(),
                    this.IncludeChildContentTypes ? this.ContentTypeId.Value.ToString() : this.List.ContentTypes.BestMatch(this.ContentTypeId.Value).ToString(),
                    itemId.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                xml = String.Format(@"<Where><Eq><FieldRef Name='ID' /><Value Type='Integer'>{0}</Value></Eq></Where>",
                    itemId.ToString(CultureInfo.InvariantCulture));
            }

            var query = new SPQuery()
            {
                Query = xml,
                ViewAttributes = "Scope=\"RecursiveAll\" ModerationType=\"Moderator\"",
                RowLimit = 1,
                MeetingInstanceId = -2
            };
            var itemCollection = this.List.GetItems(query);
            if (itemCollection.Count == 0)
            {
                return null;
            }

            return itemCollection[0];
        }

        private T CreateEntity(SPListItem item)
        {
            // A null item gives a null entity, so callers do not need to check first.
            if (item == null)
            {
                return default(T);
            }

            var entity = new T();

            this.UpdateEntityBase(item, entity);
            this.UpdateEntity(item, entity);

            return entity;
        }
    }
}
