<%@ Control Language="C#" Inherits="Quabeno.RalbeTec.Controls.NavigationEditor, Quabeno.RalbeTec" %>
<%-- The navigation tree editor of the configuration page: the session draft of the scope's entries. --%>
<div class="ls-navigationeditor-actions">
    <asp:Image ID="imageAddRootNode" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/addroot.png" /><asp:LinkButton ID="addNewRoot" runat="server" />
    <asp:Image ID="imageAddSubNode" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/addsub.png" /><asp:LinkButton ID="addNewSub" runat="server" />
    <asp:Image ID="imageEditNode" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/edit.png" /><asp:LinkButton ID="editSelectedNode" runat="server" />
    <asp:Image ID="imageRemoveNode" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/delete.png" /><asp:LinkButton ID="deleteNode" runat="server" />
    <asp:Image ID="imageMoveUp" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/moveup.png" /><asp:LinkButton ID="moveUp" runat="server" />
    <asp:Image ID="imageMoveDown" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/movedown.png" /><asp:LinkButton ID="moveDown" runat="server" />
    <asp:Image ID="expandAllImage" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/expandall.png" /><asp:LinkButton ID="expandAll" runat="server" />
    <asp:Image ID="collapseAllImage" runat="server" ImageUrl="/_layouts/15/images/Quabeno.RalbeTec/collapseall.png" /><asp:LinkButton ID="collapseAll" runat="server" />
</div>
<asp:Label ID="nodeError" runat="server" CssClass="ms-error" />
<asp:Label ID="navigationEditorInfo" runat="server" />
<asp:TreeView ID="navigationViewer" runat="server" ShowLines="true" />
<asp:Table ID="infoTable" runat="server">
    <asp:TableRow ID="infoTableRow" runat="server">
        <asp:TableCell>
            <asp:Label ID="infoLabelName" runat="server" />: <asp:Label ID="infoLabelNameValue" runat="server" /><br />
            <asp:Label ID="infoLabelType" runat="server" />: <asp:Label ID="infoLabelTypeValue" runat="server" /><br />
            <asp:Label ID="infoLabelUrl" runat="server" />: <asp:Label ID="infoLabelUrlValue" runat="server" /><br />
            <asp:Label ID="infoLabelSecurity" runat="server" />: <asp:Label ID="infoLabelSecurityValue" runat="server" /><br />
            <asp:Label ID="infoLabelNewTab" runat="server" />: <asp:Label ID="infoLabelNewTabValue" runat="server" /><br />
            <asp:Label ID="infoLabelTrimWhenNoChilds" runat="server" />: <asp:Label ID="infoLabelTrimWhenNoChildsValue" runat="server" />
        </asp:TableCell>
    </asp:TableRow>
</asp:Table>
