using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Taxonomy;
using Quabeno.Tools.Core.Extensions;
using Quabeno.Tools.SharePoint.Services.Logging;

namespace Quabeno.Tools.SharePoint.Extensions
{
    /// <summary>
    /// Helper operations on SPList. Every URL getter returns its path with no trailing slash.
    /// </summary>
    internal static class SPListExtensions
    {
        #region Url extension methods

        /// <summary>
        /// Gets the absolute URL of this list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <returns>The absolute URL of this list.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"></paramref> is null.</exception>
        public static string GetAbsoluteUrl(this SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            return (list.ParentWeb.Url.EnsureEndsWith("/") + list.RootFolder.Url).TrimEnd('/');
        }

        /// <summary>
        /// Gets the server-relative URL of this list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <returns>The server-relative URL of this list.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"></paramref> is null.</exception>
        public static string GetServerRelativeUrl(this SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // E.g. "/sites/a/Lists/Tasks": a leading slash is ensured and the trailing slash
            // removed.
            return list.RootFolder.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        /// <summary>
        /// Gets the site-relative URL of this list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <returns>The site-relative URL of this list.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"></paramref> is null.</exception>
        public static string GetSiteRelativeUrl(this SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // Strips the site collection path from the web path. Site "/sites/a", web
            // "/sites/a/sub" and folder "Lists/Tasks" give "/sub/Lists/Tasks"; on the site's root
            // web the result is "/Lists/Tasks". A site at "/" trims to an empty prefix, so the
            // whole web path stays.
            return (list.ParentWebUrl.Substring(list.ParentWeb.Site.ServerRelativeUrl.TrimEnd('/').Length).EnsureEndsWith("/") + list.RootFolder.Url).TrimEnd('/');
        }

        /// <summary>
        /// Gets the web-relative URL of this list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <returns>The web-relative URL of this list.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"></paramref> is null.</exception>
        public static string GetWebRelativeUrl(this SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // E.g. "/Lists/Tasks", relative to the parent web.
            return list.RootFolder.Url.TrimEnd('/').EnsureStartsWith("/");
        }

        #endregion
        
        /// <summary>
        /// Gets items by instance ID from a list using the <see cref="SPBuiltInFieldId.InstanceID"/> field.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="instanceId">The instance ID.</param>
        /// <returns>The matching items.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"></paramref> is null.</exception>
        /// <exception cref="ArgumentException">The provided list does not support instance IDs.</exception>
        public static IEnumerable<SPListItem> GetItemsByInstanceId(
            this SPList list,
            string instanceId)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (instanceId == null)
            {
                throw new ArgumentNullException("instanceId");
            }

            if (!list.Fields.Contains(SPBuiltInFieldId.InstanceID))
            {
                throw new ArgumentException("This list does not support instance series entries.", "list");
            }

            // The query uses the field's internal name. The instance ID is XML-escaped, so
            // characters such as < or ' are sent as text, not markup.
            var instanceField = list.Fields[SPBuiltInFieldId.InstanceID];
            var query = new SPQuery
            {
                Query = string.Format(
                    "<Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq></Where>",
                    instanceField.InternalName,
                    SecurityElement.Escape(instanceId))
            };

            // ToArray runs the query now and returns a snapshot, not a lazy sequence.
            return list.GetItems(query).Cast<SPListItem>().ToArray();
        }

        /// <summary>
        /// Adds a new workflow.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="workflowName">The template name.</param>
        /// <param name="workflowTaskListTitle">The Task list title.</param>
        /// <param name="workflowHistoryListTitle">The History list title.</param>
        /// <param name="autoStartChange">Enables the auto start change feature.</param>
        /// <param name="autoStartCreate">Enables the auto start create feature.</param>
        /// <param name="allowManualStart">Enables manual start.</param>
        /// <returns>The workflow.</returns>
        /// <remarks>
        /// If the task and history lists don't exist they'll be created, otherwise the existing ones will be used.
        /// Additionally, the created lists will be hidden.
        /// </remarks>
        public static SPWorkflowAssociation AddWorkflowAssociation(
            this SPList list,
            string workflowName,
            string workflowTaskListTitle,
            string workflowHistoryListTitle,
            bool autoStartChange,
            bool autoStartCreate,
            bool allowManualStart)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (workflowName == null)
            {
                throw new ArgumentNullException("workflowName");
            }

            if (workflowTaskListTitle == null)
            {
                throw new ArgumentNullException("workflowTaskListTitle");
            }

            if (workflowHistoryListTitle == null)
            {
                throw new ArgumentNullException("workflowHistoryListTitle");
            }

