<%@ Page Title="Manual Time Entry" Language="C#" MasterPageFile="~/Master.master" AutoEventWireup="true"
    Src="Transactions_TA_UI_Transactions_ManualTimeEntry.aspx.cs" Inherits="Transactions_TA_UI_Transactions_ManualTimeEntry" %>

<%@ Register Assembly="DevExpress.Web.v14.2, Version=14.2.17.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a" Namespace="DevExpress.Web" TagPrefix="dx" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="Content1" ContentPlaceHolderID="BodyContentPH" runat="Server">
    <script type="text/javascript">
        // The page's start-up script hands the client messages of the shared date checks to these.
        function MaxLengthh(message) { window.mteMaxLength = message; }
        function SetAlertMessages() { window.mteAlerts = arguments; }
        function SetAlertCheckDate() { window.mteDateAlerts = arguments; }

        // View opens the entry in the popup.
        function mteView(id) {
            $('#<%= iframePopup.ClientID %>').attr('src', 'TA_UI_Transactions_ManualTimeEntryView.aspx?MID=' + id);
            $('#mteViewModal').modal('show');
            return false;
        }

        $(function () { $('.mte-date').attr('placeholder', $('#<%= Hidden1.ClientID %>').val()); });
    </script>
    <h3><asp:Label ID="lbl_Header" runat="server"></asp:Label></h3>
    <asp:SiteMapPath ID="site" runat="server"></asp:SiteMapPath>
    <asp:HiddenField ID="Hidden1" runat="server" />

    <div class="panel panel-default">
        <div class="panel-heading"><asp:Label ID="lblFilter" runat="server"></asp:Label></div>
        <div class="panel-body">
            <div class="row form-group">
                <div class="col-sm-2"><asp:Label ID="lblView" runat="server" Text="View"></asp:Label></div>
                <div class="col-sm-10">
                    <asp:RadioButtonList ID="rblView" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"
                        AutoPostBack="true" OnSelectedIndexChanged="rblView_SelectedIndexChanged">
                        <asp:ListItem Value="Manual" Selected="True">Manual</asp:ListItem>
                        <asp:ListItem Value="ZohoReg">Zoho Regularization</asp:ListItem>
                        <asp:ListItem Value="ZohoWfh">Zoho WFH</asp:ListItem>
                    </asp:RadioButtonList>
                </div>
            </div>
            <div id="trSwipeCardNo" runat="server" class="row form-group">
                <div class="col-sm-2"><asp:Label ID="lblEmpSwipe" runat="server"></asp:Label></div>
                <div class="col-sm-4">
                    <asp:TextBox ID="txtSwipeCard" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                    <ajaxToolkit:AutoCompleteExtender ID="acSwipeCardNo" runat="server" ServicePath="~/EmployeeService.asmx" ServiceMethod="GetSwipeCardNos" TargetControlID="txtSwipeCard" MinimumPrefixLength="1" />
                </div>
            </div>
            <div id="trEmpName" runat="server" class="row form-group">
                <div class="col-sm-2"><asp:Label ID="lbl_EmployeeName" runat="server"></asp:Label></div>
                <div class="col-sm-4">
                    <asp:TextBox ID="txt_EmpName" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
                    <ajaxToolkit:AutoCompleteExtender ID="acEmpName" runat="server" ServicePath="~/EmployeeService.asmx" ServiceMethod="GetEmployeeNames" TargetControlID="txt_EmpName" MinimumPrefixLength="1" />
                </div>
                <div class="col-sm-2"><asp:Label ID="lbl_EmployeeId" runat="server"></asp:Label></div>
                <div class="col-sm-4">
                    <asp:TextBox ID="txtEmployeeId" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                    <ajaxToolkit:AutoCompleteExtender ID="acEmployeeId" runat="server" ServicePath="~/EmployeeService.asmx" ServiceMethod="GetEmployeeIds" TargetControlID="txtEmployeeId" MinimumPrefixLength="1" />
                </div>
            </div>
            <div class="row form-group">
                <div class="col-sm-2"><asp:Label ID="lblType" runat="server"></asp:Label></div>
                <div class="col-sm-4">
                    <asp:DropDownList ID="ddlType" runat="server" CssClass="form-control">
                        <asp:ListItem Value="">All</asp:ListItem>
                        <asp:ListItem Value="MAN">Manual</asp:ListItem>
                        <asp:ListItem Value="REG">Regularization (Zoho)</asp:ListItem>
                        <asp:ListItem Value="WFH">WFH (Zoho)</asp:ListItem>
                    </asp:DropDownList>
                </div>
            </div>
            <div class="row form-group">
                <div class="col-sm-2"><asp:Label ID="lblTimePeriod" runat="server"></asp:Label></div>
                <div class="col-sm-1"><asp:Label ID="lblStartDate" runat="server"></asp:Label></div>
                <div class="col-sm-3"><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control mte-date" MaxLength="10"></asp:TextBox></div>
                <div class="col-sm-1"><asp:Label ID="lblEndDate" runat="server"></asp:Label></div>
                <div class="col-sm-3"><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control mte-date" MaxLength="10"></asp:TextBox></div>
            </div>
            <asp:Label ID="lbl_Error" runat="server" CssClass="text-danger"></asp:Label>
            <div class="row">
                <div id="td1" runat="server" class="col-sm-6">
                    <asp:LinkButton ID="btn_Search" runat="server" CssClass="btn btn-primary" OnClick="btn_Search_Click"></asp:LinkButton>
                    <asp:LinkButton ID="btn_Clear" runat="server" CssClass="btn btn-default" OnClick="btn_Clear_Click"></asp:LinkButton>
                </div>
                <div id="tdAdd" runat="server" class="col-sm-6 text-right">
                    <span id="spnManualActions" runat="server">
                        <asp:LinkButton ID="btn_Add" runat="server" CssClass="btn btn-success" OnClick="btnAdd_Click"></asp:LinkButton>
                        <asp:LinkButton ID="btnImport" runat="server" CssClass="btn btn-default" OnClick="btnImport_Click"></asp:LinkButton>
                    </span>
                    <asp:LinkButton ID="btn_Cancel" runat="server" CssClass="btn btn-default" OnClick="btn_Cancel_Click"></asp:LinkButton>
                </div>
            </div>
        </div>
    </div>

    <div class="panel panel-default">
        <div class="panel-heading">
            <asp:Label ID="lblDataView" runat="server"></asp:Label>
            <span class="pull-right">
                <asp:LinkButton ID="lnktbnexcel" runat="server" Visible="false" CommandName="excel" OnClick="lnktbnexcel_Click">Excel</asp:LinkButton>
                <asp:LinkButton ID="lnkbtnpdf" runat="server" Visible="false" CommandName="pdf" OnClick="lnktbnexcel_Click">PDF</asp:LinkButton>
            </span>
        </div>
        <div class="panel-body">
            <div id="divZohoInfo" runat="server" visible="false" class="alert alert-info">
                <asp:Label ID="lblZohoInfo" runat="server"></asp:Label>
            </div>
            <asp:UpdatePanel ID="UpdatePanel1" runat="server">
                <ContentTemplate>
                    <asp:Timer ID="Timer1" runat="server" Interval="60000" OnTick="Timer1_Tick"></asp:Timer>
                    <dx:ASPxGridView ID="GridView1" runat="server" AutoGenerateColumns="False" Width="100%" KeyFieldName="ManualTimeEntry_Id"
                        DataSourceID="ObjectDataSource1" OnHtmlRowCreated="GridView1_HtmlRowCreated">
                        <Columns>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_Id" Visible="False"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="EmployeeCode"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="EmployeeName"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_InPunchType">
                                <DataItemTemplate><asp:Label ID="lbl_InPunchType" runat="server" Text='<%# Eval("ManualTimeEntry_InPunchType") %>'></asp:Label></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_InDate">
                                <DataItemTemplate><%# Eval("ManualTimeEntry_InDate", "{0:" + Session["MDateFormat"] + "}") %></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_InTime"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_OutPunchType">
                                <DataItemTemplate><asp:Label ID="lbl_OutPunchType" runat="server" Text='<%# Eval("ManualTimeEntry_OutPunchType") %>'></asp:Label></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_OutDate">
                                <DataItemTemplate><%# Eval("ManualTimeEntry_OutDate", "{0:" + Session["MDateFormat"] + "}") %></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_OutTime"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_Reason">
                                <DataItemTemplate><asp:Label ID="lbl_reason" runat="server" Text='<%# HttpUtility.HtmlEncode(Eval("ManualTimeEntry_Reason")) %>'></asp:Label></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ManualTimeEntry_Status">
                                <DataItemTemplate><asp:Label ID="lbl_status" runat="server" Text='<%# Eval("ManualTimeEntry_Status") %>'></asp:Label></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="EntryType" Caption="ET">
                                <DataItemTemplate><asp:Label ID="lblEntryType" runat="server" Text='<%# Eval("EntryType") %>'></asp:Label></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn FieldName="ProcessStatus" Caption="PS"></dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn Caption="View">
                                <DataItemTemplate><a href="#" onclick='return mteView(<%# Eval("ManualTimeEntry_Id") %>);'>View</a></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn Caption="Edit">
                                <DataItemTemplate><asp:LinkButton ID="btn_Edit" runat="server" Text="Edit" OnClick="EditLinkButton_Click"
                                    CommandName='<%# Eval("ManualTimeEntry_Id") %>' CommandArgument='<%# Eval("ManualTimeEntry_Status") %>'></asp:LinkButton></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                            <dx:GridViewDataTextColumn Caption="Delete">
                                <DataItemTemplate><asp:LinkButton ID="btn_delete" runat="server" Text="Delete" OnClick="btn_delete_Click_1"
                                    OnClientClick="return confirm('Delete this entry?');"
                                    CommandName='<%# Eval("ManualTimeEntry_Id") %>' CommandArgument='<%# Eval("ManualTimeEntry_Status") %>'></asp:LinkButton></DataItemTemplate>
                            </dx:GridViewDataTextColumn>
                        </Columns>
                        <Templates>
                            <EmptyDataRow><asp:Label ID="lblEmptyRow" runat="server" OnLoad="GetEmptyText"></asp:Label></EmptyDataRow>
                        </Templates>
                        <SettingsPager PageSize="20"></SettingsPager>
                    </dx:ASPxGridView>
                </ContentTemplate>
                <Triggers><asp:PostBackTrigger ControlID="GridView1" /></Triggers>
            </asp:UpdatePanel>
            <div id="divManualLegend" runat="server" class="small text-muted">
                <asp:Label ID="lbl1" runat="server" Text="Legend:"></asp:Label>
                <asp:Label ID="Label1" runat="server" Text="ET" Font-Bold="true"></asp:Label>
                <asp:Label ID="Label4" runat="server" Text="= entry type:"></asp:Label>
                <asp:Label ID="Label2" runat="server" Text="MAN manual,"></asp:Label>
                <asp:Label ID="lblRegLegend" runat="server" Text="REG regularization from Zoho (bold),"></asp:Label>
                <asp:Label ID="lblWfhLegend" runat="server" Text="WFH work from home from Zoho;"></asp:Label>
                <asp:Label ID="Label3" runat="server" Text="PS" Font-Bold="true"></asp:Label>
                <asp:Label ID="Label5" runat="server" Text="= process status:"></asp:Label>
                <asp:Label ID="Label6" runat="server" Text="P the day is processed."></asp:Label>
            </div>
        </div>
    </div>
    <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" TypeName="ManualEntryEventData" SelectMethod="GetManualTimeEntryList">
        <SelectParameters>
            <asp:ControlParameter Name="empName" ControlID="txt_EmpName" PropertyName="Text" />
            <asp:ControlParameter Name="empCodeId" ControlID="txtEmployeeId" PropertyName="Text" />
            <asp:ControlParameter Name="swipeCardNo" ControlID="txtSwipeCard" PropertyName="Text" />
            <asp:ControlParameter Name="entryType" ControlID="ddlType" PropertyName="SelectedValue" />
            <asp:ControlParameter Name="fromDate" ControlID="txtStartDate" PropertyName="Text" />
            <asp:ControlParameter Name="toDate" ControlID="txtEndDate" PropertyName="Text" />
            <asp:SessionParameter Name="dateFormat" SessionField="MDateFormat" />
            <asp:SessionParameter Name="userGroupName" SessionField="UserGroupName" />
            <asp:SessionParameter Name="empAutoId" SessionField="EmpAutoID" />
        </SelectParameters>
    </asp:ObjectDataSource>
    <dx:ASPxGridViewExporter ID="ASPxGridViewExporter1" runat="server" GridViewID="GridView1"></dx:ASPxGridViewExporter>

    <div class="modal fade" id="mteViewModal" tabindex="-1">
        <div class="modal-dialog modal-lg"><div class="modal-content">
            <div class="modal-header"><button type="button" class="close" data-dismiss="modal">&times;</button></div>
            <iframe id="iframePopup" runat="server" style="width: 100%; height: 450px; border: 0;"></iframe>
        </div></div>
    </div>
</asp:Content>
