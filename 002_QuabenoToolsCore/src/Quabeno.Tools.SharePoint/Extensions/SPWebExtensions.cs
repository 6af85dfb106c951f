using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Quabeno.Tools.Core.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

namespace Quabeno.Tools.SharePoint.Extensions
{
    /// <summary>
    /// Some extensions for SPWeb objects
    /// </summary>
    internal static class SPWebExtensions
    {
        public static string GetVersionedLayoutsUrl(this SPWeb web, bool absolute)
        {
            // Returns the layouts URL of the site, as an absolute URL or a server-relative one
            // depending on the flag.
            return web.Site.GetVersionedLayoutsUrl(absolute);
        }

        public static string GetAbsoluteUrl(this SPWeb web)
        {
            if (web == null) { throw new ArgumentNullException("web"); }
            return web.Url.TrimEnd('/');
        }

        public static string GetServerRelativeUrl(this SPWeb web)
        {
            if (web == null) { throw new ArgumentNullException("web"); }
            // Always one leading slash and no trailing slash. The root web "/" becomes "/".
            return web.ServerRelativeUrl.TrimEnd('/').EnsureStartsWith("/");
        }

        public static string GetSiteRelativeUrl(this SPWeb web)
        {
            if (web == null) { throw new ArgumentNullException("web"); }
            // Removes the site collection prefix from the web URL. A web /sites/a/sub in site
            // /sites/a gives /sub, and the root web gives "/". In a root site collection "/", the
            // web /sub becomes sub first, and the leading slash is then added back.
            return web.ServerRelativeUrl.Remove(0, web.Site.ServerRelativeUrl.Length).TrimEnd('/').EnsureStartsWith("/");
        }

        /// <summary>
        /// This is an iterator, so the argument checks run only when enumeration starts. Subwebs
        /// whose title differs are disposed here. Matching ones are yielded, and the caller must
        /// dispose them.
        /// </summary>
        public static IEnumerable<SPWeb> GetWebsByTitle(this SPWeb web, string webTitle)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }
            if (webTitle == null)
            {
                throw new ArgumentNullException("webTitle");
            }

