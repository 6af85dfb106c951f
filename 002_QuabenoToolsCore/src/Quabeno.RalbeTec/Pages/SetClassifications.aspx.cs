namespace Quabeno.RalbeTec.Pages
{
    using Microsoft.SharePoint.WebControls;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The SetClassifications Class.
    /// </summary>
    public class SetClassifications : LayoutsPageBase
    {
        /// <summary>
        /// The button that closes the dialog.
        /// </summary>
        protected Button CancelButton;

        /// <summary>
        /// The button that confirms the dialog.
        /// </summary>
        protected Button OkButton;
    }
}
