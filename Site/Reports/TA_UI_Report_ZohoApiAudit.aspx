<%@ Page Title="Zoho API Daily Audit" Language="C#" MasterPageFile="~/Master.master" AutoEventWireup="true" Src="ZohoApiAudit.aspx.cs" Inherits="Reports_TA_UI_Report_ZohoApiAudit" %>
<asp:Content ID="Body" ContentPlaceHolderID="BodyContentPH" runat="server">
    <style>
        .za-tiles { display: flex; flex-wrap: wrap; margin: 10px 0; }
        .za-tile { border: 1px solid #ccc; border-radius: 4px; padding: 8px 14px; margin: 0 8px 8px 0; min-width: 140px; background: #f7f7f7; }
        .za-tile b { display: block; font-size: 20px; }
        .za-tile.warn, tr.za-warn { background: #fcf8e3; }
        .za-tile.bad, tr.za-bad { background: #f2dede; }
        tr.za-total { font-weight: bold; background: #eee; }
    </style>
    <h3>Zoho API Daily Audit</h3>
    <div class="form-inline">
        From <asp:TextBox ID="txtFromDate" runat="server" CssClass="form-control" placeholder="yyyy-MM-dd" />
        To <asp:TextBox ID="txtToDate" runat="server" CssClass="form-control" placeholder="yyyy-MM-dd" />
        <asp:Button ID="btnView" runat="server" Text="View" CssClass="btn btn-primary" OnClick="btnView_Click" />
        <asp:Button ID="btnRebuild" runat="server" Text="Count again from call log" CssClass="btn btn-default" OnClick="btnRebuild_Click" />
        <asp:Button ID="btnExport" runat="server" Text="Export to Excel" CssClass="btn btn-default" OnClick="btnExport_Click" />
    </div>
    <asp:Label ID="lblMessage" runat="server" CssClass="text-danger" />
    <h4>Today</h4>
    <div class="za-tiles">
        <div class="za-tile">Allocation per day<b><asp:Literal ID="litLimit" runat="server" /></b></div>
        <div id="tileHits" runat="server" class="za-tile">API hits<b><asp:Literal ID="litHits" runat="server" /></b></div>
        <div class="za-tile">Remaining<b><asp:Literal ID="litRemaining" runat="server" /></b></div>
        <div id="tileUsed" runat="server" class="za-tile">Used<b><asp:Literal ID="litUsed" runat="server" /></b></div>
        <div class="za-tile">Records collected<b><asp:Literal ID="litCollected" runat="server" /></b></div>
        <div class="za-tile">Records pushed (employee-days)<b><asp:Literal ID="litPushed" runat="server" /></b></div>
        <div id="tileLimit" runat="server" class="za-tile">Daily limit reached at<b><asp:Literal ID="litLimitAt" runat="server" /></b></div>
    </div>
    <h4>Per day</h4>
    <asp:GridView ID="grdDays" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed table-bordered"
        OnRowDataBound="grdDays_RowDataBound" EmptyDataText="No Zoho API calls recorded for this range.">
        <Columns>
            <asp:BoundField DataField="Date" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd}" />
            <asp:BoundField DataField="Allocation" HeaderText="Allocation" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="Hits" HeaderText="API hits" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="Remaining" HeaderText="Remaining" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="UsedPercent" HeaderText="Used %" DataFormatString="{0:0.##}" />
            <asp:BoundField DataField="Collected" HeaderText="Records collected" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="Pushed" HeaderText="Records pushed (employee-days)" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="PushFailed" HeaderText="Push failed" />
            <asp:BoundField DataField="Failed" HeaderText="Failed hits" />
            <asp:BoundField DataField="LimitErrors" HeaderText="Daily limit errors (7073)" />
            <asp:BoundField DataField="LimitAt" HeaderText="Daily limit reached at" DataFormatString="{0:HH:mm}" />
            <asp:BoundField DataField="FirstHit" HeaderText="First hit" DataFormatString="{0:HH:mm}" />
            <asp:BoundField DataField="LastHit" HeaderText="Last hit" DataFormatString="{0:HH:mm}" />
        </Columns>
    </asp:GridView>
    <h4>Per API</h4>
    <asp:GridView ID="grdApis" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed table-bordered">
        <Columns>
            <asp:BoundField DataField="Api" HeaderText="API" />
            <asp:BoundField DataField="Calls" HeaderText="Hits" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="AvgCalls" HeaderText="Hits per day (avg)" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="Records" HeaderText="Records" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="PerCall" HeaderText="Records per hit (avg)" />
        </Columns>
    </asp:GridView>
    <h4>Per day and API</h4>
    <asp:Label ID="lblApiDayMessage" runat="server" CssClass="text-danger" />
    <asp:GridView ID="grdApiDays" runat="server" AutoGenerateColumns="false" CssClass="table table-condensed table-bordered"
        OnRowDataBound="grdApiDays_RowDataBound">
        <Columns>
            <asp:BoundField DataField="Date" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd}" />
            <asp:BoundField DataField="API" HeaderText="API" />
            <asp:BoundField DataField="Calls" HeaderText="Calls" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="Failed calls" HeaderText="Failed calls" />
            <asp:BoundField DataField="Daily limit errors (7073)" HeaderText="Daily limit errors (7073)" />
            <asp:BoundField DataField="Records" HeaderText="Records" DataFormatString="{0:N0}" />
            <asp:BoundField DataField="First call" HeaderText="First call" DataFormatString="{0:HH:mm}" />
            <asp:BoundField DataField="Last call" HeaderText="Last call" DataFormatString="{0:HH:mm}" />
        </Columns>
    </asp:GridView>
</asp:Content>
