<%@ Page Title="Zoho API Configuration" Language="C#" MasterPageFile="~/Master.master" AutoEventWireup="true"
    CodeFile="ZohoApiConfiguration.aspx.cs" Inherits="Organization_Settings_ZohoApiConfiguration" %>

<%@ Register Assembly="DevExpress.Web.v14.2, Version=14.2.17.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a" Namespace="DevExpress.Web" TagPrefix="dx" %>
<asp:Content ID="Content1" ContentPlaceHolderID="BodyContentPH" runat="Server">
    <script language="Javascript" type="text/javascript">

        // Shows one settings tab and keeps it in hfActiveTab, so a postback reopens it.
        function zcShowTab(tab) {
            $('.chip-tabs li[data-tab]').removeClass('active');
            $('.chip-tabs li[data-tab="' + tab + '"]').addClass('active');
            $('.zc-mandatory').hide();
            $('.zc-mandatory[data-tab="' + tab + '"]').show();
            $('.zc-tab').hide();
            $('#' + tab).show();
            $('#<%= hfActiveTab.ClientID %>').val(tab);
        }

        function zcToggleSecret(id, link) {
            var box = document.getElementById(id);
            if (box == null) return false;
            box.type = box.type == 'password' ? 'text' : 'password';
            link.innerHTML = box.type == 'password' ? 'Show' : 'Hide';
            return false;
        }

        // Push time slots: one row per slot, written back to the hidden box as HH:mm-HH:mm,HH:mm-HH:mm.
        function zcSlotRow(from, to) {
            var row = $('<div class="row form-group zc-slot">' +
                '<div class="col-sm-3"><input type="text" class="form-control zc-slot-from" maxlength="5" placeholder="From HH:mm" autocomplete="off" /></div>' +
                '<div class="col-sm-3"><input type="text" class="form-control zc-slot-to" maxlength="5" placeholder="To HH:mm" autocomplete="off" /></div>' +
                '<div class="col-sm-1"><a href="#" class="btn btn-default zc-slot-del" title="Remove this slot"><i class="fa fa-times"></i></a></div></div>');
            row.find('.zc-slot-from').val(from);
            row.find('.zc-slot-to').val(to);
            return row;
        }

        function zcWriteSlots(list) {
            var box = document.getElementById(list.attr('data-for'));
            var slots = [];
            list.find('.zc-slot').each(function () {
                var from = $.trim($(this).find('.zc-slot-from').val());
                var to = $.trim($(this).find('.zc-slot-to').val());
                if (from != '' || to != '') slots.push(to != '' ? from + '-' + to : from);
            });
            if (box != null) box.value = slots.join(',');
        }

        function zcInitSlots() {
            $('.zc-slots').each(function () {
                var list = $(this);
                var box = document.getElementById(list.attr('data-for'));
                if (box == null || list.data('zc-ready')) return;
                list.data('zc-ready', true);
                $.each(box.value.split(/[,;\r\n]+/), function (index, slot) {
                    slot = $.trim(slot);
                    if (slot.length == 0) return;
                    var parts = slot.replace('\u2013', '-').split('-');
                    list.append(zcSlotRow($.trim(parts[0]), parts.length > 1 ? $.trim(parts[1]) : ''));
                });
                var add = $('<a href="#" class="btn btn-default"><i class="fa fa-plus"></i> Add slot</a>');
                list.after(add);
                add.on('click', function () { list.append(zcSlotRow('', '')); return false; });
                list.on('change keyup', 'input', function () { zcWriteSlots(list); });
                list.on('click', '.zc-slot-del', function () { $(this).closest('.zc-slot').remove(); zcWriteSlots(list); return false; });
            });
        }

        $(document).ready(function () {
            var tab = $('#<%= hfActiveTab.ClientID %>').val();
            zcShowTab(tab ? tab : 'Connection');
            $('.chip-tabs li[data-tab]').on('click', function () { zcShowTab($(this).attr('data-tab')); });
            $('.zc-date').attr('placeholder', $('#<%= Hidden1.ClientID %>').val());
            $('.zc-time').attr('placeholder', 'HH:mm');
            zcInitSlots();
        });
    </script>
    <section class="content-header">
        <h1>
            <asp:Label ID="lbl_Header" CssClass="config-hdr" Text="Zoho API Configuration" runat="server"></asp:Label>
        </h1>
        <ol class="breadcrumb breadbg">
            <li><i class="fa fa-dashboard"></i><asp:SiteMapPath ID="site" SiteMapProvider="OrgSiteMap"
                runat="server" PathSeparator="&lt;">
            </asp:SiteMapPath>
            </li>
        </ol>
    </section>
    <section class="content normview">
        <div class="row">
            <div class="col-md-12">
                <div class="box">
                    <div class="box-body">
                        <div class="row">
                            <div class="col-md-12 t-25">
                                <div class="box-body">
                                    <asp:HiddenField ID="Hidden1" runat="server" />
                                    <asp:HiddenField ID="hfActiveTab" runat="server" />

                                    <%-- Pending push records of the chosen range (at most 500 rows). --%>
                                    <div class="modal fade zoho-modal" id="zcPendingModal" tabindex="-1" role="dialog" aria-hidden="true">
                                        <div class="modal-dialog modal-lg">
                                            <div class="modal-content">
                                                <div class="modal-header">
                                                    <button type="button" class="close" data-dismiss="modal" aria-hidden="true">
                                                        <i class="fa fa-times"></i>
                                                    </button>
                                                    <h4>
                                                        <i class="fa fa-upload"></i>
                                                        <asp:Label ID="lblPendingTitle" runat="server" Text="Employee days to send"></asp:Label>
                                                    </h4>
                                                </div>
                                                <div class="modal-body">
                                                    <div class="row">
                                                        <div class="col-md-12">
                                                            <asp:Label ID="lblPushPending" runat="server"></asp:Label>
                                                        </div>
                                                    </div>
                                                    <div class="row t-10">
                                                        <div class="col-md-12">
                                                            <div class="table-responsive">
                                                                <dx:ASPxGridView ID="grdPushPending" runat="server" AutoGenerateColumns="False"
                                                                    Width="100%" ClientInstanceName="PushPending"
                                                                    OnHtmlRowPrepared="grdPushPending_HtmlRowPrepared">
                                                                    <Settings ShowFilterRow="False" ShowHeaderFilterButton="False" VerticalScrollBarMode="Visible" VerticalScrollableHeight="350" />
                                                                    <SettingsBehavior AllowSort="False" />
                                                                    <SettingsPager Visible="False" />
                                                                    <Columns>
                                                                        <dx:GridViewDataTextColumn FieldName="Employee" Caption="Employee" ReadOnly="True" />
                                                                        <dx:GridViewDataTextColumn FieldName="ZohoId" Caption="Zoho ID" ReadOnly="True" Width="110" />
                                                                        <dx:GridViewDataDateColumn FieldName="PunchDate" Caption="Date" ReadOnly="True" Width="120">
                                                                            <PropertiesDateEdit DisplayFormatString="dd-MM-yyyy" EditFormat="Date" EditFormatString="dd-MM-yyyy">
                                                                            </PropertiesDateEdit>
                                                                        </dx:GridViewDataDateColumn>
                                                                        <dx:GridViewDataTextColumn FieldName="FirstPunch" Caption="First punch" ReadOnly="True" Width="110" />
                                                                        <dx:GridViewDataTextColumn FieldName="LastPunch" Caption="Last punch" ReadOnly="True" Width="110" />
                                                                        <dx:GridViewDataTextColumn FieldName="ShiftEnd" Caption="Shift end" ReadOnly="True" Width="100" />
                                                                        <dx:GridViewDataTextColumn FieldName="ToSend" Caption="To send" ReadOnly="True" Width="90" />
                                                                        <dx:GridViewDataTextColumn FieldName="FailedAttempts" Caption="Failed" ReadOnly="True" Width="85" />
                                                                        <dx:GridViewDataTextColumn FieldName="LastError" Caption="Last error" ReadOnly="True" Width="300" />
                                                                        <dx:GridViewDataTextColumn FieldName="GivenUp" Caption="GivenUp" ReadOnly="True" Visible="False" />
                                                                    </Columns>
                                                                </dx:ASPxGridView>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                                <div class="modal-footer">
                                                    <asp:Button ID="btnPushNowPopup" runat="server" Text="Send now"
                                                        OnClick="btnPushNow_Click" CausesValidation="false"
                                                        OnClientClick="$('#zcPendingModal').modal('hide');"
                                                        CssClass="btn btn-success btn btn-rounded" />
                                                    <button type="button" class="btn btn-default btn btn-rounded" data-dismiss="modal">Close</button>
                                                </div>
                                            </div>
                                        </div>
                                    </div>

                                    <ul class="nav nav-tabs chip-tabs cstm-tabs t-20 con-spc">
                                        <li id="liConnection" runat="server" class="lve-form-chp active" data-tab="Connection">
                                            <i class="fa fa-plug"></i>
                                            <asp:Label ID="lblTabConnection" runat="server" Text="Connection"></asp:Label>
                                        </li>
                                        <li id="liModules" runat="server" class="lve-form-chp" data-tab="Modules">
                                            <i class="fa fa-sign-in"></i>
                                            <asp:Label ID="lblTabModules" runat="server" Text="Modules &amp; Scopes"></asp:Label>
                                        </li>
                                        <li id="liAttendance" runat="server" class="lve-form-chp" data-tab="Attendance">
                                            <i class="fa fa-clock-o"></i>
                                            <asp:Label ID="lblTabAttendance" runat="server" Text="Attendance"></asp:Label>
                                        </li>
                                        <li id="liWfh" runat="server" class="lve-form-chp" data-tab="WFH">
                                            <i class="fa fa-home"></i>
                                            <asp:Label ID="lblTabWfh" runat="server" Text="WFH"></asp:Label>
                                        </li>
                                        <li id="liPush" runat="server" class="lve-form-chp" data-tab="Push">
                                            <i class="fa fa-upload"></i>
                                            <asp:Label ID="lblTabPush" runat="server" Text="Push Attendance"></asp:Label>
                                        </li>
                                        <li id="liLeave" runat="server" class="lve-form-chp" data-tab="Leave">
                                            <i class="fa fa-leaf"></i>
                                            <asp:Label ID="lblTabLeave" runat="server" Text="Leave"></asp:Label>
                                        </li>
                                        <li class="pull-right">
                                            <asp:Label ID="lbl_Man" runat="server" Text="Mandatory fields are indicated by"></asp:Label>
                                            <span class="red-star">*</span>
                                        </li>
                                        <li class="pull-right add-new-bdr">
                                            <asp:Label ID="lblMandat" runat="server" Text="Mandatory fields"></asp:Label>
                                            <span class="Id_Badge zc-mandatory" data-tab="Connection"><%= MandatoryCount("Connection") %></span>
                                            <span class="Id_Badge zc-mandatory" data-tab="Modules"><%= MandatoryCount("Modules") %></span>
                                            <span class="Id_Badge zc-mandatory" data-tab="Attendance"><%= MandatoryCount("Attendance") %></span>
                                            <span class="Id_Badge zc-mandatory" data-tab="WFH"><%= MandatoryCount("Wfh") %></span>
                                            <span class="Id_Badge zc-mandatory" data-tab="Push"><%= MandatoryCount("Push") %></span>
                                            <span class="Id_Badge zc-mandatory" data-tab="Leave"><%= MandatoryCount("Leave") %></span>
                                        </li>
                                    </ul>

                                    <%-- Connection --%>
                                    <div class="row form-group zc-tab" id="Connection">
                                        <asp:PlaceHolder ID="phConnection" runat="server"></asp:PlaceHolder>

                                        <div class="config-hdr con-spc">
                                            <div class="row">
                                                <div class="col-md-12">
                                                    <h3><span style="font-weight: bold">
                                                        <asp:Label ID="lblOAuthHdr" runat="server" Text="Zoho OAuth client"></asp:Label></span></h3>
                                                </div>
                                            </div>
                                        </div>
                                        <div class="col-md-12 config-table">
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 con-top">
                                                            <label for="ctl00_BodyContentPH_txtClientId" style="font-weight: normal;">
                                                                <asp:Label ID="lblClientId" runat="server" Text="Client ID"></asp:Label>
                                                            </label>
                                                        </div>
                                                        <div class="col-sm-7">
                                                            <span class="red-star">*</span>
                                                            <asp:TextBox ID="txtClientId" runat="server" CssClass="form-control man-dat" MaxLength="200"></asp:TextBox>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 con-top">
                                                            <label for="ctl00_BodyContentPH_txtClientSecret" style="font-weight: normal;">
                                                                <asp:Label ID="lblClientSecret" runat="server" Text="Client Secret"></asp:Label>
                                                            </label>
                                                        </div>
                                                        <div class="col-sm-6">
                                                            <span class="red-star">*</span>
                                                            <asp:TextBox ID="txtClientSecret" runat="server" CssClass="form-control man-dat" MaxLength="200" TextMode="Password" autocomplete="off"></asp:TextBox>
                                                        </div>
                                                        <div class="col-sm-1">
                                                            <a href="#" class="btn btn-default form-control" onclick="return zcToggleSecret('<%= txtClientSecret.ClientID %>', this);">Show</a>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 con-top">
                                                            <label for="ctl00_BodyContentPH_txtRefreshToken" style="font-weight: normal;">
                                                                <asp:Label ID="lblRefreshToken" runat="server" Text="Refresh Token"></asp:Label>
                                                            </label>
                                                        </div>
                                                        <div class="col-sm-6">
                                                            <span class="red-star">*</span>
                                                            <asp:TextBox ID="txtRefreshToken" runat="server" CssClass="form-control man-dat" MaxLength="500" TextMode="Password" autocomplete="off"></asp:TextBox>
                                                        </div>
                                                        <div class="col-sm-1">
                                                            <a href="#" class="btn btn-default form-control" onclick="return zcToggleSecret('<%= txtRefreshToken.ClientID %>', this);">Show</a>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 matop">
                                                            <asp:Label ID="lblTokenStatus" runat="server" Text="Token status"></asp:Label>
                                                        </div>
                                                        <div class="col-sm-6">
                                                            <asp:Label ID="lblSharedState" runat="server"></asp:Label>
                                                        </div>
                                                        <div class="col-sm-3">
                                                            <asp:LinkButton ID="btnTestShared" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Test API Configuration" OnClick="btnTestShared_Click"></asp:LinkButton>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                        </div>
                                    </div>

                                    <%-- Modules & Scopes --%>
                                    <div class="row form-group zc-tab" id="Modules">
                                        <div class="col-md-12 config-table zc-modules-panel">
                                            <div class="row">
                                                <div class="lve-polhdr1">
                                                    <h3><span style="font-weight: bold">
                                                        <asp:Label ID="lblModulesHdr" runat="server" Text="Collection modules"></asp:Label></span></h3>
                                                </div>
                                            </div>
                                            <div class="row">
                                                <div class="lvepol-table" id="zcModules">
                                                    <asp:Repeater ID="rptModules" runat="server" OnItemDataBound="rptModules_ItemDataBound" OnItemCommand="rptModules_ItemCommand">
                                                        <ItemTemplate>
                                                            <asp:HiddenField ID="hfCode" runat="server" Value='<%# Eval("ModuleCode") %>' />
                                                            <div class="panel panel-default">
                                                                <div class="panel-heading">
                                                                    <h4 class="panel-title">
                                                                        <a data-toggle="collapse" href='#zcModule<%# Eval("ModuleCode") %>' style="text-decoration: none">
                                                                            <span style="font-weight: bold"><%# HttpUtility.HtmlEncode(Eval("ModuleName")) %></span>
                                                                        </a>
                                                                    </h4>
                                                                </div>
                                                                <div id='zcModule<%# Eval("ModuleCode") %>' class="panel-collapse collapse in">
                                                                    <div class="panel-body">
                                                                        <div class="row form-group">
                                                                            <div class="col-md-12">
                                                                                <div class="row">
                                                                                    <div class="col-sm-3 con-top">
                                                                                        <label style="font-weight: normal;">Enabled</label>
                                                                                    </div>
                                                                                    <div class="col-sm-9">
                                                                                        <asp:CheckBox ID="chkEnabled" runat="server" CssClass="form-control" Text=" Use this API to collect from Zoho on each cycle" />
                                                                                    </div>
                                                                                </div>
                                                                            </div>
                                                                        </div>
                                                                        <div class="row form-group">
                                                                            <div class="col-md-12">
                                                                                <div class="row">
                                                                                    <div class="col-sm-3 con-top">
                                                                                        <label style="font-weight: normal;">Required scope</label>
                                                                                    </div>
                                                                                    <div class="col-sm-9 con-top">
                                                                                        <code><%# HttpUtility.HtmlEncode(Eval("RequiredScope")) %></code>
                                                                                    </div>
                                                                                </div>
                                                                            </div>
                                                                        </div>
                                                                        <div class="row form-group">
                                                                            <div class="col-md-12">
                                                                                <div class="row">
                                                                                    <div class="col-sm-3 matop">
                                                                                        <label style="font-weight: normal;">Token status</label>
                                                                                    </div>
                                                                                    <div class="col-sm-6 matop">
                                                                                        <asp:Label ID="lblModState" runat="server"></asp:Label>
                                                                                    </div>
                                                                                    <div class="col-sm-3">
                                                                                        <asp:LinkButton ID="btnModTest" runat="server" CausesValidation="false" CssClass="btn btn-default btn proddlbtn"
                                                                                            Text="Test API" CommandName="Test" CommandArgument='<%# Eval("ModuleCode") %>'></asp:LinkButton>
                                                                                    </div>
                                                                                </div>
                                                                            </div>
                                                                        </div>
                                                                    </div>
                                                                </div>
                                                            </div>
                                                        </ItemTemplate>
                                                    </asp:Repeater>
                                                </div>
                                            </div>
                                        </div>
                                    </div>

                                    <%-- Attendance --%>
                                    <div class="row form-group zc-tab" id="Attendance">
                                        <div class="config-hdr con-spc">
                                            <div class="row">
                                                <div class="col-md-12">
                                                    <h3><span style="font-weight: bold">
                                                        <asp:Label ID="lblCheckpointHdr" runat="server" Text="Checkpoint"></asp:Label></span></h3>
                                                </div>
                                            </div>
                                        </div>
                                        <div class="col-md-12 config-table">
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 matop">
                                                            <asp:Label ID="lblLastCollected" runat="server" Text="Last collection"></asp:Label>
                                                        </div>
                                                        <div class="col-sm-9 matop">
                                                            <asp:Label ID="lblLastSync" runat="server"></asp:Label>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                            <div class="row form-group">
                                                <div class="col-md-12">
                                                    <div class="row">
                                                        <div class="col-sm-3 con-top">
                                                            <label for="ctl00_BodyContentPH_txtResetFrom" style="font-weight: normal;">
                                                                <asp:Label ID="lblResetFrom" runat="server" Text="Reset collection from"></asp:Label>
                                                            </label>
                                                        </div>
                                                        <div class="col-sm-3">
                                                            <asp:TextBox ID="txtResetFrom" runat="server" CssClass="form-control zc-date" MaxLength="11" autocomplete="off" oncut="return false;" ondrop="return false;"></asp:TextBox>
                                                        </div>
                                                        <div class="col-sm-2">
                                                            <asp:LinkButton ID="btnResetCheckpoint" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Reset" OnClick="btnResetCheckpoint_Click"></asp:LinkButton>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                        </div>
                                        <div class="clearfix"></div>

                                        <asp:PlaceHolder ID="phCollection" runat="server"></asp:PlaceHolder>
                                    </div>

                                    <%-- WFH --%>
                                    <div class="row form-group zc-tab" id="WFH">
                                        <asp:Panel ID="pnlWfh" runat="server">
                                            <asp:PlaceHolder ID="phWfh" runat="server"></asp:PlaceHolder>
                                        </asp:Panel>
                                    </div>

                                    <%-- Push --%>
                                    <div class="row form-group zc-tab" id="Push">
                                        <asp:Panel ID="pnlPush" runat="server">
                                            <asp:PlaceHolder ID="phPush" runat="server"></asp:PlaceHolder>

                                            <div class="col-md-12 config-table">
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-3 con-top">
                                                                <label for="ctl00_BodyContentPH_txtPushFrom" style="font-weight: normal;">Push records from</label>
                                                            </div>
                                                            <div class="col-sm-3">
                                                                <asp:TextBox ID="txtPushFrom" runat="server" CssClass="form-control zc-date" MaxLength="11" autocomplete="off" oncut="return false;" ondrop="return false;"></asp:TextBox>
                                                            </div>
                                                            <div class="col-sm-1 con-top">
                                                                <label for="ctl00_BodyContentPH_txtPushTo" style="font-weight: normal;">To</label>
                                                            </div>
                                                            <div class="col-sm-3">
                                                                <asp:TextBox ID="txtPushTo" runat="server" CssClass="form-control zc-date" MaxLength="11" autocomplete="off" oncut="return false;" ondrop="return false;"></asp:TextBox>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-offset-3 col-sm-9">
                                                                <asp:CheckBox ID="chkPushRetryFailed" runat="server" CssClass="form-control" Text=" Also send again the days that were given up" />
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-offset-3 col-sm-3">
                                                                <asp:Button ID="btnPushPreview" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Get Pending Push Records" OnClick="btnPushPreview_Click" />
                                                            </div>
                                                            <div class="col-sm-3">
                                                                <asp:Button ID="btnPushNow" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Push Now Records" OnClick="btnPushNow_Click" />
                                                            </div>
                                                            <div class="col-sm-3">
                                                                <asp:Button ID="btnPushStatus" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Refresh status" OnClick="btnPushStatus_Click" />
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-12">
                                                                <asp:Label ID="lblPushNowState" runat="server"></asp:Label>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                        </asp:Panel>
                                    </div>

                                    <%-- Leave --%>
                                    <div class="row form-group zc-tab" id="Leave">
                                        <asp:Panel ID="pnlLeave" runat="server">
                                            <asp:PlaceHolder ID="phLeave" runat="server"></asp:PlaceHolder>

                                            <div class="config-hdr con-spc">
                                                <div class="row">
                                                    <div class="col-md-12">
                                                        <h3><span style="font-weight: bold">
                                                            <asp:Label ID="lblLeaveTokenHdr" runat="server" Text="Leave API token"></asp:Label></span></h3>
                                                    </div>
                                                </div>
                                            </div>
                                            <div class="col-md-12 config-table">
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-3 con-top">
                                                                <label for="ctl00_BodyContentPH_txtLeaveRefreshToken" style="font-weight: normal;">
                                                                    <asp:Label ID="lblLeaveRefreshToken" runat="server" Text="Leave refresh token"></asp:Label>
                                                                </label>
                                                            </div>
                                                            <div class="col-sm-6">
                                                                <asp:TextBox ID="txtLeaveRefreshToken" runat="server" CssClass="form-control" MaxLength="500" TextMode="Password" autocomplete="off"></asp:TextBox>
                                                            </div>
                                                            <div class="col-sm-1">
                                                                <a href="#" class="btn btn-default form-control" onclick="return zcToggleSecret('<%= txtLeaveRefreshToken.ClientID %>', this);">Show</a>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                                <div class="row form-group">
                                                    <div class="col-md-12">
                                                        <div class="row">
                                                            <div class="col-sm-3 matop">
                                                                <asp:Label ID="lblLeaveTokenStatus" runat="server" Text="Leave token status"></asp:Label>
                                                            </div>
                                                            <div class="col-sm-5">
                                                                <asp:Label ID="lblLeaveTokenState" runat="server"></asp:Label>
                                                            </div>
                                                            <div class="col-sm-2">
                                                                <asp:LinkButton ID="btnTestLeave" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Test Leave API" OnClick="btnTestLeave_Click"></asp:LinkButton>
                                                            </div>
                                                            <div class="col-sm-2">
                                                                <asp:LinkButton ID="btnClearLeaveToken" CausesValidation="false" runat="server" CssClass="btn btn-default btn proddlbtn" Text="Clear Leave Token" OnClick="btnClearLeaveToken_Click"></asp:LinkButton>
                                                            </div>
                                                        </div>
                                                    </div>
                                                </div>
                                            </div>
                                        </asp:Panel>
                                    </div>

                                    <div class="row lve-footspace">
                                    </div>
                                    <div class="footspace">
                                        <div class="Btnleft">
                                            <div class="col-sm-2">
                                                <asp:HyperLink ID="lnkBack" runat="server" NavigateUrl="~/Organization/OrganizationLandingPage.aspx" CssClass="btn bg-orange color-palette"><span>Back</span></asp:HyperLink>
                                            </div>
                                            <div class="col-sm-2">
                                                <asp:LinkButton ID="btnSave" runat="server" OnClick="btnSave_Click" CssClass="btn btn-success save-btn"><span>Save</span></asp:LinkButton>
                                            </div>
                                        </div>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </section>
</asp:Content>
