/*
 * Web part tool pane editor that shows a list picker and copies its selected value into a web part
 * property through getter and setter delegates the web part supplies. The picker is created in
 * CreateChildControls, where optional configuration callbacks run on it in array order.
 * SyncChanges loads the property into the picker, including once on Init, and ApplyChanges writes
 * the picker's selection back.
 */
using System;
using Quabeno.Tools.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Quabeno.Tools.SharePoint.ToolParts
{
    internal class SPListPickerToolPart : ToolPart
    {
        private SPListPickerControl listPicker;
        private readonly Action<SPListPickerControl>[] configActions;
        private readonly Action<string> propertySetter;
        private readonly Func<string> propertyGetter;

        public SPListPickerToolPart(string title, Action<string> propertySetter, Func<string> propertyGetter, Action<SPListPickerControl>[] configActions)
        {
            this.Title = title;
            this.propertySetter = propertySetter;
            this.propertyGetter = propertyGetter;
            this.configActions = configActions;

            // Running SyncChanges on Init makes the picker exist and hold the stored value early
            // in the page lifecycle.
            this.Init += (sender, args) => this.SyncChanges();
        }

        public override void ApplyChanges()
        {
            // Depends on the picker already existing; SyncChanges, run on Init, calls
            // EnsureChildControls first.
            var selectedLists = this.listPicker.SelectedValue;
            this.propertySetter(selectedLists);
        }

        public override void SyncChanges()
        {
            // Creates the picker if needed, so the assignment below has a target.
            this.EnsureChildControls();
            var selectedLists = this.propertyGetter();
            this.listPicker.SelectedValue = selectedLists;
        }

        protected override void CreateChildControls()
        {
            this.listPicker = new SPListPickerControl();

            // A null callback array simply leaves the picker with its own defaults.
            if (this.configActions != null)
            {
                foreach (Action<SPListPickerControl> confAction in this.configActions)
                {
                    confAction(this.listPicker);
                }
            }
            this.Controls.Add(this.listPicker);
        }
    }
}
