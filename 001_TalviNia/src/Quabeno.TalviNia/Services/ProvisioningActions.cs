namespace Quabeno.TalviNia.Services
{
	using Quabeno.Tools.SharePoint.Provisioning;
	using Microsoft.SharePoint;
	using System;
	using System.Collections.Specialized;
	using System.Linq;

	/// <summary>
	/// Class offering common used Provisioning tasks on List and ContentTypes.
	/// NOTE: if you want the operations to be transactional (rolling back on errors) use the ProvisioningPlan object to aggregate the actions
	/// </summary>
	public static class ProvisioningActions
	{
		/// <summary>
		/// Creates the field provisioning action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="internalName">Name of the internal.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The desc.</param>
		/// <param name="group">The group.</param>
		/// <param name="type">The type.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="additionalProperties">The additional properties.</param>
		/// <returns>
		/// Site Column Provisioning action
		/// </returns>
		public static SiteColumnProvisioning CreateFieldProvisioningAction(Guid id, string internalName, string title, string description, string group, SPFieldType type, string defaultValue, params string[] additionalProperties)
		{
			// The enum name is used as the field type text, so SPFieldType.Choice becomes
			// "Choice".
			return CreateFieldProvisioningAction(id, internalName, title, description, group, type.ToString(), defaultValue, additionalProperties);
		}

		/// <summary>
		/// Creates the field provisioning action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="internalName">Name of the internal.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The desc.</param>
		/// <param name="group">The group.</param>
		/// <param name="type">The type.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <param name="additionalProperties">The additional properties.</param>
		/// <returns>
		/// Site Column Provisioning action
		/// </returns>
		public static SiteColumnProvisioning CreateFieldProvisioningAction(Guid id, string internalName, string title, string description, string group, string type, string defaultValue, params string[] additionalProperties)
		{
			var result = new SiteColumnProvisioning(ProvisioningType.Ensure);

			// Values are inserted without escaping, so each must already be valid inside a
			// single-quoted XML attribute.
			string schemaXml = $@"
                    <Field 
                        ID='{id.ToString()}' Name='{internalName}' DisplayName='{title}' Description='{description}' Group='{group}' Type='{type}' ";

			// Each entry is a complete attribute such as ResultType="Number". A trailing space
			// separates it from the next one.
			foreach (var prop in additionalProperties)
			{
				schemaXml += $"{prop} ";
			}

			// Without a default value the element is self-closed. The choice and calculated
			// builders depend on that, because they replace "/>" to insert their child elements.
			if (!string.IsNullOrEmpty(defaultValue))
			{
				schemaXml += $"><Default>{defaultValue}</Default></Field>";
			}
			else
			{
				schemaXml += "/>";
			}

			result.SchemaXml = schemaXml;

			return result;
		}

		/// <summary>
		/// Creates the choice field provisioning action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="internalName">Name of the internal.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The desc.</param>
		/// <param name="group">The group.</param>
		/// <param name="choices">The choices.</param>
		/// <returns>
		/// Site Column Provisioning action
		/// </returns>
		public static SiteColumnProvisioning CreateChoiceFieldProvisioningAction(Guid id, string internalName, string title, string description, string group, params string[] choices)
		{
			string choicesXml = string.Empty;

			foreach (string choice in choices)
			{
				choicesXml += $"<CHOICE>{choice}</CHOICE>";
			}

			choicesXml = $"<CHOICES>{choicesXml}</CHOICES>";

			var result = ProvisioningActions.CreateFieldProvisioningAction(id, internalName, title, description, group, SPFieldType.Choice, string.Empty);
			// This relies on the base action being built without a default value, so its schema
			// ends in "/>". Replace swaps every "/>", and the closing one is the only one here.
			// For example, choices "A" and "B" give
			// <CHOICES><CHOICE>A</CHOICE><CHOICE>B</CHOICE></CHOICES> inside the Field element.
			result.SchemaXml = result.SchemaXml.Replace("/>", $">{choicesXml}</Field>");

			return result;
		}

		/// <summary>
		/// Creates the calucalted column provisioning action.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="internalName">Name of the internal.</param>
		/// <param name="title">The title.</param>
		/// <param name="description">The desc.</param>
		/// <param name="group">The group.</param>
		/// <param name="type">The type.</param>
		/// <param name="formula">The formula.</param>
		/// <param name="fieldRefs">The field refs.</param>
		/// <returns>Provisioning action</returns>
		public static SiteColumnProvisioning CreateCalucaltedColumnProvisioningAction(Guid id, string internalName, string title, string description, string group, SPFieldType type, string formula, params string[] fieldRefs)
		{
			// The field type is always Calculated, and the type parameter only becomes the result
			// type. For example, SPFieldType.Number gives ResultType="Number".
			var result = CreateFieldProvisioningAction(id, internalName, title, description, group, SPFieldType.Calculated, string.Empty, $"ResultType=\"{type.ToString()}\"");
			string calculatedXml = $"<Formula>{formula}</Formula>";

			// The FieldRefs element is left out entirely when no references are given.
			if (fieldRefs.Length > 0)
			{
				calculatedXml += "<FieldRefs>";

				foreach (string fieldRef in fieldRefs)
				{
					calculatedXml += $"<FieldRef Name=\"{fieldRef}\" />";
				}

				calculatedXml += "</FieldRefs>";
			}

			result.SchemaXml = result.SchemaXml.Replace("/>", $">{calculatedXml}</Field>");

			return result;
		}

		#region ContentType/List operations

		/// <summary>
		/// Add fields to site content type.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <param name="web">The web.</param>
		/// <param name="ctid">The ctid.</param>
		/// <param name="fieldNames">The field names.</param>
		public static void AddFieldsToSiteContentType(ProvisioningPlan plan, SPWeb web, SPContentTypeId ctid, params string[] fieldNames)
		{
			// Actions are only queued on the plan and nothing is applied here. A null plan or web
			// does nothing.
			if (plan != null && web != null)
			{
				string id = ctid.ToString();
				foreach (string name in fieldNames)
				{
					plan.AddAction(new ContentTypeColumnProvisioning(ProvisioningType.Ensure, web.ContentTypes, id, name, false));
				}
			}
		}

		/// <summary>
		/// Add fields to list content type.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <param name="list">The list.</param>
		/// <param name="ctid">The ctid.</param>
		/// <param name="fieldNames">The field names.</param>
		public static void AddFieldsToListContentType(ProvisioningPlan plan, SPList list, SPContentTypeId ctid, params string[] fieldNames)
		{
			if (plan != null && list != null)
			{
				string id = ctid.ToString();
				foreach (string name in fieldNames)
				{
					SPWeb web = list.ParentWeb;

					// A column that exists on the web but not on the list is added to the list
					// right away. Names found on neither are still queued on the plan.
					if (!list.Fields.ContainsField(name) && web.Fields.ContainsField(name))
					{
						SPField f = web.Fields.GetFieldByInternalName(name);
						if (f != null)
						{
							list.Fields.Add(f);
							list.Update();
						}
					}

					plan.AddAction(new ContentTypeColumnProvisioning(ProvisioningType.Ensure, list.ContentTypes, id, name, false));
				}

				// The list is saved now, but the content type links are only applied when the plan
				// runs.
				list.Update();
			}
		}

		/// <summary>
		/// Add fields to view
		/// </summary>
		/// <param name="view">The view.</param>
		/// <param name="fieldNames">The field names.</param>
		public static void AddFieldsToView(SPView view, params string[] fieldNames)
		{
			if (view != null)
			{
				foreach (var fieldName in fieldNames)
				{
					Util.EnsureViewField(view, fieldName);
				}

				view.Update();
			}
		}

		/// <summary>
		/// Deletes the other content types from list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="ctid">The ctid.</param>
		public static void DeleteOtherContentTypesFromList(SPList list, SPContentTypeId ctid)
		{
			if (list != null)
			{
				// This keeps only content types whose parent is ctid and deletes every other one.
				// The ids are copied into an array first, so deleting does not change the
				// collection while it is being enumerated.
				var contentTypes = list.ContentTypes.Cast<SPContentType>().Where(ct => ct.Parent.Id != ctid).Select(ct => ct.Id).ToArray();
				foreach (var ct in contentTypes)
				{
					list.ContentTypes[ct].Delete();
				}
			}
		}

		/// <summary>
		/// Sets the fields required.
		/// </summary>
		/// <param name="ct">The ct.</param>
		/// <param name="required">if set to <c>true</c> [required].</param>
		/// <param name="fieldNames">The field names.</param>
		public static void SetFieldsRequired(SPContentType ct, bool required, params string[] fieldNames)
		{
			if (ct != null)
			{
				foreach (var fieldName in fieldNames)
				{
					// The FieldLinks indexer looks fields up by name. Update(true) also pushes the
					// changes to content types derived from ct.
					ct.FieldLinks[fieldName].Required = required;
				}

				ct.Update(true);
			}
		}

		/// <summary>
		/// Sets the fields hidden.
		/// </summary>
		/// <param name="ct">The ct.</param>
		/// <param name="hidden">if set to <c>true</c> [hidden].</param>
		/// <param name="fieldNames">The field names.</param>
		public static void SetFieldsHidden(SPContentType ct, bool hidden, params string[] fieldNames)
		{
			if (ct != null)
			{
				if (hidden)
				{
					// Required is cleared before hiding, so a form never demands a value for a
					// field the user cannot see.
					SetFieldsRequired(ct, false, fieldNames);
				}

				foreach (var fieldName in fieldNames)
				{
					ct.FieldLinks[fieldName].Hidden = hidden;
				}

				ct.Update(true);
			}
		}

		/// <summary>
		/// Executes the on list existence.
		/// </summary>
		/// <param name="absoluteListUrl">The absolute list URL.</param>
		/// <param name="listExistsAction">The list exists action.</param>
		/// <param name="listNotFoundAction">The list not found action.</param>
		/// <exception cref="System.ArgumentException">listUrl - absoluteListUrl</exception>
		public static void ExecuteOnListExistence(string absoluteListUrl, Action<SPList> listExistsAction, Action listNotFoundAction)
		{
			// The site is opened from the list URL itself, and the same URL then resolves the
			// list.
			if (string.IsNullOrWhiteSpace(absoluteListUrl))
			{
				throw new ArgumentException("listUrl");
			}

			using (SPSite webUrlSite = new SPSite(absoluteListUrl))
			{
				using (SPWeb webUrlWeb = webUrlSite.OpenWeb())
				{
					// listFound is set before listExistsAction runs, so an exception thrown inside
					// that action is logged and does not trigger listNotFoundAction. With a null
					// listExistsAction the list is never looked up and listFound stays false, so
					// listNotFoundAction runs even when the list exists.
					bool listFound = false;

					// Try to get the list. If it does not exist an exception will be thrown
					try
					{
						if (listExistsAction != null)
						{
							var list = webUrlWeb.GetList(absoluteListUrl);
							if (list != null)
							{
								listFound = true;
								listExistsAction(list);
							}
						}
					}
					catch (Exception ex)
					{
						// App has not been installed on webUrl
						// Ignore it
						LoggingService.Instance.LogUnexpected("Error getting list " + absoluteListUrl + " an exeption was thrown, " + ex.ToString());
					}

					// If list was not found (exception) execute the listNotFoundAction
					try
					{
						if (listNotFoundAction != null && !listFound)
						{
							listNotFoundAction();
						}
					}
					catch (Exception ex)
					{
						LoggingService.Instance.LogUnexpected("Error executing listNotFoundAction an exeption was thrown, " + ex.ToString());
					}
				}
			}
		}

		#endregion ContentType/List operations

		#region List View operations

		/// <summary>
		/// Creates the view.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="viewPageName">Name of the view page.</param>
		/// <param name="viewName">Name of the view.</param>
		/// <param name="query">The query.</param>
		/// <param name="viewFields">The view fields.</param>
		/// <param name="rowLimit">The row limit.</param>
		/// <param name="paged">if set to <c>true</c> [paged].</param>
		/// <param name="makeDefault">if set to <c>true</c> [make default].</param>
		/// <returns>View</returns>
		public static SPView CreateView(SPList list, string viewPageName, string viewName, string query, string[] viewFields, uint rowLimit = 5000, bool paged = true, bool makeDefault = false)
		{
			SPView view = null;
			if (list != null)
			{
				StringCollection viewFieldsCollection = new StringCollection();
				viewFieldsCollection.AddRange(viewFields);

				try
				{
					// The view indexer throws for an unknown name, and that case is treated as a
					// missing view.
					view = list.Views[viewName];
				}
				catch
				{
					view = null;
				}

				if (view == null)
				{
					view = list.Views.Add(viewName, viewFieldsCollection, query, rowLimit, paged, makeDefault);
				}
				else
				{
					// An existing view is rebuilt in place. Its fields are replaced in the given
					// order, and the query, row limit, paging and default flag are overwritten.
					view.ViewFields.DeleteAll();
					foreach (var viewField in viewFieldsCollection)
					{
						view.ViewFields.Add(viewField.ToString());
					}

					view.Query = query;
					view.RowLimit = rowLimit;
					view.Paged = paged;
					view.DefaultView = makeDefault;
					view.Update();
				}

				list.Update();

				// The view has to have a page
				{
					var viewFile = list.ParentWeb.GetFile(view.ServerRelativeUrl);
					{
						// Get view folder
						var viewFolder = view.ServerRelativeUrl.Substring(0, view.ServerRelativeUrl.LastIndexOf("/") + 1);

						// Add page name to view folder
						var filePath = viewFolder + viewPageName + ".aspx";

						// Rename current view page
						try
						{
							viewFile.MoveTo(filePath);
						}
						catch (Exception ex)
						{
							// Could not be moved
							LoggingService.Instance.LogUnexpected("Can't move view from " + view.ServerRelativeUrl + " to " + filePath + " with exception " + ex.ToString());
						}
					}
				}
			}

			return view;
		}

		/// <summary>
		/// Removes the views.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <param name="viewsToRemove">The views to remove.</param>
		public static void RemoveViews(SPList list, params string[] viewsToRemove)
		{
			if (list != null)
			{
				foreach (string viewName in viewsToRemove)
				{
					string name = viewName.ToLowerInvariant();
					// Matching ignores case. A view matches on its exact title or when its URL
					// merely contains the name, so a short name can remove an unrelated view. Only
					// the first match per name is deleted.
					var existingView = list.Views.Cast<SPView>().FirstOrDefault(v => v.Title.ToLowerInvariant().Equals(name) || v.Url.ToLowerInvariant().Contains(name));
					if (existingView != null)
					{
						list.Views.Delete(existingView.ID);
					}
				}

				list.Update();
			}
		}

		/// <summary>
		/// Creates the order by view query.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="ascending">if set to <c>true</c> [ascending].</param>
		/// <param name="fieldName2">The field name2.</param>
		/// <param name="ascending2">if set to <c>true</c> [ascending2].</param>
		/// <returns>Query</returns>
		public static string CreateOrderByViewQuery(string fieldName, bool ascending, string fieldName2 = "", bool ascending2 = true)
		{
			// Blank field names are skipped. ("Title", true, "Created", false) gives
			// <OrderBy><FieldRef Name='Title' Ascending='TRUE' /><FieldRef Name='Created'
			// Ascending='FALSE' /></OrderBy>. If both names are blank the result is empty, so
			// nothing is appended.
			string query1 = !string.IsNullOrWhiteSpace(fieldName) ? $"<FieldRef Name='{fieldName}' Ascending='{(ascending ? "TRUE" : "FALSE")}' />" : string.Empty;
			string query2 = !string.IsNullOrWhiteSpace(fieldName2) ? $"<FieldRef Name='{fieldName2}' Ascending='{(ascending2 ? "TRUE" : "FALSE")}' />" : string.Empty;

			if (string.IsNullOrWhiteSpace(query1) && string.IsNullOrWhiteSpace(query2))
			{
				return string.Empty;
			}

			return $"<OrderBy>{query1}{query2}</OrderBy>";
		}

		/// <summary>
		/// Creates the user check query.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="useCurrentUser">if set to <c>true</c> [use current user].</param>
		/// <param name="user">The user.</param>
		/// <param name="fieldName2">The field name2.</param>
		/// <param name="user2">The user2.</param>
		/// <param name="useCurrentUser2">if set to <c>true</c> [use current user2].</param>
		/// <param name="and">if set to <c>true</c> [and].</param>
		/// <param name="sortField">The sort field.</param>
		/// <param name="ascending">if set to <c>true</c> [ascending].</param>
		/// <returns>
		/// Query
		/// </returns>
		public static string CreateUserCheckQuery(string fieldName, bool useCurrentUser, SPUser user = null, string fieldName2 = "", SPUser user2 = null, bool useCurrentUser2 = false, bool and = true, string sortField = "Title", bool ascending = true)
		{
			string query = string.Empty;
			// <UserID /> resolves to the current user when the query runs. LookupId='TRUE'
			// compares by user ID. With neither the current user nor a user given, the value
			// element is empty.
			string queryValue = useCurrentUser ? "<Value Type=\"Integer\"><UserID /></Value>" : user != null ? $"<Value Type=\"Integer\">{user.ID}</Value>" : string.Empty;

			// The second condition is added only for user2 or the current user. fieldName2 is then
			// used as given.
			if (user2 != null || useCurrentUser2)
			{
				string op = and ? "And" : "Or";
				string queryValue2 = useCurrentUser2 ? "<Value Type=\"Integer\"><UserID /></Value>" : user2 != null ? $"<Value Type=\"Integer\">{user2.ID}</Value>" : string.Empty;
				query = $@"
                  <Where>
                        <{op}>
                            <Eq>
                              <FieldRef Name='{fieldName}' LookupId='TRUE' />{queryValue}
                            </Eq>
                            <Eq>
                              <FieldRef Name='{fieldName2}' LookupId='TRUE' />{queryValue2}
                            </Eq>
                        </{op}>
                  </Where>";
			}
			else
			{
				query = $@"
                  <Where>
                    <Eq>
                      <FieldRef Name='{fieldName}' LookupId='TRUE' />{queryValue}
                    </Eq>
                  </Where>";
			}

			// The result is a Where fragment followed by an OrderBy fragment, without an enclosing
			// Query element, which is the form SPView.Query takes.
			return query + CreateOrderByViewQuery(sortField, ascending);
		}

		/// <summary>
		/// Creates the boolean check query.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="checkForStatus">if set to <c>true</c> [check for status].</param>
		/// <param name="fieldName2">The field name2.</param>
		/// <param name="checkForStatus2">if set to <c>true</c> [check for status2].</param>
		/// <param name="and">if set to <c>true</c> [and].</param>
		/// <param name="sortField">The sort field.</param>
		/// <param name="ascending">if set to <c>true</c> [ascending].</param>
		/// <returns>
		/// Query
		/// </returns>
		public static string CreateBooleanCheckQuery(string fieldName, bool checkForStatus, string fieldName2 = "", bool checkForStatus2 = false, bool and = true, string sortField = "Title", bool ascending = true)
		{
			string query = string.Empty;

			// Boolean fields are compared as the integers 1 and 0.
			if (!string.IsNullOrWhiteSpace(fieldName2))
			{
				string op = and ? "And" : "Or";
				query = $@"
                  <Where>
                        <{op}>
                            <Eq>
                              <FieldRef Name='{fieldName}' />
                              <Value Type='Integer'>{(checkForStatus ? "1" : "0")}</Value>
                            </Eq>
                            <Eq>
                              <FieldRef Name='{fieldName2}' />
                              <Value Type='Integer'>{(checkForStatus2 ? "1" : "0")}</Value>
                            </Eq>
                        </{op}>
                  </Where>";
			}
			else
			{
				query = $@"
                  <Where>
                    <Eq>
                      <FieldRef Name='{fieldName}' />
                      <Value Type='Integer'>{(checkForStatus ? "1" : "0")}</Value>
                    </Eq>
                  </Where>";
			}

			return query + CreateOrderByViewQuery(sortField, ascending);
		}

		/// <summary>
		/// Creates the is null check query.
		/// </summary>
		/// <param name="fieldName">Name of the field.</param>
		/// <param name="isNull">if set to <c>true</c> [is null].</param>
		/// <param name="fieldName2">The field name2.</param>
		/// <param name="isNull2">if set to <c>true</c> [is null2].</param>
		/// <param name="and">if set to <c>true</c> [and].</param>
		/// <param name="sortField">The sort field.</param>
		/// <param name="ascending">if set to <c>true</c> [ascending].</param>
		/// <returns>
		/// Query
		/// </returns>
		public static string CreateIsNullCheckQuery(string fieldName, bool isNull, string fieldName2 = "", bool isNull2 = false, bool and = true, string sortField = "Title", bool ascending = true)
		{
			string query = string.Empty;
			string queryOpValue = isNull ? "IsNull" : "IsNotNull";

			if (!string.IsNullOrWhiteSpace(fieldName2))
			{
				string queryOpValue2 = isNull2 ? "IsNull" : "IsNotNull";
				string op = and ? "And" : "Or";
				query = $@"
                  <Where>
                        <{op}>
                            <{queryOpValue}>
                              <FieldRef Name='{fieldName}' />
                            </{queryOpValue}>
                            <{queryOpValue2}>
                              <FieldRef Name='{fieldName2}' />
                            </{queryOpValue2}>
                        </{op}>
                  </Where>";
			}
			else
			{
				query = $@"
                  <Where>
                    <{queryOpValue}>
                      <FieldRef Name='{fieldName}' />
                    </{queryOpValue}>
                  </Where>";
			}

			return query + CreateOrderByViewQuery(sortField, ascending);
		}

		#endregion List View operations
	}
}
