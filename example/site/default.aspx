<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebControls.LayoutsPageBase" %>
<%@ Register TagPrefix="RalbeTec" TagName="StyleInjector" Src="~/_controltemplates/15/Quabeno.RalbeTec/TopNavigationStyleInjector.ascx" %>
<%@ Register TagPrefix="FilePoint" Namespace="Quabeno.TalviNia.WebParts" Assembly="Quabeno.TalviNia" %>
<%-- The example's home page: stands in for SharePoint's master page and web part page (signed-in users only, as a site without anonymous access). --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><%= Microsoft.SharePoint.SPContext.Current.Web.Title %></title>
</head>
<body>
    <form id="HomeForm" runat="server">
        <RalbeTec:StyleInjector ID="TopNavigationStyleInjector" runat="server" />
        <div id="TopNavigation">
            <asp:SiteMapDataSource ID="TopNavigationSource" runat="server" SiteMapProvider="QuabenoRalbeTecTopNavigationProvider" ShowStartingNode="true" />
            <asp:Menu ID="TopNavigationMenu" runat="server" DataSourceID="TopNavigationSource" Orientation="Horizontal" StaticDisplayLevels="2" MaximumDynamicDisplayLevels="3" />
        </div>
        <h1><%= Microsoft.SharePoint.SPContext.Current.Web.Title %></h1>
        <div id="ShareList">
            <FilePoint:FilePointShareViewWebPart ID="ShareViewWebPart" runat="server" />
        </div>
    </form>
</body>
</html>
