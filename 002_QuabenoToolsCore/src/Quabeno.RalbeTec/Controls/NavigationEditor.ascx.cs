/*
 * Edits a navigation hierarchy kept in session state and shows it as a TreeView whose node values
 * are entry ids. The session entry is keyed by a scope id held in view state and by the current
 * user's login. On every load the tree is rebuilt from session, the previous expansion and
 * selection are restored by value, and the details row and toolbar are refreshed for the selected
 * node. Delete and move postbacks change the session collection, write it back and rebuild the
 * tree, while add and edit open a dialog page through client script built here. An action's
 * availability is shown both by its Enabled flag and by switching its icon URL to an '_in'
 * variant.
 */
using Quabeno.RalbeTec.Services;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Quabeno.RalbeTec.Controls
{
    public class NavigationEditor : UserControl
    {
        protected Image imageMoveUp;
        protected LinkButton moveUp;
        protected Image imageAddRootNode;
        protected LinkButton addNewRoot;
        protected Image imageEditNode;
        protected LinkButton editSelectedNode;
        protected Image imageMoveDown;
        protected LinkButton moveDown;
        protected Image imageAddSubNode;
        protected LinkButton addNewSub;
        protected Image imageRemoveNode;
        protected LinkButton deleteNode;
        /// <summary>
        /// Row holding the node details; it is hidden whenever no tree node is selected.
        /// </summary>
        protected TableRow infoTableRow;
        protected System.Web.UI.WebControls.Table infoTable;
        protected Label infoLabelName;
        protected Label infoLabelNameValue;
        protected Label infoLabelUrl;
        protected Label infoLabelUrlValue;
        protected Label infoLabelType;
        protected Label infoLabelTypeValue;
        protected Label infoLabelSecurity;
        protected Label infoLabelSecurityValue;
        protected Label infoLabelNewTab;
        protected Label infoLabelNewTabValue;
        protected Label infoLabelTrimWhenNoChilds;
        protected Label infoLabelTrimWhenNoChildsValue;
        protected Image expandAllImage;
        protected LinkButton expandAll;
        protected Image collapseAllImage;
        protected LinkButton collapseAll;
        protected Label navigationEditorInfo;
        protected TreeView navigationViewer;
        protected Label nodeError;

        /// <summary>
        /// Scope of the edited collection, carried across postbacks in view state as a string; a
        /// missing or blank value reads as Guid.Empty, and Guid.Parse throws on a malformed one.
        /// </summary>
        public Guid ScopeId
        {
            get
            {
                string objectScopeId = Convert.ToString(this.ViewState["naveditor_scopeid"]);
                return string.IsNullOrWhiteSpace(objectScopeId) ? Guid.Empty : Guid.Parse(objectScopeId);
            }
            set
            {
                // Assigning Guid.Empty is ignored, so once a scope is stored this property cannot
                // clear it.
                if (value != Guid.Empty)
                    this.ViewState["naveditor_scopeid"] = value.ToString();
            }
        }

        /// <summary>
        /// Each access goes to the session service with the scope and the current user's login, so
        /// users and scopes do not share a collection; the delete and move handlers read it, change
        /// it and assign it back.
        /// </summary>
        public NavigationEntryCollection NavigationEntries
        {
            get { return SessionStateService.GetNavigationEntries(this.Session, this.ScopeId, SPContext.Current.Web.CurrentUser.LoginName); }
            set { SessionStateService.SetNavigationEntries(this.Session, this.ScopeId, SPContext.Current.Web.CurrentUser.LoginName, value); }
        }

        /// <summary>
        /// Appends top-level nodes for the given entries without clearing the tree first; with null
        /// or empty entries both the tree and the info text stay as they are.
        /// </summary>
        public void LoadNavigationTree(NavigationEntryCollection entries)
        {
            EnsureChildControls();

            if (navigationViewer != null && entries != null && entries.Count > 0)
            {
                this.navigationEditorInfo.Text = string.Empty;
                foreach (NavigationEntry navEntry in entries)
                {
                    this.navigationViewer.Nodes.Add(this.BuildTreeNode(navEntry));
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Handlers are attached on every init because event wiring is not kept across
            // postbacks; the delete confirm script set here is removed later if the actions get
            // disabled.
            this.navigationViewer.SelectedNodeChanged += new EventHandler(HandleNodeChange);
            this.deleteNode.Click += new EventHandler(HandleDeleteNode);
            deleteNode.OnClientClick = "javascript:return LS.NavigationEditor.linkConfirm(this, '" + LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_DeleteNode_Confirm") + "');";
            this.moveUp.Click += new EventHandler(HandleMoveUp);
            this.moveDown.Click += new EventHandler(HandleMoveDown);
            this.collapseAll.Click += new EventHandler(HandleTreeCollapse);
            this.expandAll.Click += new EventHandler(HandleTreeExpand);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Child controls are created first so the labels and the no-nodes state exist; the
            // details row is refreshed from the posted selection, then the rebuild from session
            // refreshes it again if the selected node still exists.
            EnsureChildControls();
            RefreshInfoTable();
            RebuildTreeNodes();
        }

        /// <summary>
        /// Runs once per control instance through EnsureChildControls and fills every toolbar and
        /// label text from localized resources.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            moveUp.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_MoveNodeUp_Title");
            moveUp.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_MoveNodeUp_Description");

            moveDown.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_MoveNodeDown_Title");
            moveDown.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_MoveNodeDown_Description");

            addNewRoot.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_AddNewRootNode_Title");
            addNewRoot.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_AddNewRootNode_Description");

            addNewSub.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_AddNewSubNode_Title");
            addNewSub.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_AddNewSubNode_Description");

            editSelectedNode.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_EditNode_Title");
            editSelectedNode.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_EditNode_Description");

            deleteNode.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_DeleteNode_Title");
            deleteNode.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_DeleteNode_Description");

            infoLabelName.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_Name");
            infoLabelType.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_Type");
            infoLabelUrl.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_Url");
            infoLabelSecurity.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_SecurityTrimming");
            infoLabelNewTab.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_NewTab");
            infoLabelTrimWhenNoChilds.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeInfo_TrimWhenNoChilds");

            expandAll.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_ExpandAll_Title");
            expandAll.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_ExpandAll_ToolTip");
            collapseAll.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_CollapseAll_Title");
            collapseAll.ToolTip = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_CollapseAll_ToolTip");

            // With no tree nodes, the empty-editor message is shown and all five node actions are
            // disabled; adding a root node stays available because its client script is set on
            // every call to EnableDisableActions.
            if (this.navigationViewer.Nodes == null || this.navigationViewer.Nodes.Count == 0)
            {
                this.navigationEditorInfo.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Editor_Info_NoNodes");
                EnableDisableActions(false);
            }
            else
            {
                this.navigationEditorInfo.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs on the postback that changes the selection; the entry type, looked up by the node's
        /// value, decides which actions apply, and the edit dialog script is rebuilt for the new
        /// node.
        /// </summary>
        protected void HandleNodeChange(object sender, EventArgs e)
        {
            TreeNode selectedNode = ((TreeView)sender).SelectedNode;
            if (selectedNode != null)
            {
                NavigationEntryType navigationEntryType = NavigationEntries.GetById(selectedNode.Value).Type;
                this.RefreshActions(selectedNode, navigationEntryType);
                this.RefreshInfoTable();
                this.RegisterEditNodeHandler();
            }
            else
            {
                // Nothing is selected, so every node-specific action is turned off.
                EnableDisableActions(false);
            }
        }

        /// <summary>
        /// Removes the selected entry from the session collection and rebuilds the tree; afterwards
        /// the toolbar is disabled and the details row hidden, because no node is selected any
        /// more.
        /// </summary>
        protected void HandleDeleteNode(object sender, EventArgs e)
        {
            TreeNode selectedNode = this.navigationViewer.SelectedNode;

            if (selectedNode != null)
            {
                NavigationEntryCollection navEntries = NavigationEntries;
                // Deselecting before the rebuild stops RebuildTreeNodes from capturing the deleted
                // node's value as the selection to restore.
                selectedNode.Selected = false;

                navEntries.DeleteById(selectedNode.Value);
                NavigationEntries = navEntries;

                this.RebuildTreeNodes();
            }

            EnableDisableActions(false);
            RefreshInfoTable();
            // RebuildTreeNodes always blanks the info text, so the empty-tree message is set again
            // here when the last node was deleted.
            this.navigationEditorInfo.Text = (this.navigationViewer.Nodes == null || this.navigationViewer.Nodes.Count == 0) ? LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Editor_Info_NoNodes") : string.Empty;
        }

        protected void HandleMoveUp(object sender, EventArgs e)
        {
            // MoveNode returns false when nothing is selected or the node is already first among
            // its siblings; the validation message shows in that case, and a successful move
            // clears it.
            bool moved = this.MoveNode(this.navigationViewer.SelectedNode, true);

            if (!moved)
            {
                this.nodeError.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_Validation_NodeMoveError");
            }
            else
            {
                this.nodeError.Text = string.Empty;
            }
        }

        protected void HandleMoveDown(object sender, EventArgs e)
        {
            // Fails the same way when the node is already last among its siblings.
            bool moved = this.MoveNode(this.navigationViewer.SelectedNode, false);

            if (!moved)
            {
                this.nodeError.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_Validation_NodeMoveError");
            }
            else
            {
                this.nodeError.Text = string.Empty;
            }
        }

        protected void HandleTreeCollapse(object sender, EventArgs e)
        {
            // Expanding and collapsing act only on the current TreeView nodes; the resulting
            // expanded values are what RebuildTreeNodes carries over to the next build.
            if (this.navigationViewer != null)
            {
                this.navigationViewer.CollapseAll();
            }
        }

        protected void HandleTreeExpand(object sender, EventArgs e)
        {
            if (this.navigationViewer != null)
            {
                this.navigationViewer.ExpandAll();
            }
        }

        /// <summary>
        /// Builds a node and, recursively, its whole subtree. The title is HTML-encoded for
        /// display, the value is the entry id used by every later lookup, and the icon URL is the
        /// web's server-relative URL without a trailing slash followed by an icon path that starts
        /// with '/'. For a root web '/' trims to '', so the icon path is used as is.
        /// </summary>
        private TreeNode BuildTreeNode(NavigationEntry navEntry)
        {
            TreeNode treeNode = new TreeNode()
            {
                Text = SPHttpUtility.HtmlEncode(navEntry.Title),
                Value = navEntry.Id,
                ImageUrl = SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + NavigationNodeTypeIcons.GetNodeIcon(SPContext.Current.Web, navEntry.Type)
            };

            if (navEntry.Children != null)
            {
                foreach (NavigationEntry childEntry in navEntry.Children)
                {
                    treeNode.ChildNodes.Add(this.BuildTreeNode(childEntry));
                }
            }

            return treeNode;
        }

        /// <summary>
        /// Replaces all tree nodes with a fresh build from the session collection, treating a
        /// missing collection as empty. Selection and expansion live on the old nodes, so their
        /// values are captured before Clear and applied to the new nodes by value. A selected entry
        /// that no longer exists stays unselected. Any exception is logged and swallowed, leaving
        /// the tree as far as it got.
        /// </summary>
        private void RebuildTreeNodes()
        {
            try
            {
                NavigationEntryCollection navEntries = NavigationEntries ?? new NavigationEntryCollection();

                if (this.navigationViewer != null)
                {
                    this.navigationEditorInfo.Text = string.Empty;

                    string selectedNodeValue = this.navigationViewer.SelectedNode == null ? null : this.navigationViewer.SelectedNode.Value;
                    string[] expandedNodesValues = this.navigationViewer.Nodes.GetExpandedNodeValuesRecursive();

                    this.navigationViewer.Nodes.Clear();
                    foreach (NavigationEntry navEntry in navEntries)
                    {
                        this.navigationViewer.Nodes.Add(this.BuildTreeNode(navEntry));
                    }

                    // The new TreeNode objects carry no state from the cleared ones, so expansion
                    // is matched back by node value.
                    this.navigationViewer.Nodes.SetExpandedNodesFromValuesRecursive(expandedNodesValues);

                    if (!string.IsNullOrWhiteSpace(selectedNodeValue))
                    {
                        TreeNode selectedTreeNode = this.navigationViewer.Nodes.FindRecursiveByValue(selectedNodeValue);
                        if (selectedTreeNode != null)
                        {
                            // Reselecting also refreshes the toolbar, the details row and the edit
                            // script, just as a user's selection would.
                            selectedTreeNode.Select();
                            NavigationEntry selectedNode = navEntries.GetById(selectedNodeValue);
                            this.RefreshActions(selectedTreeNode, selectedNode.Type);
                            this.RefreshInfoTable();
                            this.RegisterEditNodeHandler();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingService.Instance.LogUnexpected("NavigationEditor.CreateOrUpdateNode: " + exc.ToString());
            }
        }
        /// <summary>
        /// Fills the details from the entry looked up by the selected node's value, or hides the
        /// row when nothing is selected.
        /// </summary>
        private void RefreshInfoTable()
        {
            TreeNode selectedNode = this.navigationViewer.SelectedNode;

            if (selectedNode == null)
            {
                this.infoTableRow.Visible = false;
            }
            else
            {
                NavigationEntry navigationEntry = NavigationEntries.GetById(selectedNode.Value);

                this.infoTableRow.Visible = true;
                // The node text was already HTML-encoded by BuildTreeNode, so it is not encoded
                // again here.
                this.infoLabelNameValue.Text = selectedNode.Text;

                this.infoLabelSecurityValue.Text = navigationEntry.SecurityTrimmed ? LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Yes") : LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_No");
                this.infoLabelNewTabValue.Text = navigationEntry.NewTab ? LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Yes") : LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_No");
                this.infoLabelTrimWhenNoChildsValue.Text = navigationEntry.TrimWhenNoChilds ? LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Yes") : LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_No");

                // A type outside these four cases leaves the previous type text in place.
                switch (navigationEntry.Type)
                {
                    case NavigationEntryType.RootNode:
                        this.infoLabelTypeValue.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Root_Title");
                        break;
                    case NavigationEntryType.StaticSubNode:
                        this.infoLabelTypeValue.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_Sub_Title");
                        break;
                    case NavigationEntryType.DynamicSubNodeWeb:
                        this.infoLabelTypeValue.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_SubDynamicWeb_Title");
                        break;
                    case NavigationEntryType.DynamicSubNodeSite:
                        this.infoLabelTypeValue.Text = LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_NodeType_SubDynamicSite_Title");
                        break;
                }

                this.infoLabelUrlValue.Text = SPHttpUtility.HtmlEncode(navigationEntry.Url);
            }
        }

        /// <summary>
        /// Enables every action, then disables adding a sub-node when the entry is a dynamic type
        /// or sits at depth two or more. Top-level nodes have depth 0, so a root and its children
        /// can take children, but a root's grandchild cannot.
        /// </summary>
        private void RefreshActions(TreeNode selectedNode, NavigationEntryType type)
        {
            this.EnableDisableActions(true);

            if ((type != NavigationEntryType.RootNode && type != NavigationEntryType.StaticSubNode)
                || (selectedNode != null && selectedNode.Depth >= 2))
            {
                this.EnableDisableActions(false, NavigationNodeActions.AddSubNode);
            }
        }

        /// <summary>
        /// Reorders the entry within its sibling list: the root collection for a root entry,
        /// otherwise the Children of the entry whose id is on the parent tree node. A move is a
        /// remove followed by a reinsert one index over; in a list of three, index 0 cannot move up
        /// and index 2 cannot move down. The collection is written back and the tree rebuilt even
        /// when nothing moved.
        /// </summary>
        private bool MoveNode(TreeNode node, bool moveUp)
        {
            bool moved = false;

            if (node != null)
            {
                NavigationEntryCollection rootNavEntries = NavigationEntries;

                NavigationEntry navEntry = rootNavEntries.GetById(node.Value);
                NavigationEntry parentEntry = navEntry.Type == NavigationEntryType.RootNode ? null : rootNavEntries.GetById(node.Parent.Value);
                NavigationEntryCollection collectionToModify = parentEntry == null ? rootNavEntries : parentEntry.Children;

                int entryIndex = collectionToModify.IndexOf(navEntry);

                if (moveUp && entryIndex > 0)
                {
                    collectionToModify.RemoveAt(entryIndex);
                    collectionToModify.Insert(entryIndex - 1, navEntry);
                    moved = true;
                }
                else if (!moveUp && entryIndex < collectionToModify.Count - 1)
                {
                    collectionToModify.RemoveAt(entryIndex);
                    collectionToModify.Insert(entryIndex + 1, navEntry);
                    moved = true;
                }

                NavigationEntries = rootNavEntries;

                this.RebuildTreeNodes();
            }

            return moved;
        }

        /// <summary>
        /// Applies the enabled state to the listed actions through each button's Enabled flag, its
        /// icon and its client script. The add-root script is rebuilt and the add-sub script
        /// cleared on every call, so add-sub only gets a dialog script when AddSubNode is listed
        /// and enable is true.
        /// </summary>
        private void EnableDisableActions(bool enable, params NavigationNodeActions[] actions)
        {
            this.addNewRoot.OnClientClick = "javascript:LS.NavigationEditor.openDialog('" +
                                                SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/" +
                                                SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/') + "/Quabeno.RalbeTec/Pages/CreateEditNode.aspx?mode=n&type=r&scopeid=" +
                                                ScopeId.ToString() +
                                                "', '" +
                                                LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_NewRootNode_Title") +
                                                "', true, " +
                                                "null " + ", " +
                                                "null " +
                                                ");return false;";

            this.addNewSub.OnClientClick = null;

            if (actions != null && actions.Length > 0)
            {
                TreeNode selectedNode = this.navigationViewer.SelectedNode;

                foreach (NavigationNodeActions action in actions)
                {
                    if (action == NavigationNodeActions.AddSubNode)
                    {
                        this.EnableDisableImage(this.imageAddSubNode, enable);
                        this.addNewSub.Enabled = enable;

                        // Without a selection, the parent id is passed as an empty string.
                        string parentNodeId = selectedNode == null ? string.Empty : selectedNode.Value;

                        this.addNewSub.OnClientClick = enable ?
                         "javascript:LS.NavigationEditor.openDialog('" +
                                                SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/" +
                                                SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/') + "/Quabeno.RalbeTec/Pages/CreateEditNode.aspx?mode=n&type=s&scopeid=" +
                                                ScopeId.ToString() + "&parentnodeid=" +
                                                parentNodeId +
                                                "', '" +
                                                LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_NewSubNode_Title") +
                                                "', true, " +
                                                "null " + ", " +
                                                "null " +
                                                ");return false;" : null;
                    }

                    // Enabling edit leaves its client script untouched; RegisterEditNodeHandler
                    // supplies it.
                    if (action == NavigationNodeActions.EditNode)
                    {
                        this.EnableDisableImage(this.imageEditNode, enable);
                        this.editSelectedNode.Enabled = enable;

                        if (!enable)
                        {
                            this.editSelectedNode.OnClientClick = null;
                        }
                    }

                    // Move down and move up post back to the server, so disabling clears any
                    // client script and enabling relies on Enabled alone.
                    if (action == NavigationNodeActions.MoveDown)
                    {
                        this.EnableDisableImage(this.imageMoveDown, enable);
                        this.moveDown.Enabled = enable;

                        if (!enable)
                        {
                            this.moveDown.OnClientClick = null;
                        }
                    }

                    if (action == NavigationNodeActions.MoveUp)
                    {
                        this.EnableDisableImage(this.imageMoveUp, enable);
                        this.moveUp.Enabled = enable;

                        if (!enable)
                        {
                            this.moveUp.OnClientClick = null;
                        }
                    }

                    // On enable the confirm prompt is set again, because an earlier disable set it
                    // to null.
                    if (action == NavigationNodeActions.RemoveNode)
                    {
                        this.EnableDisableImage(this.imageRemoveNode, enable);
                        this.deleteNode.Enabled = enable;

                        if (!enable)
                        {
                            this.deleteNode.OnClientClick = null;
                        }
                        else
                        {
                            this.deleteNode.OnClientClick = "javascript:return LS.NavigationEditor.linkConfirm(this, '" + LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_DeleteNode_Confirm") + "');";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for all five node actions; add-root is not among them and stays active.
        /// </summary>
        private void EnableDisableActions(bool enable)
        {
            this.EnableDisableActions(enable, NavigationNodeActions.AddSubNode, NavigationNodeActions.EditNode, NavigationNodeActions.MoveDown, NavigationNodeActions.MoveUp, NavigationNodeActions.RemoveNode);
        }

        /// <summary>
        /// Marks an icon inactive by inserting '_in' before its last four characters, and reverses
        /// this by removing '_in'; for example 'up.png' becomes 'up_in.png' and back. The Contains
        /// check stops repeated disabling from adding the suffix twice, and the four-character cut
        /// assumes a dot plus a three-letter extension.
        /// </summary>
        private void EnableDisableImage(Image image, bool enable)
        {
            if (image != null)
            {
                string imageUrl = image.ImageUrl;

                if (enable)
                {
                    imageUrl = imageUrl.Replace("_in", string.Empty);
                    image.ImageUrl = imageUrl;
                }
                else
                {
                    if (!imageUrl.Contains("_in"))
                    {
                        string extension = imageUrl.Substring(imageUrl.Length - 4, 4);
                        imageUrl = imageUrl.Replace(extension, string.Empty);
                        image.ImageUrl = imageUrl + "_in" + extension;
                    }
                }
            }
        }

        /// <summary>
        /// Points the edit button at the dialog page in edit mode for the selected entry's id,
        /// titled as a root or sub-node edit; with no selection the previous script is kept.
        /// </summary>
        private void RegisterEditNodeHandler()
        {
            if (this.navigationViewer != null && this.navigationViewer.SelectedNode != null)
            {
                TreeNode selectedNode = this.navigationViewer.SelectedNode;
                NavigationEntry selectedNavEntry = NavigationEntries.GetById(selectedNode.Value);

                string title = selectedNavEntry.Type == NavigationEntryType.RootNode ? LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_EditRootNode_Title") : LocalizationService.Instance.GetLocalizedString("Controls_NavigationEditor_Forms_EditSubNode_Title");

                this.editSelectedNode.OnClientClick = "javascript:LS.NavigationEditor.openDialog('" +
                                                SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/" +
                                                SPUtility.GetLayoutsFolder(SPContext.Current.Web).Trim('/') + "/Quabeno.RalbeTec/Pages/CreateEditNode.aspx?mode=e&scopeid=" +
                                                ScopeId.ToString() + "&nodeid=" +
                                                selectedNavEntry.Id +
                                                "', '" + title +
                                                "', " +
                                                "true, " +
                                                "null " + ", " +
                                                "null " +
                                                ");return false;";
            }
        }
    }
}
