namespace Quabeno.RalbeTec.Pages
{
    using Quabeno.RalbeTec.Services;
    using Quabeno.RalbeTec.Utilities;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.IO;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The ImportConfig class provides the possibility to import and serialize and download the RalbeTec configuration of a given scope.
    /// </summary>
    public class ImportConfig : LayoutsPageBase
    {
        /// <summary>
        /// The style sheet registration of the default forms.
        /// </summary>
        protected CssRegistration DEFAULTFORMSCSS;

        /// <summary>
        /// The control used to upload the configuration file.
        /// </summary>
        protected FileUpload FileUploadControl;

        /// <summary>
        /// The label showing import errors.
        /// </summary>
        protected Label ErrorLabel;

        /// <summary>
        /// The button that starts the import.
        /// </summary>
        protected Button OkButton;

        /// <summary>
        /// The button that closes the dialog.
        /// </summary>
        protected Button CancelButton;

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Child controls must exist before their texts are set below.
            this.EnsureChildControls();

            this.Title = LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Title");
            this.OkButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_ImportButton_Text");
            this.CancelButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_CancelButton_Text");

            // The dialog is closed in the browser, and returning false stops the button from
            // posting back.
            this.CancelButton.OnClientClick = "javascript:SP.UI.ModalDialog.commonModalDialogClose(SP.UI.DialogResult.cancel, '');return false;";
        }

