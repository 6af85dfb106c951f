/*
 * Base for picker web controls that makes sure child controls are built during the load phase.
 */
using System;
using System.Web.UI;

namespace Quabeno.Tools.SharePoint.WebControls
{
    internal abstract class AEntityPickerControl : Control
    {
        protected AEntityPickerControl()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Forces CreateChildControls to run during load instead of later in the page
            // lifecycle.
            this.EnsureChildControls();
        }
    }
}
