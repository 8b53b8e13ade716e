<%@ Page Title="Zoho Consolidated Attendance" Language="C#" MasterPageFile="~/Master.master" AutoEventWireup="true"
    CodeFile="ZohoConsolidatedAttendance.aspx.cs" Inherits="Reports_TA_UI_Report_ZohoConsolidatedAttendance" %>

<%@ Register Assembly="DevExpress.Web.v14.2, Version=14.2.17.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="BodyContentPH" runat="Server">
    <style type="text/css">
        .zc-lines { white-space: pre-line !important; }
        .zc-good { color: #1e7e34; }
        .zc-alert { color: #9c2706; font-weight: bold; }
        .zc-period { margin-left: 15px; color: #666; }
        .zcGrid td { font-size: 12px; }
    </style>
    <script type="text/javascript">
        $(document).ready(function () {
            $('.zc-date').attr('placeholder', $('#<%= Hidden1.ClientID %>').val());
        });
    </script>
    <section class="content-header">
        <h1>Zoho Consolidated Attendance</h1>
        <ol class="breadcrumb breadbg">
            <li><i class="fa fa-dashboard"></i><asp:SiteMapPath ID="site" runat="server" PathSeparator="&lt;"></asp:SiteMapPath></li>
        </ol>
    </section>
    <section class="content normview">
        <div class="box">
            <div class="box-body">
                <asp:HiddenField ID="Hidden1" runat="server" />
                <table class="table table-condensed zc-filter">
                    <tr>
                        <td>From Date</td>
                        <td><asp:TextBox ID="txtFromDate" runat="server" CssClass="form-control zc-date" MaxLength="10"></asp:TextBox></td>
                        <td>To Date</td>
                        <td><asp:TextBox ID="txtToDate" runat="server" CssClass="form-control zc-date" MaxLength="10"></asp:TextBox></td>
                        <td>Employee ID</td>
                        <td><asp:TextBox ID="txtEmployeeCode" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox></td>
                        <td><asp:CheckBox ID="chkBypassedOnly" runat="server" Text=" Bypassed Only" /></td>
                    </tr>
                    <tr id="trSelected" runat="server">
                        <td colspan="7"><asp:Label ID="lblSelected" runat="server" CssClass="text-info"></asp:Label></td>
                    </tr>
                </table>
                <asp:Button ID="btnView" runat="server" Text="View" CssClass="btn btn-primary" OnClick="btnView_Click" />
                <asp:Button ID="btnClear" runat="server" Text="Clear" CssClass="btn btn-default" OnClick="btnClear_Click" />
                <asp:Button ID="btnExport" runat="server" Text="Export to Excel" CssClass="btn btn-default" OnClick="btnExport_Click" />
                <asp:Label ID="lblMessage" runat="server" CssClass="text-danger zc-message" EnableViewState="false"></asp:Label>
            </div>
        </div>
        <asp:Literal ID="litZohoLimit" runat="server"></asp:Literal>
        <asp:Literal ID="litSummary" runat="server"></asp:Literal>
        <div class="box">
            <div class="box-body">
                <dx:ASPxGridView ID="grdAttendance" runat="server" AutoGenerateColumns="False" KeyFieldName="RowKey"
                    Width="100%" OnHtmlDataCellPrepared="grdAttendance_HtmlDataCellPrepared">
                    <SettingsPager PageSize="50" />
                </dx:ASPxGridView>
            </div>
        </div>
    </section>
</asp:Content>
