using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Quabeno.Tools.Core.Extensions;

namespace Quabeno.Tools.SharePoint.Extensions
{
    // Extensions for Microsoft.SharePoint.SPList objects
    internal static class SPListExtensions
    {
        // Returns the absolute url to this list on the server.
        // list - The live SPList.
        // Returns the absolute url to this list on the server.
        public static string GetAbsoluteUrl(this SPList list)
        {
            // Each URL helper checks for null first, because the extension call on a null list
            // would otherwise fail later on a member access with a less specific exception.
            if (list == null)
                throw new ArgumentNullException("list");

            // also ensures valid url by not having a / at the beginning and one at the end
            return (list.ParentWeb.Url.EnsureEndsWith("/") + list.RootFolder.Url).TrimEnd('/');
        }

        // Returns the web relative server url to this list.
        // list - The live SPList.
        // Returns the web relative server url to this list.
        public static string GetServerRelativeUrl(this SPList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // also ensures valid url by not having a / at the beginning and one at the end
            return list.RootFolder.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        // Returns the site relative url for this list.
        // list - The live SPList.
        // Returns the site relative url for this list.
        public static string GetSiteRelativeUrl(this SPList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // also ensures valid url by not having a / at the beginning and one at the end
            return (list.ParentWebUrl.Substring(list.ParentWeb.Site.ServerRelativeUrl.TrimEnd('/').Length).EnsureEndsWith("/") + list.RootFolder.Url).TrimEnd('/');
        }

        // Returns the web relative url for this list.
        // list - The live SPList.
        // Returns the web relative url for this list.
        public static string GetWebRelativeUrl(this SPList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // also ensures valid url by not having a / at the beginning and one at the end
            return list.RootFolder.Url.TrimEnd('/').EnsureStartsWith("/");
        }

        // Returns a collection of list items by matching them to their full instance id.
        // Arguments:
        //	list
        //		The list to search in.
        //	instanceId
        //		The full instance id of the items to find.
        // Remarks:
        //	This method returns an empty collection if no item of that instance exists.
        public static IEnumerable<SPListItem> GetItemsByInstanceId(this SPList list, string instanceId)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (instanceId == null)
                throw new ArgumentNullException("instanceId");
            // Throws rather than returning empty when the list has no InstanceID field, so a wrong
            // list is not mistaken for one with no matches.
            if (!list.Fields.Contains(SPBuiltInFieldId.InstanceID))
                throw new ArgumentException("This list does not support instance series entries.", "list");

            SPField instanceProperty = list.Fields[SPBuiltInFieldId.InstanceID];
            // The id is XML-escaped so characters such as < or & in it cannot break the CAML
            // query. The field is referenced by its internal name, which CAML requires.
            SPQuery query = new SPQuery
            {
                Query = String.Format(
                    "<Where><Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq></Where>",
                    instanceProperty.InternalName,
                    System.Security.SecurityElement.Escape(instanceId))
            };
            // ToArray runs the query now, so later changes to the list do not alter the result. No
            // match gives an empty array.
            return list.GetItems(query).Cast<SPListItem>().ToArray();
        }

        // Adds an SPWorkflow to the current list.
        // Arguments:
        //	list
        //		The list on which the workflow will be added.
        //	workflowName
        //		The display-name of the workflow.
        //	workflowTaskListTitle
        //		The title of the worklow task list.
        //	workflowHistoryListTitle
        //		The title of the workflow history list.
        //	autoStartChange
        //		The value indicating whether the workflow starts automatically when an item in the list is modified.
        //	autoStartCreate
        //		The value indicating whether the workflow starts automatically when an item is added to the list.
        //	allowManualStart
        //		The value indicating whether users can manually start the workflow.
        // Returns:
        //	The workflow association that was added to the list.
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
                throw new ArgumentNullException("list");
            if (workflowName == null)
                throw new ArgumentNullException("workflowName");
            if (workflowTaskListTitle == null)
                throw new ArgumentNullException("workflowTaskListTitle");
            if (workflowHistoryListTitle == null)
                throw new ArgumentNullException("workflowHistoryListTitle");

