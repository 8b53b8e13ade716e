<%@ Control Language="C#" AutoEventWireup="true" Inherits="UserControls_TA_uc_OrganizationLevels" %>
<label for="<%= ddlOrganizationLevel.ClientID %>">Organization level</label>
<asp:DropDownList ID="ddlOrganizationLevel" runat="server" CssClass="form-control" AppendDataBoundItems="true"
    OnSelectedIndexChanged="ddlOrganizationLevel_SelectedIndexChanged">
    <asp:ListItem Value="0">All</asp:ListItem>
</asp:DropDownList>
