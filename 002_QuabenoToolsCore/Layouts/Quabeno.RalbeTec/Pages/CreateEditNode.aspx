<%@ Page Language="C#" Inherits="Quabeno.RalbeTec.Pages.CreateEditNode, Quabeno.RalbeTec" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The dialog of the navigation editor: a new root node, a new sub-node or an edited node of the session draft. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
    <SharePoint:CssRegistration ID="DEFAULTFORMSCSS" runat="server" />
    <SharePoint:ScriptLink Name="sp.js" runat="server" />
    <SharePoint:ScriptLink Name="Quabeno.RalbeTec/Scripts/administration.js" runat="server" />
</head>
<body>
    <form id="CreateEditNodeForm" runat="server">
        <asp:Table ID="contentTable" runat="server" CssClass="ms-formtable" />
        <asp:Label ID="formError" runat="server" CssClass="ms-error" />
        <asp:Button ID="OkButton" runat="server" Text="OK" />
        <asp:Button ID="CancelButton" runat="server" Text="Cancel" />
    </form>
</body>
</html>
