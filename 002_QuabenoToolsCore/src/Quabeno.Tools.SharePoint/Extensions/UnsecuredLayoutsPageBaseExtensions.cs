using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Quabeno.Tools.SharePoint.Extensions
{
    /// <summary>
    /// Some extension method for the UnsecuredLayoutsPageBase class
    /// </summary>
    internal static class UnsecuredLayoutsPageBaseExtensions
    {
        /// <summary>
        /// Closes the dialog this page runs in, if any, and sends the browser to the "source"
        /// parameter or to the web's root. The work happens in a startup script, so the navigation
        /// takes place once the response is rendered.
        /// </summary>
        public static void CloseAndRedirect(this UnsecuredLayoutsPageBase page)
        {
            string url = page.Request.Params["source"];
            url = GetRedirectUrl(url, page.Web.Url); //source param not found or not a local url, redirect to site root

            //register startup script
            string scriptKey = page.GetType().Name + ".CloseAndRedirect";
            // The key carries the page type's name, so calling this twice in one request still
            // emits the script only once.
            if (!page.ClientScript.IsStartupScriptRegistered(scriptKey))
            {
                // JavaScriptStringEncode keeps a quote or backslash in the url from ending the
                // single-quoted script literal.
                string scriptBlock = "if (window.frameElement) { window.frameElement.commitPopup(); }" +
                    "window.location = '" + HttpUtility.JavaScriptStringEncode(url) + "';";
                page.ClientScript.RegisterStartupScript(page.GetType(), scriptKey, scriptBlock, true);
            }
        }

        /// <summary>
        /// Transfers control to the error page
        /// </summary>
        /// <param name="page">The page calling the error page</param>
        /// <param name="message">The error message</param>
        /// <param name="showBacklink">Display a back link button</param>
        public static void TransferToErrorPage(this UnsecuredLayoutsPageBase page, string message, bool showBacklink)
        {
            if (showBacklink)
            {
                // SPUtility puts the link text at the "{0}" placeholder of the message.
                SPUtility.TransferToErrorPage(message + " {0}", "Click here to go back.", GetRedirectUrl(page.GetParam("Source"), page.Web.Url));
            }
            else
            {
                SPUtility.TransferToErrorPage(message);
            }
        }

        /// <summary>
        /// Helper method to retrieve a page parameter value
        /// </summary>
        /// <param name="page">The calling page</param>
        /// <param name="parameter">The parameter name</param>
        /// <returns>The parameter value</returns>
        public static string GetParam(this UnsecuredLayoutsPageBase page, string parameter)
        {
            // The match ignores case and the first matching key wins. An empty value gives null,
            // as a missing one does.
            string paramLower = parameter.ToLower();
            foreach (string paramKey in page.Request.Params.Keys)
            {
                if (paramKey != null && paramKey.ToLower() == paramLower)
                {
                    return String.IsNullOrEmpty(page.Request.Params[paramKey]) ? null : page.Request.Params[paramKey];
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a specified action with elevated privileges and unsafe updates for the page's web
        /// </summary>
        /// <param name="page">The calling page</param>
        /// <param name="action">The action to execute with elevated privileges</param>
        public static void RunWithElevatedPrivileges(this UnsecuredLayoutsPageBase page, Action<SPSite, SPWeb> action)
        {
            page.Web.RunAsElevatedUnsafeUpdate(action);
        }

        /// <summary>
        /// Empty gives the fallback. A server-relative path such as "/sites/a" is kept, but
        /// "//host/x" and "/\host" go to the fallback, since browsers read them as another host. An
        /// absolute url is kept only if it is http or https and known to the farm.
        /// </summary>
        private static string GetRedirectUrl(string url, string fallbackUrl)
        {
            if (String.IsNullOrEmpty(url)) { return fallbackUrl; }

            if (url.StartsWith("/", StringComparison.Ordinal))
            {
                return (url.StartsWith("//", StringComparison.Ordinal) || url.StartsWith("/\\", StringComparison.Ordinal)) ? fallbackUrl : url;
            }

            Uri uri;
            // Lookup gives null for a url that matches none of the farm's alternate access
            // mappings.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                SPAlternateUrl.Lookup(uri) != null)
            {
                return url;
            }

            return fallbackUrl;
        }
    }
}