            // Template, task list and history list all resolve against the parent web of the list.
            SPWeb web = list.ParentWeb;
            {
                // gets the corresponding template for this workflow
                SPWorkflowTemplate template = web.WorkflowTemplates.Cast<SPWorkflowTemplate>().First(n => n.Name == workflowName);

                // gets the existing task and history list
                // - or - creates the task list if it doesn't exist
                List<SPList> existingLists = web.Lists.Cast<SPList>().ToList();
                // Lists are matched by title, and the first match wins. The list snapshot is taken
                // once and is not refreshed after the task list is created.
                SPList taskList =
                    existingLists.FirstOrDefault(n => n.Title == workflowTaskListTitle) ??
                    web.Lists[web.Lists.Add(workflowTaskListTitle, string.Empty, SPListTemplateType.WorkflowTask)];
                // Hidden is written and saved only when it changes, so existing hidden lists cause
                // no extra Update.
                if (!taskList.Hidden)
                {
                    taskList.Hidden = true;
                    taskList.Update();
                }

                // - or - creates the history list if it doesn't exist
                SPList historyList =
                    existingLists.FirstOrDefault(n => n.Title == workflowHistoryListTitle) ??
                    web.Lists[web.Lists.Add(workflowHistoryListTitle, string.Empty, SPListTemplateType.WorkflowHistory)];
                if (!historyList.Hidden)
                {
                    historyList.Hidden = true;
                    historyList.Update();
                }

                // creates and adds the association to the list
                SPWorkflowAssociation association = SPWorkflowAssociation.CreateListAssociation(template, workflowName, taskList, historyList);
                association.AutoStartChange = autoStartChange;
                association.AutoStartCreate = autoStartCreate;
                association.AllowManual = allowManualStart;
                return list.WorkflowAssociations.Add(association);
            }
        }

        // Removes a workflow association from a list.
        // Arguments:
        //	list
        //		The list from which the association is to be removed.
        //	workflowName
        //		The name of the workflow association to be removed.
        //  deleteWorkflowTaskList
        //      Flag indicating whether to delete the worklow's task list.
        //  deleteWorkflowHistoryList
        //      Flag indicating whether to delete the worklow's history list.
        public static void RemoveWorkflowAssociation(
            this SPList list,
            string workflowName,
            bool deleteWorkflowTaskList,
            bool deleteWorkflowHistoryList)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (workflowName == null)
                throw new ArgumentNullException("workflowName");

