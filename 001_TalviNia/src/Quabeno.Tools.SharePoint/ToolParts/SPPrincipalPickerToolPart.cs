/*
 * Web part tool pane editor that edits a principal property with SharePoint's PeopleEditor,
 * passing the value as a comma-separated account string through delegates the web part supplies.
 * SyncChanges runs on Init and loads the stored string into the editor, and ApplyChanges writes
 * the editor's current accounts back. CreateChildControls builds the editor and then runs the
 * optional configuration callbacks on it.
 */
using System;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Quabeno.Tools.SharePoint.ToolParts
{
    internal class SPPrincipalPickerToolPart : ToolPart
    {

        private PeopleEditor peopleEditor;
        private readonly Action<PeopleEditor>[] configActions;
        private readonly Action<string> propertySetter;
        private readonly Func<string> propertyGetter;

        public SPPrincipalPickerToolPart(string title, Action<string> propertySetter, Func<string> propertyGetter, Action<PeopleEditor>[] configActions)
        {
            this.Title = title;
            this.propertySetter = propertySetter;
            this.propertyGetter = propertyGetter;
            this.configActions = configActions;

            this.Init += (sender, args) => this.SyncChanges();
        }

        public override void ApplyChanges()
        {
            // Stores the accounts as one comma-separated string, the same form SyncChanges reads
            // back into the editor.
            var groups = this.peopleEditor.CommaSeparatedAccounts;
            this.propertySetter(groups);
        }

        public override void SyncChanges()
        {
            // Creates the editor if needed, so the assignment below has a target.
            this.EnsureChildControls();
            var groups = this.propertyGetter();
            this.peopleEditor.CommaSeparatedAccounts = groups;
        }

        protected override void CreateChildControls()
        {
            this.peopleEditor = new PeopleEditor();
            this.peopleEditor.ValidatorEnabled = true;
            // Validation and the 500 by 500 dialog size are set before the callbacks run, so a
            // callback can override them.
            this.peopleEditor.DialogHeight = 500;
            this.peopleEditor.DialogWidth = 500;

            if (this.configActions != null)
            {
                foreach (Action<PeopleEditor> confAction in this.configActions)
                {
                    confAction(this.peopleEditor);
                }
            }
            this.Controls.Add(this.peopleEditor);
        }
    }
}
