using System;
using System.Web.UI;

namespace Quabeno.Tools.SharePoint.WebControls
{
    /// <summary>
    /// Abstract base class for entity picker controls
    /// </summary>
    internal abstract class AEntityPickerControl : Control
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Builds the children at load, before postback events read them.
            this.EnsureChildControls();
        }
    }
}