            foreach (SPWeb subWeb in web.Webs)
            {
                if (subWeb.Title == webTitle)
                {
                    yield return subWeb;
                }
                else
                {
                    subWeb.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the site column with the specified unique identifier without throwing an exception if it does not exist.
        /// </summary>
        /// <param name="web">This instance</param>
        /// <param name="id">The unique identifier of the field.</param>
        /// <returns>An instance of the field if it exists, otherwise null.</returns>
        public static SPField GetWebFieldSafe(this SPWeb web, Guid id)
        {
            // A linear scan returns null instead of the exception that the Fields indexer throws
            // for an unknown id.
            return web.Fields.Cast<SPField>().Where(f => f.Id.Equals(id)).FirstOrDefault();
        }

        public static SPList FindListByName(this SPWeb web, string name)
        {
            // Matches the root folder name (the URL segment), not the title, and the comparison is
            // case-sensitive.
            return web.Lists.Cast<SPList>().Where(list => list.RootFolder.Name.Equals(name, StringComparison.InvariantCulture)).FirstOrDefault();
        }

        public static SPList GetListByWebRelativeUrl(this SPWeb web, string webRelativeListUrl)
        {
            // Accepts the list URL with or without leading and trailing slashes. For example,
            // "/Lists/Tasks/" under web /sites/a gives /sites/a/Lists/Tasks.
            string listUrl = web.ServerRelativeUrl.EnsureEndsWith("/") + webRelativeListUrl.Trim('/');
            return web.GetList(listUrl);
        }

        /// <summary>
        /// Adds support for all the MUI languages to the web object and immediately calls the Update method.
        /// </summary>
        /// <param name="web">The target SPWeb instance to update.</param>
        public static void EnableAllLanguages(this SPWeb web)
        {
            // Multilingual support is switched on before any UI cultures are added. Everything is
            // saved by the single Update at the end.
            web.IsMultilingual = true;

            SPLanguageCollection installedLanguages = SPLanguageSettings.GetGlobalInstalledLanguages(web.Site.CompatibilityLevel);
            IEnumerable<System.Globalization.CultureInfo> alreadyAddedUICultures = web.SupportedUICultures;

            foreach (SPLanguage language in installedLanguages)
            {
                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(language.LCID);
                // Cultures the web already supports are skipped, so calling this again adds only
                // newly installed languages.
                if (!alreadyAddedUICultures.Contains(culture))
                {
                    web.AddSupportedUICulture(culture);
                }
            }

            web.Update();
        }

        /// <summary>
        /// Runs a specified action with elevated privileges and unsafe updates and 
        /// switches back to the current user afterwards.
        /// </summary>
        /// <param name="web">Web object for which to run the action.</param>
        /// <param name="action">The action to execute with elevated privileges.</param>
        public static void RunAsElevatedUnsafeUpdate(this SPWeb web, Action<SPSite, SPWeb> action)
        {
            RunAsElevatedUnsafeUpdate(web, action, fullImpersonation: false);
        }

        /// <summary>
        /// Runs a specified action with elevated privileges and unsafe updates and 
        /// switches back to the current user afterwards.
        /// </summary>
        /// <param name="web">Web object for which to run the action.</param>
        /// <param name="action">The action to execute with elevated privileges.</param>
        /// <param name="fullImpersonation">Indicates if full SharePoint impersonation should be used.</param>
        public static void RunAsElevatedUnsafeUpdate(this SPWeb web, Action<SPSite, SPWeb> action, bool fullImpersonation)
        {
            // In every branch, the previous AllowUnsafeUpdates value is put back after the action
            // runs.
            SPSecurity.CodeToRunElevated impersonationCall = null;
            if (!fullImpersonation)
            {
                // Opens the site with the system account token. Only SharePoint sees
                // system-account rights here; the process identity does not change. The site and
                // web passed to the action are disposed once it returns, so the action must not
                // keep them.
                using (SPSite systemSite = new SPSite(web.Site.ID, SPUserToken.SystemAccount))
                {
                    using (SPWeb systemWeb = systemSite.OpenWeb(web.ID))
                    {
                        bool unsafeUpdates = systemWeb.AllowUnsafeUpdates;
                        systemWeb.AllowUnsafeUpdates = true;

                        action.Invoke(systemSite, systemWeb);

                        systemWeb.AllowUnsafeUpdates = unsafeUpdates;
                    }
                }
            }
            else
            {
                // When the current user already is the system account, the action runs on the
                // caller's own site and web objects instead of on newly opened ones.
                if ((web.CurrentUser != null) && String.Equals(web.CurrentUser.LoginName, web.Site.SystemAccount.LoginName, StringComparison.InvariantCultureIgnoreCase))
                {
                    bool unsafeUpdates = web.AllowUnsafeUpdates;
                    web.AllowUnsafeUpdates = true;

                    action.Invoke(web.Site, web);

                    web.AllowUnsafeUpdates = unsafeUpdates;
                }
                else
                {
                    if (impersonationCall == null)
                    {
                        impersonationCall = () =>
                                            {
                                                // The site is opened inside the elevated delegate.
                                                // SharePoint objects created outside it would keep
                                                // the original user's rights.
                                                using (SPSite elevatedSite = new SPSite(web.Site.ID))
                                                {
                                                    using (SPWeb elevatedWeb = elevatedSite.OpenWeb(web.ID))
                                                    {
                                                        bool unsafeUpdates = elevatedWeb.AllowUnsafeUpdates;
                                                        elevatedWeb.AllowUnsafeUpdates = true;

                                                        action.Invoke(elevatedSite, elevatedWeb);

                                                        elevatedWeb.AllowUnsafeUpdates = unsafeUpdates;
                                                    }
                                                }
                                            };
                    }

                    SPSecurity.RunWithElevatedPrivileges(impersonationCall);
                }
            }
        }

        /// <summary>
        /// Helper method to add a role assignment to a principal
        /// </summary>
        /// <param name="web">The current SPWeb</param>
        /// <param name="principal">The principal to grant permissions to</param>
        /// <param name="roleType">The role to assign the principal</param>
        public static void GrantPermission(this SPWeb web, SPPrincipal principal, SPRoleType roleType)
        {
            SPRoleDefinition roleDefinition = web.RoleDefinitions.GetByType(roleType);

            try
            {
                // An existing assignment only gains the role binding it is missing, and other
                // bindings are kept. An ArgumentException (or ArgumentOutOfRangeException) from
                // this lookup is taken to mean that the principal has no assignment yet.
                SPRoleAssignment roleAssignment = web.RoleAssignments.GetAssignmentByPrincipal(principal);

                if (!roleAssignment.RoleDefinitionBindings.Contains(roleDefinition))
                {
                    SPRoleDefinitionBindingCollection roleDefinitionBindingCollection = new SPRoleDefinitionBindingCollection();
                    roleDefinitionBindingCollection.Add(roleDefinition);
                    roleAssignment.ImportRoleDefinitionBindings(roleDefinitionBindingCollection);
                    roleAssignment.Update();
                }
            }
            catch (Exception x)
            {
                if ((x is ArgumentOutOfRangeException) || (x is ArgumentException))
                {
                    SPRoleAssignment roleAssignment = new SPRoleAssignment(principal);

                    SPRoleDefinitionBindingCollection roleDefinitionBindingCollection = new SPRoleDefinitionBindingCollection();
                    roleDefinitionBindingCollection.Add(roleDefinition);

                    roleAssignment.ImportRoleDefinitionBindings(roleDefinitionBindingCollection);
                    web.RoleAssignments.Add(roleAssignment);
                    
                }
                else
                {
                    // Any other exception is rethrown unchanged.
                    throw;
                }
            }

        }

        /// <summary>
        /// Helper method to change master page settings for an SPweb instance.
        /// </summary>
        /// <param name="web">The SPWeb instance to apply the master page upon.</param>
        /// <param name="masterPage">The name of the master page to apply.</param>
        public static void ApplyMasterPage(this SPWeb web, string masterPage)
        {
            ApplyMasterPage(web, masterPage, true, true);
        }

        /// <summary>
        /// Helper method to change master page settings for an SPweb instance.
        /// </summary>
        /// <param name="web">The SPWeb instance to apply the master page upon.</param>
        /// <param name="masterPage">The name of the master page to apply.</param>
        /// <param name="applyAsType">Defines how the master page is being applied</param>
        public static void ApplyMasterPage(this SPWeb web, string masterPage, MasterPageTypes applyAsType)
        {
            // Each MasterPageTypes flag selects one target. With both flags set, both URLs are
            // changed.
            ApplyMasterPage(web, masterPage, (applyAsType & MasterPageTypes.Master) != 0, (applyAsType & MasterPageTypes.CustomMaster) != 0);
        }

        /// <summary>
        /// Helper method to change master page settings for an SPweb instance.
        /// </summary>
        /// <param name="web">The SPWeb instance to apply the master page upon.</param>
        /// <param name="masterPage">The name of the master page to apply.</param>
        /// <param name="applyAsMaster">Apply the master page as the site's default master page</param>
        /// <param name="applyAsCustomMaster">Apply the master page as the site's default custom master page</param>
        public static void ApplyMasterPage(this SPWeb web, string masterPage, bool applyAsMaster, bool applyAsCustomMaster)
        {
            // CombineUrl joins the paths with exactly one slash whether the site is at "/" or at
            // /sites/a.
            string masterPageUrl = SPUrlUtility.CombineUrl(web.Site.ServerRelativeUrl, "/_catalogs/masterpage/" + masterPage);

            if (applyAsCustomMaster) { web.CustomMasterUrl = masterPageUrl; }
            if (applyAsMaster) { web.MasterUrl = masterPageUrl; }

            web.Update();
        }

        /// <summary>
        /// Helper method to apply a web's parent search settings to the web
        /// </summary>
        /// <param name="web">The web where the settings neet to be applied to</param>
        public static void ApplyParentWebSearchSettings(this SPWeb web)
        {
            SPWeb parent = web.ParentWeb;
            // Root webs, or webs without a parent, are left unchanged.
            if (!web.IsRootWeb && (parent != null))
            {
                // Missing parent properties become empty strings through Convert.ToString and are
                // copied as such.
                string searchCenterUrl = Convert.ToString(parent.AllProperties["SRCH_ENH_FTR_URL"]);
                string resultPageUrl = Convert.ToString(parent.AllProperties["SRCH_TRAGET_RESULTS_PAGE"]);
                string dropDownMode = Convert.ToString(parent.AllProperties["SRCH_SITE_DROPDOWN_MODE"]);

                ApplySearchSettings(web, searchCenterUrl, resultPageUrl, dropDownMode);
            }
        }

        /// <summary>
        /// Helper method to set one or more of the search related properties of the specified web
        /// </summary>
        /// <param name="web">The web whose search settings to apply the settings to</param>
        /// <param name="searchCenterUrl">The search center URL</param>
        /// <param name="resultPageUrl">The search result page URL used in the local site collection</param>
        /// <param name="dropDownMode">The drop down mode specifying what the dropdown list should include</param>
        public static void ApplySearchSettings(this SPWeb web, string searchCenterUrl, string resultPageUrl, string dropDownMode)
        {
            web.AllProperties["SRCH_ENH_FTR_URL"] = searchCenterUrl;
            web.AllProperties["SRCH_SITE_DROPDOWN_MODE"] = dropDownMode;
            // The result page URL is written under both the TRAGET and the TARGET key.
            // ApplyParentWebSearchSettings reads the TRAGET one.
            web.AllProperties["SRCH_TRAGET_RESULTS_PAGE"] = resultPageUrl;
            web.AllProperties["SRCH_TARGET_RESULTS_PAGE"] = resultPageUrl;
            web.Update();
        }

        /// <summary>
        /// Sets the option to include/exclude sub sites in the current navigation for a given web
        /// </summary>
        /// <param name="web">The web whose setting to update</param>
        /// <param name="show">The new setting</param>
        public static void SetShowSubsitesInCurrentNavigation(this SPWeb web, bool show)
        {
            SetShowSubsitesInNavigation(web, show, "__CurrentNavigationIncludeTypes");
        }

        /// <summary>
        /// Sets the option to include/exclude sub sites in the global navigation for a given web
        /// </summary>
        /// <param name="web">The web whose setting to update</param>
        /// <param name="show">The new setting</param>
        public static void SetShowSubsitesInGlobalNavigation(this SPWeb web, bool show)
        {
            SetShowSubsitesInNavigation(web, show, "__GlobalNavigationIncludeTypes");
        }

        /// <summary>
        /// Only bit 1 of the stored value is changed, and other bits are kept. For example, stored
        /// 2 with show=true becomes 3, and stored 3 with show=false becomes 2. When nothing is
        /// stored yet, 3 or 2 is written as is.
        /// </summary>
        private static void SetShowSubsitesInNavigation(SPWeb web, bool show, string propertyKey)
        {
            int navIncludeType = show ? 3 : 2;
            object navIncludeTypeCurrent = web.AllProperties[propertyKey];
            if (navIncludeTypeCurrent != null)
            {
                if (navIncludeTypeCurrent is int)
                {
                    navIncludeType = (int)navIncludeTypeCurrent;
                }
                else
                {
                    // Non-int stored values, such as the string "6", are converted first. The
                    // string "6" with show=true then becomes 7.
                    navIncludeType = Convert.ToInt32(navIncludeTypeCurrent);
                }

                if (show)
                {
                    navIncludeType |= 1;
                }
                else
                {                   
                    navIncludeType &= ~1;
                }
            }
            web.AllProperties[propertyKey] = navIncludeType;
            web.Update();
        }
    }
}
