/*
 * Maps a navigation entry type to an icon path under the layouts images folder. The path starts
 * with '/', so callers prefix the web's server-relative URL. Root nodes and any unlisted type
 * share the root icon.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;

namespace Quabeno.RalbeTec.Controls
{
    public static class NavigationNodeTypeIcons
    {
        private const string RootNodeIcon = "root.png";
        private const string SubNodeIcon = "sub.png";
        private const string SubNodeDynamicSitesIcon = "subS.png";
        private const string SubNodeDynamicWebsIcon = "subW.png";

        public static string GetNodeIcon(SPWeb web, NavigationEntryType type)
        {
            // Trimming leaves exactly one slash on each side of the layouts folder, whatever form
            // the library returns it in.
            string iconFolderLocation = "/" + SPUtility.GetLayoutsFolder(web).Trim('/') + "/images/Quabeno.RalbeTec/";

            switch (type)
            {
                case NavigationEntryType.StaticSubNode:
                    return iconFolderLocation + SubNodeIcon;
                case NavigationEntryType.DynamicSubNodeSite:
                    return iconFolderLocation + SubNodeDynamicSitesIcon;
                case NavigationEntryType.DynamicSubNodeWeb:
                    return iconFolderLocation + SubNodeDynamicWebsIcon;
                case NavigationEntryType.RootNode:
                default:
                    return iconFolderLocation + RootNodeIcon;
            }
        }
    }
}
