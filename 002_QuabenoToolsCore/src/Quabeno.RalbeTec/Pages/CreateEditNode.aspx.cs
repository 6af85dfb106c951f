namespace Quabeno.RalbeTec.Pages
{
    using Quabeno.RalbeTec.Forms;
    using Quabeno.RalbeTec.Services;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// The CreateEditNode class handles the creation of a new navigation entry and the editing of an existing one.
    /// </summary>
    public class CreateEditNode : FormPageBase
    {
        #region [ Fields ]

        /// <summary>
        /// The style sheet registration of the default forms.
        /// </summary>
        protected CssRegistration DEFAULTFORMSCSS;

        /// <summary>
        /// The table that holds the form rows.
        /// </summary>
        protected Table contentTable;

        /// <summary>
        /// The label showing form errors.
        /// </summary>
        protected Label formError;

        /// <summary>
        /// The button that saves the node.
        /// </summary>
        protected Button OkButton;

        /// <summary>
        /// The button that closes the dialog.
        /// </summary>
        protected Button CancelButton;

        /// <summary>
        /// Storage of the current <see cref="SPControlMode"/>.
        /// </summary>
        private SPControlMode currentMode = SPControlMode.New;

        /// <summary>
        /// A pointer to the current <see cref="NavigationEntryType"/> that is handled by this form.
        /// </summary>
        private NavigationEntryType currentType;

        /// <summary>
        /// The id of the configured scope.
        /// </summary>
        private Guid scopeId;

        /// <summary>
        /// The id of the node being edited.
        /// </summary>
        private string currentNodeId;

        /// <summary>
        /// The id of the parent node.
        /// </summary>
        private string parentNodeId;

        /// <summary>
        /// The validator for the node name.
        /// </summary>
        private RequiredFieldValidator titleValidation;

        /// <summary>
        /// The validator for the node url format.
        /// </summary>
        private RegularExpressionValidator urlFormatValidation;

        /// <summary>
        /// The name of the node.
        /// </summary>
        private TextBox nodeName = new TextBox();

        /// <summary>
        /// A collection of localized node names.
        /// </summary>
        private Dictionary<int, TextBox> nodeNameLocalizations = new Dictionary<int, TextBox>();

        /// <summary>
        /// A collection of localized node urls.
        /// </summary>
        private Dictionary<int, TextBox> nodeUrlLocalizations = new Dictionary<int, TextBox>();

        /// <summary>
        /// The url of the node.
        /// </summary>
        private TextBox nodeUrl = new TextBox();

        /// <summary>
        /// The type of the node.
        /// </summary>
        private DropDownList nodeType = new DropDownList();

        /// <summary>
        /// The audiences the should see the node.
        /// </summary>
        private ClientPeoplePicker nodeAudiences = new ClientPeoplePicker 
        {
            AllowMultipleEntities = true,
            ForceClaims = true,
            PrincipalAccountType = "User,SPGroup,SecGroup,DL"
        };

        /// <summary>
        /// The node filter.
        /// </summary>
        private TextBox nodeFilter = new TextBox();

        /// <summary>
        /// If TRUE, the node is hidden when it the current user has no permissions to view the link
        /// target.
        /// </summary>
        private CheckBox nodeSecurity = new CheckBox();

        /// <summary>
        /// Checkbox to decide whether the link inside the node should open in a new tab or not.
        /// </summary>
        private CheckBox nodeNewTab = new CheckBox();

        /// <summary>
        /// Indicates if the node should be removed from resulting <see cref="NavigationEntry"/> collection if it has no
        /// childs in the current user context. Useful when the node is used to anchor child nodes which are filtered for
        /// the current user.
        /// </summary>
        private CheckBox nodeTrimWhenNoChilds = new CheckBox();

        #endregion

        #region [ Properties ]
            /// <summary>
            /// Gets or sets the collection of <see cref="NavigationEntry"/>.
            /// </summary>
            public NavigationEntryCollection NavigationEntries
            {
                get
                {
                    return SessionStateService.GetNavigationEntries(this.Session, scopeId, SPContext.Current.Web.CurrentUser.LoginName);
                }

                set
                {
                    SessionStateService.SetNavigationEntries(this.Session, scopeId, SPContext.Current.Web.CurrentUser.LoginName, value);
                }
            }
        #endregion

        #region [ Protected ]
        /// <summary>
        /// Called when [init].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Request parameters must be parsed first, because the type dropdown depends on the
            // mode and node type they set.
            base.OnInit(e);
            this.ParseRequestParameters();

            // Populate the form depending on the request state.
            // Controls will be created in TableRows.
            this.PrepareTypeDropDown();

            // The text boxes are keyed by LCID. AddControlRows and OkClickHandler index them with
            // the same language list, so all three must use the same list call.
            foreach (SPLanguage lang in SPLanguageSettings.GetGlobalInstalledLanguages(15))
            {
                this.nodeNameLocalizations.Add(lang.LCID, new TextBox());
                this.nodeUrlLocalizations.Add(lang.LCID, new TextBox());
            }

            // Stored values are loaded only on first display in edit mode, so values the user
            // posted back are not overwritten.
            if (this.currentMode == SPControlMode.Edit && !this.IsPostBack)
            {
                this.PreLoadValues();
            }

            // Attach the events to the buttons.
            this.OkButton.Click += new EventHandler(this.OkClickHandler);
            // Cancel closes the dialog on the client and returns false, so no postback happens.
            this.CancelButton.OnClientClick = "javascript:SP.UI.ModalDialog.commonModalDialogClose(SP.UI.DialogResult.cancel, '');return false;";
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The controls need to be created before the ViewState is evaluated.
            this.EnsureChildControls();
        }
        #endregion

        #region [ Private ] 
        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.AddControlRows();
        }

        /// <summary>
        /// Gets the HTTP request parameters.
        /// </summary>
        private void ParseRequestParameters()
        {
            // Get the request parameters.
            this.scopeId = Guid.Parse(this.Request.Params["scopeid"]);

            // An empty nodeid means a new node. An empty parentnodeid on a new node makes it a
            // root node.
            this.currentNodeId = this.Request.Params["nodeid"];
            this.parentNodeId = this.Request.Params["parentnodeid"];

            string requestMode = this.Request.Params["mode"];
            // "n" means new and "e" means edit. Any other value, including a missing one, means
            // display.
            this.currentMode = requestMode == "n" ? SPControlMode.New : requestMode == "e" ? SPControlMode.Edit : SPControlMode.Display;

            if (this.currentMode == SPControlMode.New)
            {
                string requestType = this.Request.Params["type"];
                // "r" gives a root node and "s" or "sd" a static sub node. Any other value falls
                // back to root node.
                this.currentType = requestType == "r" ? NavigationEntryType.RootNode : requestType == "s" || requestType == "sd" ? NavigationEntryType.StaticSubNode : NavigationEntryType.RootNode;
            }
            else
            {
                // The NavigationEntries getter uses scopeId, which is parsed at the top of this
                // method, so that line must stay first.
                if (!string.IsNullOrWhiteSpace(this.currentNodeId))
                {
                    NavigationEntry currentEntry = this.NavigationEntries.GetById(this.currentNodeId);
                    this.currentType = currentEntry.Type;
                }
            }
        }

        /// <summary>
        /// Populates the content of the <see cref="DropDownList"/> that specifies how the <see cref="NavigationEntry"/> should be handled.
        /// </summary>
        private void PrepareTypeDropDown()
        {
            // A root node is offered only its own type, in a disabled list. Sub nodes get the
            // dynamic types only with a valid advanced-edition license.
            if (this.currentType == NavigationEntryType.RootNode)
            {
                this.nodeType.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Root_Title"), Convert.ToString((int)NavigationEntryType.RootNode)));
                this.nodeType.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Disabled_Description");
                this.nodeType.Enabled = false;
                this.nodeType.SelectedIndex = 0;
            }
            else
            {
                this.nodeType.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Sub_Title"), Convert.ToString((int)NavigationEntryType.StaticSubNode)));
                LicenseService licenseService = new LicenseService();
                if (licenseService.IsValidAdvancedEdition(licenseService.GetLicense()))
                {
                    this.nodeType.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_SubDynamicWeb_Title"), Convert.ToString((int)NavigationEntryType.DynamicSubNodeWeb)));
                    this.nodeType.Items.Add(new ListItem(LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_SubDynamicSite_Title"), Convert.ToString((int)NavigationEntryType.DynamicSubNodeSite)));
                }
            }
        }

        /// <summary>
        /// If the <see cref="NavigationEntry"/> should be handled by this form is an existing one, its contents are prepared and pre-loaded into the controls.
        /// </summary>
        private void PreLoadValues()
        {
            if (!string.IsNullOrWhiteSpace(this.currentNodeId))
            {
                NavigationEntry currentEntry = this.NavigationEntries.GetById(this.currentNodeId);
                this.nodeName.Text = currentEntry.Title ?? string.Empty;
                // Types are stored in the list as their integer values, which OkClickHandler
                // parses back with Enum.Parse.
                this.nodeType.SelectedValue = Convert.ToString((int)currentEntry.Type);
                this.nodeUrl.Text = currentEntry.Url ?? string.Empty;
                this.nodeSecurity.Checked = currentEntry.SecurityTrimmed;
                this.nodeNewTab.Checked = currentEntry.NewTab;
                this.nodeTrimWhenNoChilds.Checked = currentEntry.TrimWhenNoChilds;

                // Only localizations for currently installed languages are loaded. Entries for
                // other LCIDs are ignored here.
                if (currentEntry.Localizations != null && this.nodeNameLocalizations != null && this.nodeUrlLocalizations != null)
                {
                    foreach (NavigationEntryLocalization localization in currentEntry.Localizations)
                    {
                        if (this.nodeNameLocalizations.ContainsKey(localization.LCID))
                        {
                            this.nodeNameLocalizations[localization.LCID].Text = localization.Title ?? string.Empty;
                        }

                        if (this.nodeUrlLocalizations.ContainsKey(localization.LCID))
                        {
                            this.nodeUrlLocalizations[localization.LCID].Text = localization.Url ?? string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the control rows used for display in the UI.
        /// </summary>
        private void AddControlRows()
        {
            TableRow row;
            this.contentTable.Rows.Add(row = GetTableRow("nodeType", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Description"), this.nodeType, false));
            TableRow nodeNameRow;
            this.contentTable.Rows.Add(nodeNameRow = GetTableRow("nodeName", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeName_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeName_Description"), this.nodeName, true));

            foreach (SPLanguage lang in SPLanguageSettings.GetGlobalInstalledLanguages(15))
            {
                System.Globalization.CultureInfo cInfo = new System.Globalization.CultureInfo(lang.LCID);
                this.contentTable.Rows.Add(row = this.GetTableRow("nodeNameLocalization" + lang.LCID, cInfo.DisplayName, LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNameLocalization_Description"), this.nodeNameLocalizations[lang.LCID], false));
            }

            TableRow nodeUrlRow;
            this.contentTable.Rows.Add(nodeUrlRow = GetTableRow("nodeUrl", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNavigationUrl_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNavigationUrl_Description"), this.nodeUrl, false));

            foreach (SPLanguage lang in SPLanguageSettings.GetGlobalInstalledLanguages(15))
            {
                System.Globalization.CultureInfo cInfo = new System.Globalization.CultureInfo(lang.LCID);
                this.contentTable.Rows.Add(row = this.GetTableRow("nodeUrlLocalization" + lang.LCID, cInfo.DisplayName, LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNameLocalization_Description"), this.nodeUrlLocalizations[lang.LCID], false));
            }

            this.contentTable.Rows.Add(row = GetTableRow("nodeSecurity", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeSecurityTrimming_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeSecurityTrimming_Description"), this.nodeSecurity, false));
            this.contentTable.Rows.Add(row = GetTableRow("nodeNewTab", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNewTab_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeNewTab_Description"), this.nodeNewTab, false));
            this.contentTable.Rows.Add(row = GetTableRow("nodeTrimWhenNoChilds", LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeTrimWhenNoChilds_Title"), LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeTrimWhenNoChilds_Description"), this.nodeTrimWhenNoChilds, false));

            // The validators read nodeName.ID and nodeUrl.ID. These are set by GetTableRow above,
            // so this call must follow the rows.
            this.RegisterValidators();
            // Each row from GetTableRow has a label cell and a field cell, so the last index is
            // the field cell where the validator is placed.
            nodeNameRow.Cells[row.Cells.Count - 1].Controls.Add(this.titleValidation);
            nodeUrlRow.Cells[row.Cells.Count - 1].Controls.Add(this.urlFormatValidation);
        }

        /// <summary>
        /// The event is raised if anything inside the form should be saved.
        /// </summary>
        /// <param name="sender">The instance containing the event data.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OkClickHandler(object sender, EventArgs e)
        {
            // Server-side validation runs the two validators added in RegisterValidators.
            if (Page.IsValid)
            {
                NavigationEntryCollection navEntries = this.NavigationEntries;
                // An existing node is changed in place through the reference from the collection.
                // A new node is attached only further below.
                NavigationEntry node = string.IsNullOrWhiteSpace(this.currentNodeId) ? new NavigationEntry() : navEntries.GetById(this.currentNodeId);
                node.Title = this.nodeName.Text ?? string.Empty;
                node.Url = this.nodeUrl.Text ?? string.Empty;
                // Saving from this form always makes the node visible again.
                node.Hidden = false;
                node.Type = (NavigationEntryType)Enum.Parse(typeof(NavigationEntryType), this.nodeType.SelectedValue);
                node.SecurityTrimmed = this.nodeSecurity.Checked;
                node.NewTab = this.nodeNewTab.Checked;
                node.TrimWhenNoChilds = this.nodeTrimWhenNoChilds.Checked;
                // The localizations are rebuilt from the text boxes on every save. Each installed
                // language gets an entry, even when left empty, and entries for languages no
                // longer installed are dropped.
                node.Localizations = new NavigationEntryLocalizationCollection();
                for (int i = 0; i < this.nodeNameLocalizations.Count; i++)
                {
                    KeyValuePair<int, TextBox> kvp = this.nodeNameLocalizations.ElementAt(i);
                    string lcidUrl = this.nodeUrlLocalizations[kvp.Key].Text;
                    node.Localizations.Add(new NavigationEntryLocalization() { LCID = kvp.Key, Title = kvp.Value.Text, Url = lcidUrl });
                }

                if (string.IsNullOrWhiteSpace(this.currentNodeId))
                {
                    if (string.IsNullOrWhiteSpace(this.parentNodeId))
                    {
                        // Node is a root node.
                        navEntries.Add(node);
                    }
                    else
                    {
                        // Node is a sub node.
                        NavigationEntry parent = navEntries.GetById(this.parentNodeId);
                        parent.Children.Add(node);
                    }
                }

                // The session copy is written back under the scope and user key that Config's OK
                // handler reads on Save.
                this.NavigationEntries = navEntries;

                string script = $@"<script language='javascript'>" +
                    $@"SP.SOD.executeFunc('sp.js', 'SP.UI.ModalDialog', function () {{ LS.NavigationEditor.commitNodeData(); }});" +
                    $@"</script>";
                // The client script tells the navigation editor in the opener to pick up the
                // changed data.
                this.Page.ClientScript.RegisterClientScriptBlock(this.OkButton.GetType(), "OkHandler", script);
            }
        }

        /// <summary>
        /// Registers the client-side and server-side validation routines for the controls.
        /// </summary>
        private void RegisterValidators()
        {
            this.titleValidation = new RequiredFieldValidator 
            { 
                Display = ValidatorDisplay.Dynamic, 
                ErrorMessage = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_Validation_NoEntry"), 
                ID = this.nodeName.ID + "_Validator", 
                ControlToValidate = this.nodeName.ID, 
                CssClass = "ms-error ls-errorlabel" 
            };
            this.urlFormatValidation = new RegularExpressionValidator 
            { 
                Display = ValidatorDisplay.Dynamic, 
                ErrorMessage = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_Validation_WrongUrlFormat"), 
                ValidationExpression = @".*/.*", 
                ID = this.nodeUrl.ID + "_ExpValidator", 
                CssClass = "ms-error ls-errorlabel", 
                ControlToValidate = this.nodeUrl.ID
            };

            this.Page.Validators.Add(this.titleValidation);
            this.Page.Validators.Add(this.urlFormatValidation);
        }

        #endregion
    }
}
