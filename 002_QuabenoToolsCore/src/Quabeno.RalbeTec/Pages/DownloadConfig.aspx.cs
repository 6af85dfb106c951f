namespace Quabeno.RalbeTec.Pages
{
    using Quabeno.RalbeTec.Services;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Text;
    using System.Web;

    /// <summary>
    /// The DownloadConfig class provides the possibility to serialize and download the RalbeTec configuration of a given scope.
    /// </summary>
    public class DownloadConfig : LayoutsPageBase
    {
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Parse the request params
            Scopes contextScope = Scopes.Undefined;
            Guid scopeId = Guid.Empty;
            try
            {
                // Unknown, empty or missing values leave Scopes.Undefined, which the check below
                // rejects.
                contextScope = Utilities.ScopeUtility.GetScope(this.Request.Params["scope"]);
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogUnexpected("Failed to retrieve scope: " + ex.ToString());
            }

            try
            {
                // A missing parameter (null) or a malformed GUID makes this constructor throw,
                // leaving Guid.Empty, which the check below rejects.
                scopeId = new Guid(this.Request.Params["scopeid"]);
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogUnexpected("Failed to retrieve scope id: " + ex.ToString());
            }

            // Check the request params
            if (contextScope == Scopes.Undefined || scopeId == Guid.Empty)
            {
                throw new ArgumentException("Invalid arguments: Expected arguments are \"scope\" and \"scopeid\".");
            }

            LicenseService ls = new LicenseService();
            // Without a valid advanced edition license, the page returns without sending any
            // configuration.
            if (!ls.IsValidAdvancedEdition(ls.GetLicense()))
            {
                return;
            }

            // Generate and download produced config.
            string configStr = ScopeConfigService.SerializeConfig(ScopeConfigService.LoadConfigurationByScope(this.Web, contextScope, scopeId));
            // Content-Length must count the UTF-8 bytes, not the characters; "ä" is one character
            // but two bytes.
            byte[] configBytes = Encoding.UTF8.GetBytes(configStr);
            HttpResponse resp = this.Response;
            resp.Clear();
            resp.ContentType = "text/xml";
            resp.AddHeader("content-disposition", "attachment;filename=\"ralbetec_" + scopeId.ToString() + ".xml\"");
            resp.AddHeader("Content-Length", configBytes.Length.ToString());
            resp.BinaryWrite(configBytes);
            // Ending the response here stops any further page output, so only the XML file is
            // sent.
            resp.End();
        }
    }
}
