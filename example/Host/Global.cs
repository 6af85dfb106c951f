using System;
using System.IO;
using System.Web;
using System.Web.Configuration;

namespace Quabeno.Example.Host
{
    /// <summary>The web application: on start the farm is set up as a solution deployment leaves it.</summary>
    public class Global : HttpApplication
    {
        #region Methods

        protected void Application_Start(object sender, EventArgs e)
        {
            var settings = WebConfigurationManager.AppSettings;
            string root = HttpRuntime.AppDomainAppPath;
            // A missing SiteUrl setting throws here and stops startup. The result of Start is
            // disposed at once.
            FarmSetup.Start(new Uri(settings["SiteUrl"]), settings["SiteOwner"], Path.Combine(root, "Features"), Path.Combine(root, "web.config")).Dispose();
        }

        #endregion
    }
}
