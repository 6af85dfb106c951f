// Stand-in for SharePoint Server 2013 (workflow associations and alerts): kept, never run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
    public class SPWorkflowTemplateCollection : List<SPWorkflowTemplate>
    {
        public SPWorkflowTemplate this[Guid id] { get { return this.FirstOrDefault(t => t.Id == id); } }
        /// <summary>
        /// The culture argument is ignored in this stub, while SharePoint uses it to match the
        /// template name as localized for that culture.
        /// </summary>
        public SPWorkflowTemplate GetTemplateByName(string name, System.Globalization.CultureInfo culture) { return this.FirstOrDefault(t => t.Name == name); }
    }
    public class SPWorkflowAssociation
    {
        public Guid Id { get; private set; }
        public string Name { get; set; }
        public Guid BaseId { get; private set; }
        public bool AutoStartChange { get; set; }
        public bool AutoStartCreate { get; set; }
        public bool AllowManual { get; set; }
        public Guid TaskListId { get; set; }
        public Guid HistoryListId { get; set; }
        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList)
        {
            return new SPWorkflowAssociation { Id = Guid.NewGuid(), BaseId = baseTemplate.Id, Name = name, TaskListId = taskList.ID, HistoryListId = historyList.ID };
        }
    }
    public class SPWorkflowAssociationCollection : List<SPWorkflowAssociation>
    {
        public new SPWorkflowAssociation Add(SPWorkflowAssociation association) { base.Add(association); return association; }
        public void Remove(SPWorkflowAssociation association) { base.Remove(association); }
        public void Remove(Guid id) { RemoveAll(a => a.Id == id); }
        public SPWorkflowAssociation GetAssociationByName(string name, System.Globalization.CultureInfo culture) { return this.FirstOrDefault(a => a.Name == name); }
    }
}

namespace Microsoft.SharePoint
{
    public enum SPAlertType { Item, List, Custom }
    public class SPAlert
    {
        public Guid ID { get; private set; }
        public SPAlertType AlertType { get; set; }
        public Guid ListID { get; set; }
        public int ItemID { get; set; }
        public string Filter { get; set; }
        /// <summary>
        /// Does nothing in this stub, whereas SharePoint's SPAlert.Update saves the changed alert
        /// settings to the content database.
        /// </summary>
        public void Update() { }
    }
    public class SPAlertCollection : List<SPAlert>
    {
        public void Delete(Guid id) { RemoveAll(a => a.ID == id); }
    }
}