        /// <summary>
        /// Called if the Ok button was clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnOkClicked(object sender, EventArgs e)
        {
            // Parse the request params
            Scopes contextScope = Utilities.ScopeUtility.GetScope(this.Request.Params["scope"]);
            // new Guid throws on a missing or malformed "scopeid", so such a request fails here
            // and never reaches the check below.
            Guid scopeId = new Guid(this.Request.Params["scopeid"]);

            // Check the request params
            if (contextScope == Scopes.Undefined || scopeId == Guid.Empty)
            {
                throw new ArgumentException("Invalid arguments: Expected arguments are \"scope\" and \"scopeid\".");
            }

            LicenseService ls = new LicenseService();
            // Without a valid advanced-edition license the click ends here: no error text is shown
            // and nothing is stored.
            if (!ls.IsValidAdvancedEdition(ls.GetLicense()))
            {
                return;
            }

            if (!this.FileUploadControl.HasFile || this.FileUploadControl.PostedFile == null)
            {
                this.ErrorLabel.Text = LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_NoFile");
                return;
            }

            if (this.FileUploadControl.PostedFile.ContentLength <= 0)
            {
                this.ErrorLabel.Text = LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_EmptyFile");
                return;
            }

            // Only the extension is checked, and case is ignored. Whether the content is a valid
            // configuration is decided by deserialization below.
            if (this.FileUploadControl.PostedFile.FileName == null || Path.GetExtension(this.FileUploadControl.PostedFile.FileName).ToLower() != ".xml")
            {
                this.ErrorLabel.Text = LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_FileNotXml");
                return;
            }

            // Deserialize the config
            byte[] file = this.FileUploadControl.FileBytes;
            // The upload is always decoded as UTF-8, whatever encoding the XML declares. A leading
            // byte order mark stays in the string as U+FEFF.
            string fileAsString = Encoding.UTF8.GetString(file);
            ScopeConfigData importConfigData = null;

            // Any exception from deserialization is handled like a null result, so the user sees
            // the invalid-configuration message.
            try
            {
                importConfigData = ScopeConfigService.DeserializeConfig(fileAsString);
            }
            catch (Exception)
            {
                /* We still want to return an error */
            }

            if (importConfigData == null)
            {
                this.ErrorLabel.Text = LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_InvalidConfig");
                return;
            }

            // Check and fix inheritance
            if (importConfigData.Inherits)
            {
                // This must run before saving, because for Farm and Site targets it rewrites
                // InheritanceGuid on the data that is then stored.
                string inheritanceResult = this.CheckAndFixInheritance(this.Web, contextScope, scopeId, importConfigData);
                if (!string.IsNullOrWhiteSpace(inheritanceResult))
                {
                    this.ErrorLabel.Text = inheritanceResult;
                    return;
                }
            }

            // Save the data in the selected scope.
            importConfigData.LastUpdate = DateTime.UtcNow;
            Services.ScopeConfigService.SaveConfigurationByScope(this.Web, importConfigData, contextScope, scopeId);

            // SP.SOD.executeFunc defers closing the dialog until sp.js is loaded, since this
            // script block can run before the SharePoint scripts are ready.
            string script = @"<script type='text/javascript'>SP.SOD.executeFunc('sp.js', 'SP.UI.ModalDialog', function () { SP.UI.ModalDialog.commonModalDialogClose(1, ''); });</script>";
            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "CommitDialogScript", script, false);
        }

        /// <summary>
        /// Checks a scope configuration and fixes the inheritance path if that is necessary.
        /// </summary>
        /// <param name="contextWeb">The <see cref="SPWeb"/> used to access the SharePoint farm.</param>
        /// <param name="scope">The <see cref="Scopes"/> of the configuration.</param>
        /// <param name="scopeId">The id of the configured object.</param>
        /// <param name="scopeConfig">The configuration to be checked and processed.</param>
        /// <returns><c>NULL</c> if checks succeed and changes were processed, an error message otherwise.</returns>
        private string CheckAndFixInheritance(SPWeb contextWeb, Scopes scope, Guid scopeId, ScopeConfigData scopeConfig)
        {
            Scopes inhScope = scopeConfig.InheritanceScope;
            // This relies on the numeric order of the Scopes values. An inheritance target with a
            // greater value than the scope being imported into is rejected before any lookup.
            if (inhScope > scope)
            {
                return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_InvalidInheritanceTarget");
            }

            switch (inhScope)
            {
                // An imported farm id is never kept. It is overwritten with the id of the local
                // farm, so a file exported elsewhere still resolves.
                case Scopes.Farm:
                    // Make sure no foreign id is set.
                    scopeConfig.InheritanceGuid = contextWeb.Site.WebApplication.Farm.Id;
                    break;
                case Scopes.WebApplication:
                    // The id is looked up in the local farm. An unknown id, or an object that is
                    // not a web application, yields null and ends the import.
                    SPWebApplication targetWebApp = contextWeb.Site.WebApplication.Farm.GetObject(scopeConfig.InheritanceGuid) as SPWebApplication;
                    if (targetWebApp == null)
                    {
                        return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_TargetWebAppNotFound");
                    }

                    // Check if for WebApp config: If the configured inheritance is the webapp itself and the import target is also this webapp.
                    if (scope == Scopes.WebApplication && targetWebApp.Id == scopeId)
                    {
                        return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_TargetWebAppIsCurrent");
                    }

                    // Check if for WebApp config: If the target webapp inherits from the current webapp (will create a loop).
                    if (scope == Scopes.WebApplication && ScopeConfigService.IsCircularInheritance(scopeId, targetWebApp))
                    {
                        return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_TargetWebAppCircularInheritance");
                    }

                    break;
                case Scopes.Site:
                    // As in the farm case, any imported site id is replaced, here by the site of
                    // the current web.
                    scopeConfig.InheritanceGuid = contextWeb.Site.ID; // Each web is hosted inside a site, so there no need to check.
                    break;
                case Scopes.Web:
                    // Search the target web among the parents of the context web.
                    bool targetWebFound = false;
                    // A root web has no parent, so a Web inheritance target can never be found
                    // there and the import is refused.
                    if (!contextWeb.IsRootWeb)
                    {
                        SPWeb topWeb = contextWeb;
                        // The walk goes from the direct parent up to the root web. The current web
                        // itself is never compared, so a configuration cannot inherit from the web
                        // it is imported into.
                        while ((topWeb = topWeb.ParentWeb) != null)
                        {
                            if (scopeConfig.InheritanceGuid == topWeb.ID)
                            {
                                targetWebFound = true;
                                break;
                            }
                        }
                    }

                    if (!targetWebFound)
                    {
                        return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_TargetWebNotFound");
                    }

                    break;
                case Scopes.Undefined:
                // Undefined and any value not listed above are refused, so an inheriting
                // configuration always names a concrete target scope.
                default:
                    return LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Error_TargetNotSpecified");
            }

            // Null signals success. The caller treats any non-blank string as an error message to
            // show.
            return null;
        }
    }
}
