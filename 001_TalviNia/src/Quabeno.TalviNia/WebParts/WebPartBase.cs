namespace Quabeno.TalviNia.WebParts
{
    using Services;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Utilities;

    using System;

    using System.Web.UI;

    /// <summary>
    /// The sp web part base with web part related (mainly RDS) methods.
    /// </summary>
    public class WebPartBase : WebPart
    {
        /// <summary>
        /// Registers the js file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void RegisterJSFile(string fileName)
        {
            // This needs a page with a server-side header, since the script is added to
            // Page.Header.
            ControlCollection headerControls = this.Page.Header.Controls;

            // add new file to the header
            ScriptLink script = new ScriptLink();
            // TrimEnd keeps a root web, whose server-relative URL is "/", from producing "//". The
            // path then starts "/" followed by the layouts folder.
            script.Name 
                = SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') 
                + "/" 
                + SPUtility.GetLayoutsFolder(SPContext.Current.Web)
                + "/" 
                + Constants.SolutionFolderName 
                + "/js/" 
                + fileName;

            headerControls.Add(script);
        }

        /// <summary>
        /// Registers the CSS file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="isPrint">If set to <c>true</c> [is print].</param>
        public void RegisterCSSFile(string fileName, bool isPrint)
        {
            string referenceUrl
                = SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') 
                + "/" 
                + SPUtility.GetLayoutsFolder(SPContext.Current.Web) 
                + "/" 
                + Constants.SolutionFolderName 
                + "/css/" 
                + fileName;
            // Screen stylesheets go through CssRegistration. Print stylesheets need media='print',
            // so they are written as a literal link tag.
            if (!isPrint)
            {
                this.Page.Header.Controls.Add(new CssRegistration { Name = referenceUrl });
                return;
            }

            this.Page.Header.Controls.Add(new LiteralControl { Text = "<link href='" + referenceUrl + "' rel='stylesheet' type='text/css' media='print' />" });
        }

        /// <summary>
        /// Loads the resource.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The resource or the ID in case of an error.</returns>
        public override string LoadResource(string id)
        {
            try
            {
                return LocalizationService.Instance.GetLocalizedString(id);
            }
            catch (Exception e)
            {
                LoggingService.Instance.LogUnexpected("Failed to load resource " + id + ": " + e);
                // Returning the key lets rendering continue and shows which resource failed.
                return id;
            }
        }
    }
}
