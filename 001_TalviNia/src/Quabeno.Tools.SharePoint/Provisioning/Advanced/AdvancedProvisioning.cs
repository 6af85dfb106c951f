/*
 * Holds the settings used to provision SharePoint lists and their views, and resolves resource
 * keys for their text. ListFieldUpdater applies a ContentTypeFieldInfo to a list field: it sets
 * title, description, hidden, required and form visibility, saves once, then adjusts the given
 * view and adds an index if one is requested. ListInfo and ListViewInfo check their arguments in
 * the constructor and keep them in read-only properties; ListInfo turns its title and description
 * into resource keys through ResourceKeyService. ResourceKeyService behaves according to two
 * static settings, CurrentResourceKeyMode and DoNotForceResourceKeys, which are shared by every
 * caller until SetDefaultServiceValues resets them.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Services.Localization;

namespace Quabeno.Tools.SharePoint.Provisioning.Advanced
{
    #region ListFieldUpdater

    internal static class ListFieldUpdater
    {
        /// <summary>
        /// An empty ID means the field is looked up by its internal name; any other ID looks it up
        /// by Guid. Both overloads then follow the same steps.
        /// </summary>
        public static void UpdateListField(SPList list, SPView listView, ContentTypeFieldInfo contentTypeFieldInfo, bool ignoreDefaultViewVisibility)
        {
            if (contentTypeFieldInfo.ID.Equals(Guid.Empty))
            {
                UpdateListField(list, listView, contentTypeFieldInfo.InternalName, contentTypeFieldInfo, ignoreDefaultViewVisibility);
            }
            else
            {
                UpdateListField(list, listView, contentTypeFieldInfo.ID, contentTypeFieldInfo, ignoreDefaultViewVisibility);
            }
        }

        private static void UpdateListField(SPList list, SPView listView, string internalFieldName, ContentTypeFieldInfo contentTypeFieldInfo, bool ignoreDefaultViewVisibility)
        {
            SPField currentField = list.Fields.GetFieldByInternalName(internalFieldName);

            // The result says whether the field should appear in the view. It is false for a field
            // that can toggle hidden and ended up hidden; otherwise it is the VisibleInDefaultView
            // setting.
            bool visible = UpdateListField(currentField, contentTypeFieldInfo);

            // Passing true leaves the view unchanged, so only the field's own properties and index
            // are updated.
            if (!ignoreDefaultViewVisibility)
            {
                if (visible)
                {
                    Util.EnsureViewFieldHidden(listView, internalFieldName);
                    Util.EnsureViewField(listView, internalFieldName);
                }
                else
                {
                    Util.EnsureViewFieldHidden(listView, internalFieldName);
                }
            }


            // Indexing runs only after the field update has been saved. EnsureListFieldIndex does
            // nothing if the field is already indexed.
            if (contentTypeFieldInfo.Indexed)
            {
                EnsureListFieldIndex(list, currentField);
            }
        }

        private static void UpdateListField(SPList list, SPView listView, Guid fieldGuid, ContentTypeFieldInfo contentTypeFieldInfo, bool ignoreDefaultViewVisibility)
        {
            SPField currentField = list.Fields[fieldGuid];
            bool visible = UpdateListField(currentField, contentTypeFieldInfo);

            if (!ignoreDefaultViewVisibility)
            {
                if (visible)
                {
                    Util.EnsureViewFieldHidden(listView, fieldGuid);
                    Util.EnsureViewField(listView, fieldGuid);
                }
                else
                {
                    Util.EnsureViewFieldHidden(listView, fieldGuid);
                }
            }

            if (contentTypeFieldInfo.Indexed)
            {
                EnsureListFieldIndex(list, currentField);
            }
        }

        /// <summary>
        /// Changes are collected in fieldUpdated so that Update is called at most once, and only if
        /// a property actually changed. Returns whether the caller should show the field in the
        /// view.
        /// </summary>
        private static bool UpdateListField(SPField field, ContentTypeFieldInfo contentTypeFieldInfo)
        {
            bool fieldUpdated = false;

            // A blank DisplayName or Description keeps the field's current value instead of
            // clearing it.
            if (!contentTypeFieldInfo.DisplayName.IsNullOrWhitespace())
            {
                field.Title = contentTypeFieldInfo.DisplayName;
                fieldUpdated = true;
            }

            if (!contentTypeFieldInfo.Description.IsNullOrWhitespace())
            {
                field.Description = contentTypeFieldInfo.Description;
                fieldUpdated = true;
            }

            // Required fields cannot be made hidden.
            if (field.CanToggleHidden)
            {
                // Required is cleared only when hiding is requested. It is cleared before Hidden
                // is set.
                if (field.Required && contentTypeFieldInfo.IsHidden)
                {
                    field.Required = false;
                    fieldUpdated = true;
                }

                if (field.Hidden != contentTypeFieldInfo.IsHidden)
                {
                    field.Hidden = contentTypeFieldInfo.IsHidden;
                    fieldUpdated = true;
                }
            }

            if (field.Hidden != contentTypeFieldInfo.IsHidden)
            {
                field.Required = contentTypeFieldInfo.IsRequired;
                fieldUpdated = true;
            }

            // Form visibility is only changed on a visible field. Both the new and edit forms
            // follow the inverse of HideFromEdit, so HideFromEdit = true sets both ShowInNewForm
            // and ShowInEditForm to false.
            if (!field.Hidden)
            {
                if (field.ShowInNewForm != !contentTypeFieldInfo.HideFromEdit)
                {
                    field.ShowInNewForm = !contentTypeFieldInfo.HideFromEdit;
                    fieldUpdated = true;
                }

                if (field.ShowInEditForm != !contentTypeFieldInfo.HideFromEdit)
                {
                    field.ShowInEditForm = !contentTypeFieldInfo.HideFromEdit;
                    fieldUpdated = true;
                }
            }

            if (fieldUpdated)
            {
                field.Update();
            }

            // This reads the field after the update. A field that cannot toggle hidden is never
            // reported as invisible here, even if it is hidden.
            if (field.CanToggleHidden && field.Hidden)
            {
                return false;
            }

            return contentTypeFieldInfo.VisibleInDefaultView;
        }

        /// <summary>
        /// Runs only for an indexable field that is not yet indexed, so repeated provisioning does
        /// not add the same index twice. The field is saved before it is added to FieldIndexes, and
        /// the list is saved after.
        /// </summary>
        private static void EnsureListFieldIndex(SPList list, SPField field)
        {
            if (field.Indexable && !field.Indexed)
            {
                field.Indexed = true;
                field.Update();
                list.FieldIndexes.Add(field);
                list.Update();
            }
        }
    }

    #endregion

    #region ListInfo

    /// <summary>
    /// Immutable description of a list to provision. Only ReadSecurity and WriteSecurity can be
    /// changed after construction.
    /// </summary>
    internal class ListInfo
    {
        public ListInfo(
            LocalizationServiceBase localizationService, 
            string listUrl,
            string group,
            string name,
            string description,
            bool enableAttachments,
            bool enableVersioning,
            string[] contentTypeIds,
            ListViewInfo[] additionalListViews = null,
            SPListTemplateType listTemplateType = SPListTemplateType.GenericList,
            params KeyValuePair<SPEventReceiverType, Type>[] eventReceivers)
        {
            // The localization service must be present because the title and description are
            // resolved through it below.
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }

            if (listUrl.IsNullOrWhitespace())
            {
                throw new ArgumentException("listUrl");
            }

            if (name.IsNullOrWhitespace())
            {
                throw new ArgumentException("name");
            }

            // Requesting attachments together with the DocumentLibrary or Survey template fails
            // here, before any property is assigned.
            if (enableAttachments)
            {
                if (listTemplateType == SPListTemplateType.DocumentLibrary || listTemplateType == SPListTemplateType.Survey)
                {
                    throw new ArgumentException("Attachments are not allowed in document libraries and surveys.");
                }
            }

            LocalizationService = localizationService;
            ListUrl = listUrl;
            EnableAttachments = enableAttachments;
            EnableVersioning = enableVersioning;
            // Null arrays become empty arrays, so readers can enumerate ContentTypeIds and
            // AdditionalListViews without null checks.
            ContentTypeIds = contentTypeIds ?? new string[] {};
            AdditionalListViews = additionalListViews ?? new ListViewInfo[] { };
            ListTemplateType = listTemplateType;

            // A group turns into a suffix on the resource prefix. For example, group "Hr" gives
            // the prefix "Lists_Name_Hr", and with name "Tasks" the lookup key becomes
            // "Lists_Name_Hr_Tasks". A blank group gives the plain prefix "Lists_Name".
            if (!group.IsNullOrWhitespace())
            {
                group = string.Format("_{0}", group);
            }
            else
            {
                group = string.Empty;
            }

            ListTitle = ResourceKeyService.GetResourceKeyIfExists(LocalizationService, string.Format("Lists_Name{0}", group), name);
            if (!description.IsNullOrWhitespace())
            {
                ListDescription = ResourceKeyService.GetResourceKeyIfExists(LocalizationService, string.Format("Lists_Description{0}", group), description);
            }
            else
            {
                // Without a description, the name is used as the key under the description prefix.
                // If the result comes back equal to the name (as happens in InputTextIsText mode),
                // the description is left empty rather than repeating the title.
                ListDescription = ResourceKeyService.GetResourceKeyIfExists(LocalizationService, string.Format("Lists_Description{0}", group), name);
                if (ListDescription.Equals(name))
                {
                    ListDescription = string.Empty;
                }
            }

            // Every receiver type must be a non-null subclass of SPItemEventReceiver. An empty
            // params array passes unchecked.
            foreach (KeyValuePair<SPEventReceiverType, Type> eventReceiver in eventReceivers)
            {
                if (eventReceiver.Value == null || !eventReceiver.Value.IsSubclassOf(typeof(SPItemEventReceiver)))
                {
                    throw new ArgumentException("eventReceivers");
                }
            }

            EventReceivers = eventReceivers;

            // Both security levels start at 1 and can be overwritten by the caller after
            // construction.
            ReadSecurity = 1;
            WriteSecurity = 1;
        }

        public string ListUrl { get; private set; }

        public string ListTitle { get; private set; }

        public string ListDescription { get; private set; }

        public bool EnableAttachments { get; private set; }

        public bool EnableVersioning { get; private set; }

        public string[] ContentTypeIds { get; private set; }

        public ListViewInfo[] AdditionalListViews { get; private set; }

        public SPListTemplateType ListTemplateType { get; private set; }

        public KeyValuePair<SPEventReceiverType, Type>[] EventReceivers { get; private set; }
        
        public int ReadSecurity { get; set; }

        public int WriteSecurity { get; set; }

        public LocalizationServiceBase LocalizationService { get; private set; }
    }
    
    #endregion

    #region ListViewInfo

    /// <summary>
    /// Immutable view definition. The name, display-name resource, fields and query are required;
    /// the aggregations, joins and projected fields stay null when not given.
    /// </summary>
    internal class ListViewInfo
    {
        public ListViewInfo(string viewName, string viewDisplayNameResource, uint rowLimit, string[] fields, string viewQuery, string aggregationsQuery = null, string joins = null, string projectedFields = null)
        {
            if (viewName.IsNullOrWhitespace())
            {
                throw new ArgumentException("viewName");
            }

            if (viewDisplayNameResource.IsNullOrWhitespace())
            {
                throw new ArgumentException("viewDisplayNameResource");
            }

            if (fields == null || fields.Length == 0)
            {
                throw new ArgumentException("fields");
            }

            if (viewQuery.IsNullOrWhitespace())
            {
                throw new ArgumentException("viewQuery");
            }

            Fields = fields;
            ViewName = viewName;
            // The display-name resource gets the prefix "ListViews_", so "AllTasks" is stored as
            // "ListViews_AllTasks".
            ViewDisplayNameResorceKey = string.Format("ListViews_{0}", viewDisplayNameResource);
            RowLimit = rowLimit;
            ViewQuery = viewQuery;
            AggregationsQuery = aggregationsQuery;
            Joins = joins;
            ProjectedFields = projectedFields;
        }

        public string ViewName { get; private set; }

        public string ViewDisplayNameResorceKey { get; private set; }

        public uint RowLimit { get; private set; }
     
        public string[] Fields { get; private set; }

        public string ViewQuery { get; private set; }

        public string AggregationsQuery { get; private set; }

        public string Joins { get; private set; }

        public string ProjectedFields { get; private set; }
    }
    
    #endregion

    #region ResourceKeyService

    internal static class ResourceKeyService
    {
        public enum ResourceKeyMode
        {
            CreateResourceKeys,
            InputTextIsText
        }

        #region Properties

        /// <summary>
        /// The attribute does not assign anything. The property still starts as CreateResourceKeys
        /// because that is the enum's zero value.
        /// </summary>
        [System.ComponentModel.DefaultValue(ResourceKeyMode.CreateResourceKeys)]
        public static ResourceKeyMode CurrentResourceKeyMode { get; set; }

        public static bool DoNotForceResourceKeys { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// In InputTextIsText mode the key is returned unchanged. Otherwise the prefix and key are
        /// joined with an underscore, for example "Lists_Name" and "Tasks" become
        /// "Lists_Name_Tasks", and a full "$Resources:" reference is returned.
        /// </summary>
        public static string GetResourceKeyIfExists(LocalizationServiceBase localizationService, string prefix, string key)
        {
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }

            if (key.IsNullOrWhitespace())
            {
                throw new ArgumentException("key");
            }

            if (CurrentResourceKeyMode == ResourceKeyMode.InputTextIsText)
            {
                return key;
            }

            string fullKey = prefix.IsNullOrWhitespace() ? key : string.Format("{0}_{1}", prefix, key);
            string resourceText = localizationService.GetLocalizedString(fullKey);

            // With DoNotForceResourceKeys set, a lookup result that still starts with
            // "$Resources:" counts as unresolved, and the plain key is returned in place of a
            // reference.
            if (DoNotForceResourceKeys)
            {
                return resourceText.StartsWith("$Resources:") ? key : BuildFullResourceKey(localizationService, fullKey);
            }

            return BuildFullResourceKey(localizationService, fullKey);
        }

        /// <summary>
        /// Returns the translated text for the given LCID when one exists. An unresolved lookup
        /// yields the raw key if DoNotForceResourceKeys is set, and a full "$Resources:" reference
        /// otherwise.
        /// </summary>
        public static string GetLocalizedStringIfExists(LocalizationServiceBase localizationService, string key, uint lcid)
        {
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }

            if (key.IsNullOrWhitespace())
            {
                throw new ArgumentException("key");
            }

            if (CurrentResourceKeyMode == ResourceKeyMode.InputTextIsText)
            {
                return key;
            }

            string resourceText = localizationService.GetLocalizedString(key, lcid);
            if (resourceText.StartsWith("$Resources:"))
            {
                return DoNotForceResourceKeys ? key : BuildFullResourceKey(localizationService, key);
            }

            return resourceText;
        }

        /// <summary>
        /// Replaces each [[Key]] token with its text for the given LCID, one distinct key per pass.
        /// Replace swaps every copy of that token in the same pass. For example, "Hi [[Greeting]]"
        /// becomes "Hi " followed by the text for Greeting.
        /// </summary>
        public static string ResolveInlineResourceKeys(LocalizationServiceBase localizationService, string text, uint lcid)
        {
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }

            // Tries to find resource key in a format like: [[ResourceKey]]
            while (text.IndexOf("[[") >= 0 && text.IndexOf("]]") > text.IndexOf("[[")) 
            {
                // The key is the text between the first "[[" and the first "]]". The loop
                // condition stops the work as soon as the first "]]" does not come after the first
                // "[[", so such text is returned as it is.
                string key = text.Substring(text.IndexOf("[[") + 2, text.IndexOf("]]") - text.IndexOf("[[") - 2);
                string resourceText = localizationService.GetLocalizedString(key, lcid);

                // Will replace the whole string [[ResourceKey]] with localized text
                text = text.Replace(string.Format("[[{0}]]", key), resourceText);
            }

            return text;
        }

        /// <remarks>
        /// $Resources:example-resources,Forum_Description_Example
        /// becomes
        /// Forum_Description_Example
        /// </remarks>
        public static string StripPrefix(string text)
        {
            if (text.IsNullOrWhitespace())
            {
                return string.Empty;
            }

            // Text without the "$Resources:" prefix yields an empty string, not the input.
            if (!text.StartsWith("$Resources:"))
            {
                return string.Empty;
            }

            return text.StringAfterFirst(",");
        }

        /// <summary>
        /// The settings are static and shared by every caller, so this puts both back to their
        /// starting values: keys are created, and a reference is always built.
        /// </summary>
        public static void SetDefaultServiceValues()
        {
            CurrentResourceKeyMode = ResourceKeyMode.CreateResourceKeys;
            DoNotForceResourceKeys = false;
        }

        /// <summary>
        /// Formats the key as "$Resources:&lt;ResourceFile&gt;,&lt;key&gt;", the same form that
        /// StripPrefix takes apart.
        /// </summary>
        private static string BuildFullResourceKey(LocalizationServiceBase localizationService, string resourceKey)
        {
            if (localizationService == null)
            {
                throw new ArgumentNullException("localizationService");
            }

            return string.Format("$Resources:{0},{1}", localizationService.ResourceFile, resourceKey);
        }

        #endregion
    }

    #endregion
}
