/*
 * Builds server-relative URLs into the SharePoint layouts folder, taking the current web's layouts
 * path when a context exists and otherwise one derived from the farm build version, then appending
 * an optional subfolder, the solution folder and the revision as query string.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.RalbeTec.Utilities
{
    public static class UrlUtility
    {
        public static string GetLayoutsUrl(string fileName)
        {
            return UrlUtility.GetLayoutsUrl(null, fileName, true);
        }

        public static string GetLayoutsUrl(string subFolder, string fileName, bool solutionSpecific)
        {
            string resultPath = string.Empty;
            if (SPContext.Current != null && SPContext.Current.Web != null)
            {
                // TrimEnd avoids a double slash for a root web whose ServerRelativeUrl is "/".
                resultPath += SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + @"/" + SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/');
            }
            else
            {
                int buildVersion = SPFarm.Local.BuildVersion.Major;
                // Without a context, build major 15 gives "/_layouts/15"; 14 gives "/_layouts".
                if (buildVersion >= 15)
                {
                    resultPath += @"/_layouts/" + buildVersion.ToString();
                }
                else
                {
                    resultPath += @"/_layouts";
                }
            }

            if (!string.IsNullOrEmpty(subFolder))
            {
                resultPath += @"/" + subFolder.Trim('/');
            }

            resultPath += @"/";

            if (solutionSpecific)
            {
                resultPath += @"Quabeno.RalbeTec/";
            }

            resultPath += fileName + @"?" + Constants.Revision;

            return resultPath;
        }
    }
}
