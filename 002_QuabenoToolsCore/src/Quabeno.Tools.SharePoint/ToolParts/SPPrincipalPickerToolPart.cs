using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Web.UI;

namespace Quabeno.Tools.SharePoint.ToolParts
{
    /// <summary>
    /// Principal picker tool part
    /// </summary>
    internal class SPPrincipalPickerToolPart : ToolPart
    {
        /// <summary>
        /// The actual people editor control used to establish the user controls
        /// </summary>
        private PeopleEditor peopleEditor;

        /// <summary>
        /// The configuration actions used to configure the internal people editor control
        /// </summary>
        private Action<PeopleEditor>[] configActions;

        /// <summary>
        /// Action used to store the currently selected value
        /// </summary>
        private Action<string> propertySetter;

        /// <summary>
        /// Function used to obtain the currently selected value
        /// </summary>
        private Func<string> propertyGetter;

        /// <summary>
        /// Erstellt ein neues Element zum Auswählen von SharePoint-Benutzern und -Gruppen
        /// </summary>
        public SPPrincipalPickerToolPart(
            string title,
            Action<string> propertySetter,
            Func<string> propertyGetter,
            Action<PeopleEditor>[] configActions)
        {
            // As in the list picker, getter and setter are used without null checks and must both
            // be supplied.
            this.Title = title;
            this.propertySetter = propertySetter;
            this.propertyGetter = propertyGetter;
            this.configActions = configActions;
            // The stored value is loaded while the page initialises, which also creates the people
            // editor early.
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
            // peopleEditor exists only because the Init handler already ran SyncChanges. The
            // stored value is the editor's comma-separated account string.
            string selectedValue = this.peopleEditor.CommaSeparatedAccounts;
            this.propertySetter.Invoke(selectedValue);
        }

        /// <summary>
        /// Update the selection of the user control
        /// </summary>
        public override void SyncChanges()
        {
            this.EnsureChildControls();
            string selectedValue = this.propertyGetter.Invoke();
            // The getter must return the same comma-separated account format that ApplyChanges
            // passes to the setter, or the selection will not round-trip.
            this.peopleEditor.CommaSeparatedAccounts = selectedValue;
        }

        /// <summary>
        /// Create the additional child controls (the actual people editor) used within this tool part
        /// </summary>
        protected override void CreateChildControls()
        {
            // These defaults are set before the config actions run, so an action can override
            // validation or dialog size.
            this.peopleEditor = new PeopleEditor()
            {
                ValidatorEnabled = true,
                DialogHeight = 500,
                DialogWidth = 500
            };

            // Actions are applied in array order. A null array keeps the defaults above.
            if (this.configActions != null)
            {
                foreach (var configAction in this.configActions)
                {
                    configAction.Invoke(this.peopleEditor);
                }
            }

            this.Controls.Add(this.peopleEditor);
        }
    }
}
