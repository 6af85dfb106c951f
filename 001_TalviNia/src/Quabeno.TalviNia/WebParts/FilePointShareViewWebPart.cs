/*
 * Renders a SharePoint web part that lists share entities from the share repository of the
 * FilePoint web, with view buttons, a create-share button and a paged table. CreateChildControls
 * adds a loader and the create button, and outside edit mode it also adds the view buttons, picks
 * CurrentView and fills the table through GetSharesByView and CreateShareTable. Postback events
 * from view buttons and delete buttons refill the same shareTable in place and restyle the
 * buttons. Only the selected view's title is kept across postbacks, in ViewState, and CurrentView
 * is resolved again from it on each request. Paging links and a registered script receive the
 * view's row limit in the browser.
 */
using Quabeno.TalviNia.Data;
using Quabeno.TalviNia.Extensions;
using Quabeno.TalviNia.Forms;
using Quabeno.TalviNia.Services;
using Quabeno.Tools.SharePoint.Extensions;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Constants = Quabeno.TalviNia.Constants;
using SPControlMode = Microsoft.SharePoint.WebControls.SPControlMode;
using ThemedForegroundImage = Microsoft.SharePoint.WebControls.ThemedForegroundImage;

namespace Quabeno.TalviNia.WebParts
{
    [ToolboxItem(false)]
    public class FilePointShareViewWebPart : WebPartBase
    {
        #region Fields

        /// <summary>
        /// The single table of share rows. It is kept in a field so that CreateShareTable can clear
        /// and refill it on a later call instead of adding a second table.
        /// </summary>
        private Table shareTable = null;
        /// <summary>
        /// The paging bar. It is null while the current entities fit within the view's row limit,
        /// and it is removed from Controls before it is replaced or dropped.
        /// </summary>
        private Table pagingTable = null;
        /// <summary>
        /// Maps each view that got a button to that button. MarkSelectedView uses it to restyle
        /// buttons by title, and CreateViewButtons uses it on postback to turn the stored view name
        /// back into an SPView.
        /// </summary>
        private Dictionary<SPView, LinkButton> viewButtons = new Dictionary<SPView, LinkButton>();

        #endregion

        #region Properties

        /// <summary>
        /// A semicolon-separated list of view titles or URL fragments, matched case-insensitively.
        /// Empty entries are dropped. If the value is empty, every view of the list gets a button.
        /// </summary>
        [WebBrowsable(true),
          Microsoft.SharePoint.WebPartPages.Resources("WebParts_Properties_ShowViews_Title", "WebParts_Common_Group", "WebParts_Properties_ShowViews_Description"),
          Personalizable(PersonalizationScope.Shared),]
        public string AllowedListViews { get; set; }

        /// <summary>
        /// A view title or URL fragment, matched case-insensitively. It picks the initial view only
        /// when the request has no valid lsfpViewId parameter.
        /// </summary>
        [WebBrowsable(true),
          Microsoft.SharePoint.WebPartPages.Resources("WebParts_Properties_DefaultView_Title", "WebParts_Common_Group", "WebParts_Properties_DefaultView_Description"),
          Personalizable(PersonalizationScope.Shared)]
        public string DefaultView { get; set; }

        /// <summary>
        /// The selected view's title, stored in ViewState so it survives postbacks. A missing entry
        /// reads as an empty string, not null.
        /// </summary>
        public string CurrentViewName
        {
            get
            {
                return Convert.ToString(ViewState["currentView"]);
            }
            set { ViewState["currentView"] = value; }
        }

        /// <summary>
        /// Not persisted between requests. CreateViewButtons sets it while building the buttons,
        /// and both GetSharesByView overloads set it after a successful query.
        /// </summary>
        public SPView CurrentView { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Appends a localized label with the ms-error style after any controls that are already
        /// present.
        /// </summary>
        public void ShowErrorMessage(string resourceKey)
        {
            Controls.Add(new Label { CssClass = "ms-error", Text = LocalizationService.Instance.GetLocalizedString(resourceKey) });
        }

        public void ShowMessage(string resourceKey)
        {
            Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString(resourceKey) });
        }

