using System;
using System.Globalization;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;

namespace Quabeno.Example.Host
{
    /// <summary>
    /// SharePoint's virtual paths: /_layouts, /_controltemplates and the home page exist below every web; a request under a
    /// sub-web is served by the same files while SPContext keeps the web of the requested URL. Each request runs in its
    /// web's language.
    /// </summary>
    public class LayoutsModule : IHttpModule
    {
        #region Methods

        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) => this.MapToRoot(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private void MapToRoot(HttpContext context)
        {
            string path = context.Request.Path;
            SPWeb web;
            try
            {
                web = SPContext.Current.Web;
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }

            Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)web.Language);
            if (path.StartsWith("/_layouts/", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/_controltemplates/", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string webPath = web.ServerRelativeUrl.TrimEnd('/');
            if (webPath.Length > 0 && path.StartsWith(webPath, StringComparison.OrdinalIgnoreCase))
            {
                string rest = path.Substring(webPath.Length);
                context.RewritePath(rest.Length <= 1 ? "/default.aspx" : rest, null, context.Request.QueryString.ToString());
            }
        }

        #endregion
    }
}
