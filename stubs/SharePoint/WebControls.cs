// Stand-in for SharePoint Server 2013 (Microsoft.SharePoint.WebControls and WebPartPages): plain ASP.NET controls and
// page bases that render and post back; no SharePoint master page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }

    /// <summary>A page under _layouts that opens the request's site and web; it needs a signed-in user unless it allows anonymous access.</summary>
    public class UnsecuredLayoutsPageBase : Page
    {
        protected virtual bool AllowAnonymousAccess { get { return false; } }
        public SPWeb Web { get { return SPContext.Current.Web; } }
        public SPSite Site { get { return SPContext.Current.Site; } }
        protected override void OnPreInit(EventArgs e)
        {
            if (!AllowAnonymousAccess && SPContext.Current.Web.CurrentUser == null)
            {
                Response.Clear();
                Response.StatusCode = 401;
                Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                Response.Write("401 UNAUTHORIZED");
                Response.End();
                return;
            }
            base.OnPreInit(e);
        }
    }
    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
        protected override bool AllowAnonymousAccess { get { return false; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MdsCompliantAttribute : Attribute
    {
        public MdsCompliantAttribute(bool isCompliant) { IsCompliant = isCompliant; }
        public bool IsCompliant { get; private set; }
    }

    /// <summary>Adds a script file under _layouts/15 (or an absolute URL) to the page.</summary>
    public class ScriptLink : Control
    {
        public string Name { get; set; }
        public bool Localizable { get; set; }
        public bool LoadAfterUI { get; set; }
        public bool OnDemand { get; set; }
        internal static string Resolve(string name)
        {
            return name == null || name.StartsWith("/") || SPUrlUtility.IsUrlFull(name) ? name : "/_layouts/15/" + name;
        }
        /// <summary>
        /// LoadAfterUI and OnDemand are ignored, so each script is written as a plain script tag
        /// where the control stands; SharePoint defers such scripts instead.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\" src=\"" + HttpUtility.HtmlAttributeEncode(Resolve(Name)) + "\"></script>");
        }
        /// <summary>
        /// The localizable argument is ignored, and the path is resolved the same way as in Render,
        /// while SharePoint looks localizable scripts up under the site's language folder.
        /// </summary>
        public static void Register(Page page, string name, bool localizable)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), name, Resolve(name));
        }
    }

    /// <summary>Adds a style sheet under _layouts/15 (or an absolute URL) to the page.</summary>
    public class CssRegistration : Control
    {
        public string Name { get; set; }
        public string After { get; set; }
        public bool EnableCssTheming { get; set; }
        /// <summary>
        /// After and EnableCssTheming are ignored, so the link is written where the control stands;
        /// SharePoint orders it after the named style sheet and can theme it.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(Name)) return;
            writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(ScriptLink.Resolve(Name)) + "\" />");
        }
    }

    public static class SPPageContentManager
    {
        public static void RegisterStyleFile(string styleFile)
        {
            var page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null) return;
            var link = new LiteralControl("<link rel=\"stylesheet\" type=\"text/css\" href=\"" + HttpUtility.HtmlAttributeEncode(ScriptLink.Resolve(styleFile)) + "\" />");
            if (page.Header != null) page.Header.Controls.Add(link);
            else page.ClientScript.RegisterClientScriptBlock(typeof(SPPageContentManager), styleFile, link.Text, false);
        }
        public static void RegisterClientScriptInclude(Control control, Type type, string key, string url)
        {
            control.Page.ClientScript.RegisterClientScriptInclude(type, key, url);
        }
    }

    public class ThemedForegroundImage : Image
    {
        public string ThemeKey { get; set; }
    }

    /// <summary>A date picker: a text box in the locale's short date format.</summary>
    [ValidationProperty("SelectedDate")]
    public class DateTimeControl : CompositeControl
    {
        private TextBox input;
        public DateTimeControl() { MinDate = DateTime.MinValue; MaxDate = DateTime.MaxValue; DateOnly = true; LocaleId = 1033; }
        public bool DateOnly { get; set; }
        public int LocaleId { get; set; }
        public SPCalendarType Calendar { get; set; }
        public int TimeZoneID { get; set; }
        public bool UseTimeZoneAdjustment { get; set; }
        public int HijriAdjustment { get; set; }
        public bool HoursMode24 { get; set; }
        public int FirstDayOfWeek { get; set; }
        public int FirstWeekOfYear { get; set; }
        public bool ShowWeekNumber { get; set; }
        public string DatePickerFrameUrl { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public string CssClassTextBox { get; set; }
        public bool IsRequiredField { get; set; }
        private CultureInfo Culture { get { return new CultureInfo(LocaleId); } }
        protected override void CreateChildControls()
        {
            // Only one text box is built, and TimeZoneID, Calendar and the other calendar settings
            // are ignored. With DateOnly false the time goes into the same box in the "g" format,
            // where SharePoint adds a calendar button and hour and minute lists.
            input = new TextBox { ID = "Date", CssClass = CssClassTextBox };
            Controls.Add(input);
        }
        public bool IsDateEmpty { get { EnsureChildControls(); return string.IsNullOrWhiteSpace(input.Text); } }
        /// <summary>True when the text is empty or a date between MinDate and MaxDate.</summary>
        public bool IsValid
        {
            get
            {
                EnsureChildControls();
                if (IsDateEmpty) return !IsRequiredField;
                DateTime date;
                return DateTime.TryParse(input.Text, Culture, DateTimeStyles.None, out date) && date >= MinDate && date <= MaxDate;
            }
        }
        public DateTime SelectedDate
        {
            get
            {
                EnsureChildControls();
                DateTime date;
                return DateTime.TryParse(input.Text, Culture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
            }
            set { EnsureChildControls(); input.Text = value == DateTime.MinValue ? string.Empty : value.ToString(DateOnly ? "d" : "g", Culture); }
        }
        public void ClearSelection() { EnsureChildControls(); input.Text = string.Empty; }
    }

    public class PickerEntity
    {
        public PickerEntity() { EntityData = new Hashtable(); }
        public string Key { get; set; }
        public string DisplayText { get; set; }
        public string Description { get; set; }
        public bool IsResolved { get; set; }
        public string EntityType { get; set; }
        public Hashtable EntityData { get; private set; }
    }

    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    /// <summary>A people picker: the logins (or e-mail addresses) typed in, one a line or separated by ';'.</summary>
    public class ClientPeoplePicker : CompositeControl
    {
        private TextBox input;
        public bool AllowMultipleEntities { get; set; }
        public bool ForceClaims { get; set; }
        public string PrincipalAccountType { get; set; }
        public bool Required { get; set; }
        public bool ValidatorEnabled { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsValid { get; private set; }
        protected override void CreateChildControls()
        {
            input = new TextBox { ID = "Logins", TextMode = TextBoxMode.MultiLine, Rows = 2 };
            Controls.Add(input);
        }
        private List<PickerEntity> entities;
        /// <summary>The entered principals, each resolved in the current web; entities added to the list are rendered back.</summary>
        public List<PickerEntity> AllEntities
        {
            get
            {
                EnsureChildControls();
                if (entities != null) return entities;
                var web = SPContext.Current != null ? SPContext.Current.Web : null;
                // No directory lookup is made here: each entry counts as resolved whenever a
                // current web exists, where SharePoint resolves it through its claims providers.
                return entities = input.Text.Split(new[] { ';', '\n', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0)
                    .Select(login => new PickerEntity { Key = login, DisplayText = login, IsResolved = web != null })
                    .Take(AllowMultipleEntities ? int.MaxValue : 1).ToList();
            }
        }
        public List<PickerEntity> ResolvedEntities { get { return AllEntities.Where(e => e.IsResolved).ToList(); } }
        public void AddEntities(IEnumerable entities)
        {
            foreach (PickerEntity entity in entities) if (!AllEntities.Any(e => e.Key == entity.Key)) AllEntities.Add(entity);
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (entities != null) input.Text = string.Join("; ", entities.Select(entity => entity.Key));
        }
        public void Validate() { IsValid = !Required || AllEntities.Count > 0; }
    }

    public class PeopleEditor : ClientPeoplePicker
    {
        public string CommaSeparatedAccounts
        {
            get { return string.Join(",", AllEntities.Select(e => e.Key)); }
            set { AddEntities((value ?? string.Empty).Split(',').Where(s => s.Trim().Length > 0).Select(s => new PickerEntity { Key = s.Trim(), IsResolved = true }).ToList()); }
        }
        public ArrayList Entities { get { return new ArrayList(AllEntities); } }
        public int DialogHeight { get; set; }
        public int DialogWidth { get; set; }
        public bool MultiSelect { get { return AllowMultipleEntities; } set { AllowMultipleEntities = value; } }
        public string SelectionSet { get; set; }
        /// <summary>
        /// The entity is marked resolved without any check, unlike SharePoint, which resolves it
        /// against the directory.
        /// </summary>
        public PickerEntity ValidateEntity(PickerEntity needsValidation) { needsValidation.IsResolved = true; return needsValidation; }
    }

}

namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.Utilities;

    /// <summary>A long operation: the work runs in the request; End redirects to the given URL.</summary>
    public class SPLongOperation : IDisposable
    {
        private readonly Page page;
        public SPLongOperation(Page parentPage) { page = parentPage; }
        public string LeadingHTML { get; set; }
        public string TrailingHTML { get; set; }
        /// <summary>
        /// Begin does nothing here, so LeadingHTML and TrailingHTML are never shown; SharePoint
        /// sends a progress page to the browser at this point.
        /// </summary>
        public void Begin() { }
        public void End(string strRedirectPage) { End(strRedirectPage, SPRedirectFlags.Default, HttpContext.Current, null); }
        public void End(string strProgressPage, SPRedirectFlags rgfRedirect, HttpContext context, string queryString)
        {
            SPUtility.Redirect(strProgressPage, rgfRedirect, context, queryString);
        }
        public void Dispose() { }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A web part: an ASP.NET web part whose texts can come from resources.</summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public virtual string LoadResource(string id) { return id; }

        /// <summary>
        /// The page's web part manager, as every SharePoint page has one. Mono's System.Web has no WebPartManager, so web
        /// parts deriving from this class find this one under that name; the page is in Design mode when its query says so.
        /// </summary>
        protected sealed class WebPartManager
        {
            private WebPartManager(string mode) { DisplayMode = new WebPartDisplayMode(mode); }
            public WebPartDisplayMode DisplayMode { get; private set; }
            public static WebPartManager GetCurrentWebPartManager(Page page)
            {
                return new WebPartManager(page != null && page.Request.QueryString["DisplayMode"] == "Design" ? "Design" : "Browse");
            }
        }

        protected sealed class WebPartDisplayMode
        {
            internal WebPartDisplayMode(string name) { Name = name; }
            public string Name { get; private set; }
        }
        /// <summary>Rendered without a direction (Mono's web part leaves this member unimplemented).</summary>
        public override ContentDirection Direction { get { return ContentDirection.NotSet; } set { } }
        /// <summary>
        /// No tool parts are returned, where SharePoint's web part gives its default tool parts for
        /// the web part's own and custom properties.
        /// </summary>
        public virtual ToolPart[] GetToolParts() { return new ToolPart[0]; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ResourcesAttribute : Attribute
    {
        public ResourcesAttribute(string friendlyNameResourceId, string categoryResourceId, string descriptionResourceId)
        {
            FriendlyNameResourceId = friendlyNameResourceId; CategoryResourceId = categoryResourceId; DescriptionResourceId = descriptionResourceId;
        }
        public string FriendlyNameResourceId { get; private set; }
        public string CategoryResourceId { get; private set; }
        public string DescriptionResourceId { get; private set; }
    }

    public abstract class ToolPart : Panel
    {
        public string Title { get; set; }
        public virtual void ApplyChanges() { }
        public virtual void SyncChanges() { }
        public virtual void CancelChanges() { }
        protected override void CreateChildControls() { base.CreateChildControls(); }
    }
}

namespace Microsoft.SharePoint.Security
{
    using System.Security;
    using System.Security.Permissions;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action) { }
        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        public bool UnsafeSaveOnGet { get; set; }
        /// <summary>
        /// No permission is created, where SharePoint returns a SharePointPermission built from
        /// these settings.
        /// </summary>
        public override IPermission CreatePermission() { return null; }
    }
}