            var web = list.ParentWeb;
            {
                // Get workflow template
                var wfTemplate = web.WorkflowTemplates.Cast<SPWorkflowTemplate>().First(n => n.Name == workflowName);

                // Task list
                var allLists = web.Lists.Cast<SPList>().ToList();
                // Lists are matched by title and the first match wins. The snapshot is taken
                // before any list is created here. A new list is fetched by the GUID that Add
                // returns.
                var taskList = allLists.FirstOrDefault(n => n.Title == workflowTaskListTitle)
                               ?? web.Lists[web.Lists.Add(workflowTaskListTitle, string.Empty, SPListTemplateType.Tasks)];

                // Existing and new lists are both hidden. Update runs only when Hidden changes.
                if (!taskList.Hidden)
                {
                    taskList.Hidden = true;
                    taskList.Update();
                }

                // History list
                var historyList = allLists.FirstOrDefault(n => n.Title == workflowHistoryListTitle)
                                  ?? web.Lists[web.Lists.Add(workflowHistoryListTitle, string.Empty, SPListTemplateType.WorkflowHistory)];

                if (!historyList.Hidden)
                {
                    historyList.Hidden = true;
                    historyList.Update();
                }

                // Create association
                var association = SPWorkflowAssociation.CreateListAssociation(wfTemplate, workflowName, taskList, historyList);
                // These flags are set before Add, which persists the association with them.
                association.AutoStartChange = autoStartChange;
                association.AutoStartCreate = autoStartCreate;
                association.AllowManual = allowManualStart;

                return list.WorkflowAssociations.Add(association);
            }
        }

        /// <summary>
        /// Removes a workflow.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="workflowName">The workflow display name.</param>
        /// <param name="deleteWorkflowTaskList">Indicates whether to delete the associated task list.</param>
        /// <param name="deleteWorkflowHistoryList">Indicates whether to delete the associated history list.</param>
        public static void RemoveWorkflowAssociation(
            this SPList list,
            string workflowName,
            bool deleteWorkflowTaskList,
            bool deleteWorkflowHistoryList)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (workflowName == null)
            {
                throw new ArgumentNullException("workflowName");
            }

