<%@ Page Language="C#" Inherits="Quabeno.TalviNia.Forms.FileShare, Quabeno.TalviNia" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- FilePoint: the recipients' page of a share (?hash=); ?hash=&files=<id>__<id> streams the files into the frame. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>FilePoint</title>
    <SharePoint:CssRegistration runat="server" Name="Quabeno.TalviNia/css/talvinia.forms.css" />
    <SharePoint:ScriptLink runat="server" Name="Quabeno.TalviNia/js/jquery-1.10.2.min.js" />
    <SharePoint:ScriptLink runat="server" Name="Quabeno.TalviNia/js/talvinia.forms.js" />
</head>
<body>
    <form id="FileShareForm" runat="server">
        <asp:Panel ID="ErrorOverlayPanel" runat="server" CssClass="lsfp-erroroverlay lsfp-hidden">
            <asp:Panel ID="ErrorPanel" runat="server">
                <asp:Label ID="ErrorContentLabel" runat="server" CssClass="lsfp-errorcontent" />
                <asp:HyperLink ID="ErrorReloadNowLink" runat="server" NavigateUrl="javascript:window.location.reload();" />
            </asp:Panel>
        </asp:Panel>
        <div class="lsfp-lockoverlay"><asp:Label ID="LockMessageLabel" runat="server" /></div>
        <asp:Panel ID="ApplicationWrapper" runat="server">
            <h1><asp:Label ID="TitleLabel" runat="server" /></h1>
            <asp:Table runat="server" CssClass="lsfp-shareinfo">
                <asp:TableRow>
                    <asp:TableCell><asp:Label ID="SharedByTitle" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:Label ID="SharedBy" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell><asp:Label ID="ShareExpiresTitle" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:Label ID="ExpiryDate" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow ID="DownloadLimitRow" runat="server">
                    <asp:TableCell><asp:Label ID="DownloadLimitTitle" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:Label ID="DownloadLimit" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow ID="UploadLimitRow" runat="server">
                    <asp:TableCell><asp:Label ID="UploadLimitTitle" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:Label ID="UploadLimit" runat="server" /></asp:TableCell>
                </asp:TableRow>
                <asp:TableRow>
                    <asp:TableCell><asp:Label ID="AllowUploadsTitle" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:Label ID="AllowUploadsValue" runat="server" /></asp:TableCell>
                </asp:TableRow>
            </asp:Table>
            <asp:Panel ID="NotificationPanel" runat="server"><asp:Label ID="NotificationLabel" runat="server" /></asp:Panel>
            <div class="lsfp-hidden">
                <asp:Label ID="DownloadIsReadyLabel" runat="server" />
                <asp:Label ID="ReloadCountLabel" runat="server" /> <asp:Label ID="ReloadCount" runat="server" /> <asp:Label ID="SecondsLabel" runat="server" />
                <asp:HyperLink ID="ReloadNowLink" runat="server" NavigateUrl="javascript:window.location.reload();" />
            </div>
            <asp:Panel ID="UploadControlsPanel" runat="server">
                <asp:Panel ID="UploadControls" runat="server">
                    <asp:FileUpload ID="UploadFilesControl" runat="server" multiple="multiple" />
                    <asp:Button ID="UploadFilesButton" runat="server" />
                </asp:Panel>
            </asp:Panel>
            <asp:Panel ID="FileTablePanel" runat="server">
                <asp:Table ID="FileListTable" runat="server" CssClass="lsfp-files">
                    <asp:TableRow ID="FileSelectControls" runat="server">
                        <asp:TableCell ColumnSpan="5">
                            <asp:CheckBox ID="SelectAllCheckBox" runat="server" />
                            <asp:Label ID="SelectAllLabel" runat="server" />
                            <asp:TextBox ID="SelectAllStrings" runat="server" CssClass="lsfp-hidden" />
                        </asp:TableCell>
                    </asp:TableRow>
                </asp:Table>
                <asp:Label ID="FileListValidationLabel" runat="server" CssClass="ms-formvalidation" />
            </asp:Panel>
            <asp:Panel ID="DownloadControls" runat="server">
                <asp:Panel ID="FooterButtonsConstrols" runat="server">
                    <asp:Image ID="DownloadIcon" runat="server" />
                    <asp:Button ID="DownloadSelected" runat="server" />
                </asp:Panel>
            </asp:Panel>
            <asp:Panel ID="AdditionalControls" runat="server">
                <asp:Label ID="LocalizedMessages" runat="server" CssClass="lsfp-hidden" />
                <asp:HyperLink ID="FilePointProgramInfo" runat="server" />
            </asp:Panel>
        </asp:Panel>
        <iframe id="fileFrame" class="lsfp-hidden"></iframe>
    </form>
</body>
</html>
