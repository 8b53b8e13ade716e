<%@ Page Title="Monthly Attendance" Language="C#" MasterPageFile="~/Master.master" AutoEventWireup="true"
    Src="TA_UI_Report_MonthlyAttendance.aspx.cs" Inherits="Reports_TA_UI_Report_MonthlyAttendance" %>

<%@ Register Assembly="DevExpress.Web.v14.2, Version=14.2.17.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a" Namespace="DevExpress.Web" TagPrefix="dx" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="cc1" %>
<%@ Register Src="~/UserControls/TA_uc_OrganizationLevels.ascx" TagPrefix="uc" TagName="OrganizationLevels" %>
<asp:Content ID="Content1" ContentPlaceHolderID="BodyContentPH" runat="Server">
    <style>
        .ma-row { margin-bottom: 6px; }
        .ma-row label, .ma-row span.ma-cap { display: inline-block; min-width: 150px; }
        .dailyGrid td { vertical-align: top; }
    </style>
    <script type="text/javascript">
        // The start-up script hands the client messages of the date checks to these.
        function SetAlertMessages() { window.maAlerts = arguments; }
        function MaxLengthh(message) { window.maMaxLength = message; }
        function SetAlertCheckDate() { window.maDateAlerts = arguments; }
        // The break hours report has no grid or export: nothing to confirm.
        function setConfirmation() { }
        // A schedule opened from the e-mail scheduler: take the filters the opener holds.
        function GethiddenValue() {
            try {
                var d = window.top.parent.document, ids = ['hdnFilters', 'hdnReportType', 'hdnCompanyId'],
                    own = ['<%= hdnReportFilters.ClientID %>', '<%= hdnReportType1.ClientID %>', '<%= hdnCompanyId1.ClientID %>'];
                for (var i = 0; i < ids.length; i++) {
                    var p = d.getElementById('ctl00_BodyContentPH_' + ids[i]);
                    if (p) { document.getElementById(own[i]).value = p.value; }
                }
            } catch (e) { }
        }
        // The date filter picks fill From and To in the date format of Hidden1 (e.g. DD/MM/YYYY).
        function maPick(kind) {
            var t = new Date(), f, to;
            t.setHours(0, 0, 0, 0);
            if (kind == 'tm') { f = new Date(t.getFullYear(), t.getMonth(), 1); to = t; }
            else if (kind == 'pm') { f = new Date(t.getFullYear(), t.getMonth() - 1, 1); to = new Date(t.getFullYear(), t.getMonth(), 0); }
            else if (kind == 'tw') { f = new Date(t); f.setDate(t.getDate() - (t.getDay() + 6) % 7); to = t; }
            else if (kind == 'pw') { to = new Date(t); to.setDate(t.getDate() - (t.getDay() + 6) % 7 - 1); f = new Date(to); f.setDate(to.getDate() - 6); }
            else { return; }
            var fmt = (document.getElementById('<%= Hidden1.ClientID %>').value || 'DD/MM/YYYY').toUpperCase(), p2 = function (n) { return (n < 10 ? '0' : '') + n; },
                s = function (d) { return fmt.replace('DD', p2(d.getDate())).replace('MM', p2(d.getMonth() + 1)).replace('YYYY', d.getFullYear()); };
            document.getElementById('<%= txtFromDate.ClientID %>').value = s(f);
            document.getElementById('<%= txtToDate.ClientID %>').value = s(to);
        }
    </script>
    <div id="conHeader" runat="server">
        <asp:SiteMapPath ID="site" runat="server" />
        <h3><asp:Label ID="lblMonthlyAttendanceReport" runat="server" /></h3>
    </div>
    <asp:HiddenField ID="Hidden1" runat="server" />
    <asp:HiddenField ID="hdnReportFilters" runat="server" />
    <asp:HiddenField ID="hdnReportType1" runat="server" />
    <asp:HiddenField ID="hdnCompanyId1" runat="server" />
    <h4><asp:Label ID="lblFilter" runat="server" /> <asp:Label ID="Label1" runat="server" /></h4>
    <div id="divEmployeeDetails" runat="server">
        <div class="ma-row"><asp:Label ID="lblEmpSwipe" runat="server" CssClass="ma-cap" AssociatedControlID="txtSwipeCard" />
            <asp:TextBox ID="txtSwipeCard" runat="server" MaxLength="50" />
            <cc1:AutoCompleteExtender ID="acSwipeCardNo" runat="server" ServicePath="~/EmployeeService.asmx" ServiceMethod="GetSwipeCardNos" TargetControlID="txtSwipeCard" /></div>
        <div class="ma-row"><asp:Label ID="lblEmployeeName" runat="server" AssociatedControlID="txtEmployeeName" />
            <asp:TextBox ID="txtEmployeeName" runat="server" MaxLength="200" /></div>
        <div class="ma-row"><asp:Label ID="lblEmployeeId" runat="server" AssociatedControlID="txtEmployeeId" />
            <asp:TextBox ID="txtEmployeeId" runat="server" MaxLength="500" /></div>
        <div class="ma-row"><asp:Label ID="lblEmpCategory" runat="server" AssociatedControlID="ddlEmpCatagory" />
            <asp:DropDownList ID="ddlEmpCatagory" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="0">Select</asp:ListItem></asp:DropDownList></div>
        <div class="ma-row"><asp:Label ID="lblEmpType" runat="server" AssociatedControlID="ddlEmpType" />
            <asp:DropDownList ID="ddlEmpType" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="0">Select</asp:ListItem></asp:DropDownList></div>
        <div class="ma-row"><asp:Label ID="lblDesignation" runat="server" AssociatedControlID="ddlDesignation" />
            <asp:DropDownList ID="ddlDesignation" runat="server" AppendDataBoundItems="true"><asp:ListItem Value="0">All</asp:ListItem></asp:DropDownList></div>
        <div class="ma-row"><asp:Label ID="lblGender" runat="server" AssociatedControlID="ddlGender" />
            <asp:DropDownList ID="ddlGender" runat="server">
                <asp:ListItem Value="0">Both</asp:ListItem><asp:ListItem Value="M">Male</asp:ListItem><asp:ListItem Value="F">Female</asp:ListItem>
            </asp:DropDownList></div>
    </div>
    <asp:PlaceHolder ID="PlaceHolderMonthlyAttendance" runat="server">
        <asp:UpdatePanel ID="upOrgLevel" runat="server"><ContentTemplate>
            <div class="ma-row"><uc:OrganizationLevels ID="ucOrganizationLevel" runat="server" /></div>
        </ContentTemplate></asp:UpdatePanel>
    </asp:PlaceHolder>
    <div class="ma-row"><asp:Label ID="lblShift" runat="server" AssociatedControlID="ddlShift" />
        <asp:DropDownList ID="ddlShift" runat="server" /></div>
    <div class="ma-row"><asp:Label ID="lblMinimumWorkHours" runat="server" AssociatedControlID="txtMinWorkHours" />
        <asp:TextBox ID="txtMinWorkHours" runat="server" MaxLength="5" placeholder="HH:MM" /></div>
    <div id="divProduct" runat="server" class="ma-row"><asp:Label ID="lblDataloading" runat="server" AssociatedControlID="ddlDataLoading" />
        <asp:DropDownList ID="ddlDataLoading" runat="server">
            <asp:ListItem Value="0">All</asp:ListItem><asp:ListItem Value="1">Present days</asp:ListItem><asp:ListItem Value="2">Absent days</asp:ListItem>
        </asp:DropDownList></div>
    <div class="ma-row"><asp:Label ID="lblReportType" runat="server" CssClass="ma-cap" />
        <asp:RadioButtonList ID="rbReportType" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" AutoPostBack="true"
            OnSelectedIndexChanged="rbReportType_SelectedIndexChanged">
            <asp:ListItem Value="0" Selected="True">Vertical</asp:ListItem>
            <asp:ListItem Value="1">Horizontal</asp:ListItem>
            <asp:ListItem Value="2">Vertical (single session)</asp:ListItem>
            <asp:ListItem Value="3">Straight</asp:ListItem>
            <asp:ListItem Value="4">Break Hours</asp:ListItem>
        </asp:RadioButtonList></div>
    <div id="divCustom" runat="server" class="ma-row">
        <asp:RadioButtonList ID="rdbtnReport" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
            <asp:ListItem Value="0" Selected="True">Standard</asp:ListItem>
            <asp:ListItem Value="1">Customized</asp:ListItem>
        </asp:RadioButtonList></div>
    <div id="divdateTime" runat="server">
        <div id="divproducts" runat="server" class="ma-row"><asp:Label ID="lblDateFilter" runat="server" CssClass="ma-cap" />
            <asp:RadioButton ID="rbCustom" runat="server" GroupName="maPick" Checked="true" />
            <asp:RadioButton ID="rbpreviousweek" runat="server" GroupName="maPick" onclick="maPick('pw')" />
            <asp:RadioButton ID="rbThisweek" runat="server" GroupName="maPick" onclick="maPick('tw')" />
            <asp:RadioButton ID="rbpreviousMonth" runat="server" GroupName="maPick" onclick="maPick('pm')" />
            <asp:RadioButton ID="rbThisMonth" runat="server" GroupName="maPick" onclick="maPick('tm')" /></div>
        <div class="ma-row"><asp:Label ID="lblTimePeriod" runat="server" CssClass="ma-cap" />
            <asp:Label ID="lblFrom" runat="server" AssociatedControlID="txtFromDate" />
            <asp:TextBox ID="txtFromDate" runat="server" MaxLength="10" />
            <asp:CustomValidator ID="cus_FromDate" runat="server" OnServerValidate="ValidateFromDate" Display="None" />
            <asp:RequiredFieldValidator ID="reqFromDate" runat="server" ControlToValidate="txtFromDate" Display="None" />
            <asp:Label ID="lblTo" runat="server" AssociatedControlID="txtToDate" />
            <asp:TextBox ID="txtToDate" runat="server" MaxLength="10" />
            <asp:CustomValidator ID="cus_ToDate" runat="server" OnServerValidate="ValidateToDate" Display="None" />
            <asp:CustomValidator ID="cus_ComToDate" runat="server" OnServerValidate="CompareDate" Display="None" />
            <asp:RequiredFieldValidator ID="reqToDate" runat="server" ControlToValidate="txtToDate" Display="None" /></div>
    </div>
    <div id="trView" runat="server" class="ma-row">
        <asp:LinkButton ID="btn_View" runat="server" CssClass="btn btn-primary" OnClick="btn_View_Click" />
        <asp:LinkButton ID="lnkbtnGrid" runat="server" CssClass="btn btn-default" Text="Grid" OnClick="lnkbtnGrid_Click" />
        <asp:LinkButton ID="lnkbtnDaily" runat="server" CssClass="btn btn-default" Text="Daily Status" OnClick="lnkbtnDaily_Click" />
        <asp:LinkButton ID="lnkbtnConsolidated" runat="server" CssClass="btn btn-default" Text="Consolidated" OnClick="lnkbtnConsolidated_Click" />
        <asp:LinkButton ID="btn_Export" runat="server" CssClass="btn btn-default" OnClick="btn_Export_Click" />
    </div>
    <div class="ma-row">
        <asp:Label ID="lblmanual" runat="server" Visible="false">Group by:
            <select onchange="gvData.PerformCallback(this.value)"><option value="0">Month</option><option value="1">Employee</option><option value="3">Employee and shift</option></select>
        </asp:Label>
        <asp:LinkButton ID="btnCustWindow" runat="server" Visible="false" Text="Columns" OnClientClick="gvData.ShowCustomizationWindow(); return false;" />
        <asp:LinkButton ID="lnktbnexcel" runat="server" Visible="false" Text="Excel" CommandName="excel" OnClick="btnExport_Click" />
        <asp:LinkButton ID="lnkbtnpdf" runat="server" Visible="false" Text="PDF" CommandName="pdf" OnClick="btnExport_Click" />
        <asp:LinkButton ID="lnkbtnCSV" runat="server" Visible="false" Text="CSV" CommandName="csv" OnClick="btnExport_Click" />
        <asp:LinkButton ID="lnkbtnExpand" runat="server" Visible="false" Text="Expand" OnClick="lnkbtnExpandCollapse_Click" />
        <asp:LinkButton ID="lnkbtnCollapse" runat="server" Visible="false" Text="Collapse" OnClick="lnkbtnExpandCollapse_Click" />
        <asp:LinkButton ID="lnbtnClear" runat="server" Visible="false" Text="Clear" OnClick="lnbtnClear_Click" />
    </div>
    <dx:ASPxGridView ID="gvData" runat="server" ClientInstanceName="gvData" AutoGenerateColumns="False" Visible="false" Width="100%"
        OnCustomCallback="gvData_CustomCallback" OnHtmlDataCellPrepared="gvData_HtmlDataCellPrepared">
        <Settings ShowTitlePanel="True" HorizontalScrollBarMode="Auto" />
        <SettingsPager Mode="ShowAllRecords" />
        <SettingsSearchPanel Visible="True" />
        <Columns>
            <dx:GridViewDataTextColumn FieldName="Month" Caption="Month" />
            <dx:GridViewDataTextColumn FieldName="EMPLOYEE_ID" Caption="Employee Id" />
            <dx:GridViewDataTextColumn FieldName="EMPNAME" Caption="Employee Name" />
            <dx:GridViewDataDateColumn FieldName="DATE" Caption="Date"><PropertiesDateEdit DisplayFormatString="dd/MM/yyyy" /></dx:GridViewDataDateColumn>
            <dx:GridViewDataTextColumn FieldName="SHIFT_SHORTNAME" Caption="SSN" />
            <dx:GridViewDataTextColumn FieldName="SHIFTNAME" Caption="Shift Name" />
            <dx:GridViewDataTextColumn FieldName="BRANCHNAME" Caption="Department" />
            <dx:GridViewDataTextColumn FieldName="DESIGNATION" Caption="Designation" />
            <dx:GridViewDataTextColumn FieldName="CATEGORY" Caption="Category" />
            <dx:GridViewDataTextColumn FieldName="EMPTYPE" Caption="Type" />
            <dx:GridViewDataTextColumn FieldName="SHIFTSTART" Caption="Shift Start" />
            <dx:GridViewDataTextColumn FieldName="SHIFTEND" Caption="Shift End" />
            <dx:GridViewDataTextColumn FieldName="LUNCHHOURS" Caption="Lunch Hours" />
            <dx:GridViewDataTextColumn FieldName="LATEIN" Caption="Late In" />
            <dx:GridViewDataTextColumn FieldName="EARLYOUT" Caption="Early Out" />
            <dx:GridViewDataTextColumn FieldName="BREAKHOURS" Caption="Break Hours" />
            <dx:GridViewDataTextColumn FieldName="INTIME" Caption="In Time" />
            <dx:GridViewDataTextColumn FieldName="OVERTIME" Caption="Over Time" />
            <dx:GridViewDataTextColumn FieldName="OUTTIME" Caption="Out Time" />
            <dx:GridViewDataTextColumn FieldName="WORKHOURS" Caption="Work Hours" />
            <dx:GridViewDataTextColumn FieldName="STATUS" Caption="Status" />
            <dx:GridViewDataTextColumn FieldName="LEAVETYPE" Caption="Leave Type" />
            <dx:GridViewDataTextColumn FieldName="REMARKS" Caption="Remarks" />
            <dx:GridViewDataTextColumn FieldName="FIRSTSESSION" Caption="First Session" />
            <dx:GridViewDataTextColumn FieldName="SECONDSESSION" Caption="Second Session" />
            <dx:GridViewDataTextColumn FieldName="processMonth" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="MonthNo" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayWfhSource" Caption="WFH Source" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayBypassed" Caption="Bypassed Punches" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegularized" Caption="Regularized" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayDepartment" Caption="Department" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayInPunchType" Caption="In Punch Type" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayFirstIn" Caption="First IN" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayOutPunchType" Caption="Out Punch Type" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayLastOut" Caption="Last OUT" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayWorkHours" Caption="Total Work Hours" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayAttendanceStatus" Caption="Attendance Status" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayBypassRule" Caption="Bypassed Rule Status" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegDetails" Caption="Regularization Details" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayAllPunches" Caption="All Punches" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayLeaveType" Caption="Leave Type" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayLeaveDetails" Caption="Leave Details" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayLeaveApp" Caption="Leave Application" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegStatus" Caption="Regularization Status" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegIn" Caption="Regularized In" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegOut" Caption="Regularized Out" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegHours" Caption="Regularized Hours" Visible="false" />
            <dx:GridViewDataTextColumn FieldName="DayRegReason" Caption="Regularization Reason" Visible="false" />
        </Columns>
    </dx:ASPxGridView>
    <dx:ASPxGridViewExporter ID="ASPxGridViewExporter1" runat="server" GridViewID="gvData" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
        <asp:HiddenField ID="hdnRemve" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
    <div id="trSave" runat="server" class="ma-row" visible="false">
        <asp:LinkButton ID="btnSave" runat="server" CssClass="btn btn-primary" OnClick="btnSave_Click" />
        <asp:LinkButton ID="btnBack" runat="server" CssClass="btn btn-default" CausesValidation="false" OnClick="btnBack_Click" />
    </div>
    <asp:ValidationSummary ID="ValidationSummary1" runat="server" ShowMessageBox="true" ShowSummary="false" />
</asp:Content>
