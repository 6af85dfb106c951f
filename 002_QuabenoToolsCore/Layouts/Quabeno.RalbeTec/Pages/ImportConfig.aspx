<%@ Page Language="C#" Inherits="Quabeno.RalbeTec.Pages.ImportConfig, Quabeno.RalbeTec" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The import dialog of the configuration page: an exported configuration file saved to the scope (scope, scopeid). --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
    <SharePoint:CssRegistration ID="DEFAULTFORMSCSS" runat="server" />
    <SharePoint:ScriptLink Name="sp.js" runat="server" />
</head>
<body>
    <form id="ImportConfigForm" runat="server">
        <p><asp:FileUpload ID="FileUploadControl" runat="server" /></p>
        <p><asp:Label ID="ErrorLabel" runat="server" CssClass="ms-error" /></p>
        <asp:Button ID="OkButton" runat="server" OnClick="OnOkClicked" />
        <asp:Button ID="CancelButton" runat="server" />
    </form>
</body>
</html>
