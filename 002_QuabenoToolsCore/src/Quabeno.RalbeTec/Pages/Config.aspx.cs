/*
 * Shows and saves one scope's navigation settings, where the scope is the farm, a web application,
 * a site collection or a web. CreateChildControls reads the "scope" and "scopeid" query
 * parameters, resolves the scope id and loads the stored configuration. Page_Load then builds the
 * client-side export and import actions, hides the editing rows when the license check fails, and
 * on the first request fills the form. It also stores the navigation entries in session state
 * under the scope id and user login. OnOkClick reads that session entry back, saves a new
 * configuration object and activates or deactivates the feature to match the checkbox.
 * CloseAndRedirect then returns the user to a local source URL.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Quabeno.RalbeTec.Controls;
using Quabeno.RalbeTec.Services;
using Quabeno.RalbeTec.Utilities;
using Quabeno.Tools.SharePoint.Services.Licensing;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Quabeno.RalbeTec.Pages
{
    /// <summary>
    /// Config Page
    /// </summary>
    public class Config : LayoutsPageBase
    {
        #region Member variables

        /// <summary>
        /// Scope being edited, set from the "scope" query parameter in CreateChildControls and read
        /// by every handler after it.
        /// </summary>
        private Scopes scope;
        /// <summary>
        /// Id of the edited object: the farm, web application, site or web id, depending on the
        /// scope. It stays Guid.Empty when it can't be resolved, which makes the page show only an
        /// error label.
        /// </summary>
        private Guid scopeId = Guid.Empty;
        /// <summary>
        /// Stored configuration for the scope, or whatever LoadConfigurationByScope returns.
        /// Page_Load reads it only on the first, non-postback request.
        /// </summary>
        private ScopeConfigData configData;

        #endregion

        #region Controls

        protected Label ScopeInformationLabel;
        protected TableRow RowLicenseInfo;
        protected TableCell CellLicenseInfo;
        protected Label LicenseInfoLabel;
        protected TableRow RowActivation;
        protected TableCell TableCell1;
        protected CheckBox ActivatedCheckBox;
        protected TableRow RowCacheTimeout;
        protected TextBox CacheTimeoutTextbox;
        protected TableRow RowAggregationMode;
        protected DropDownList AggregationModeDropDown;
        protected TableRow RowResolutionBehavior;
        protected DropDownList ResolutionBehaviorDropDown;
        protected TableRow RowInheritanceActivation;
        protected CheckBox InheritsCheckBox;
        protected TableRow RowInheritanceScope;
        protected DropDownList InheritanceScopeDropDown;
        protected TableRow RowInheritanceScopeId;
        protected DropDownList InheritanceParentDropDown;
        protected Label InheritanceParentError;
        protected TableRow RowNavigationEditor;
        protected UserControl navigationEditor;
        protected TableRow RowNavigationExport;
        protected Button ExportButton;
        protected Button ImportButton;
        protected TableRow TableRow1;
        protected TableCell TableCell2;
        protected Button OkButton;
        protected Button CancelButton;

        #endregion

        #region Overrides

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            try
            {
                // A parse failure is logged and not rethrown, so scope keeps the value it already
                // had and the check below decides whether the page can go on.
                scope = ScopeUtility.GetScope(this.Request.Params["scope"]);
            }
            catch (Exception exp)
            {
                LoggingService.Instance.LogUnexpected("Failed to retrieve scope: " + exp.ToString());
            }

            // Only the web application scope takes its id from the query string. The farm, site
            // and web ids come from the current SharePoint context, so for those scopes "scopeid"
            // is ignored.
            switch (scope)
            {
                case Scopes.Farm:
                    this.scopeId = SPFarm.Local.Id;
                    break;
                case Scopes.WebApplication:
                    try
                    {
                        this.scopeId = new Guid(this.Request.Params["scopeid"]);
                    }
                    catch (Exception exp)
                    {
                        LoggingService.Instance.LogUnexpected("Failed to retrieve webapplication id: " + exp.ToString());
                    }
                    break;
                case Scopes.Site:
                    this.scopeId = this.Site.ID;
                    break;
                case Scopes.Web:
                    this.scopeId = this.Web.ID;
                    break;
            }

            // On invalid input, all child controls are swapped for a single message label and the
            // configuration is never loaded.
            if (scope == Scopes.Undefined || scopeId == Guid.Empty)
            {
                this.Controls.Clear();
                this.Controls.Add(new Label
                {
                    Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_InvalidParametersMessage")
                });
                return;
            }

            // Page_Load calls EnsureChildControls, so the load happens before any form field is
            // filled.
            this.configData = ScopeConfigService.LoadConfigurationByScope(this.Web, scope, scopeId);
        }

        #endregion

        #region Event handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Forces CreateChildControls to run first, so scope, scopeId and configData are set
            // before they are read below.
            this.EnsureChildControls();

            this.Title = LocalizationService.Instance.GetLocalizedString("Pages_Config_Title");
            this.ExportButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_ExportButton_Text");
            this.ImportButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_ImportButton_Text");
            this.OkButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_SaveButton_Text");
            this.CancelButton.Text = LocalizationService.Instance.GetLocalizedString("Pages_Common_CancelButton_Text");

            // Fills the {ScopeType} and {ScopeUrl} placeholders. When GetScopeUrlOrId finds no
            // match, the URL part becomes "()".
            this.ScopeInformationLabel.Text = LocalizationService.Instance.GetLocalizedString("Pages_Config_CurrentScopeMessage")
                .Replace("{ScopeType}", GetLocalizedScopeName(scope))
                .Replace("{ScopeUrl}", "(" + GetScopeUrlOrId(scope, scopeId, Web) + ")");

            this.InheritanceParentError.Visible = false;

            // The export link points to DownloadConfig.aspx under the web's layouts folder and
            // passes the scope name and id. The trailing "return false;" keeps the button from
            // posting back.
            this.ExportButton.OnClientClick =
                string.Format(
                    "javascript:Quabeno.RalbeTec.Config.exportConfig('{0}/{1}/Quabeno.RalbeTec/Pages/DownloadConfig.aspx?scope={2}&scopeid={3}');return false;",
                    this.Web.Url.TrimEnd('/'),
                    SPUtility.GetLayoutsFolder(this.Web).Trim('/'),
                    ScopeUtility.GetScope(scope),
                    scopeId.ToString());

            // Opens ImportConfig.aspx in a client dialog for the same scope and id, again without
            // a postback.
            this.ImportButton.OnClientClick =
                string.Format(
                    "javascript:Quabeno.RalbeTec.Config.openDialog('{0}&scope={1}&scopeid={2}', '{3}', true, null, null);return false;",
                    UrlUtility.GetLayoutsUrl("Pages/ImportConfig.aspx"),
                    ScopeUtility.GetScope(scope),
                    scopeId.ToString(),
                    LocalizationService.Instance.GetLocalizedString("Pages_ImportConfig_Title"));

            var licenseService = new LicenseService();
            var license = licenseService.GetLicense();
            // A missing license counts as invalid. The extra validation code is shown only when a
            // license object exists.
            var licenseInvalid = license == null || license.IsValid == false;
            var navigationImportExportEnabled = licenseService.IsValidAdvancedEdition(license);
            // True only for the farm scope without an advanced edition. Other scopes with a valid
            // basic license keep the editing rows.
            var configurationDisabled = this.scope == Scopes.Farm && navigationImportExportEnabled == false;

            // disable export for non-advanced versions
            if (navigationImportExportEnabled == false)
            {
                // Hidden here for any non-advanced license, even when the rest of the page stays
                // editable.
                this.RowNavigationExport.Visible = false;
            }

            // if license is invalid or non-advanced version, disable the configuration page (except for the farm scope)
            if (licenseInvalid || configurationDisabled)
            {
                // Hides every editing row and the save button, so nothing can be submitted from
                // this state and only the license message stays visible.
                this.RowLicenseInfo.Visible = true;
                this.RowActivation.Visible = false;
                this.RowCacheTimeout.Visible = false;
                this.RowInheritanceActivation.Visible = false;
                this.RowInheritanceScope.Visible = false;
                this.RowInheritanceScopeId.Visible = false;
                this.RowNavigationEditor.Visible = false;
                this.RowNavigationExport.Visible = false;
                this.OkButton.Visible = false;

                if (licenseInvalid)
                {
                    this.LicenseInfoLabel.Controls.Add(new Literal
                    {
                        Text = LocalizationService.Instance.GetLocalizedString("Common_License_InvalidDescriptionDetailed").Replace("\r", String.Empty).Replace("\n", "<br />") + (license == null ? String.Empty : " [Code " + license.ValidationCode.ToString() + "]")
                    });
                    // Returning here skips form population and the farm-scope handling below. The
                    // invalid-license text wins when both conditions hold.
                    return;
                }

                if (configurationDisabled)
                {
                    // Line breaks in the resource text are turned into <br /> tags because the
                    // text goes into a Literal as HTML.
                    this.LicenseInfoLabel.Controls.Add(new Literal
                    {
                        Text = LocalizationService.Instance.GetLocalizedString("Common_License_AdvancedRequiredDetailed").Replace("\r", String.Empty).Replace("\n", "<br />")
                    });
                    return;
                }

                // licensing stops here
                return;
            }

            // Fields are filled only on the first request. On a postback they keep the values the
            // user posted, which OnOkClick then reads.
            if (this.IsPostBack == false && this.configData != null)
            {
                this.ActivatedCheckBox.Checked = this.configData.Activated;
                // A timeout of 0 or less shows as an empty box. OnOkClick turns an empty or
                // invalid entry back into 0, so the value round-trips.
                this.CacheTimeoutTextbox.Text = this.configData.CacheTimeout > 0 ? this.configData.CacheTimeout.ToString() : String.Empty;

                this.ResolutionBehaviorDropDown.Items.Clear();
                // The "hide" option has an empty value. Any stored behavior other than Show leaves
                // it selected.
                this.ResolutionBehaviorDropDown.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Common_Alias_Hide"), String.Empty));
                this.ResolutionBehaviorDropDown.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Common_Alias_Show"), "show"));
                if (this.configData.ResolutionBehavior == NodeResolutionBehaviors.Show)
                    this.ResolutionBehaviorDropDown.SelectedValue = "show";

                this.AggregationModeDropDown.Items.Clear();
                this.AggregationModeDropDown.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Common_AggregationMode_Direct"), "direct"));
                this.AggregationModeDropDown.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Common_AggregationMode_Search"), "search"));
                if (this.configData.AggregationMode == AggregationModes.Search)
                    this.AggregationModeDropDown.SelectedValue = "search";

                this.InheritsCheckBox.Checked = this.configData.Inherits;
                this.InheritanceScopeDropDown.Items.Clear();
                // The choices depend on the edited scope. Farm inheritance is offered only with an
                // advanced license, and a farm-scope page offers no inheritance at all.
                switch (scope)
                {
                    case Scopes.Web:
                        // A root web has no parent web to inherit from, so the web choice is only
                        // added for subwebs.
                        if (Web.IsRootWeb == false)
                            InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.Web), "web"));
                        InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.Site), "site"));
                        InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.WebApplication), "webapp"));
                        if (navigationImportExportEnabled == true)
                            InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.Farm), "farm"));
                        break;
                    case Scopes.Site:
                        InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.WebApplication), "webapp"));
                        if (navigationImportExportEnabled == true)
                            InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.Farm), "farm"));
                        break;
                    case Scopes.WebApplication:
                        // The web application choice is offered only if the farm holds at least
                        // one other web application.
                        if (SPFarm.Local.GetWebApplications().Any(n => n.Id != this.scopeId))
                            InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.WebApplication), "webapp"));
                        if (navigationImportExportEnabled == true)
                            InheritanceScopeDropDown.Items.Add(new ListItem(this.GetLocalizedScopeName(Scopes.Farm), "farm"));
                        break;
                    case Scopes.Farm:
                        InheritanceScopeDropDown.Items.Clear();
                        break;
                }

                // A stored scope is selected only if the list has entries. If the stored value
                // isn't among the items, the assignment is left to the DropDownList.
                if (InheritanceScopeDropDown.Items.Count > 0 && this.configData.InheritanceScope != Scopes.Undefined)
                    InheritanceScopeDropDown.SelectedValue = ScopeUtility.GetScope(this.configData.InheritanceScope);
                // Called directly to fill the parent list for the selected scope. This must run
                // before the next line picks the stored parent id from that list.
                this.OnInheritanceScopeChanged(null, null);

                this.InheritanceParentDropDown.SelectedValue = this.configData.InheritanceGuid.ToString();

                // fetch navigation tree and save into session state
                var dataSource = this.configData.NavigationEntries ?? new NavigationEntryCollection();
                // The key is the scope id plus the login name, and OnOkClick reads the entries
                // back from the same key. A missing collection is stored as an empty one, never as
                // null.
                SessionStateService.SetNavigationEntries(this.Session, this.scopeId, this.Web.CurrentUser.LoginName, dataSource);

                // initialize navigation editor
                var editor = (NavigationEditor)this.navigationEditor;
                // The editor gets the scope id, which is the same id used in the session key
                // above.
                editor.ScopeId = this.scopeId;
                editor.LoadNavigationTree(dataSource);
            }

            // disable activation fields for farm scope
            if (scope == Scopes.Farm)
            {
                // Runs on every request, postbacks included, and before the click handler. A
                // farm-scope save therefore always stores Activated and Inherits as false and
                // takes the deactivate branch.
                ActivatedCheckBox.Checked = false;
                ActivatedCheckBox.Attributes.Add("disabled", "disabled");

                InheritsCheckBox.Checked = false;
                InheritsCheckBox.Attributes.Add("disabled", "disabled");
                InheritanceScopeDropDown.Attributes.Add("disabled", "disabled");
                InheritanceParentDropDown.Attributes.Add("disabled", "disabled");
            }
        }

        protected void OnOkClick(object sender, EventArgs e)
        {
            var inherits = this.InheritsCheckBox.Checked;
            var inheritsScope = ScopeUtility.GetScope(this.InheritanceScopeDropDown.SelectedValue);
            // An empty parent selection is stored as Guid.Empty, not parsed.
            var inheritsWebAppId = String.IsNullOrEmpty(this.InheritanceParentDropDown.SelectedValue) ? Guid.Empty : new Guid(this.InheritanceParentDropDown.SelectedValue);

            // The circular check covers only web application to web application inheritance with a
            // chosen parent. Other combinations are saved without it.
            if (inherits == true && inheritsScope == Scopes.WebApplication && scope == Scopes.WebApplication && inheritsWebAppId != Guid.Empty)
            {
                var inheritsWebApp = this.Site.WebApplication.Farm.GetObject(inheritsWebAppId) as SPWebApplication;
                if (inheritsWebApp != null && ScopeConfigService.IsCircularInheritance(this.scopeId, inheritsWebApp))
                {
                    this.InheritanceParentError.Text = LocalizationService.Instance.GetLocalizedString("Pages_Config_CircularInheritanceWebApp");
                    this.InheritanceParentError.Visible = true;
                    return;
                }
            }

            // Reads the entries stored under this scope and user in Page_Load. A null result is
            // replaced by an empty collection when the config is built.
            var navigationEntries = SessionStateService.GetNavigationEntries(this.Session, this.scopeId, this.Web.CurrentUser.LoginName);
            var cacheTimeout = 0;
            // TryParse failures and negative numbers both become 0. For example, "abc" and "-5"
            // give 0, while "30" gives 30.
            if (Int32.TryParse(this.CacheTimeoutTextbox.Text, out cacheTimeout) == false || cacheTimeout < 0)
            {
                cacheTimeout = 0;
            }
            // Only "show" maps to Show. The empty "hide" value and anything else map to Undefined.
            var resolutionBehavior = this.ResolutionBehaviorDropDown.SelectedValue == "show" ? NodeResolutionBehaviors.Show : NodeResolutionBehaviors.Undefined;
            var aggregationMode = this.AggregationModeDropDown.SelectedValue == "search" ? AggregationModes.Search : AggregationModes.Direct;

            // save configuration
            var config = new ScopeConfigData
            {
                LastUpdate = DateTime.UtcNow,
                Activated = this.ActivatedCheckBox.Checked,
                CacheTimeout = cacheTimeout,
                ResolutionBehavior = resolutionBehavior,
                AggregationMode = aggregationMode,
                Inherits = inherits,
                InheritanceScope = inheritsScope,
                InheritanceGuid = inheritsWebAppId,
                NavigationEntries = navigationEntries ?? new NavigationEntryCollection()
            };
            // A new config object replaces the stored one, and LastUpdate is set in UTC at save
            // time. Feature activation follows only after the save.
            ScopeConfigService.SaveConfigurationByScope(this.Web, config, scope, scopeId);

            // save feature activation status
            if (config.Activated == true)
            {
                FeatureService.ActivateTopNavigationFeature(this.Web, scope, scopeId);
            }
            else
            {
                FeatureService.DeactivateTopNavigationFeature(this.Web, scope, scopeId);
            }

            // close page
            this.CloseAndRedirect();
        }

        protected void OnCancelClick(object sender, EventArgs e)
        {
            this.CloseAndRedirect();
        }

        /// <summary>
        /// Rebuilds the parent list from the selected inheritance scope. It runs on a postback from
        /// the scope list, and Page_Load calls it with null arguments.
        /// </summary>
        protected void OnInheritanceScopeChanged(object sender, EventArgs e)
        {
            var selectedScope = ScopeUtility.GetScope(this.InheritanceScopeDropDown.SelectedValue);
            this.InheritanceParentDropDown.Items.Clear();
            switch (selectedScope)
            {
                case Scopes.Web:
                    var parentWeb = this.Web;
                    // Walks up from the current web and adds each ancestor, never the web itself,
                    // ending with the root web. For a web two levels below the root, that gives
                    // its parent and then the root. A root web adds nothing.
                    while (parentWeb.IsRootWeb == false)
                    {
                        parentWeb = parentWeb.ParentWeb;
                        this.InheritanceParentDropDown.Items.Add(new ListItem(parentWeb.Url, parentWeb.ID.ToString()));
                    }
                    break;
                case Scopes.Site:
                    this.InheritanceParentDropDown.Items.Add(new ListItem(this.Site.Url, this.Site.ID.ToString()));
                    break;
                case Scopes.WebApplication:
                    var webApps = SPFarm.Local.GetWebApplications();

                    // always add the current webapp as an option
                    var currentWebAppId = this.Site.WebApplication.Id;

                    // The current site's web application goes first, except when it is the web
                    // application being edited, so nothing can inherit from itself.
                    if (this.scope != Scopes.WebApplication || this.scopeId != currentWebAppId)
                    {
                        var currentWebApp = webApps.FirstOrDefault(n => n.Id == currentWebAppId);
                        if (currentWebApp != null)
                        {
                            // Options are labelled with the Default zone response URL and carry
                            // the web application id as their value.
                            var defaultUrl = currentWebApp.AlternateUrls.GetResponseUrl(SPUrlZone.Default).Uri.AbsoluteUri;
                            this.InheritanceParentDropDown.Items.Add(new ListItem(defaultUrl, currentWebApp.Id.ToString()));
                        }
                    }

                    foreach (var webApp in webApps)
                    {
                        // exclude current webapp and the webapp of the scope that is edited
                        if (webApp.Id != currentWebAppId && webApp.Id != this.scopeId)
                        {
                            var defaultUrl = webApp.AlternateUrls.GetResponseUrl(SPUrlZone.Default).Uri.AbsoluteUri;
                            this.InheritanceParentDropDown.Items.Add(new ListItem(defaultUrl, webApp.Id.ToString()));
                        }
                    }
                    break;
                case Scopes.Farm:
                    this.InheritanceParentDropDown.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Common_Alias_Farm"), SPFarm.Local.Id.ToString()));
                    break;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Uses the "source" query parameter when present, but only after GetLocalRedirectUrl has
        /// limited it to a local target. Without it, the page goes to the web's URL.
        /// </summary>
        private void CloseAndRedirect()
        {
            var redirectUrl = this.Request.Params["source"];
            redirectUrl = String.IsNullOrEmpty(redirectUrl) ? this.Web.Url : this.GetLocalRedirectUrl(redirectUrl);

            // The key is built from the page type, so the script is registered at most once per
            // response even if this is called twice.
            string scriptKey = GetType().Name + ".CloseAndRedirect";
            if (this.ClientScript.IsStartupScriptRegistered(scriptKey) == false)
            {
                // Inside a SharePoint dialog frame, commitPopup closes the dialog first. The URL
                // is JavaScript-encoded because it sits inside a quoted string literal.
                var script = "if (window.frameElement) { window.frameElement.commitPopup(); }" +
                             "window.location = '" + HttpUtility.JavaScriptStringEncode(redirectUrl) + "';";
                this.ClientScript.RegisterStartupScript(GetType(), scriptKey, script, true);
            }
        }

        /// <summary>
        /// Resolves the value against the current request URL, so relative paths work. It accepts
        /// only http or https targets whose host matches the request host or the web's host,
        /// ignoring case. For example, "/sites/a/default.aspx" resolves on the request host and is
        /// kept, while a URL on another host returns the web URL.
        /// </summary>
        private string GetLocalRedirectUrl(string redirectUrl)
        {
            Uri target;
            if (Uri.TryCreate(this.Request.Url, redirectUrl, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && (String.Equals(target.Host, this.Request.Url.Host, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(target.Host, new Uri(this.Web.Url).Host, StringComparison.OrdinalIgnoreCase)))
            {
                return target.AbsoluteUri;
            }
            return this.Web.Url;
        }

        /// <summary>
        /// Unknown scopes, including Undefined, give an empty name. Callers then insert an empty
        /// string into the label or list item.
        /// </summary>
        private string GetLocalizedScopeName(Scopes scope)
        {
            switch (scope)
            {
                case Scopes.Web:
                    return LocalizationService.Instance.GetLocalizedString("Common_Alias_Web");
                case Scopes.Site:
                    return LocalizationService.Instance.GetLocalizedString("Common_Alias_Site");
                case Scopes.WebApplication:
                    return LocalizationService.Instance.GetLocalizedString("Common_Alias_WebApp");
                case Scopes.Farm:
                    return LocalizationService.Instance.GetLocalizedString("Common_Alias_Farm");
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Returns the URL only if scopeId matches the object reached through the given web, and an
        /// empty string otherwise. The farm scope returns the farm id as text, since it has no URL.
        /// A web application id that resolves to no web application also gives an empty string.
        /// </summary>
        private string GetScopeUrlOrId(Scopes scope, Guid scopeId, SPWeb web)
        {
            switch (scope)
            {
                case Scopes.Web:
                    return web.ID == scopeId ? web.Url : String.Empty;
                case Scopes.Site:
                    return web.Site.ID == scopeId ? web.Site.Url : String.Empty;
                case Scopes.WebApplication:
                    var webApp = web.Site.WebApplication.Farm.GetObject(scopeId) as SPWebApplication;
                    return webApp != null && webApp.Id == scopeId ? webApp.AlternateUrls.GetResponseUrl(SPUrlZone.Default).Uri.AbsoluteUri : String.Empty;
                case Scopes.Farm:
                    return web.Site.WebApplication.Farm.Id == scopeId ? web.Site.WebApplication.Farm.Id.ToString() : String.Empty;
                default:
                    return String.Empty;
            }
        }

        #endregion
    }
}