            var web = list.ParentWeb;
            {
                // Get associations by display name
                var assocations = list.WorkflowAssociations.Cast<SPWorkflowAssociation>().Where(n => n.Name == workflowName).ToList();
                // When no association has that name, the lists are left untouched.
                if (assocations == null || assocations.Count < 1)
                {
                    return;
                }

                // Process in reverse, delete & remove association
                for (var i = assocations.Count - 1; i >= 0; i--)
                {
                    // Several associations may share one name. Each of them is removed, in reverse
                    // order.
                    var association = assocations[i];

                    // Delete task list (optional)
                    if (deleteWorkflowTaskList)
                    {
                        try
                        {
                            // Only SPException is swallowed, so removal continues when the list is
                            // gone. Other exceptions stop the loop, with earlier associations
                            // already removed.
                            web.Lists.Delete(association.TaskListId);
                        }
                        catch (SPException)
                        {
                            // SharePoint API doesn't state what exceptions are thrown if the list doesn't exist.
                            // Potentially an SPException.
                        }
                    }

                    // Delete history list (optional)
                    if (deleteWorkflowHistoryList)
                    {
                        try
                        {
                            web.Lists.Delete(association.HistoryListId);
                        }
                        catch (SPException)
                        {
                            // SharePoint API doesn't state what exceptions are thrown if the list doesn't exist.
                            // Potentially an SPException.
                        }
                    }

                    // Remove association
                    list.WorkflowAssociations.Remove(association.Id);
                }
            }
        }

        /// <summary>
        /// Adds a new <see cref="SPListItem"/> instance to the specified list.
        /// </summary>
        /// <param name="list">The instance. Cannot be null.</param>
        /// <returns>A new item instance.</returns>
        /// <remarks>Even though this method mimics the standard Add method, the benefit is the new item isn't added to the list until the item is explicitly updated.</remarks>
        public static SPListItem AddItem(this SPList list)
        {
            // No item has ID -1, so the query loads no rows. Add on the empty collection creates
            // an item that is saved only by Update.
            var query = new SPQuery();
            query.Query = "<Where><Eq><FieldRef Name='ID' /><Value Type='Integer'>-1</Value></Eq></Where>";
            return list.GetItems(query).Add();
        }

        /// <summary>
        /// Ensures the field has an index in the list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <param name="fieldId">The field's unique ID.</param>
        public static void EnsureFieldIndex(this SPList list, Guid fieldId)
        {
            // Unknown field IDs throw rather than being ignored.
            if (!list.Fields.Contains(fieldId))
            {
                throw new ArgumentOutOfRangeException("fieldId", "The list does not contain a field with ID \"" + fieldId.ToString() + "\".");
            }

            // An existing index on the field means there is nothing to do.
            if (list.FieldIndexes.Cast<SPFieldIndex>().Any(n => n.Id == fieldId))
            {
                return;
            }

            var field = list.Fields[fieldId];
            // Fields that can't be indexed are left unchanged without an error.
            if (field.Indexable)
            {
                field.Indexed = true;
                field.Update();
            }
        }

        /// <summary>
        /// Ensures the list has ratings fields (AverageRating and RatingCount).
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <exception cref="ArgumentNullException"><paramref name="list"/> is null.</exception>
        /// <exception cref="SPException">Adding the ratings fields to a content type failed.</exception>
        public static void EnsureRatingFields(this SPList list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            var averageRatingId = new Guid("5a14d1ab-1513-48c7-97b3-657a5ba6c742");
            var ratingCountId = new Guid("b1996002-9167-45e5-a4df-b2c41c6723c7");
            var listFields = list.Fields;
            var siteFields = list.ParentWeb.AvailableFields;
            SPField averageRating = null;
            // Average rating is copied from the web's available fields and added to the default
            // view. The rating count is added only if the web offers it, and is not put on the
            // default view.
            if (!listFields.Contains(averageRatingId))
            {
                averageRating = siteFields[averageRatingId];
                list.Fields.AddFieldAsXml(averageRating.SchemaXmlWithResourceTokens,
                    true,
                    SPAddFieldOptions.AddToAllContentTypes | SPAddFieldOptions.AddFieldInternalNameHint | SPAddFieldOptions.AddFieldToDefaultView);
            }

            SPField ratingCount = null;
            if (!listFields.Contains(ratingCountId) && siteFields.Contains(ratingCountId))
            {
                ratingCount = siteFields[ratingCountId];
                list.Fields.AddFieldAsXml(ratingCount.SchemaXmlWithResourceTokens,
                    false,
                    SPAddFieldOptions.AddToAllContentTypes | SPAddFieldOptions.AddFieldInternalNameHint);
            }

            list.Update();

            // Links exist only for fields added in this call. When both fields were already
            // present, no links are added. Read-only content types are still unlocked and relocked
            // in that case.
            var averageRatingFieldLink = averageRating == null ? null : new SPFieldLink(averageRating);
            var ratingCountFieldLink = ratingCount == null ? null : new SPFieldLink(ratingCount);

            for (var i = 0; i < list.ContentTypes.Count; i++)
            {
                var ct = list.ContentTypes[i];
                // Sealed content types can't be changed and are skipped.
                if (ct == null || ct.Sealed)
                {
                    continue;
                }

                try
                {
                    // Read-only is cleared for the edit. The finally block restores the original
                    // value even when adding links throws.
                    var isReadOnly = ct.ReadOnly;
                    if (isReadOnly)
                    {
                        ct.ReadOnly = false;
                        ct.Update();
                    }

                    try
                    {
                        var contentTypeIsAltered = false;

                        if (averageRatingFieldLink != null)
                        {
                            // Links are added only where missing, so repeated calls add no
                            // duplicates.
                            if (ct.FieldLinks[averageRatingFieldLink.Id] == null)
                            {
                                ct.FieldLinks.Add(averageRatingFieldLink);
                                contentTypeIsAltered = true;
                            }
                        }

                        if (ratingCountFieldLink != null)
                        {
                            if (ct.FieldLinks[ratingCountFieldLink.Id] == null)
                            {
                                ct.FieldLinks.Add(ratingCountFieldLink);
                                contentTypeIsAltered = true;
                            }
                        }

                        // There is one Update per content type, and only if a link was added.
                        if (contentTypeIsAltered)
                        {
                            ct.Update();
                        }
                    }
                    finally
                    {
                        if (ct.ReadOnly != isReadOnly)
                        {
                            ct.ReadOnly = isReadOnly;
                            ct.Update();
                        }
                    }
                }
                catch (SPException ex)
                {
                    // The first failing content type stops the loop. Content types already
                    // processed keep their changes.
                    throw new SPException("Adding Ratings fields to content type [" + ct.Name + "] failed.", ex);
                }
            }
        }

        /// <summary>
        /// Registers an event reciever on the list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <param name="type">The type of event reciever.</param>
        /// <param name="receiverClass">The class of the reciever.</param>
        /// <param name="sequenceNumber">The sequence number (i.e. priority) of the reciever.</param>
        /// <param name="logger">An optional logger for writing log messages.</param>
        /// <remarks>The receiver is only criteria is type and class.</remarks>
        public static void RegisterEventReceiver(
            this SPList list,
            SPEventReceiverType type,
            Type receiverClass,
            int sequenceNumber, LoggingServiceBase logger = null)
        {
            // An existing receiver matches on event type and class name, compared
            // case-insensitively. Assembly and sequence number are not compared, so a match with
            // another sequence is left as is.
            var eventReceivers = list.EventReceivers.Cast<SPEventReceiverDefinition>().ToArray();
            if (eventReceivers.Any(
                n =>
                    n.Type == type && n.Class != null
                    && n.Class.Equals(receiverClass.FullName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return;
            }

            if (logger != null)
            {
                logger.LogMedium(string.Format("Registering event receiver '{0}' on list '{1}'.", receiverClass.FullName, list.RootFolder.ServerRelativeUrl));
            }

            // Assembly and class are stored as full names. Update saves the definition, then the
            // list is updated.
            var newReceiver = list.EventReceivers.Add();
            newReceiver.Type = type;
            newReceiver.Assembly = receiverClass.Assembly.FullName;
            newReceiver.Class = receiverClass.FullName;
            newReceiver.SequenceNumber = sequenceNumber;
            newReceiver.Update();
            list.Update();
        }

        /// <summary>
        /// Removes event receivers from the list.
        /// </summary>
        /// <param name="list">This instance. Cannot be null.</param>
        /// <param name="receiverClass">The class of the reciever.</param>
        /// <param name="logger">An optional logger for writing log messages.</param>
        public static void RemoveEventReceivers(
            this SPList list,
            Type receiverClass, LoggingServiceBase logger = null)
        {
            // Matches by class name only, case-insensitively. Receivers of every event type for
            // this class are therefore removed.
            var eventReceivers = list.EventReceivers.Cast<SPEventReceiverDefinition>()
                .Where(n => n.Class != null && n.Class.Equals(receiverClass.FullName, StringComparison.InvariantCultureIgnoreCase))
                .ToArray();

            // Process in reverse; remove receiver
            for (var i = eventReceivers.Length - 1; i >= 0; i--)
            {
                if (logger != null)
                {
                    logger.LogMedium(string.Format("Removing event receiver '{0}' from list '{1}'.", eventReceivers[i].Class, list.RootFolder.ServerRelativeUrl));
                }

                // Delete is called on the snapshot array, not while enumerating the live
                // collection.
                eventReceivers[i].Delete();
            }

            // The list is updated even when no receiver matched.
            list.Update();
        }

        #region SPFieldCollection extension methods

        /// <summary>
        /// Gets the field with the specified internal name from a field collection without throwing an exception if the
        /// field does not exist.
        /// </summary>
        /// <param name="list">This instance</param>
        /// <param name="internalName">The internal name of the field.</param>
        /// <returns>An instance of the field if it exists, otherwise null.</returns>
        /// <remarks>
        /// This method performs a workaround for a bug in the SharePoint API where the indexer for an <see cref="SPFieldCollection"/> throws an
        /// exception if an item with the specified key/index does not exist.
        /// </remarks>
        public static SPField GetListFieldSafe(this SPList list, string internalName)
        {
            // A linear scan with a case-sensitive, ordinal internal-name match. No match returns
            // null.
            return list.Fields.Cast<SPField>().Where(f => f.InternalName == internalName).FirstOrDefault();
        }

        /// <summary>
        /// Gets the field with the specified unique identifier from a field collection without throwing an exception if the
        /// field does not exist.
        /// </summary>
        /// <param name="list">This instance</param>
        /// <param name="id">The unique identifier of the field.</param>
        /// <returns>An instance of the field if it exists, otherwise null.</returns>
        /// <remarks>
        /// This method performs a workaround for a bug in the SharePoint API where the indexer for an <see cref="SPFieldCollection"/> throws an
        /// exception if an item with the specified key/index does not exist.
        /// </remarks>
        public static SPField GetListFieldSafe(this SPList list, Guid id)
        {
            // A linear scan by ID. No match returns null.
            return list.Fields.Cast<SPField>().Where(f => f.Id.Equals(id)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the field with the specified unique identifier or internal name from a field collection without throwing an exception if the
        /// field does not exist.
        /// </summary>
        /// <param name="list">This instance</param>
        /// <param name="fieldGuid">The unique identifier of the field.  If this value is Guid.Empty, the value of the internalNameParam is used.</param>
        /// <param name="internalName">The internal name of the field.  This value is only used if the fieldGuid is Guid.Empty.</param>
        /// <returns>An instance of the field if it exists, otherwise null.</returns>
        public static SPField GetListFieldSafe(this SPList list, Guid fieldGuid, string internalName)
        {
            // A non-empty GUID takes precedence, and the internal name is ignored even when no
            // field has that ID. An empty GUID with an empty or whitespace name gives null.
            if (fieldGuid != Guid.Empty)
            {
                return list.GetListFieldSafe(fieldGuid);
            }
            else if (internalName.IsNullOrWhitespace() == false)
            {
                return list.GetListFieldSafe(internalName);
            }

            return null;
        }

        #endregion
    }
}
