<%@ Page Language="C#" Inherits="Quabeno.RalbeTec.Pages.DefineClassifications, Quabeno.RalbeTec" %>
<%-- A classification dialog: its OK and Cancel buttons (the page has no logic of its own). --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <form id="DefineClassificationsForm" runat="server">
        <asp:Button ID="OkButton" runat="server" Text="OK" />
        <asp:Button ID="CancelButton" runat="server" Text="Cancel" />
    </form>
</body>
</html>
