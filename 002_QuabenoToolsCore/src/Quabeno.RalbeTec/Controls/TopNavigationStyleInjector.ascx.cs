/*
 * Adds the top navigation stylesheet and script to the page on every load. Each URL ends in the
 * revision constant as a query string, so a new revision gives a new URL. Failures are logged and
 * swallowed, so the hosting page still renders.
 */
using Quabeno.RalbeTec.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System;
using System.Web.UI;

namespace Quabeno.RalbeTec.Controls
{
    /// <summary>
    /// Marks the control as compatible with SharePoint's Minimal Download Strategy.
    /// </summary>
    [MdsCompliantAttribute(true)]
    public class TopNavigationStyleInjector : UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SPPageContentManager.RegisterStyleFile(SPContext.Current.Web.Url.TrimEnd('/') + "/" + SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/') + "/Quabeno.RalbeTec/Styles/topnavigation.css?" + Constants.Revision);

                var thisScript = SPContext.Current.Web.Url.TrimEnd('/') + "/" + SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/') + "/Quabeno.RalbeTec/Scripts/topnavigation.js?" + Constants.Revision;
                // Because the include is keyed by the type's full name, the script is registered
                // once per page even if several instances load.
                SPPageContentManager.RegisterClientScriptInclude(this, typeof(TopNavigationStyleInjector), typeof(TopNavigationStyleInjector).FullName, thisScript);
            }
            catch (Exception ee)
            {
                LoggingService.Instance.LogUnexpected(ee.ToString());
            }
        }
    }
}
