<%@ Page Language="C#" Inherits="Quabeno.RalbeTec.Pages.Config, Quabeno.RalbeTec" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="RalbeTec" TagName="NavigationEditor" Src="~/_controltemplates/15/Quabeno.RalbeTec/NavigationEditor.ascx" %>
<%-- The navigation settings of one scope (scope=farm|webapp|site|web, scopeid for a web application). --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
    <SharePoint:ScriptLink Name="sp.js" runat="server" />
    <SharePoint:ScriptLink Name="Quabeno.RalbeTec/Scripts/administration.js" runat="server" />
</head>
<body>
    <form id="ConfigForm" runat="server">
        <p><asp:Label ID="ScopeInformationLabel" runat="server" /></p>
        <asp:Table ID="ConfigTable" runat="server" CssClass="ms-formtable">
            <asp:TableRow ID="RowLicenseInfo" runat="server" Visible="false">
                <asp:TableCell ID="CellLicenseInfo" runat="server" ColumnSpan="2"><asp:Label ID="LicenseInfoLabel" runat="server" CssClass="ms-error" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowActivation" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Activated</asp:TableCell>
                <asp:TableCell ID="TableCell1" runat="server" CssClass="ms-formbody"><asp:CheckBox ID="ActivatedCheckBox" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowCacheTimeout" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Cache timeout (minutes)</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody"><asp:TextBox ID="CacheTimeoutTextbox" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowAggregationMode" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Aggregation mode</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody"><asp:DropDownList ID="AggregationModeDropDown" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowResolutionBehavior" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Unresolved entries</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody"><asp:DropDownList ID="ResolutionBehaviorDropDown" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowInheritanceActivation" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Inherits</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody"><asp:CheckBox ID="InheritsCheckBox" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowInheritanceScope" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Inherits from scope</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody"><asp:DropDownList ID="InheritanceScopeDropDown" runat="server" AutoPostBack="true" OnSelectedIndexChanged="OnInheritanceScopeChanged" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowInheritanceScopeId" runat="server">
                <asp:TableCell CssClass="ms-formlabel">Inherits from</asp:TableCell>
                <asp:TableCell CssClass="ms-formbody">
                    <asp:DropDownList ID="InheritanceParentDropDown" runat="server" />
                    <asp:Label ID="InheritanceParentError" runat="server" CssClass="ms-error" />
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowNavigationEditor" runat="server">
                <asp:TableCell ColumnSpan="2"><RalbeTec:NavigationEditor ID="navigationEditor" runat="server" /></asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="RowNavigationExport" runat="server">
                <asp:TableCell ColumnSpan="2">
                    <asp:Button ID="ExportButton" runat="server" />
                    <asp:Button ID="ImportButton" runat="server" />
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="TableRow1" runat="server">
                <asp:TableCell ID="TableCell2" runat="server" ColumnSpan="2">
                    <asp:Button ID="OkButton" runat="server" OnClick="OnOkClick" />
                    <asp:Button ID="CancelButton" runat="server" OnClick="OnCancelClick" />
                </asp:TableCell>
            </asp:TableRow>
        </asp:Table>
    </form>
</body>
</html>
