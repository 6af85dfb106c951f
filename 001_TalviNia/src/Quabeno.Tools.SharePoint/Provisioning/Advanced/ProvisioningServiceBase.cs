/*
 * Creates and removes SharePoint site columns, content types, lists, list event receivers and list
 * views on a web. The definitions come from the entries of ProvisioningInformation, which are
 * flattened by the private Get…Infos helpers. Provision runs the steps in dependency order. Most
 * steps build a ProvisioningPlan, run it through an Engine, and then patch settings that the plan
 * does not cover. Many steps reopen the web as a fresh SPSite/SPWeb under the current user's
 * token. Removal runs only when AllowDeletion is true and goes roughly in reverse. Each public
 * step logs any exception through LoggingServiceInstance and rethrows it.
 */
using Microsoft.SharePoint;
using Quabeno.Tools.SharePoint.Extensions;
using Quabeno.Tools.SharePoint.Services.Logging;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Quabeno.Tools.Core.Extensions;
using Microsoft.SharePoint.Taxonomy;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
	/// <summary>
	/// This abstract class provides methods for provisioning/removing site columns, content types and lists.
	/// </summary>
	internal abstract class ProvisioningServiceBase
	{
		#region Public properties

		//abstract public properties

		public abstract LoggingServiceBase LoggingServiceInstance { get; }

        /// <summary>
        /// Every definition set whose site columns, read-only column names, content types and lists
        /// are provisioned. The Get…Infos helpers concatenate them in array order, so an earlier
        /// entry's items are handled before a later entry's.
        /// </summary>
        public abstract ProvisioningInformationBase[] ProvisioningInformation { get; }

	    /// <summary>
	    /// Gate for every Remove… method. When false, each of them throws InvalidOperationException
	    /// before touching the web.
	    /// </summary>
	    public abstract bool AllowDeletion { get; }

		#endregion

		#region Public constructors

		//default constructor is used, no constructor has to be implemented

		#endregion

		#region Public methods

		//virtual public methods

	    public virtual void Provision(SPWeb web)
	    {
	        // A null web is rejected before logging, because the log message reads web.Url.
	        if (web == null)
	        {
                throw new ArgumentNullException("web");
	        }

	        LoggingServiceInstance.LogMedium(string.Format("Provisioning to web '{0}'...", web.Url));

	        // Lists are ensured first without content types, so they exist before columns and
	        // content types are built. The second list pass runs once the content types exist,
	        // because a content type can only be attached to a list after it has been provisioned.
	        ProvisionLists(web, withContentTypes: false);
	        ProvisionSiteColumns(web);
	        ProvisionContentTypes(web);
	        ProvisionLists(web, withContentTypes: true); // ensure correct list content types
	        // Event receivers and views come last, because both look up lists that must already be
	        // there, and views may reference fields added by the content types.
	        ProvisionListEventReceivers(web);
	        ProvisionListViews(web);

	        LoggingServiceInstance.LogMedium(string.Format("Finished provisioning to web '{0}'.", web.Url));
	    }

        /// <summary>
        /// Tears down in roughly the reverse of Provision: receivers, then lists, then content
        /// types, then site columns. List views are not removed separately here, because deleting a
        /// list deletes its views.
        /// </summary>
        public virtual void Remove(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

	        // Checked here and again inside each Remove… call, so the exception comes before any
	        // log entry is written.
	        if (AllowDeletion == false)
	        {
	            throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
	        }

            LoggingServiceInstance.LogMedium(string.Format("Removing provisioned items from web '{0}'...", web.Url));

            RemoveListEventReceivers(web);
            RemoveLists(web);
            RemoveContentTypes(web);
            RemoveSiteColumns(web);

            LoggingServiceInstance.LogMedium(string.Format("Finished removing provisioned items from web '{0}'.", web.Url));
        }

        public virtual void ProvisionSiteColumns(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            LoggingServiceInstance.LogMedium(string.Format("Provisioning site columns to web '{0}'...", web.Url));

            // Any failure is logged with its full ToString and rethrown unchanged, so callers
            // still see the original exception type.
            try
            {
                // build and execute provisioning plan
                var plan = new ProvisioningPlan();
                // A new plan and engine per call, so no actions from an earlier step are run
                // again.
                var engine = new Engine();
                AddSiteColumnsToProvisioningPlan(plan, web, GetSiteColumnInfos());
                engine.Provision(plan, web);
                // Persists the web before the follow-up fixes below, which read the fields the
                // engine just created.
                web.Update();

                // * Ensure ReadOnly site columns since the provisioning engine doesn't provision the required settings
                // for the ReadOnlyField, ShowInDisplayForm, ShowInVersionHistory, ShowInListSettings, ShowInViewForms properties:
                EnsureReadOnlySiteColumnSettings(web);

				// Ensure content taxonomy field settings
				UpdateTaxonomyFields(web);
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in ProvisionSiteColumns: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Each content type is handled in three committed steps. These are: ensure the type,
        /// ensure the field links it takes by internal name, then set display names, Required and
        /// order on all listed links. Each later step reads what the earlier one saved.
        /// </summary>
        public virtual void ProvisionContentTypes(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            LoggingServiceInstance.LogMedium(string.Format("Provisioning content types to web '{0}'...", web.Url));

            try
            {
                var contentTypeInfos = GetContentTypeInfos();

                foreach (var contentTypeInfo in contentTypeInfos)
                {
                    // A fresh site and web are opened per content type under the current user's
                    // token. Each content type therefore starts from the state saved by the
                    // previous one, not from objects cached in the caller's web.
                    using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                    {
                        using (var eventReceiverWeb = site.OpenWeb())
                        {
                            // 1. step: ensure content type
                            var plan = new ProvisioningPlan();
                            var engine = new Engine();
                            AddContentTypesToProvisioningPlan(plan, contentTypeInfo);
                            engine.Provision(plan, eventReceiverWeb);
                            eventReceiverWeb.Update();

                            // 2. step: ensure content type's field links
                            plan = new ProvisioningPlan();
                            engine = new Engine();
                            // Only fields whose ID is Guid.Empty get a plan action here; they are
                            // linked by internal name.
                            AddContentTypeFieldsToProvisioningPlan(eventReceiverWeb, plan, contentTypeInfo);
                            engine.Provision(plan, eventReceiverWeb);
                            eventReceiverWeb.Update();

                            // 3. step: modify properties of existing and newly created content type's field links
                            ChangeContentTypeFieldLinks(eventReceiverWeb, contentTypeInfo);
                            eventReceiverWeb.Update();
                        }
                    }
                }
                // Saves the caller's web object after all content types were committed through the
                // separate web instances.
                web.Update();
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in ProvisionContentTypes: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Called twice by Provision. With withContentTypes false, it only ensures each list by
        /// title, URL, template and description. With true, it also attaches each listed content
        /// type and then runs UpdateListsAfterProvisioning to set list properties, trim content
        /// types and adjust fields and the default view.
        /// </summary>
        public virtual void ProvisionLists(SPWeb web, bool withContentTypes)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            if (withContentTypes)
            {
                LoggingServiceInstance.LogMedium(string.Format("Provisioning lists (with content types) to web '{0}'...", web.Url));
            }
            else
            {
                LoggingServiceInstance.LogMedium(string.Format("Provisioning lists (without content types) to web '{0}'...", web.Url));
            }

            try
            {
                // Read once and shared by both the plan and the post-update pass, so both work on
                // the same list definitions.
                var listInfos = GetListInfos();

                using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                {
                    using (var eventReceiverWeb = site.OpenWeb())
                    {
                        var plan = new ProvisioningPlan();
                        var engine = new Engine();
                        AddListsToProvisioningPlan(plan, withContentTypes, listInfos);
                        engine.Provision(plan, eventReceiverWeb);
                        eventReceiverWeb.Update();
                    }
                }
                
                web.Update();

                // * add default field and additional content type fields to lists, update list properties after
                // content types have been provisioned the first time
                if (withContentTypes == true)
                {
                    // A second fresh web is opened so the post-update sees the content types the
                    // plan has just attached and saved.
                    using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                    {
                        using (var eventReceiverWeb = site.OpenWeb())
                        {
                            UpdateListsAfterProvisioning(eventReceiverWeb, listInfos, GetContentTypeInfos());
                        }
                    }

                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in ProvisionLists: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Sets five display flags on each site column named as read-only. GetFieldByInternalName
        /// throws when a name is not among the web's fields, which ends the loop at that name.
        /// </summary>
        public virtual void EnsureReadOnlySiteColumnSettings(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }


            foreach (var fieldInternalName in this.GetReadOnlySiteColumnNames())
            {
                var curField = web.Fields.GetFieldByInternalName(fieldInternalName);

                curField.ReadOnlyField = true;
                curField.ShowInDisplayForm = true;
                curField.ShowInVersionHistory = true;
                curField.ShowInListSettings = true;
                curField.ShowInViewForms = true;
                // Update(true) pushes the changed settings down to list columns that use this site
                // column.
                curField.Update(true);
            }
        }

		/// <summary>
		/// Binds taxonomy site columns to a term set in the site collection's default term store. A
		/// column is changed only when both SspId and TermSetId are Guid.Empty, so columns already
		/// bound keep their settings. The term set is named by ChoiceResourceKeys: index 0 is the
		/// group name and index 1 is the term set name.
		/// </summary>
		public virtual void UpdateTaxonomyFields(SPWeb web)
		{
			if (web == null)
			{
				throw new ArgumentNullException("web");
			}

			using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
			{
				using (var eventReceiverWeb = site.OpenWeb())
				{
					// Loaded at most once per call, on the first taxonomy column that needs
					// binding, and reused for the rest.
					TermStore termStore = null;
					foreach (var fieldInfo in this.GetSiteColumnInfos())
					{
						if (fieldInfo.IsTaxonomy())
						{
							TaxonomyField taxonomyField = eventReceiverWeb.Fields[fieldInfo.FieldID] as TaxonomyField;

							if (taxonomyField.SspId.Equals(Guid.Empty))
							{
								if (taxonomyField.TermSetId.Equals(Guid.Empty))
								{
									if (termStore == null)
									{
										try
										{
											TaxonomySession session = new TaxonomySession(site);
											termStore = session.DefaultSiteCollectionTermStore;
										}
										catch (Exception ex)
										{
											// Wraps the failure in a plain Exception whose message
											// includes the web URL and the original exception
											// text. When called from ProvisionSiteColumns, this is
											// then logged and rethrown there.
											throw new Exception(
												string.Format("Error accesing default term store for site '{0}':   {1}",
													web.Url, ex.ToString()));
										}
									}

									// Pick the default store for the current site
									Microsoft.SharePoint.Taxonomy.Group taxonomyGroup = null;
									TermSet taxonomySet = null;

									try
									{
										// Indexing by name throws when the group is missing. The
										// catch turns that into an exception naming the group.
										taxonomyGroup = termStore.Groups[fieldInfo.ChoiceResourceKeys[0]];
									}
									catch (Exception e)
									{
										throw new Exception(
											string.Format("Could not find term group '{0}' in default store:   {1}",
												fieldInfo.ChoiceResourceKeys[0], e.ToString()));
									}

									try
									{
										taxonomySet = taxonomyGroup.TermSets[fieldInfo.ChoiceResourceKeys[1]];
									}
									catch (Exception e)
									{
										throw new Exception(
											string.Format("Could not find term set '{0}' in group '{1}' of default store:   {2}",
												fieldInfo.ChoiceResourceKeys[1], fieldInfo.ChoiceResourceKeys[0], e.ToString()));
									}

									// The store ID comes from the term set itself, so the field
									// points to the same store the set was found in. Clearing
									// AnchorId anchors the field at the set's root.
									taxonomyField.SspId = taxonomySet.TermStore.Id;
									taxonomyField.TermSetId = taxonomySet.Id;
									taxonomyField.TargetTemplate = String.Empty;
									taxonomyField.AnchorId = Guid.Empty;
									taxonomyField.IsPathRendered = true;
									// Update(true) also pushes the binding to list columns that
									// use this site column.
									taxonomyField.Update(true);
								}
							}

						}
					}
				}
			}
		}

		public virtual void ProvisionListEventReceivers(SPWeb web)
	    {
	        if (web == null)
	        {
                throw new ArgumentNullException("web");
	            
	        }

	        LoggingServiceInstance.LogMedium(string.Format("Provisioning list event receivers to web '{0}'...", web.Url));

	        try
	        {
	            // All list definitions are passed at once, so sequence numbers run on across lists
	            // (see EnsureListEventReceivers).
	            EnsureListEventReceivers(web, GetListInfos());
	            web.Update();
	        }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected( string.Format("Unexpected exception in ProvisionListEventReceivers: {0}", ex.ToString()) );
                throw;
            }
        }

        public virtual void ProvisionListViews(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            LoggingServiceInstance.LogMedium(string.Format("Provisioning list views to web '{0}'...", web.Url));

            try
            {
                EnsureListViews(web, GetListInfos());
                web.Update();
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in ProvisionListViews: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Deletes each defined site column that exists on the web, looked up by FieldID. Columns
        /// not found are skipped, and the web is saved only if at least one was deleted. Unlike the
        /// other Remove… methods, AllowDeletion is checked before the null test on web.
        /// </summary>
        public virtual void RemoveSiteColumns(SPWeb web)
        {
			if (this.AllowDeletion == false)
			{
				throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
			}

            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            LoggingServiceInstance.LogMedium(string.Format("Removing site columns from web '{0}'...", web.Url));

            try
            {
                var sitesColumnDone = false;
                var siteColumnInfos = GetSiteColumnInfos();
                for (int i = 0; i < siteColumnInfos.Length; ++i)
                {
                    // GetWebFieldSafe is expected to yield null for a missing column, which the
                    // null test below then skips.
                    var curField = web.GetWebFieldSafe(siteColumnInfos[i].FieldID);

                    if (curField != null)
                    {
                        curField.Delete();
                        sitesColumnDone = true;
                    }
                }

                if (sitesColumnDone)
                {
                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in RemoveSiteColumns: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Deletes each defined content type found on the web by its ID, skipping the ones that are
        /// absent.
        /// </summary>
        public virtual void RemoveContentTypes(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

			if (this.AllowDeletion == false)
			{
				throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
			}

            LoggingServiceInstance.LogMedium(string.Format("Removing content types from web '{0}'...", web.Url));

            try
            {
                var contentTypesDone = false;
                // Deletes in reverse declaration order, so a type declared after another, such as
                // one built on it, is deleted before the type it depends on.
                var contentTypes = GetContentTypeInfos().Reverse();
                foreach (var contentType in contentTypes)
                {
                    var curCt = web.ContentTypes[new SPContentTypeId(contentType.Id)];
                    if (curCt != null)
                    {
                        curCt.Delete();
                        contentTypesDone = true;
                    }
                }

                if (contentTypesDone)
                {
                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in RemoveContentTypes: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Deletes each defined list found by its web-relative URL. A list whose lookup throws is
        /// treated as absent and skipped, so rerunning after a partial removal does not fail on
        /// lists already gone.
        /// </summary>
        public virtual void RemoveLists(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

			if (this.AllowDeletion == false)
			{
				throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
			}

            LoggingServiceInstance.LogMedium(string.Format("Removing lists from web '{0}'...", web.Url));

            try
            {
                var listRemoveDone = false;
                var lists = GetListInfos();
                foreach (var list in lists)
                {
                    SPList sharepointList = null;
                    try {
						sharepointList = web.GetListByWebRelativeUrl(list.ListUrl);
                    }
                    catch
                    {
                        // Any exception from the lookup is swallowed here, not only "not found";
                        // the list is simply not deleted.
                        continue;
                    }

                    sharepointList.Delete();
                    listRemoveDone = true;
                }

                if (listRemoveDone)
                {
                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in RemoveLists: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Unregisters each configured receiver from its list, using a fresh web per receiver. If a
        /// list cannot be found, the inner break skips that list's remaining receivers and goes on
        /// with the next list.
        /// </summary>
        public virtual void RemoveListEventReceivers(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

			if (this.AllowDeletion == false)
			{
				throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
			}

            LoggingServiceInstance.LogMedium(string.Format("Removing list event receivers from web '{0}'...", web.Url));

            try
            {
                var listEventRemovalDone = false;
                var listInfos = GetListInfos();

                foreach (var listInfo in listInfos)
                {
                    if (listInfo.EventReceivers.Length != 0)
                    {
                        foreach (var eventReceiver in listInfo.EventReceivers)
                        {
                            using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                            {
                                using (var eventReceiverWeb = site.OpenWeb())
                                {
                                    SPList list = null;
                                    try {
                                        list = eventReceiverWeb.GetListByWebRelativeUrl(listInfo.ListUrl);
                                    } catch {
                                        break;
                                    }

                                    // Only the receiver's Value is passed for removal;
                                    // registration in EnsureListEventReceivers also uses the Key.
                                    list.RemoveEventReceivers(eventReceiver.Value, LoggingServiceInstance);
                                    listEventRemovalDone = true;
                                }
                            }
                        }
                    }
                }

                if (listEventRemovalDone == true)
                {
                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected( string.Format("Unexpected exception in RemoveListEventReceivers: {0}", ex.ToString()) );
                throw;
            }
        }

        /// <summary>
        /// Deletes, for each additional view definition, the first existing view that matches it by
        /// title, localized title, or URL file name. It uses the same match as EnsureListViews, so
        /// it removes the view that method would have treated as already present.
        /// </summary>
        public virtual void RemoveListViews(SPWeb web)
        {
            if (this.AllowDeletion == false)
            {
                throw new InvalidOperationException("This provisioning service instance is not allowed to remove data.");
            }

            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            LoggingServiceInstance.LogMedium(string.Format("Removing list views from web '{0}'...", web.Url));

            try
            {
                var viewsChanged = false;
                var listInfos = GetListInfos();

                foreach (var curListInfo in listInfos)
                {
                    foreach (var curView in curListInfo.AdditionalListViews)
                    {
                        using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                        {
                            using (var eventReceiverWeb = site.OpenWeb())
                            {
                                // Unlike RemoveLists, a missing list is not caught here, so it
                                // ends the whole call through the logging catch below.
                                var sharepointList = eventReceiverWeb.GetListByWebRelativeUrl(curListInfo.ListUrl);
                                foreach (SPView existingView in sharepointList.Views)
                                {
                                    if (existingView.Title == curView.ViewName ||
                                        existingView.Title ==
                                        curListInfo.LocalizationService.GetLocalizedString(
                                            curView.ViewDisplayNameResorceKey, eventReceiverWeb.Language) ||
                                        existingView.Url.EndsWith(string.Format("/{0}.aspx", curView.ViewName)))
                                    {
                                        // Breaks right after deleting, so at most one view is
                                        // removed per definition and the Views collection is not
                                        // enumerated further after it changed.
                                        sharepointList.Views.Delete(existingView.ID);
                                        viewsChanged = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (viewsChanged)
                {
                    web.Update();
                }
            }
            catch (Exception ex)
            {
                LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in RemoveListViews: {0}", ex.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Collects every resource key the definitions use, for checking or exporting localization
        /// resources. Display names, descriptions, groups and titles pass through StripPrefix.
        /// Default values, choice keys of single or multi choice columns, and view display-name
        /// keys are added as they are.
        /// </summary>
        public string[] GetAllUsedResourceKeys()
        {
            var filtered = new List<string>();
            var siteColumnInfos = GetSiteColumnInfos();
            foreach (var fi in siteColumnInfos)
            {
                filtered.Add(ResourceKeyService.StripPrefix(fi.DisplayName));
                filtered.Add(ResourceKeyService.StripPrefix(fi.Description));
                filtered.Add(ResourceKeyService.StripPrefix(fi.Group));

                if (fi.DefaultValue.IsNullOrWhitespace() == false)
                {
                    filtered.Add(fi.DefaultValue);
                }

                if (fi.ChoiceResourceKeys != null)
                {
                    // Only choice columns have their ChoiceResourceKeys taken. Taxonomy columns
                    // also use ChoiceResourceKeys, but for a term group and term set name, so
                    // those are left out.
                    if ((fi.FieldType == FieldTypes.FieldType.SingleChoice) || (fi.FieldType == FieldTypes.FieldType.MultiChoice))
                    {
                        filtered.AddRange(fi.ChoiceResourceKeys);
                    }
                }
            }

            var contentTypeInfos = GetContentTypeInfos();
            foreach (var ci in contentTypeInfos)
            {
                filtered.Add(ResourceKeyService.StripPrefix(ci.Name));
                filtered.Add(ResourceKeyService.StripPrefix(ci.Description));
                filtered.Add(ResourceKeyService.StripPrefix(ci.Group));

                foreach (var cfi in ci.Fields)
                {
                    filtered.Add(ResourceKeyService.StripPrefix(cfi.DisplayName));
                    filtered.Add(ResourceKeyService.StripPrefix(cfi.Description));
                }
            }

            var listInfos = GetListInfos();
            foreach (var li in listInfos)
            {
                filtered.Add(ResourceKeyService.StripPrefix(li.ListTitle));
                filtered.Add(ResourceKeyService.StripPrefix(li.ListDescription));

                foreach (var lvi in li.AdditionalListViews)
                {
                    filtered.Add(lvi.ViewDisplayNameResorceKey);
                }
            }

            // Duplicates and blank entries are dropped, and the rest sorted. For example, ["B",
            // "", "A", "B"] becomes ["A", "B"].
            return filtered.Distinct().Where(k => k.IsNullOrWhitespace() == false).OrderBy(k => k).ToArray();
        }
	    #endregion

		#region Private methdos

	    /// <summary>
	    /// One Ensure action per site column, with the schema XML built by each FieldInfo against
	    /// this web.
	    /// </summary>
	    private void AddSiteColumnsToProvisioningPlan(ProvisioningPlan plan, SPWeb web, FieldInfo[] fieldInfos)
		{
			foreach (var fieldInfo in fieldInfos)
			{
				plan.AddAction(new SiteColumnProvisioning(ProvisioningType.Ensure)
				{
					SchemaXml = fieldInfo.CreateFieldSchemaXml(web)
				});
			}
		}

		/// <summary>
		/// Ensures a single content type by ID with its name, group and description. Its field
		/// links are handled in later steps.
		/// </summary>
		private void AddContentTypesToProvisioningPlan(ProvisioningPlan plan, ContentTypeInfo contentTypeInfo)
		{
			plan.AddAction(new SiteContentTypeProvisioning(ProvisioningType.Ensure)
			{
				ID = contentTypeInfo.Id.ToString(),
                Name = contentTypeInfo.Name,
                Group = contentTypeInfo.Group,
                Description = contentTypeInfo.Description,
			});
		}

		/// <summary>
		/// Adds Ensure actions only for fields whose ID is Guid.Empty, linking them by internal
		/// name. Fields with an ID are only processed in ChangeContentTypeFieldLinks.
		/// </summary>
		private void AddContentTypeFieldsToProvisioningPlan(SPWeb web, ProvisioningPlan plan, ContentTypeInfo contentTypeInfo)
	    {
            foreach (var field in contentTypeInfo.Fields)
            {
                if (field.ID.Equals(Guid.Empty))
                {
                    plan.AddAction(new ContentTypeColumnProvisioning(
                        ProvisioningType.Ensure,
                        web.ContentTypes,
                        contentTypeInfo.Id.ToString(),
                        field.InternalName,
                        true));
                }
            }
	    }

        /// <summary>
        /// Applies each listed field's display name and Required flag to the content type's field
        /// link, then reorders the links to follow the order of contentTypeInfo.Fields. A field
        /// with an ID but no link on the type is skipped.
        /// </summary>
        private void ChangeContentTypeFieldLinks(SPWeb web, ContentTypeInfo contentTypeInfo)
        {
            var ct = web.ContentTypes[new SPContentTypeId(contentTypeInfo.Id)];

            // Sized for every field, so slots of skipped fields stay null. The filter before
            // Reorder drops those and any duplicate names.
            var fieldLinkList = new string[contentTypeInfo.Fields.Length];
            var fieldLinkListIndex = 0;
            foreach (var field in contentTypeInfo.Fields)
            {
                // Fields without an ID are looked up by internal name, the others by ID.
                var fieldLink = Guid.Empty.Equals(field.ID) ? ct.FieldLinks[field.InternalName] : ct.FieldLinks[field.ID];
                if (fieldLink == null && !Guid.Empty.Equals(field.ID))
                {
                    continue;
                }

                // * modify field link display name to be the required localized display name, change required attribute
                if (!field.DisplayName.IsNullOrWhitespace())
                {
                    // A blank DisplayName leaves the link's current display name in place, but
                    // Required is always overwritten.
                    fieldLink.DisplayName = field.DisplayName;
                }
                fieldLink.Required = field.IsRequired;

                // * build list of field links in the defined order
                if (Guid.Empty.Equals(field.ID)) // use inherited fields as they are
                {
                    // Fields given by internal name contribute the link's own name to the order.
                    fieldLinkList[fieldLinkListIndex] = fieldLink.Name;
                }
                else if (field.ID == SPBuiltInFieldId.TaskDueDate || field.ID == SPBuiltInFieldId.TaskStatus)
                {
                    fieldLinkList[fieldLinkListIndex] = fieldLink.Name; // use inherited DueDate and Status from SPTask content type
                }
                else
                {
                    // Other fields contribute the internal name of the content type's field with
                    // that ID.
                    fieldLinkList[fieldLinkListIndex] = ct.Fields[field.ID].InternalName; // use concrete field; inherited fields should be never point to a SPBuiltInFieldId here
                }

                ++fieldLinkListIndex;
            }

            // * modify order of field links based on fieldLinkList
            var fieldLinks = fieldLinkList.Distinct().RemoveAll(c => c.IsNullOrWhitespace()).ToArray();
            // Reorder receives only the names collected here.
            ct.FieldLinks.Reorder(fieldLinks);

            // * update content type
            ct.Update(true);
        }

        /// <summary>
        /// Always adds a list Ensure action. In the second pass it also adds one Ensure per
        /// non-blank content type ID, placed right after its list so the list exists before the
        /// attachment runs.
        /// </summary>
        private void AddListsToProvisioningPlan(ProvisioningPlan plan, bool withContentTypes, ListInfo[] listInfos)
        {
            foreach (var curListInfo in listInfos)
            {
                plan.AddAction(new ListProvisioning(ProvisioningType.Ensure)
                {
                    Title = curListInfo.ListTitle,
                    URL = curListInfo.ListUrl,
                    TemplateType = curListInfo.ListTemplateType,
                    Description = curListInfo.ListDescription,
                });

                if (withContentTypes)
                {
                    foreach (var contentTypeId in curListInfo.ContentTypeIds)
                    {
                        if (!contentTypeId.IsNullOrWhitespace())
                        {
                            plan.AddAction(new ListContentTypeProvisioning(ProvisioningType.Ensure, curListInfo.ListUrl, contentTypeId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after content types were attached. For each list, it sets attachments, versioning
        /// and item security from the definition. If the list has content types configured, it
        /// removes every list content type whose parent is not in that set. It then lets
        /// ListFieldUpdater adjust the list fields and default view for each configured content
        /// type. The default view and the list are saved for every list, even one with no content
        /// types.
        /// </summary>
        private void UpdateListsAfterProvisioning(SPWeb web, ListInfo[] listInfos, ContentTypeInfo[] contentTypeInfos)
        {
            foreach (var curListInfo in listInfos)
            {
                var sharePointList = web.GetListByWebRelativeUrl(curListInfo.ListUrl);
                sharePointList.EnableAttachments = curListInfo.EnableAttachments;
                sharePointList.EnableVersioning = curListInfo.EnableVersioning;
                sharePointList.ReadSecurity = curListInfo.ReadSecurity;
                sharePointList.WriteSecurity = curListInfo.WriteSecurity;
                var view = sharePointList.DefaultView;

                // Lists with no configured content type IDs skip the whole content-type cleanup
                // and only get the property updates.
                if (curListInfo.ContentTypeIds.Length > 0)
                {
                    // * delte content types and add hidden content type columns if the current list has content types assigned
                    // The SharePoint object model adds all columns of all content types assigned to a list's view automatically, thus we must
                    // take off this glove rigidly. Since content types cannot be assigned to and deleted from a list at the same time,
                    // the content types to be removed from the list have to be added first, which can be later removed again. 
                    // This mechanism allows to a) provide content type columns as hidden view columns only and to b) to provide hidden site
                    // columns (in the sense of content type columns are transformed into site columns)
                    sharePointList.ContentTypesEnabled = true;
                    // Saved before deleting, so the list already allows content type management
                    // when the unwanted ones are removed.
                    sharePointList.Update();

                    var sharePointListContentTypes = curListInfo.ContentTypeIds
                        .Where(c => !c.IsNullOrWhitespace())
                        .Select(c => new SPContentTypeId(c))
                        .ToArray();

                    // List content types are copies whose Parent is the site content type, so the
                    // parent ID is compared against the configured IDs. The IDs are collected with
                    // ToArray first, so deleting does not alter the collection being enumerated.
                    foreach (var ct in sharePointList.ContentTypes.Cast<SPContentType>()
                        .Where(ct => !sharePointListContentTypes.Contains(ct.Parent.Id)).Select(ct => ct.Id).ToArray())
                    {
                        sharePointList.ContentTypes[ct].Delete();
                    }

                    // Only definitions whose Id is one of the list's configured IDs are applied,
                    // in the order of contentTypeInfos.
                    foreach (var curContentTypeInfo in contentTypeInfos.Where(c => curListInfo.ContentTypeIds.Contains(c.Id)).ToArray())
                    {
                        foreach (var cfi in curContentTypeInfo.Fields)
                        {
                            // Every field of the content type goes through ListFieldUpdater with
                            // the shared default view object, so all changes reach that view in
                            // the single Update below.
                            ListFieldUpdater.UpdateListField(sharePointList, view, cfi, curContentTypeInfo.IgnoreDefaultViewVisibility);
                        }
                    }
                }

                //  * default field visibility update; simply update the containing list view after the list content types were modified
                view.Update();
                sharePointList.Update();
            }
        }

	    /// <summary>
	    /// Registers each configured receiver on its list with a running sequence number. The
	    /// counter starts at 4242 and rises by one per receiver across all lists, never resetting
	    /// per list. For example, two receivers on list A and one on list B get 4242, 4243 and
	    /// 4244.
	    /// </summary>
	    private void EnsureListEventReceivers(SPWeb web, ListInfo[] listInfos)
	    {        
	        int currentChildInternalEventReceiverSeqNumber = 4242;
	        foreach (var curListInfo in listInfos)
	        {
	            if (curListInfo.EventReceivers.Length > 0)
	            {
	                foreach (var kvp in curListInfo.EventReceivers)
	                {
	                    using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
	                    {
	                        using (var eventReceiverWeb = site.OpenWeb())
	                        {
	                            // GetListByWebRelativeUrl is not caught here, so a missing list
	                            // ends the whole provisioning step through the caller's logging
	                            // catch.
	                            eventReceiverWeb.GetListByWebRelativeUrl(curListInfo.ListUrl)
					                .RegisterEventReceiver(kvp.Key, kvp.Value, currentChildInternalEventReceiverSeqNumber, LoggingServiceInstance);
	                        }
	                    }

	                    ++currentChildInternalEventReceiverSeqNumber;
	                }
	            }
	        }
	    }

        /// <summary>
        /// Adds each additional view that is not already on its list. A view counts as present when
        /// its title equals ViewName or the localized display name, or its URL ends in
        /// "/ViewName.aspx". Rerunning therefore adds nothing twice. Only missing views are
        /// created, so existing views keep their current definition.
        /// </summary>
        private void EnsureListViews(SPWeb web, ListInfo[] listInfos)
        {
            foreach (var curListInfo in listInfos)
            {
                foreach (var viewInfo in curListInfo.AdditionalListViews)
                {
                    using (var site = new SPSite(web.Url, web.CurrentUser.UserToken))
                    {
                        using (var eventReceiverWeb = site.OpenWeb())
                        {
                            // check if list view already exists based on ViewName or localized ViewDisplayNameResorceKey (edit mode) or ViewDisplayNameResorceKey
                            var sharepointList = eventReceiverWeb.GetListByWebRelativeUrl(curListInfo.ListUrl);
                            var addCurrentView = true;
                            foreach (SPView existingView in sharepointList.Views)
                            {
                                if (existingView.Title == viewInfo.ViewName ||
                                    existingView.Title ==
                                    curListInfo.LocalizationService.GetLocalizedString(viewInfo.ViewDisplayNameResorceKey,
                                        eventReceiverWeb.Language) ||
                                    existingView.Url.EndsWith(string.Format("/{0}.aspx", viewInfo.ViewName)))
                                {
                                    addCurrentView = false;
                                    break;
                                }
                            }

                            if (addCurrentView)
                            {
                                var viewFields = new StringCollection();
                                // Case-insensitive and unanchored, so any string containing a GUID
                                // pattern is treated as an ID. If the string holds more than the
                                // GUID, the Guid constructor throws and the catch below handles
                                // it.
                                var guidRegexMatcher = new Regex("[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}",
                                    RegexOptions.IgnoreCase);

                                // view fields can be specified as guids or internal names; the latter is preferred for the sake of readability
                                foreach (var viewField in viewInfo.Fields)
                                {
                                    try
                                    {
                                        SPField sharepointField;
                                        if (guidRegexMatcher.IsMatch(viewField))
                                        {
                                            sharepointField = sharepointList.Fields[new Guid(viewField)];
                                        }
                                        else
                                        {
                                            sharepointField = sharepointList.Fields.GetFieldByInternalName(viewField);
                                        }

                                        // Stores the internal name whichever way the field was
                                        // named, since ViewFields.Add is later called with names.
                                        viewFields.Add(sharepointField.InternalName); // when a reference field is added to a view, it's also projected (under the alias <FieldName>_ID)
                                    }
                                        // field not found -> log exception and provide projected fields if possible
                                    catch (Exception ex)
                                    {
                                        // An unknown field is tolerated only when the view defines
                                        // ProjectedFields; its raw name is kept so it can refer to
                                        // a projected field. Otherwise the error is logged with
                                        // the field and list and rethrown.
                                        if (viewInfo.ProjectedFields.IsNullOrWhitespace() == false)
                                        {
                                            viewFields.Add(viewField); // ViewFields will be exchanged later by ProjectedFields which are meant to be the real description of the view
                                        }
                                        else
                                        {
                                            LoggingServiceInstance.LogUnexpected(string.Format("Unexpected exception in EnsureListViews: Field '{0}' not found in list '{1}':   {2}", viewField, curListInfo.ListUrl, ex.ToString()));
                                            throw;
                                        }
                                    }
                                }

                                // Add the view
                                var newView = sharepointList.Views.Add(viewInfo.ViewName, new StringCollection(),
                                    ResourceKeyService.ResolveInlineResourceKeys(curListInfo.LocalizationService, viewInfo.ViewQuery, eventReceiverWeb.Language), viewInfo.RowLimit, true, false);

                                // The view was created under ViewName; the title is then changed
                                // to the display-name resource key, which is what the localized
                                // title check in the existence test compares against.
                                newView.Title = ResourceKeyService.GetResourceKeyIfExists(curListInfo.LocalizationService, null, viewInfo.ViewDisplayNameResorceKey);

                                // Add joins and projected fields by using the underlying XML directly as there is not object model API for this task.
                                // It's a pity that the XML content is just appended without recognition of any existing content.
                                if (!viewInfo.Joins.IsNullOrWhitespace())
                                {
                                    newView.Joins = viewInfo.Joins;
                                }

                                if (!viewInfo.ProjectedFields.IsNullOrWhitespace())
                                {
                                    newView.ProjectedFields = viewInfo.ProjectedFields;
                                }

                                // Add view fields
                                foreach (var viewField in viewFields)
                                {
                                    newView.ViewFields.Add(viewField);
                                }

                                // Aggregations: all parameters like sum or average but not grouping
                                if (!viewInfo.AggregationsQuery.IsNullOrWhitespace())
                                {
                                    newView.Aggregations = ResourceKeyService.ResolveInlineResourceKeys(curListInfo.LocalizationService, viewInfo.AggregationsQuery, eventReceiverWeb.Language);
                                    // Aggregations only take effect with AggregationsStatus set to
                                    // "On", so both are set together.
                                    newView.AggregationsStatus = "On";
                                }

                                // A single Update saves the title, joins, projections, fields and
                                // aggregations together.
                                newView.Update();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the site columns of all ProvisioningInformation entries into a new array on
        /// every call, so changes to the entries show up the next time any step runs.
        /// </summary>
        private FieldInfo[] GetSiteColumnInfos()
        {
            return ProvisioningInformation.SelectMany(p => p.SiteColumns).ToArray();
        }

        /// <summary>
        /// Internal names consumed by EnsureReadOnlySiteColumnSettings, flattened across all
        /// entries in the same way.
        /// </summary>
        private string[] GetReadOnlySiteColumnNames()
        {
            return ProvisioningInformation.SelectMany(p => p.ReadOnlySiteColumns).ToArray();
        }

        /// <summary>
        /// Flattened across all entries; RemoveContentTypes relies on this order when it reverses
        /// it.
        /// </summary>
        private ContentTypeInfo[] GetContentTypeInfos()
        {
            return ProvisioningInformation.SelectMany(p => p.ContentTypes).ToArray();
        }

        /// <summary>
        /// Flattened across all entries. Both provisioning and every list-based removal start from
        /// this same list.
        /// </summary>
        private ListInfo[] GetListInfos()
        {
            return ProvisioningInformation.SelectMany(p => p.Lists).ToArray();
        }

        #endregion
    }
}
