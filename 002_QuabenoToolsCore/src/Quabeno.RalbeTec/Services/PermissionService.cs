/*
 * Decides whether a login may open a URL by checking that user's effective permissions on the
 * object the URL points to. The URL is normalised with NavigationService.GetCleanedAbsoluteUrl,
 * opened under the system account, and mapped to its web or to an object within it. The resulting
 * permissions must include both Open and ViewPages. Empty inputs, non-absolute URLs, webs that do
 * not exist and objects that cannot be resolved give false. An exception also gives false, unless
 * the resolution behavior is Show.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Web;

namespace Quabeno.RalbeTec.Services
{
    public static class PermissionService
    {
        public static bool UserCanAccessUrl(SPWeb contextWeb, string url, string login, NodeResolutionBehaviors resolutionBehavior = NodeResolutionBehaviors.Undefined)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(login))
            {
                return false;
            }

            url = NavigationService.GetCleanedAbsoluteUrl(contextWeb, url);

            if (SPUrlUtility.IsUrlFull(url))
            {
                url = url.TrimEnd('/');

                using (SPMonitoredScope scope = new SPMonitoredScope("Quabeno ls:linkPoint - NavigationService.UserCanAccessUrl - " + url, TraceSeverity.Verbose))
                {
                    try
                    {
                        using (SPSite targetSite = new SPSite(url, SPUserToken.SystemAccount))
                        {
                            // OpenWeb without arguments opens the web that the URL used to create
                            // the site collection object resolves to, so the check runs against
                            // that web rather than against the root web.
                            using (SPWeb targetWeb = targetSite.OpenWeb())
                            {
                                if (targetWeb.Exists)
                                {
                                    SPBasePermissions permissions = SPBasePermissions.EmptyMask;

                                    string layoutsFragment = targetWeb.Url.TrimEnd('/') + "/" + SPUtility.GetLayoutsFolder(targetWeb).Trim('/') + "/start.aspx#";

                                    if (url.StartsWith(layoutsFragment, StringComparison.OrdinalIgnoreCase))
                                    {
                                        url = (targetWeb.Url.TrimEnd('/') + "/" + url.Remove(0, layoutsFragment.Length).TrimStart('/')).TrimEnd('/');
                                    }

                                    if (targetWeb.Url.Equals(url, StringComparison.OrdinalIgnoreCase))
                                    {
                                        permissions = targetWeb.GetUserEffectivePermissions(login);
                                    }
                                    else
                                    {
                                        // A securable object such as a list or item supplies its
                                        // own permissions, and a file or folder uses the web's
                                        // permissions. Anything else leaves the empty mask, which
                                        // denies access.
                                        object targetObject = targetWeb.GetObject(url);

                                        if (targetObject != null)
                                        {
                                            if (targetObject is SPSecurableObject)
                                            {
                                                permissions = (targetObject as SPSecurableObject).GetUserEffectivePermissions(login);
                                            }
                                            else if (targetObject is SPFile || targetObject is SPFolder)
                                            {
                                                permissions = targetWeb.GetUserEffectivePermissions(login);
                                            }
                                        }
                                    }

                                    bool hasAccess = IsSufficientForAccess(permissions);

                                    if (!hasAccess)
                                    {
                                        LoggingService.Instance.LogMonitorable("User \"" + login + "\" does not have access to URL \"" + url + "\".");
                                    }

                                    return hasAccess;
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        string message = "Cannot resolve whether user \"" + login + "\" can access URL \"" + url + "\"";

                        // Only the Show behavior turns a failed check into a visible node. Every
                        // other behavior, including the default Undefined, hides the node.
                        if (resolutionBehavior == NodeResolutionBehaviors.Show)
                        {
                            LoggingService.Instance.LogHigh(message + ", but showing node because of resolution behavior \"" + resolutionBehavior.ToString() + "\": " + exception.ToString());
                            return true;
                        }
                        else
                        {
                            LoggingService.Instance.LogHigh(message + ", hiding node: " + exception.ToString());
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Both bits must be set, so a mask with ViewPages but without Open fails, and so does the
        /// empty mask.
        /// </summary>
        private static bool IsSufficientForAccess(SPBasePermissions perms)
        {
            SPBasePermissions viewPerms = SPBasePermissions.Open | SPBasePermissions.ViewPages;
            return ((perms & viewPerms) == viewPerms);
        }
    }
}
