using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Quabeno.Tools.SharePoint.ToolParts
{
    /// <summary>
    /// List picker tool part
    /// </summary>
    internal class SPListPickerToolPart : ToolPart
    {
        /// <summary>
        /// The actual list picker control used to establish the user controls
        /// </summary>
        private Quabeno.Tools.SharePoint.WebControls.SPListPickerControl listPicker;

        /// <summary>
        /// The configuration actions used to configure the internal list picker control
        /// </summary>
        private Action<Quabeno.Tools.SharePoint.WebControls.SPListPickerControl>[] configActions;

        /// <summary>
        /// Action used to store the currently selected value
        /// </summary>
        private Action<string> propertySetter;

        /// <summary>
        /// Function used to obtain the currently selected value
        /// </summary>
        private Func<string> propertyGetter;

        /// <summary>
        /// Erstellt ein neues Element zum Auswählen von SharePoint-Listen
        /// </summary>
        public SPListPickerToolPart(
            string title, 
            Action<string> propertySetter, 
            Func<string> propertyGetter, 
            Action<Quabeno.Tools.SharePoint.WebControls.SPListPickerControl>[] configActions)
        {
            // The getter and setter are the only link to the stored property. Neither is
            // null-checked, so both must be supplied.
            this.Title = title;
            this.propertySetter = propertySetter;
            this.propertyGetter = propertyGetter;
            this.configActions = configActions;
            // The stored value is loaded while the page initialises, which also creates the child
            // picker early.
            this.Init += new EventHandler(
                (sender, args) =>
                {
                    this.SyncChanges();
                });
        }

        /// <summary>
        /// Persist the currently selected value
        /// </summary>
        public override void ApplyChanges()
        {
            // EnsureChildControls is not called here. listPicker exists only because the Init
            // handler already ran SyncChanges.
            string selectedValue = this.listPicker.SelectedValue;
            this.propertySetter.Invoke(selectedValue);
        }

        /// <summary>
        /// Update the selection of the user control
        /// </summary>
        public override void SyncChanges()
        {
            // The picker must exist before its selection can be set. EnsureChildControls creates
            // it only if child controls are not yet created.
            this.EnsureChildControls();
            string selectedValue = this.propertyGetter.Invoke();
            this.listPicker.SelectedValue = selectedValue;
        }

        /// <summary>
        /// Create the additional child controls (the actual list picker) used within this tool part
        /// </summary>
        protected override void CreateChildControls()
        {
            this.listPicker = new Quabeno.Tools.SharePoint.WebControls.SPListPickerControl();
            // Config actions run in array order on the new picker before it joins Controls, so
            // later actions override earlier ones. A null array keeps the picker's defaults.
            if (this.configActions != null)
            {
                foreach (var configAction in configActions)
                {
                    configAction.Invoke(this.listPicker);
                }
            }

            this.Controls.Add(this.listPicker);
        }
    }
}
