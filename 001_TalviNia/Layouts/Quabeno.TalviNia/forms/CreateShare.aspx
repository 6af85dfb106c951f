<%@ Page Language="C#" Inherits="Quabeno.TalviNia.Forms.CreateShare, Quabeno.TalviNia" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- FilePoint: create, edit (?hash=) or view (&view=1) a share. jqueryScrollTo is declared for the code-behind; no output calls it. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>FilePoint</title>
    <SharePoint:CssRegistration runat="server" Name="Quabeno.TalviNia/css/talvinia.forms.css" />
    <SharePoint:ScriptLink ID="jquery" runat="server" Name="Quabeno.TalviNia/js/jquery-1.10.2.min.js" />
    <SharePoint:ScriptLink ID="jqueryScrollTo" runat="server" Visible="false" />
    <SharePoint:ScriptLink ID="shareformscript" runat="server" Name="Quabeno.TalviNia/js/talvinia.forms.js" />
</head>
<body>
    <form id="CreateShareForm" runat="server">
        <asp:Label ID="LoadingMessage" runat="server" CssClass="lsfp-loading" />
        <h1><asp:Label ID="FormTitleLabel" runat="server" /></h1>
        <asp:Table ID="MainControlsTable" runat="server" CssClass="lsfp-form">
            <asp:TableRow ID="BasicSettingsRow" runat="server">
                <asp:TableCell>
                    <asp:Panel ID="ShareStatusPanel" runat="server"><asp:Label ID="ShareStatusLabel" runat="server" /></asp:Panel>
                    <asp:Label ID="DisplayNameTitle" runat="server" AssociatedControlID="DisplayName" />
                    <asp:TextBox ID="DisplayName" runat="server" />
                    <asp:Label ID="DisplayNameValidationLabel" runat="server" CssClass="ms-formvalidation" />
                    <div><asp:HyperLink ID="GetLinkButton" runat="server" /> <asp:Label ID="ShareableLink" runat="server" /> <asp:HyperLink ID="EMailLink" runat="server" /></div>
                    <asp:Panel ID="ShareTypePanel" runat="server">
                        <asp:CheckBox ID="AllowUpload" runat="server" />
                        <asp:Label ID="ShareModeValidationLabel" runat="server" CssClass="ms-formvalidation" />
                        <asp:CheckBox ID="NotifyMeCheckbox" runat="server" />
                    </asp:Panel>
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="FilesRow" runat="server">
                <asp:TableCell>
                    <asp:FileUpload ID="UploadFilesInput" runat="server" multiple="multiple" />
                    <asp:Button ID="UploadButton" runat="server" />
                    <asp:Panel ID="UploadedFilesPanel" runat="server">
                        <asp:Button ID="ShowFilesHandle" runat="server" />
                        <asp:CheckBox ID="ShowFilesToggle" runat="server" />
                        <asp:Label ID="UploadedFilesHeader" runat="server" />
                        <asp:CheckBox ID="SelectAllCheckbox" runat="server" />
                        <asp:Label ID="SelectAllFilesLabel" runat="server" />
                        <asp:Label ID="DeselectAllFilesLabel" runat="server" />
                        <asp:Panel ID="UploadedFilesList" runat="server" CssClass="lsfp-files" />
                        <asp:Button ID="DeleteSelectedUploadedFiles" runat="server" />
                        <asp:Button ID="DownloadSelectedUploadedFiles" runat="server" OnClientClick="return Quabeno.FilePoint.Forms.downloadSelected(this);" />
                    </asp:Panel>
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="SendLinkRow" runat="server">
                <asp:TableCell>
                    <asp:Button ID="ShareLink" runat="server" />
                    <asp:CheckBox ID="ShowMailControlsToggle" runat="server" />
                    <asp:CheckBox ID="ShowMyEmail" runat="server" />
                    <div><asp:Label ID="RecipientEmailsTitle" runat="server" AssociatedControlID="RecipientEmailsBox" /></div>
                    <asp:TextBox ID="RecipientEmailsBox" runat="server" />
                    <asp:Label ID="RecipientEmailsValidationLabel" runat="server" CssClass="ms-formvalidation" />
                    <asp:Label ID="RecipientEmailsDescription" runat="server" />
                    <div><asp:Label ID="CommentTitle" runat="server" AssociatedControlID="CommentBox" /></div>
                    <asp:TextBox ID="CommentBox" runat="server" TextMode="MultiLine" />
                    <asp:Button ID="SendLinkButton" runat="server" />
                    <asp:Label ID="EmailsSentValidationLabel" runat="server" CssClass="ms-formvalidation" />
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="AdvancedSettingsRow" runat="server">
                <asp:TableCell>
                    <asp:Panel ID="InvitePeopleRow" runat="server">
                        <asp:Button ID="InvitePeople" runat="server" />
                        <asp:CheckBox ID="InvitePeopleToggle" runat="server" />
                        <asp:Panel ID="MemberInfoPanel" runat="server">
                            <asp:Label ID="MembersTitle" runat="server" />
                            <asp:Label ID="MembersInfoBox" runat="server" />
                            <asp:Label ID="MembersInfo" runat="server" />
                            <SharePoint:ClientPeoplePicker ID="Members" runat="server" AllowMultipleEntities="true" />
                            <asp:Label ID="MembersValidationLabel" runat="server" CssClass="ms-formvalidation" />
                        </asp:Panel>
                        <asp:Panel ID="OwnerInfoPanel" runat="server">
                            <asp:Label ID="OwnersTitle" runat="server" />
                            <asp:Label ID="OwnersInfoBox" runat="server" />
                            <asp:Label ID="OwnersInfo" runat="server" />
                            <SharePoint:ClientPeoplePicker ID="Owners" runat="server" AllowMultipleEntities="true" />
                            <asp:Label ID="OwnersValidationLabel" runat="server" CssClass="ms-formvalidation" />
                        </asp:Panel>
                    </asp:Panel>
                    <asp:Panel ID="AdvancedSettingsPanel" runat="server">
                        <asp:Button ID="AdvancedSettings" runat="server" />
                        <asp:CheckBox ID="ShowSettingsToggle" runat="server" />
                        <asp:Panel ID="ExpiryDateControls" runat="server">
                            <asp:Label ID="ExpiryDateTitle" runat="server" />
                            <asp:Label ID="ExpiryDateDescription" runat="server" />
                            <asp:CheckBox ID="ExpiryDateUnlimitedTrigger" runat="server" />
                            <asp:Panel ID="ExpiryDateControlBlock" runat="server"><SharePoint:DateTimeControl ID="ExpiryDateControl" runat="server" DateOnly="true" /></asp:Panel>
                            <asp:Label ID="ExpiryDateValidationLabel" runat="server" CssClass="ms-formvalidation" />
                            <asp:Label ID="ExpiryDateHint" runat="server" />
                        </asp:Panel>
                        <asp:Panel ID="DownloadLimitControls" runat="server">
                            <asp:Label ID="DownloadLimitTitle" runat="server" />
                            <asp:Label ID="DownloadLimitDescription" runat="server" />
                            <asp:CheckBox ID="DownloadLimitUnlimitedTrigger" runat="server" />
                            <asp:Panel ID="DownloadLimitControlBlock" runat="server"><asp:TextBox ID="DownloadLimit" runat="server" /></asp:Panel>
                            <asp:Label ID="DownloadLimitValidationLabel" runat="server" CssClass="ms-formvalidation" />
                            <asp:Label ID="DownloadLimitHint" runat="server" />
                        </asp:Panel>
                        <asp:Panel ID="QuotaControls" runat="server">
                            <asp:Label ID="QuotaTitle" runat="server" />
                            <asp:Label ID="QuotaDescription" runat="server" />
                            <asp:CheckBox ID="QuotaUnlimitedTrigger" runat="server" />
                            <asp:Panel ID="QuoatControlBlock" runat="server">
                                <asp:TextBox ID="Quota" runat="server" />
                                <asp:DropDownList ID="QuotaSizeSelector" runat="server">
                                    <asp:ListItem Value="MB">MB</asp:ListItem>
                                    <asp:ListItem Value="GB">GB</asp:ListItem>
                                </asp:DropDownList>
                            </asp:Panel>
                            <asp:Label ID="QuotaValidationLabel" runat="server" CssClass="ms-formvalidation" />
                            <asp:Label ID="QuotaHint" runat="server" />
                        </asp:Panel>
                        <asp:Panel ID="UsageBars" runat="server">
                            <asp:Label ID="BarUsed" runat="server" CssClass="lsfp-bar-used" />
                            <asp:Label ID="BarTotal" runat="server" />
                            <asp:Label ID="ValueBarRemaining" runat="server" />
                            <asp:Label ID="ValueBarTotal" runat="server" />
                        </asp:Panel>
                    </asp:Panel>
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="ButtonsRow" runat="server">
                <asp:TableCell>
                    <asp:Button ID="ButtonSave" runat="server" />
                    <asp:Button ID="ButtonCancel" runat="server" />
                </asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Table ID="ValidationTable" runat="server">
            <asp:TableRow>
                <asp:TableCell><asp:Label ID="FormValidationLabel" runat="server" CssClass="ms-formvalidation" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
    </form>
</body>
</html>