        /// <summary>
        /// Returns true when a form context is in any mode other than display. Without a form
        /// context, it returns true when the web part manager's display mode is Edit or Design.
        /// Example: FormMode Invalid with display mode "Browse" gives false.
        /// </summary>
        public bool IsInEditMode()
        {
            bool fieldControlMode = SPContext.Current.FormContext.FormMode != SPControlMode.Invalid;
            string mode = WebPartManager.GetCurrentWebPartManager(Page).DisplayMode.Name;

            if (!fieldControlMode)
            {
                // These are exact, case-sensitive comparisons against the display mode's name.
                return mode.Equals("Edit") || mode.Equals("Design");
            }
            else
            {
                return !(SPContext.Current.FormContext.FormMode == SPControlMode.Display);
            }
        }

        #endregion

        /// <summary>
        /// Registers the style sheets and scripts for the markup built below. The generated
        /// javascript: links and the paging script call Quabeno.FilePoint.WebParts.ShareView
        /// functions in the browser.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RegisterCSSFile("talvinia.wp.filepointview.css", false);
            RegisterCSSFile("font-awesome.min.css", false);
            RegisterJSFile("jquery-1.10.2.min.js");
            RegisterJSFile("talvinia.wp.shareview.js");
        }

        protected override void CreateChildControls()
        {
            // The loader is inserted at index 0, so it renders before every other child, including
            // those added later in this method.
            CreateLoader();

            // All repository work goes through ExecuteInFilePointWeb, so shares are read from the
            // web it passes in rather than from the context web.
            FilePointBaseForm.ExecuteInFilePointWeb((web, user) =>
            {
                ShareRepository repo = RepositoryService.CreateShareRepository(web);
                // A null repository means the share library was not found. In that case only an
                // error label follows the loader.
                if (repo != null)
                {
                    // The create button is built before the edit-mode check, so it also appears
                    // while the page is being edited.
                    CreateShareButtons(web);

                    if (IsInEditMode())
                    {
                        ShowMessage("WebParts_Info_InEditMode");
                        // On a first build shareTable is still null, so this line only hides a
                        // table left over from an earlier call.
                        if (shareTable != null)
                            shareTable.Visible = false;
                    }
                    else
                    {
                        // The order of these calls matters. CreateViewButtons sets CurrentView and
                        // CurrentViewName, MarkSelectedView reads that name, and GetSharesByView
                        // then queries the chosen view.
                        CreateViewButtons(repo.List);
                        MarkSelectedView();
                        CreateShareTable(GetSharesByView(CurrentView));
                    }
                }
                else
                {
                    ShowErrorMessage("WebParts_Error_FilePointLibraryNotFound");
                }
            });
        }

        /// <summary>
        /// Resets every button to the base class, then appends " selected" to the button whose view
        /// title exactly equals CurrentViewName (a case-sensitive match). With an empty name
        /// nothing is reset or marked.
        /// </summary>
        private void MarkSelectedView()
        {
            if (!string.IsNullOrWhiteSpace(CurrentViewName))
            {
                viewButtons.Select(kvp => kvp.Value).ToList().ForEach(b => b.CssClass = "lsfp-viewbutton");
                LinkButton selectedViewButton = viewButtons.Where(kvp => kvp.Key.Title.Equals(CurrentViewName)).Select(pair => pair.Value).FirstOrDefault();
                if (selectedViewButton != null)
                    selectedViewButton.CssClass += " selected";
            }
        }

        /// <summary>
        /// Returns an empty array, never null, when the view is null or the repository is missing.
        /// On success the queried view also becomes CurrentView, and its title is stored for
        /// postbacks.
        /// </summary>
        private ShareEntity[] GetSharesByView(SPView view)
        {
            ShareEntity[] entities = new ShareEntity[] { };

            if (view != null)
            {
                FilePointBaseForm.ExecuteInFilePointWeb((web, user) =>
                {
                    ShareRepository repo = RepositoryService.CreateShareRepository(web);
                    if (repo != null)
                    {
                        // The query is built from the view's own definition, so the view's
                        // filtering decides which entities come back.
                        entities = repo.GetEntities(new SPQuery(view));
                        CurrentView = view;
                        CurrentViewName = view.Title;
                    }
                });
            }

            return entities;
        }

        /// <summary>
        /// Resolves the view by its ID in the repository list and queries it. Any exception, such
        /// as a failed lookup, is logged and yields an empty array while CurrentView stays
        /// unchanged.
        /// </summary>
        private ShareEntity[] GetSharesByView(Guid viewID)
        {
            ShareEntity[] entities = new ShareEntity[] { };
            FilePointBaseForm.ExecuteInFilePointWeb((web, user) =>
            {
                ShareRepository repo = RepositoryService.CreateShareRepository(web);
                if (repo != null)
                {
                    try
                    {
                        SPView spview = repo.List.Views[viewID];
                        entities = repo.GetEntities(new SPQuery(spview));
                        CurrentView = spview;
                        CurrentViewName = spview.Title;
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Instance.LogUnexpected($"Error getting shares from view {viewID}, an exception was thrown {ex.ToString()}");
                    }
                }
            });

            return entities;
        }

        /// <summary>
        /// Lädt eine Ansicht des letzten geklickten ViewButtons
        /// </summary>
        /// <param name="sender">Der ViewButton, welcher geklickt wurde.</param>
        /// <param name="e">Arguments</param>
        private void OnLoadView(object sender, EventArgs e)
        {
            if (sender is LinkButton)
            {
                LinkButton b = (LinkButton)sender;
                // The view GUID is read back from the button ID, which CreateViewButtons built as
                // "ViewID_" plus the view ID.
                if (b.ID.Contains("ViewID_"))
                {
                    // Element 1 is the text after the first occurrence of the prefix, which is the
                    // GUID string.
                    string viewIdString = b.ID.Split(new string[] { "ViewID_" }, StringSplitOptions.None)[1];
                    Guid viewid = Guid.Empty;
                    if (Guid.TryParse(viewIdString, out viewid))
                    {
                        b.CssClass += " selected";
                        // GetSharesByView sets CurrentView and CurrentViewName first, so
                        // CreateShareTable checks paging against the clicked view and
                        // MarkSelectedView then re-marks by the new name.
                        CreateShareTable(GetSharesByView(viewid));
                        MarkSelectedView();
                        // Restarts paging in the browser after the postback, passing the clicked
                        // view's row limit. The fixed key registers this block at most once per
                        // page.
                        Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "LSFPPagingLatentInit", "Quabeno.FilePoint.WebParts.ShareView.initPaging(" + CurrentView.RowLimit + ");", true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a script that creates the namespace objects when they are missing and sets the
        /// page size and the last visible item. Example: itemsPerPage 30 gives ItemsPerPage = 30
        /// and LastItem = 30. The fixed key registers this script at most once per page request.
        /// </summary>
        private void GenerateAndInsertPagingSettings(int itemsPerPage)
        {
            var pagingScript = $@"
                var Quabeno = Quabeno || {{}};
                Quabeno.FilePoint = Quabeno.FilePoint || {{}};
                Quabeno.FilePoint.WebParts = Quabeno.FilePoint.WebParts || {{}};
                Quabeno.FilePoint.WebParts.ShareView = Quabeno.FilePoint.WebParts.ShareView || {{}};
                Quabeno.FilePoint.WebParts.ShareView.Paging.ItemsPerPage = {itemsPerPage};
                Quabeno.FilePoint.WebParts.ShareView.Paging.LastItem = Quabeno.FilePoint.WebParts.ShareView.Paging.ItemsPerPage;
                ";
            Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "LSFPPagingSettings", pagingScript, true);
        }

        #region CreateControls

        /// <summary>
        /// Builds a panel with an animated image and a localized loading text.
        /// </summary>
        private void CreateLoader()
        {
            Panel loader = new Panel { CssClass = "ls-form-loader" };
            Panel loaderInner = new Panel { CssClass = "ls-form-loader-inner" };
            loader.Controls.Add(loaderInner);
            loaderInner.Controls.Add(new Image { ImageUrl = "/_layouts/15/images/gears_anv4.gif" });
            loaderInner.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Messages_Loading") });
            Controls.AddAt(0, loader);
        }

        /// <summary>
        /// Builds one link button per allowed view and chooses CurrentView. On a first request the
        /// priority is a matching lsfpViewId, then DefaultView, then the first allowed view. On
        /// postback, the title stored in ViewState overrides all of these.
        /// </summary>
        private void CreateViewButtons(SPList list)
        {
            Panel viewPanel = new Panel { CssClass = "lsfp-views" };
            Controls.Add(viewPanel);

            if (list != null)
            {
                List<SPView> views = new List<SPView>();
                if (!string.IsNullOrWhiteSpace(AllowedListViews))
                {
                    // Entries are handled in order, and each entry takes only the first list view
                    // whose title equals it or whose URL contains it. The buttons therefore follow
                    // the property's order, not the list's.
                    foreach (string allowedViewEntry in AllowedListViews.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        string allowedView = allowedViewEntry.Trim().ToLowerInvariant();
                        foreach (SPView listView in list.Views)
                        {
                            if (listView.Title.ToLowerInvariant().Equals(allowedView) || listView.Url.ToLowerInvariant().Contains(allowedView))
                            {
                                views.Add(listView);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Without a filter, every view of the list is taken in the collection's order.
                    views = list.Views.Cast<SPView>().ToList();
                }

                if (views.Count > 0)
                {
                    Guid requestedViewId = Guid.Empty;
                    // Params covers the query string, form, cookies and server variables. A
                    // missing or malformed value leaves requestedViewId as Guid.Empty.
                    Guid.TryParse(Page.Request.Params["lsfpViewId"], out requestedViewId);

                    foreach (SPView view in views)
                    {
                        string title = view.Title.ToLowerInvariant();
                        // Views with the localized relink or merge titles, and the "assetlibtemp"
                        // view, get no button. They also cannot be chosen in this loop.
                        if (!title.Equals(LocalizationCoreService.Instance.GetLocalizedString("Relink_Documents").ToLowerInvariant())
                            && !title.Equals(LocalizationCoreService.Instance.GetLocalizedString("Merge_Documents").ToLowerInvariant())
                            && !title.Equals("assetlibtemp"))
                        {
                            // A requested ID takes precedence. When lsfpViewId is present,
                            // DefaultView is ignored even if no view has that ID, and the fallback
                            // below then applies.
                            if (requestedViewId != Guid.Empty)
                            {
                                if (view.ID == requestedViewId)
                                    CurrentView = view;
                            }
                            else if (!string.IsNullOrWhiteSpace(DefaultView))
                            {
                                // The loop does not stop at a match, so the last matching view
                                // wins. Example: DefaultView "all" matching the title "All" of one
                                // view and the URL "AllItems.aspx" of a later view selects the
                                // later one.
                                if (view.Title.ToLowerInvariant().Equals(DefaultView.ToLowerInvariant()) || view.Url.ToLowerInvariant().Contains(DefaultView.ToLowerInvariant()))
                                    CurrentView = view;
                            }

                            // The ID carries the view GUID for OnLoadView. The handler is attached
                            // on every build so the postback click event can be raised.
                            LinkButton viewButton = new LinkButton { ID = "ViewID_" + view.ID.ToString(), Text = view.Title, CssClass = "lsfp-viewbutton" };
                            viewButton.Click += OnLoadView;
                            viewPanel.Controls.Add(viewButton);
                            if (!viewButtons.ContainsKey(view))
                                viewButtons.Add(view, viewButton);
                        }
                    }

                    // If neither the request nor DefaultView matched, the first allowed view is
                    // used.
                    if (CurrentView == null)
                        CurrentView = views[0];

                    // On a first request the chosen title is stored. On postback the stored title
                    // wins, so a view picked with a button stays selected across later postbacks
                    // such as deletes.
                    if (!Page.IsPostBack)
                    {
                        CurrentViewName = CurrentView.Title;
                    }
                    else
                    {
                        // The lookup compares titles exactly. If the stored view no longer has a
                        // button, the first allowed view is used instead.
                        CurrentView = viewButtons.Select(kvp => kvp.Key).FirstOrDefault(v => v.Title.Equals(CurrentViewName));
                        CurrentView = CurrentView ?? views[0];
                    }
                }
            }
        }

        /// <summary>
        /// Creates the table once and clears its rows on later calls, so postback refreshes replace
        /// the rows. The paging bar is rebuilt or removed based on the entity count compared with
        /// the view's row limit.
        /// </summary>
        private void CreateShareTable(ShareEntity[] entities)
        {
            if (shareTable == null)
            {
                shareTable = new Table { CssClass = "lsfp-viewwebpart" };
                Controls.Add(shareTable);
            }
            else
            {
                shareTable.Rows.Clear();
            }

            // Example: with RowLimit 30, 45 entities add a paging bar for 30 items per page, while
            // 30 entities remove any earlier bar.
            if (CurrentView != null && entities.Length > CurrentView.RowLimit)
            {
                RenderPaging((int)CurrentView.RowLimit);
            }
            else
            {
                if (pagingTable != null)
                {
                    Controls.Remove(pagingTable);
                    pagingTable = null;
                }
            }

            // The header row comes first, followed by one row per entity. Rows for invalid shares
            // are added but hidden.
            shareTable.Rows.Add(CreateTableHeader());
            FilePointBaseForm.ExecuteInFilePointWeb((web, user) =>
            {
                if (entities != null)
                {
                    foreach (ShareEntity entity in entities)
                    {
                        TableRow row = CreateTableRow(entity, web);
                        shareTable.Rows.Add(row);
                    }
                }
            });
        }

        /// <summary>
        /// Drops any earlier bar so only one exists. Because shareTable is already in Controls, the
        /// new bar is appended after it.
        /// </summary>
        private void RenderPaging(int itemsPerPage)
        {
            if (pagingTable != null)
            {
                Controls.Remove(pagingTable);
                pagingTable = null;
            }

            pagingTable = new Table { CssClass = "ms-bottompaging", CellPadding = 0, BorderStyle = BorderStyle.None, CellSpacing = 0 };
            TableRow outer = new TableRow();
            TableCell outerCell = new TableCell() { HorizontalAlign = HorizontalAlign.Center, CssClass = "ms-vb ms-bottompagingline" };
            outer.Cells.Add(outerCell);
            pagingTable.Rows.Add(outer);

            Table inner = new Table();
            TableRow innerRow = new TableRow();
            TableCell leftSpan = new TableCell();
            // The left cell holds the previous link and the right cell holds the next link. The
            // middle cell only carries the label classes here.
            leftSpan.Controls.Add(CreatePagingControl(false));
            TableCell middleSpan = new TableCell { CssClass = "ms-paging lsfp-paging-label" };
            TableCell rightSpan = new TableCell();
            rightSpan.Controls.Add(CreatePagingControl(true));
            innerRow.Cells.Add(leftSpan);
            innerRow.Cells.Add(middleSpan);
            innerRow.Cells.Add(rightSpan);
            inner.Rows.Add(innerRow);
            outerCell.Controls.Add(inner);
            Controls.Add(pagingTable);

            GenerateAndInsertPagingSettings(itemsPerPage);
        }

        /// <summary>
        /// The flag selects both the CSS class and the browser function, so the two links differ
        /// only in direction.
        /// </summary>
        private HyperLink CreatePagingControl(bool next)
        {
            HyperLink link = new HyperLink
            {
                CssClass = "ms-commandLink ms-promlink-button ms-promlink-button-enabled" + (next ? " lsfp-wp-paging-next" : " lsfp-wp-paging-prev"),
                NavigateUrl = "javascript:" + (next ? "Quabeno.FilePoint.WebParts.ShareView.pagingNext();" : "Quabeno.FilePoint.WebParts.ShareView.pagingPrev();")
            };
            Label inner = new Label { CssClass = "ms-promlink-button-image" };
            ThemedForegroundImage image = new ThemedForegroundImage { ThemeKey = "spcommon", CssClass = next ? "ms-promlink-button-right" : "ms-promlink-button-left", ImageUrl = "/_layouts/15/images/spcommon.png" };
            inner.Controls.Add(image);
            link.Controls.Add(inner);
            return link;
        }

        /// <summary>
        /// The header cells must stay in the same order as the cells that CreateTableRow adds:
        /// delete, edit, title, URL, file count, members, owners, time limit, remaining, created
        /// by. That is ten cells in each.
        /// </summary>
        private TableHeaderRow CreateTableHeader()
        {
            TableHeaderRow header = new TableHeaderRow();

            TableHeaderCell deleteCell = new TableHeaderCell();
            header.Cells.Add(deleteCell);

            TableHeaderCell editCell = new TableHeaderCell();
            header.Cells.Add(editCell);

            TableHeaderCell titleCell = new TableHeaderCell();
            titleCell.Controls.Add(new Label { Text = LocalizationCoreService.Instance.GetLocalizedString("Title") });
            header.Cells.Add(titleCell);

            TableHeaderCell urlCell = new TableHeaderCell();
            urlCell.Controls.Add(new Label { Text = LocalizationCoreService.Instance.GetLocalizedString("URL") });
            header.Cells.Add(urlCell);

            TableHeaderCell filecountCell = new TableHeaderCell();
            filecountCell.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Forms_Share_Files_Title") });
            header.Cells.Add(filecountCell);

            TableHeaderCell membersCell = new TableHeaderCell();
            membersCell.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Fields_Members_Title") });
            header.Cells.Add(membersCell);

            TableHeaderCell ownersCell = new TableHeaderCell();
            ownersCell.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Forms_View_Owners_Title") });
            header.Cells.Add(ownersCell);

            TableHeaderCell timelimitCell = new TableHeaderCell();
            timelimitCell.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Fields_TimeLimit_Title") });
            header.Cells.Add(timelimitCell);

            TableHeaderCell remainingCell = new TableHeaderCell();
            remainingCell.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("Fields_RemainingDisplay_Title") });
            header.Cells.Add(remainingCell);

            TableHeaderCell createdCell = new TableHeaderCell();
            createdCell.Controls.Add(new Label { Text = LocalizationCoreService.Instance.GetLocalizedString("Created_By") });
            header.Cells.Add(createdCell);

            return header;
        }

        /// <summary>
        /// A share is shown only if its assigned folder exists and the folder's validity property
        /// converts to true. A missing property counts as valid. Otherwise the row is returned
        /// empty and hidden.
        /// </summary>
        private TableRow CreateTableRow(ShareEntity entity, SPWeb web)
        {
            bool valid = true;
            SPFolder folder = entity.GetAssignedFolder(web);
            if (folder != null)
            {
                if (folder.Properties.ContainsKey(Constants.FolderPropertyKeys.FolderIsValid))
                    valid = Convert.ToBoolean(folder.Properties[Constants.FolderPropertyKeys.FolderIsValid]);
            }
            else
                valid = false;
            
            TableRow row = new TableRow { CssClass = "lsfp-share-row" };
            if (entity != null && valid)
            {
                // The layouts URL comes from the context web, not from the FilePoint web passed
                // in.
                var layoutsUrl = SPContext.Current.Web.GetVersionedLayoutsUrl(false);
                // the source is escaped twice: a browser unescapes a javascript: link once before it runs it
                string editLink = layoutsUrl + "/Quabeno.TalviNia/forms/CreateShare.aspx?hash=" + entity.FolderName + "&Source=" + Uri.EscapeDataString(Uri.EscapeDataString(Page.Request.Url.AbsoluteUri));
                TableCell deleteCell = new TableCell { CssClass = "lsfp-cell delete" };
                if (entity.UserHasDeletePermission)
                {
                    // The ID carries the item ID that OnDeleteItem parses. The button is built
                    // only for users with delete permission, and OnDeleteItem checks that
                    // permission again.
                    LinkButton deleteButton = new LinkButton { ID = "deleteItem_" + entity.ItemId };
                    deleteButton.Controls.Add(new Label { CssClass = "fa fa-trash" });
                    deleteButton.Click += OnDeleteItem;
                    deleteCell.Controls.Add(deleteButton);
                }
                row.Cells.Add(deleteCell);

                TableCell editCell = new TableCell { CssClass = "lsfp-cell edit" };
                if (entity.UserHasEditPermission)
                {
                    HyperLink editButton = new HyperLink { NavigateUrl = "javascript:Quabeno.FilePoint.WebParts.ShareView.openSPDialog('','" + editLink + "');" };
                    editButton.Controls.Add(new Label { CssClass = "fa fa-pencil-square-o" });
                    editCell.Controls.Add(editButton);
                }
                row.Cells.Add(editCell);

                TableCell titleCell = new TableCell { CssClass = "lsfp-cell title" };
                // The title opens the same form as the edit link, with view=1 appended. The title
                // text is HTML-encoded.
                titleCell.Controls.Add(new HyperLink { Text = HttpUtility.HtmlEncode(entity.Title), NavigateUrl = "javascript:Quabeno.FilePoint.WebParts.ShareView.openSPDialog('','" + editLink + "&view=1');" });
                row.Cells.Add(titleCell);

                TableCell urlCell = new TableCell { CssClass = "lsfp-cell url" };
                urlCell.Controls.Add(new HyperLink { Text = LocalizationCoreService.Instance.GetLocalizedString("Link"), NavigateUrl = entity.ShareLink.Url });
                row.Cells.Add(urlCell);

                // Because valid requires a folder, folder is always non-null here.
                int files = folder != null ? folder.Files.Count : 0;
                TableCell countCell = new TableCell { CssClass = "lsfp-cell filecount" };
                countCell.Controls.Add(new Label { Text = files.ToString() });
                row.Cells.Add(countCell);

                TableCell membersCell = new TableCell { CssClass = "lsfp-cell members" };
                // Members whose User is null are skipped. The same rule applies to owners below.
                if (entity.Members != null)
                {
                    foreach (var member in entity.Members)
                    {
                        if (member.User != null)
                            membersCell.Controls.Add(GenerateUserPanel(member.SipAddress, member.User.Name, member.User.Email));
                    }
                }
                row.Cells.Add(membersCell);

                TableCell ownersCell = new TableCell { CssClass = "lsfp-cell owners" };
                if (entity.Owners != null)
                {
                    foreach (var owner in entity.Owners)
                    {
                        if (owner.User != null)
                            ownersCell.Controls.Add(GenerateUserPanel(owner.SipAddress, owner.User.Name, owner.User.Email));
                    }
                }
                row.Cells.Add(ownersCell);

                TableCell timelimitCell = new TableCell();
                timelimitCell.Controls.Add(new Label { Text = entity.TimeLimit == null ? string.Empty : entity.TimeLimit.Value.ToShortDateString() });
                row.Cells.Add(timelimitCell);

                TableCell countdownCell = new TableCell { CssClass = "lsfp-cell remain" };
                countdownCell.Controls.Add(new Label { Text = entity.RemainingCalculated.ResolveCalculatedValue() });
                row.Cells.Add(countdownCell);

                // The created-by column shows the owner's SID, while the member and owner columns
                // show SIP addresses.
                SPUser user = entity.GetOwner(web);
                TableCell createdCell = new TableCell { CssClass = "lsfp-cell owner" };
                if (user != null)
                    createdCell.Controls.Add(GenerateUserPanel(user.Sid, user.Name, user.Email));
                row.Cells.Add(createdCell);
            }
            else
            {
                row.Visible = false;
            }

            return row;
        }

        /// <summary>
        /// Parses the item ID from the button ID and ignores values that are non-numeric or not
        /// positive. It reloads the item, checks delete permission, deletes it, removes the share's
        /// groups and refills the table from CurrentView.
        /// </summary>
        private void OnDeleteItem(object sender, EventArgs e)
        {
            if (sender is LinkButton)
            {
                LinkButton lb = (LinkButton)sender;
                string itemIdString = lb.ID.Split(new string[] { "deleteItem_" }, StringSplitOptions.None)[1];
                int itemId = 0;
                if (int.TryParse(itemIdString, out itemId))
                {
                    if (itemId > 0)
                    {
                        FilePointBaseForm.ExecuteInFilePointWeb((web, user) =>
                        {
                            var repo = RepositoryService.CreateShareRepository(web);
                            var share = repo.GetEntityById(itemId);
                            if (share != null && share.UserHasDeletePermission)
                            {
                                repo.Delete(share);
                                // Uses the entity that was already loaded, so the folder ID is
                                // still available after the item has been deleted.
                                FolderService.RemoveGroupsOfShare(web, share.GetFolderId());
                                CreateShareTable(GetSharesByView(CurrentView));
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Joins the three values with " | " and HTML-encodes the result, so any markup in names
        /// shows as text. Example: "s", "n", "m" gives "s | n | m". A null value adds nothing
        /// between its separators.
        /// </summary>
        private Panel GenerateUserPanel(string sid, string name, string mail)
        {
            Panel userpanel = new Panel { CssClass = "lsfp-person" }; 
            
            userpanel.Controls.Add(new Literal { Text = HttpUtility.HtmlEncode(sid + " | " + name + " | " + mail) });

            return userpanel;
        }

        /// <summary>
        /// The panel is always added. The download-share button appears only if the web exists and
        /// the user holds both the add and edit item permissions on the share list.
        /// </summary>
        private void CreateShareButtons(SPWeb web)
        {
            Panel topPanel = new Panel { CssClass = "lsfp-createsharebuttons" };
            Controls.Add(topPanel);

            if (web != null && web.Exists)
            {
                if (RepositoryService.CreateShareRepository(web).List.DoesUserHavePermissions(SPBasePermissions.AddListItems | SPBasePermissions.EditListItems))
                {
                    string paramsForDownloadWizard = "?adl=1&aul=0";
                    string link = SPContext.Current.Web.GetVersionedLayoutsUrl(false) + "/Quabeno.TalviNia/forms/CreateShare.aspx" + paramsForDownloadWizard;
                    // The button opens the create form with fixed wizard parameters in a dialog,
                    // through the browser script.
                    HyperLink downloadShareButton = new HyperLink { CssClass = "lsfp-createsharebutton download ms-popupBorder", NavigateUrl = "javascript:Quabeno.FilePoint.WebParts.ShareView.openSPDialog('','" + link + "');" };
                    downloadShareButton.Controls.Add(new Label { CssClass = "fa fa-circle-thin" });
                    downloadShareButton.Controls.Add(new Label { CssClass = "fa fa-arrow-down" });
                    downloadShareButton.Controls.Add(new Label { Text = LocalizationService.Instance.GetLocalizedString("WebParts_Buttons_CreateDownloadShare_Title") });
                    topPanel.Controls.Add(downloadShareButton);
                }
            }
        }

        #endregion
    }
}