            SPWeb web = list.ParentWeb;
            {
                // search for existing workflow association
                List<SPWorkflowAssociation> existing = list.WorkflowAssociations.Cast<SPWorkflowAssociation>().Where(n => n.Name == workflowName).ToList();
                if (existing == null || existing.Count < 1)
                    return;

                for (int i = existing.Count - 1; i >= 0; i--)
                {
                    SPWorkflowAssociation association = existing[i];

                    // remove the ssociated task list if specified.
                    if (deleteWorkflowTaskList)
                        try
                        {
                            web.Lists.Delete(association.TaskListId);
                        }
                        catch (SPException)
                        {
                        }

                    // removes the associated history list if specified.
                    if (deleteWorkflowHistoryList)
                        try
                        {
                            web.Lists.Delete(association.HistoryListId);
                        }
                        catch (SPException)
                        {
                        }

                    // remove the current workflow associated from selected lists
                    list.WorkflowAssociations.Remove(association.Id);
                }
            }
        }

        // Adds a new item to this list's collection of list items.
        // Arguments:
        //  list
        //      The list in which the item is to be added.
        // Returns:
        //  The SPListItem which has been added to the list.
        public static SPListItem AddItem(this SPList list)
        {
            // ID -1 matches no item, so GetItems returns an empty collection and Add creates a new
            // item without loading the list's existing items.
            SPQuery query = new SPQuery() { Query = "<Where><Eq><FieldRef Name='ID' /><Value Type='Integer'>-1</Value></Eq></Where>" };
            return list.GetItems(query).Add();
        }

        // Adds the rating fields that need to be in every list where ratings are enabled
        public static void EnsureRatingFields(this SPList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // hard-coded rating field IDs because the SPField class doesn't provide them
            System.Guid averageRating = new Guid("5a14d1ab-1513-48c7-97b3-657a5ba6c742");

            System.Guid ratingCount = new Guid("b1996002-9167-45e5-a4df-b2c41c6723c7");

            // get needed fieldcollections
            SPFieldCollection listFields = list.Fields;
            SPFieldCollection availableFields = list.ParentWeb.AvailableFields;

            // These stay null when the field is already on the list. Content type links are then
            // added only for fields added in this call.
            SPField averageRatingField = null;
            if (!listFields.Contains(averageRating))
            {
                // get the available site column
                averageRatingField = availableFields[averageRating];
                // add copy of site column to list
                list.Fields.AddFieldAsXml(
                    averageRatingField.SchemaXmlWithResourceTokens,
                    true,
                    SPAddFieldOptions.AddToAllContentTypes | SPAddFieldOptions.AddFieldToDefaultView | SPAddFieldOptions.AddFieldInternalNameHint);
            }

            SPField ratingCountField = null;
            if (!listFields.Contains(ratingCount) && availableFields.Contains(ratingCount))
            {
                // get the available site column
                ratingCountField = availableFields[ratingCount];
                //add copy of site column to list
                list.Fields.AddFieldAsXml(
                    ratingCountField.SchemaXmlWithResourceTokens,
                    false,
                    SPAddFieldOptions.AddToAllContentTypes | SPAddFieldOptions.AddFieldInternalNameHint);
            }

            // The list is saved before any field links are added, so the content types below see
            // the new list fields.
            list.Update();

            // Links are built from the site columns, so their ids match the fields just added to
            // the list.
            SPFieldLink averageRatingFieldLink = averageRatingField != null ? new SPFieldLink(averageRatingField) : null;
            SPFieldLink ratingCountFieldLink = ratingCountField != null ? new SPFieldLink(ratingCountField) : null;

            // add content type links
            for (int i = 0; i < list.ContentTypes.Count; i++)
            {
                SPContentType contentType = list.ContentTypes[i];
                // Sealed content types are skipped entirely. Read-only ones are unlocked for the
                // change and locked again afterwards.
                if (contentType != null && !contentType.Sealed)
                {
                    // if content type settings are sealed, skip

                    try
                    {
                        bool isContentTypeReadonly = contentType.ReadOnly;
                        if (isContentTypeReadonly)
                        {
                            contentType.ReadOnly = false;
                            contentType.Update();
                        }
                        try
                        {
                            bool ContentTypeNeedsUpdate = false;
                            // A link is added only when the content type does not already have one
                            // with that id, so repeated calls do not add duplicates.
                            if (averageRatingFieldLink != null && contentType.FieldLinks[averageRatingFieldLink.Id] == null)
                            {
                                contentType.FieldLinks.Add(averageRatingFieldLink);
                                ContentTypeNeedsUpdate = true;
                            }
                            if (ratingCountFieldLink != null && contentType.FieldLinks[ratingCountFieldLink.Id] == null)
                            {
                                contentType.FieldLinks.Add(ratingCountFieldLink);
                                ContentTypeNeedsUpdate = true;
                            }
                            //update the content type (allowing for default document set field updates)
                            if (ContentTypeNeedsUpdate)
                            {
                                contentType.Update();
                            }
                        }
                        finally
                        {
                            // Runs even when adding links fails, so a content type that was
                            // read-only is always locked again.
                            if (contentType.ReadOnly != isContentTypeReadonly)
                            {
                                contentType.ReadOnly = isContentTypeReadonly;
                                contentType.Update();
                            }
                        }
                    }
                    catch (SPException ex)
                    {
                        // The first failing content type ends the loop. Its name is put in the
                        // message, and the original SPException is kept as the inner exception.
                        throw new SPException("Adding Ratings fields to content type [" + contentType.Name + "] failed.", ex);
                    }
                }
            }
        }
    }
}
