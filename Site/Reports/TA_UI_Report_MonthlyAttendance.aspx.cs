#region NameSpaces
//*** NameSpaces ***
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Resources;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using System.Collections;
using System.Text;
using System.Data.SqlClient;
using BorderStyle = NPOI.SS.UserModel.BorderStyle;
#endregion

/// <summary>
/// Report page for monthly attendance. Page_Load sets up the filters and, on every request,
/// recomputes the converted From/To dates and reattaches any grid data held in
/// Session["MonthlyAttendanceGrid"]. Button handlers call BindDataToReport, which runs
/// commonfieldsAndValues to copy the filters into fields and getAttendanceData to choose a data
/// call by report type. LoadReport then either binds gvData or stores the DataSet in session and
/// opens TA_UI_Report_ReportViewer.aspx. With a Source query value the page uses the popup master
/// page, and btnSave_Click sends the filters back to the parent window.
/// </summary>
public class Reports_TA_UI_Report_MonthlyAttendance : Base.BasePage, System.Web.SessionState.IRequiresSessionState
{
    #region Declarations

    //*** Controls ***
    protected System.Web.UI.WebControls.Label lblMonthlyAttendanceReport;
    protected System.Web.UI.WebControls.SiteMapPath site;
    protected System.Web.UI.HtmlControls.HtmlGenericControl conHeader;
    protected System.Web.UI.WebControls.Label lblFilter;
    protected System.Web.UI.WebControls.Label Label1;
    protected System.Web.UI.WebControls.HiddenField Hidden1;
    protected System.Web.UI.WebControls.HiddenField hdnReportFilters;
    protected System.Web.UI.WebControls.HiddenField hdnReportType1;
    protected System.Web.UI.WebControls.HiddenField hdnCompanyId1;
    protected System.Web.UI.WebControls.Label lblEmpSwipe;
    protected System.Web.UI.WebControls.TextBox txtSwipeCard;
    protected AjaxControlToolkit.AutoCompleteExtender acSwipeCardNo;
    protected System.Web.UI.WebControls.Label lblEmployeeName;
    protected System.Web.UI.WebControls.TextBox txtEmployeeName;
    protected System.Web.UI.WebControls.Label lblEmployeeId;
    protected System.Web.UI.WebControls.TextBox txtEmployeeId;
    protected System.Web.UI.WebControls.Label lblEmpCategory;
    protected System.Web.UI.WebControls.DropDownList ddlEmpCatagory;
    protected System.Web.UI.WebControls.Label lblEmpType;
    protected System.Web.UI.WebControls.DropDownList ddlEmpType;
    protected System.Web.UI.WebControls.Label lblDesignation;
    protected System.Web.UI.WebControls.DropDownList ddlDesignation;
    protected System.Web.UI.WebControls.Label lblGender;
    protected System.Web.UI.WebControls.DropDownList ddlGender;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divEmployeeDetails;
    protected System.Web.UI.WebControls.Label lblShift;
    protected System.Web.UI.WebControls.DropDownList ddlShift;
    protected System.Web.UI.WebControls.Label lblMinimumWorkHours;
    protected System.Web.UI.WebControls.TextBox txtMinWorkHours;
    protected System.Web.UI.WebControls.Label lblDataloading;
    protected System.Web.UI.WebControls.DropDownList ddlDataLoading;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divProduct;
    protected System.Web.UI.WebControls.Label lblReportType;
    protected System.Web.UI.WebControls.RadioButtonList rbReportType;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divproducts;
    protected System.Web.UI.WebControls.RadioButtonList rdbtnReport;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divCustom;
    protected System.Web.UI.WebControls.Label lblDateFilter;
    protected System.Web.UI.WebControls.RadioButton rbCustom;
    protected System.Web.UI.WebControls.RadioButton rbpreviousweek;
    protected System.Web.UI.WebControls.RadioButton rbThisweek;
    protected System.Web.UI.WebControls.RadioButton rbpreviousMonth;
    protected System.Web.UI.WebControls.RadioButton rbThisMonth;
    protected System.Web.UI.WebControls.Label lblTimePeriod;
    protected System.Web.UI.WebControls.Label lblFrom;
    protected System.Web.UI.WebControls.TextBox txtFromDate;
    protected System.Web.UI.WebControls.CustomValidator cus_FromDate;
    protected System.Web.UI.WebControls.RequiredFieldValidator reqFromDate;
    protected System.Web.UI.WebControls.Label lblTo;
    protected System.Web.UI.WebControls.TextBox txtToDate;
    protected System.Web.UI.WebControls.CustomValidator cus_ToDate;
    protected System.Web.UI.WebControls.CustomValidator cus_ComToDate;
    protected System.Web.UI.WebControls.RequiredFieldValidator reqToDate;
    protected System.Web.UI.HtmlControls.HtmlGenericControl divdateTime;
    protected UserControls_TA_uc_OrganizationLevels ucOrganizationLevel;
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolderMonthlyAttendance;
    protected System.Web.UI.UpdatePanel upOrgLevel;
    protected System.Web.UI.WebControls.LinkButton lnkbtnGrid;
    protected System.Web.UI.WebControls.LinkButton btn_View;
    protected System.Web.UI.WebControls.LinkButton lnkbtnDaily;
    protected System.Web.UI.WebControls.LinkButton lnkbtnConsolidated;
    protected System.Web.UI.WebControls.LinkButton btn_Export;
    protected System.Web.UI.HtmlControls.HtmlGenericControl trView;
    protected System.Web.UI.WebControls.Label lblmanual;
    protected System.Web.UI.WebControls.LinkButton btnCustWindow;
    protected System.Web.UI.WebControls.LinkButton lnktbnexcel;
    protected System.Web.UI.WebControls.LinkButton lnkbtnpdf;
    protected System.Web.UI.WebControls.LinkButton lnkbtnCSV;
    protected System.Web.UI.WebControls.LinkButton lnbtnClear;
    protected System.Web.UI.WebControls.LinkButton lnkbtnExpand;
    protected System.Web.UI.WebControls.LinkButton lnkbtnCollapse;
    protected DevExpress.Web.ASPxGridView gvData;
    protected DevExpress.Web.ASPxGridViewExporter ASPxGridViewExporter1;
    protected System.Web.UI.UpdatePanel UpdatePanel1;
    protected System.Web.UI.WebControls.HiddenField hdnRemve;
    protected System.Web.UI.WebControls.LinkButton btnSave;
    protected System.Web.UI.WebControls.LinkButton btnBack;
    protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
    protected System.Web.UI.HtmlControls.HtmlGenericControl trSave;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((System.Web.Profile.DefaultProfile)Context.Profile);
        }
    }
    // for accessing global.asax
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(Context.ApplicationInstance));
        }
    }
    //*** Object Declaration ***
    //** Management class
    Cls_CheckUser objCheckUser = new Cls_CheckUser();
    /// <summary>
    /// Rights rows for menu 40, cached in ViewState["vsUserRights"] by UserRights so the lookup
    /// runs only until a row is found.
    /// </summary>
    DataSet ds_Checkuser = new DataSet();
    GetReports rptEmp = new GetReports();
    Rpt_Common rptcommon = new Rpt_Common();
    cls_Common objCommon = new cls_Common();
    EmployeeEventData objEmployee = new EmployeeEventData();
    /// <summary>
    /// Filter values shared by three methods: commonfieldsAndValues fills them from the controls,
    /// and getAttendanceData and LoadReport pass them on. They are per-request fields, so the
    /// filler must run first in the same request.
    /// </summary>
    string strSwipeCard = "";
    string dtFrom = "";
    string dtTo = "";
    string Level = string.Empty;
    string employeeName = string.Empty;
    string empName = string.Empty;
    string empId = string.Empty;
    /// <summary>
    /// Stays "0" unless Session["ReportsBasedOn"] holds a value other than "False". It is parsed
    /// with Convert.ToInt64, so any value stored here must be numeric.
    /// </summary>
    string strEmpAutoId = "0";
    string MinWorkHours = "";

    //*** Variables Declaration ***
    ResourceManager rm;
    /// <summary>
    /// Set on each Page_Load before any text is read; every localized message and caption on the
    /// page is read through rm with this culture.
    /// </summary>
    CultureInfo ci;

    /// <summary>
    /// Hold the From/To dates after objCommon.DateConvertion turns the text box text from the
    /// session date format into text that DateTime.Parse reads. Page_Load refreshes them on each
    /// request, and the validators overwrite them with the same values.
    /// </summary>
    string strFromdate = "";
    string gstrDateFormat;
    string strTodate = "";
    /// <summary>
    /// License check result for page 185; only the value 1 hides divProduct.
    /// </summary>
    int payrollConfig;
    /// <summary>
    /// Read from ViewState when present, otherwise looked up from the user group and cached. A
    /// value of 1 or more limits the report to Session["EmployeeCodeId"] and hides the employee
    /// filters.
    /// </summary>
    int intIndividualUser;
    int shift;

    //Style
    HSSFFont pageheaderFont;
    HSSFCellStyle empDetailStyle;
    HSSFCellStyle DetailStyle;
    HSSFCellStyle MainStyle;
    HSSFCellStyle fieldHeaderStyle;
    HSSFCellStyle totalStyle;

    #endregion

    #region Eventhandlers
    /// <summary>
    /// Works in two parts. On the first GET it does one-time setup: rights, dropdown binding,
    /// captions, default dates and, in email mode, restoring saved filters. On every request it
    /// does the individual-user check, date conversion, report-type button state and rebinding of
    /// grid data from session. Click handlers run after this, so they can rely on strFromdate,
    /// strTodate and intIndividualUser being set.
    /// </summary>
    protected override void Page_Load(object sender, System.EventArgs e)
    {
        base.Page_Load(sender, e);        
        // The CSS file path is read from session on each request, so the grid keeps its theme
        // across postbacks.
        gvData.Styles.CssFilePath = Convert.ToString(Session["GridCSS"]);

        //Display the company level Value    
        string activeLanguage = Convert.ToString(Session["Session_ActiveLanguage"]);
        // The resource base name is the active language held in session, looked up in the
        // App_GlobalResources assembly.
        rm = new ResourceManager(activeLanguage, System.Reflection.Assembly.Load("App_GlobalResources"));
        ci = Thread.CurrentThread.CurrentCulture;
        site.SiteMapProvider = Convert.ToString(Session["SiteMapProvider"]);
        string strScript = "";

        if (!IsPostBack)
        {
            lnkbtnGrid.Enabled = true;
            rbReportType.SelectedItem.Value = "0";
        }

        if (!Page.IsPostBack)
        {
            CheckPages(clsUserRights.View);
            objCommon.menu("Attendance Reports", "40");

            payrollConfig = objCommon.CheckPageExistsInLicense(185);
            if (payrollConfig == 1)
            {
                divProduct.Style.Add("display", "none");
            }

            // The client functions take the alert texts by position. The argument order, including
            // the texts passed twice, must match their parameter lists.
            strScript = "<script language='javascript'>";

            strScript += "SetAlertMessages('" + rm.GetString("Alert_EnterDate", ci) + "','" + rm.GetString("Alert_EnterToDate", ci) + "','" + rm.GetString("Alert_EntervalidMinimumWorkHours", ci) + "');";
            strScript += "MaxLengthh('" + rm.GetString("Alert_MaximumLengthis", ci) + "');";
            strScript += "SetAlertCheckDate('" + rm.GetString("Alert_Validmonthdatefourdigit", ci) + "','" + rm.GetString("Alert_Validdatemonthfourdigit", ci) + "','" + rm.GetString("Alert_Invalidyearentry", ci) + "','" + rm.GetString("Alert_Invalidmonthentry", ci) + "','" + rm.GetString("Alert_Invaliddateentry", ci) + "','" + rm.GetString("Alert_IncorrectdateformatDDMONYYYY", ci) + "','" + rm.GetString("Alert_Entertime", ci) + "','" + rm.GetString("Alert_Invalidvalueforhours", ci) + "','" + rm.GetString("Alert_Invalidvalueforminites", ci) + "','" + rm.GetString("Alert_Invalidtimeformat1", ci) + "','" + rm.GetString("Alert_PleaseentervalidDateandTime", ci) + "','" + rm.GetString("Alert_ValiddatemonthMMDDYYHHMM", ci) + "','" + rm.GetString("Alert_ValiddatemonthMMDDYYHHMMTT", ci) + "','" + rm.GetString("Alert_PleaseentervalidDateandTime", ci) + "','" + rm.GetString("Alert_Invalidvalueforhours", ci) + "','" + rm.GetString("Alert_Invalidvalueforminites", ci) + "');";

            strScript += "</script>";

            Page.RegisterStartupScript("SetAlertMessages", strScript);

            // Dropping the cached grid data on a fresh visit stops the Session check further down
            // from rebinding a report built on an earlier visit.
            Session.Remove("MonthlyAttendanceGrid");

            // LoadStrings runs before the dropdowns are bound. It writes to Items[0] of several
            // lists, Items[0..2] of ddlGender and Items[0..1] of rbReportType, so those items must
            // already exist from the markup.
            LoadStrings(ci);
            UserRights();

            BindingEmployeeCategoryandType();
            BindShift();
            BindDesignation();

            // Email mode hides the date and view controls and shows Save/Cancel. Its filters come
            // from a schedule when ScheduleId is given, otherwise from the string btnSave_Click
            // left in session.
            if (Request.QueryString["Source"] != null)
            {
                if (Request.QueryString["Source"].ToString() == "Email")
                {
                    divdateTime.Visible = false;
                    trView.Visible = false;
                    trSave.Visible = true;
                    lnkbtnGrid.Visible = false;
                    if (Request.QueryString["ScheduleId"] != null)
                    {
                        DataSet dscontent = new DataSet();
                        // Table 0 carries the filter values and table 1 the report type. When
                        // table 0 has a row, table 1 needs one too, or the last assignment throws.
                        dscontent = rptEmp.GetEmailSchedulerFilterDetails(Convert.ToInt32(Request.QueryString["ScheduleId"]));
                        if (dscontent.Tables.Count > 0 && dscontent.Tables[0].Rows.Count > 0)
                        {
                            txtEmployeeName.Text = Convert.ToString(dscontent.Tables[0].Rows[0]["EmployeeName"]);
                            ddlEmpCatagory.SelectedValue = Convert.ToString(dscontent.Tables[0].Rows[0]["EmployeeCategory"]);
                            ddlDesignation.SelectedValue = Convert.ToString(dscontent.Tables[0].Rows[0]["DesignationID"]);
                            txtEmployeeId.Text = Convert.ToString(dscontent.Tables[0].Rows[0]["EmployeeID"]);
                            ddlShift.SelectedValue = Convert.ToString(dscontent.Tables[0].Rows[0]["shift"]);
                            ddlGender.SelectedValue = Convert.ToString(dscontent.Tables[0].Rows[0]["Gender"]);
                            ddlEmpType.SelectedValue = Convert.ToString(dscontent.Tables[0].Rows[0]["EmployeeType"]);
                            txtMinWorkHours.Text = Convert.ToString(dscontent.Tables[0].Rows[0]["MinWorkHours"]);
                            Session["EMailParentId"] = Convert.ToString(dscontent.Tables[0].Rows[0]["ParentID"]);
                            rbReportType.SelectedValue = Convert.ToString(dscontent.Tables[1].Rows[0]["ReportType"]);
                        }
                    }
                    else if (Convert.ToString(Session["hdnReportFilters"]) != string.Empty)
                    {
                        // Parses the criteria built by btnSave_Click: comma-separated
                        // "@name=value" pairs, keeping the text after the first '=' up to any
                        // second one. The fixed positions follow the append order there: 0 is
                        // @MinWorkHours, 3 @EmployeeId, 4 @shift, 5 @EmployeeName, 7 and 8
                        // category and type, 12 @ParentId, 13 designation, 14 gender and 15 data
                        // loading. Session holds a StringBuilder, which Convert.ToString turns
                        // into its text.
                        string Filter;
                        Filter = Convert.ToString(Session["hdnReportFilters"]);
                        string[] strsep = new string[50];
                        string[] arr = new string[50];

                        strsep = Filter.Split(',');
                        for (int i = 0; i < strsep.Length; i++)
                        {
                            string[] strnextsep = new string[5];
                            strnextsep = strsep[i].Split('=');
                            arr[i] = strnextsep[1];

                        }


                        txtMinWorkHours.Text = arr[0].ToString();
                        ddlShift.SelectedValue = arr[4].ToString();
                        // btnSave_Click replaced commas inside names and ids with "~" so they
                        // would not break the split above; this turns them back into commas.
                        txtEmployeeName.Text = arr[5].ToString().Replace("~", ",");
                        txtEmployeeId.Text = arr[3].ToString().Replace("~", ",");
                        ddlEmpCatagory.SelectedValue = arr[7].ToString();
                        ddlEmpType.SelectedValue = arr[8].ToString();
                        ddlDesignation.SelectedValue = Convert.ToString(arr[13]);
                        ddlGender.SelectedValue = Convert.ToString(arr[14]);
                        ddlDataLoading.SelectedValue = arr[15].ToString();
                        Session["EMailParentId"] = Convert.ToString(arr[12]);
                        rbReportType.SelectedValue = Convert.ToString(Session["ReportType"]);
                    }
                }
            }
            else
            {
                divdateTime.Visible = true;
                trView.Visible = true;
                trSave.Visible = false;
            }

            // A schedule id makes the client-side GethiddenValue run once the page has loaded.
            if (Request.QueryString["ScheduleId"] != null)
            {
                string script = "<script language='javascript' type='text/javascript'>";
                script = script + "GethiddenValue();";

                script = script + " </script>";

                this.RegisterStartupScript("setScript", script);

            }
            // Clears any parent level held in session. Later Convert.ToInt16 calls on the missing
            // value yield 0, so reports start with no parent level.
            if (Session["parentLevelId"] != null || Convert.ToInt16(Session["parentLevelId"]) != 0)
            {
                Session["parentLevelId"] = null;
            }


            Hidden1.Value = Convert.ToString(Session["IDateFormat"]);

            // Attached only on the first request. LB_PreRender copies each designation text into
            // its title attribute just before rendering.
            ddlDesignation.PreRender += new EventHandler(LB_PreRender);

            // The default range runs from the first day of the current month to today, both
            // formatted with Session["MDateFormat"]. That key must be set, or ToString throws.
            txtFromDate.Text = Convert.ToDateTime(objCommon.CurrentMonthStartDate()).ToString(Session["MDateFormat"].ToString());
            txtToDate.Text = Convert.ToDateTime(DateTime.Now.ToShortDateString()).ToString(Session["MDateFormat"].ToString());
        }
        else
        {
            // Postbacks repeat the email-mode visibility, so the same panels stay shown or hidden
            // as on the first request.
            if (Request.QueryString["Source"] != null)
            {
                if (Request.QueryString["Source"].ToString() == "Email")
                {
                    divdateTime.Visible = false;
                    trView.Visible = false;
                    trSave.Visible = true;
                }
            }
            else
            {
                divdateTime.Visible = true;
                trView.Visible = true;
                trSave.Visible = false;
            }
        }

        // Caches the individual-user check in ViewState, so the group lookup runs only on the
        // first request for this page.
        if (this.ViewState["vsintIndividualUser"] != null)
        {
            intIndividualUser = Convert.ToInt16(this.ViewState["vsintIndividualUser"]);
        }
        else
        {
            intIndividualUser = objCheckUser.CheckIndividualUser(Convert.ToString(Session["UserGroupName"]));
            this.ViewState["vsintIndividualUser"] = intIndividualUser;
        }

        if (intIndividualUser >= 1)
        {
            //Clear all controls added to the placeholder
            PlaceHolderMonthlyAttendance.Controls.Clear();
            divEmployeeDetails.Visible = false;
        }

        // Recomputed on every request from the text boxes, so later handlers see the dates
        // currently typed rather than those from the first load.
        gstrDateFormat = Convert.ToString(Session["MDateFormat"]);
        strFromdate = txtFromDate.Text;
        strFromdate = objCommon.DateConvertion(gstrDateFormat, strFromdate);

        strTodate = txtToDate.Text;
        strTodate = objCommon.DateConvertion(gstrDateFormat, strTodate);

        // Page_PreInit switched to this master page when any Source value was given; the popup
        // then drops the header.
        if (Page.MasterPageFile.ToString() == "TA_Popup_Report_MasterPage.master")
        {
            conHeader.Visible = false;
        }
        // divCustom is hidden by default. Package 156 shows it, disables the second report type
        // item and hides divproducts.
        divCustom.Style.Add("display", "none");
        if (Convert.ToString(Session["packageID"]) != "" && Convert.ToString(Session["packageID"]) == "156")
        {
            rbReportType.Items[1].Enabled = false;
            divCustom.Style.Add("display", "");
            divproducts.Style.Add("display", "none");
        }

        // A grid's DataSource is not kept across requests, so the DataSet saved by LoadReport is
        // reattached for sorting, filtering and export postbacks. Passing false means an active
        // daily layout is only restyled, not rearranged.
        if (Session["MonthlyAttendanceGrid"] != null)
        {

            gvData.DataSource = (DataSet)Session["MonthlyAttendanceGrid"];
            ShowDailyStatusColumns(false);

        }

        // Type "0" only enables the grid button. Type "4" leaves View as the only action. Every
        // other type shows the grid, view and export buttons.
        if (rbReportType.SelectedValue == "0")
        {
            lnkbtnGrid.Enabled = true;
        }
        else if (rbReportType.SelectedValue == "4")
        {
            lnkbtnGrid.Visible = false;
            btn_View.Visible = true;
            btn_Export.Visible = false;
        }
        else
        {
            lnkbtnGrid.Visible = true;
            btn_View.Visible = true;
            btn_Export.Visible = true;
        }

    }

    /// <summary>
    /// The master page can be changed only in PreInit, so any Source query value must be handled
    /// here rather than in Page_Load.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if ((Request.QueryString["Source"] != null))
        {
            Page.MasterPageFile = "TA_Popup_Report_MasterPage.master";
        }
    }
    /// <summary>
    /// Binds the shift list for the user group, first renaming the "No Shift" row to its localized
    /// caption. "All" with value 0 is inserted after DataBind, which would otherwise replace it, so
    /// it always ends up first; with no rows it is the only item. commonfieldsAndValues reads the
    /// value with Convert.ToInt32.
    /// </summary>
    public void BindShift()
    {
        ShiftEvenData objShift = new ShiftEvenData();
        DataSet dsShift = new DataSet();
        dsShift = objShift.SelectShift(Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["LevelRights"]), 0);
        ListItem lstShift;
        foreach (DataRow r in dsShift.Tables[0].Rows)
        {
            switch (Convert.ToString(r["Shift_Name"]))
            {
                case "No Shift":
                    r["Shift_Name"] = rm.GetString("Caption_NoShift", ci);
                    break;
            }
        }
        if (dsShift.Tables[0].Rows.Count > 0)
        {
            ddlShift.DataSource = dsShift;
            ddlShift.DataTextField = "Shift_Name";
            ddlShift.DataValueField = "Shift_Id";
            ddlShift.DataBind();
        }
        lstShift = new ListItem();
        lstShift.Value = "0";
        lstShift.Text = rm.GetString("ExportData_All", ci);
        ddlShift.Items.Insert(0, lstShift);
        BindTitle(ddlShift); //binding tooltip
    }
    /// <summary>
    /// Sets each item's title attribute to its text, so long names can be read as a browser
    /// tooltip.
    /// </summary>
    private void BindTitle(DropDownList ddl)
    {
        foreach (ListItem item in ddl.Items)
        {
            item.Attributes.Add("title", item.Text);
        }

    }
    /// <summary>
    /// Binds only when the first table has rows; otherwise the markup items stay. The DataSet is
    /// disposed once DataBind has copied the items. A null result also skips the tooltips.
    /// </summary>
    private void BindDesignation()
    {
        DataSet ds = new DataSet();
        ds = objEmployee.select_CommonDesignation();
        if (ds != null)
        {


            if (ds.Tables[0].Rows.Count > 0)
            {
                ddlDesignation.DataSource = ds;
                ddlDesignation.DataTextField = "TitleName";
                ddlDesignation.DataValueField = "TitleId";
                ddlDesignation.DataBind();
            }
            ds.Dispose();
            BindTitle(ddlDesignation);   //binding tooltip
        }
    }

    /// <summary>
    /// Binds categories and then types the same way, each only when its query returns rows; the
    /// empty string argument is passed unchanged to both lookups.
    /// </summary>
    private void BindingEmployeeCategoryandType()
    {
        DataSet ds = new DataSet();
        ds = objEmployee.SelectCategoryDetailsEmployee("");
        if (ds != null)
        {


            if (ds.Tables[0].Rows.Count > 0)
            {
                ddlEmpCatagory.DataSource = ds;
                ddlEmpCatagory.DataTextField = "CategoryName";
                ddlEmpCatagory.DataValueField = "CategoryId";
                ddlEmpCatagory.DataBind();
            }
            ds.Dispose();
            BindTitle(ddlEmpCatagory);   //binding tooltip
        }
        DataSet dsType = new DataSet();
        dsType = objEmployee.SelectTypeDetailsEmployee("");
        if (dsType != null)
        {

            if (dsType.Tables[0].Rows.Count > 0)
            {
                ddlEmpType.DataSource = dsType;
                ddlEmpType.DataTextField = "TypeName";
                ddlEmpType.DataValueField = "TypeId";
                ddlEmpType.DataBind();

            }
            dsType.Dispose();
            BindTitle(ddlEmpType);   //binding tooltip
        }
    }

    /// <summary>
    /// Accepts a From date of today or earlier by taking the whole-day difference from today. Today
    /// gives 0 and yesterday gives -1, both valid; tomorrow gives 1 and shows a message. A parse
    /// failure is caught and leaves e.IsValid as the validator set it before the call.
    /// </summary>
    public void ValidateFromDate(object s, ServerValidateEventArgs e)
    {
        try
        {
            strFromdate = txtFromDate.Text;
            gstrDateFormat = Convert.ToString(Session["MDateFormat"]);
            strFromdate = objCommon.DateConvertion(gstrDateFormat, strFromdate);

            DateTime dt = Convert.ToDateTime(System.DateTime.Today.Date);
            DateTime dtDate = System.DateTime.Parse(strFromdate);
            TimeSpan dtResult = dtDate.Subtract(dt);
            int intDays = dtResult.Days;
            if (intDays <= 0)
            {
                e.IsValid = true;
            }
            else
            {
                Message(rm.GetString("Alert_EnterValidFromDate", ci));
                e.IsValid = false;
            }

        }
        catch
        {
        }
    }
    /// <summary>
    /// Same rule as ValidateFromDate, applied to the To date: the whole-day difference from today
    /// must be zero or negative.
    /// </summary>
    public void ValidateToDate(object s, ServerValidateEventArgs e)
    {
        try
        {
            gstrDateFormat = Convert.ToString(Session["MDateFormat"]);

            strTodate = txtToDate.Text;
            strTodate = objCommon.DateConvertion(gstrDateFormat, strTodate);

            DateTime dt = Convert.ToDateTime(System.DateTime.Today.Date);
            DateTime dtDate = System.DateTime.Parse(strTodate);
            TimeSpan dtResult = dtDate.Subtract(dt);
            int intDays = dtResult.Days;
            if (intDays <= 0)
            {
                e.IsValid = true;
            }
            else
            {
                Message(rm.GetString("Alert_EnterValidToDate", ci));
                e.IsValid = false;
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Valid when To is the same day as From or later. From on the 5th and To on the 3rd give -2
    /// and fail. Conversion or parse failures are swallowed, as in the other validators.
    /// </summary>
    public void CompareDate(object s, ServerValidateEventArgs e)
    {
        try
        {
            strFromdate = txtFromDate.Text;
            strTodate = txtToDate.Text;

            gstrDateFormat = Convert.ToString(Session["MDateFormat"]);

            strTodate = objCommon.DateConvertion(gstrDateFormat, strTodate);
            strFromdate = objCommon.DateConvertion(gstrDateFormat, strFromdate);

            DateTime dtTo = System.DateTime.Parse(strTodate);
            DateTime dtFrom = System.DateTime.Parse(strFromdate);

            TimeSpan dtResult = dtTo.Subtract(dtFrom);
            int intDays = dtResult.Days;
            if (intDays >= 0)
            {
                e.IsValid = true;
            }
            else
            {
                Message(rm.GetString("Msg_SelectvaliddatecomparewithFromdate", ci));
                e.IsValid = false;
            }

        }
        catch
        {
        }
    }
    #endregion

    #region UserDefinedFunctions

    private void LoadStrings(System.Globalization.CultureInfo ci)
    {
        lblFilter.Text = rm.GetString("lblFilter", ci);
        btn_View.Text = "&nbsp;&nbsp;" + rm.GetString("btn_View", ci);
        lblMonthlyAttendanceReport.Text = rm.GetString("Reports_MonthlyAttendance_MonthlyAttendanceReport", ci);
        lblEmployeeName.Text = rm.GetString("email_EmployeeName", ci);
        lblEmployeeId.Text = rm.GetString("email_EmployeeId", ci);
        lblEmpCategory.Text = rm.GetString("Master_Category", ci);
        lblEmpType.Text = rm.GetString("Master_Type", ci);
        lblTimePeriod.Text = rm.GetString("Reports_TimePeriod", ci);
        lblFrom.Text = rm.GetString("email_FromDate", ci);
        lblTo.Text = rm.GetString("email_ToDate", ci);
        lblMinimumWorkHours.Text = rm.GetString("Report_Minimum_Work_Hours", ci);
        lblEmpSwipe.Text = rm.GetString("TerminalDataType_Card_No", ci);
        reqFromDate.ErrorMessage = rm.GetString("Alert_PleaseselectFromDate", ci);
        reqToDate.ErrorMessage = rm.GetString("Alert_PleaseselectToDate", ci);
        ddlEmpCatagory.Items[0].Text = rm.GetString("Select", ci);
        ddlEmpType.Items[0].Text = rm.GetString("Select", ci);
        lblDesignation.Text = rm.GetString("EmployeeMaster_Designation", ci);
        lblGender.Text = rm.GetString("EmployeeMaster_Gender", ci);
        ddlGender.Items[0].Text = rm.GetString("Caption_Both", ci);
        ddlGender.Items[1].Text = rm.GetString("rbtn_EmployeeMaster_Male", ci);
        ddlGender.Items[2].Text = rm.GetString("rbtn_EmployeeMaster_Female", ci);
        ddlDesignation.Items[0].Text = rm.GetString("ExportData_All", ci);
        lblShift.Text = rm.GetString("Menu_Reports_Shift", ci);
        btnSave.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Save", ci);
        btnBack.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Cancel", ci);
        lblReportType.Text = rm.GetString("MonthlyAttendanceReportType", ci);
        lblDateFilter.Text = rm.GetString("lbl_DateFilter", ci);
        rbCustom.Text = rm.GetString("rb_Custom", ci);
        rbpreviousMonth.Text = rm.GetString("rb_PreviousMonth", ci);
        rbpreviousweek.Text = rm.GetString("rb_PreviousWeek", ci);
        rbThisMonth.Text = rm.GetString("rb_ThisMonth", ci);
        rbThisweek.Text = rm.GetString("rb_ThisWeek", ci);
        lblShift.Text = rm.GetString("Menu_Reports_Shift", ci);
        lblDataloading.Text = rm.GetString("EmployeeInOutReportType", ci);
        rbReportType.Items[0].Text = rm.GetString("lbl_Vertical", ci);
        rbReportType.Items[1].Text = rm.GetString("lbl_Horizontal", ci);
        btn_Export.Text = "&nbsp;&nbsp;" + rm.GetString("btn_ExporttoExcel", ci);

        ddlDataLoading.Items[0].Text = rm.GetString("ExportData_All", ci);
    }
    /// <summary>
    /// Uses the rights cached in ViewState, or loads those for menu 40 and the session's user
    /// group. The View button shows when viewPrv is null or 1. An empty result redirects to the
    /// landing page, which ends the response.
    /// </summary>
    private void UserRights()
    {
       if (ViewState["vsUserRights"] != null)
       {
               ds_Checkuser = (DataSet)ViewState["vsUserRights"];
       }
       else
       {
               ds_Checkuser = objCheckUser.checkRights(40, Convert.ToInt32(Session["userGroup_Id"]), "viewPrv");
       }
        if (ds_Checkuser.Tables[0].Rows.Count > 0)
        {
            ViewState["vsUserRights"] = ds_Checkuser;
            if (ds_Checkuser.Tables[0].Rows[0]["viewPrv"] == DBNull.Value || Convert.ToInt32(ds_Checkuser.Tables[0].Rows[0]["viewPrv"]) == 1)
            {
                btn_View.Visible = true;
            }
            else
            {
                btn_View.Visible = false;
            }
        }
        else
        {
            Response.Redirect("ReportsLandingPage.aspx");
        }

    }

    /// <summary>
    /// Runs at PreRender, after any rebinding during the request, so the title attributes match the
    /// final item texts.
    /// </summary>
    private void LB_PreRender(object sender, EventArgs e)
    {
        foreach (ListItem item in ddlDesignation.Items)
        {
            item.Attributes.Add("title", item.Text);
        }
    }
    /// <summary>
    /// Copies the filter controls into fields for getAttendanceData and LoadReport, and must run
    /// after Page_Load has converted the dates. Blank date boxes leave dtFrom/dtTo empty. An
    /// individual user reports only on the session employee code, with name and level blank. Other
    /// users get the typed name and id, employeeName with single quotes doubled, and Level from the
    /// organization node lookup.
    /// </summary>
    private void commonfieldsAndValues()
    {
        if (txtFromDate.Text != "")
        {
            dtFrom = strFromdate;
        }
        if (txtToDate.Text != "")
        {
            dtTo = strTodate;
        }
        shift = Convert.ToInt32(ddlShift.SelectedValue);
        if (intIndividualUser >= 1)
        {
            empName = string.Empty;
            Level = string.Empty;
            empId = Convert.ToString(Session["EmployeeCodeId"]);
        }
        else
        {
            empName = Convert.ToString(txtEmployeeName.Text);
            empId = Convert.ToString(txtEmployeeId.Text.Trim());
            employeeName = txtEmployeeName.Text.Replace("'", "''");
            Level = rptcommon.getNodes(Convert.ToInt16(Session["parentLevelId"]), Convert.ToString(Session["LevelRights"]));
        }

        // "False" forces employee auto id 0; any other value takes Session["EmpAutoID"]; a missing
        // key keeps the previous value.
        if (Session["ReportsBasedOn"] != null)
        {
            switch (Convert.ToString(Session["ReportsBasedOn"]))
            {
                case "False":
                    strEmpAutoId = "0";
                    break;
                default:
                    strEmpAutoId = Convert.ToString(Session["EmpAutoID"]);
                    break;
            }
        }

        strSwipeCard = txtSwipeCard.Text.ToString().Trim().Replace("'", "''");

        MinWorkHours = Convert.ToString(txtMinWorkHours.Text);
    }
    /// <summary>
    /// Chooses the data call by report type. "0" and "2" use Proc_TA_RptMonthlyAttendance, or a
    /// package-specific method for package 161 that gets the quote-doubled name. "3" uses the same
    /// procedure and "4" the break-hours one. Any other value, such as "1", uses the detail method,
    /// which reads the auto id from session as Int32 rather than using strEmpAutoId. The dropdown
    /// values go through Convert.ToInt32, so they must be numeric.
    /// </summary>
    private DataSet getAttendanceData()
    {
        DataSet ds = new DataSet();
        if (rbReportType.SelectedValue == "0" || rbReportType.SelectedValue == "2")
        {
             if (Convert.ToString(Session["packageID"]) != "" && Convert.ToString(Session["packageID"]) == "161")
            {
                    ds = rptEmp.SelectMonthlyAttendance_Torveza(MinWorkHours, dtFrom, dtTo, employeeName, Level, empId, Convert.ToInt32(ddlEmpCatagory.SelectedValue), Convert.ToInt32(ddlEmpType.SelectedValue), Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["GradeLevel"]), strSwipeCard, Convert.ToInt16(Session["parentLevelId"]), Convert.ToInt32(ddlDesignation.SelectedValue), ddlGender.SelectedValue, shift, Convert.ToInt32(ddlDataLoading.SelectedValue), Convert.ToInt64(strEmpAutoId),0);

             }
             else
             {
                 ds = rptEmp.SelectMonthlyAttendanceReport("Proc_TA_RptMonthlyAttendance", MinWorkHours, dtFrom, dtTo, empName, Level, empId, Convert.ToInt32(ddlEmpCatagory.SelectedValue), Convert.ToInt32(ddlEmpType.SelectedValue), Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["GradeLevel"]), strSwipeCard, Convert.ToInt16(Session["parentLevelId"]), Convert.ToInt32(ddlDesignation.SelectedValue), ddlGender.SelectedValue, shift, Convert.ToInt32(ddlDataLoading.SelectedValue), Convert.ToInt64(strEmpAutoId), 0);
             }
            
        }
        else if (rbReportType.SelectedValue == "3")
        {
            ds = rptEmp.SelectMonthlyAttendanceReport("Proc_TA_RptMonthlyAttendance", MinWorkHours, dtFrom, dtTo, empName, Level, empId, Convert.ToInt32(ddlEmpCatagory.SelectedValue), Convert.ToInt32(ddlEmpType.SelectedValue), Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["GradeLevel"]), strSwipeCard, Convert.ToInt16(Session["parentLevelId"]), Convert.ToInt32(ddlDesignation.SelectedValue), ddlGender.SelectedValue, shift, Convert.ToInt32(ddlDataLoading.SelectedValue), Convert.ToInt64(strEmpAutoId), 0);
        }
        else if (rbReportType.SelectedValue == "4")
        {
            ds = rptEmp.SelectMonthlyAttendanceReport("Proc_TA_RptMonthlyAttendanceBreakHours", MinWorkHours, dtFrom, dtTo, empName, Level, empId, Convert.ToInt32(ddlEmpCatagory.SelectedValue), Convert.ToInt32(ddlEmpType.SelectedValue), Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["GradeLevel"]), strSwipeCard, Convert.ToInt16(Session["parentLevelId"]), Convert.ToInt32(ddlDesignation.SelectedValue), ddlGender.SelectedValue, shift, Convert.ToInt32(ddlDataLoading.SelectedValue), Convert.ToInt64(strEmpAutoId), 0);
        }
        else
        {
            ds = rptEmp.SelectMonthlyAttendanceDetailReport(MinWorkHours, dtFrom, dtTo, employeeName, Level, empId, Convert.ToInt32(ddlEmpCatagory.SelectedValue), Convert.ToInt32(ddlEmpType.SelectedValue), Convert.ToString(Session["UserGroupName"]), Convert.ToString(Session["GradeLevel"]), strSwipeCard, Convert.ToInt16(Session["parentLevelId"]), Convert.ToInt32(ddlDesignation.SelectedValue), ddlGender.SelectedValue, shift, Convert.ToInt32(ddlDataLoading.SelectedValue), Convert.ToInt32(Session["EmpAutoID"]));
        }
        return ds;
    }
    /// <summary>
    /// isgrid 0 sends types "0" and "2" to the report viewer window instead of the grid.
    /// </summary>
    protected void btn_View_Click(object sender, System.EventArgs e)
    {
        BindDataToReport("View", 0);
    }
    /// <summary>
    /// Shared by the View, Export, Grid and Daily buttons: whichBtn chooses between showing and
    /// exporting, and isgrid chooses between the grid and the viewer window. Nothing runs unless
    /// validation passed.
    /// </summary>
    private void BindDataToReport(string whichBtn, int isgrid)
    {
        if (Page.IsValid)
        {
            DataSet ds = new DataSet();
            // The horizontal layout has one column per day, up to 31 (see fillCells), so the
            // inclusive range is capped. The 1st to the 31st gives 30 + 1 = 31 and passes. The 1st
            // to the 1st of the next month, across a 31-day month, gives 32 and is refused.
            if (rbReportType.SelectedValue == "1")
            {
                gstrDateFormat = Convert.ToString(Session["MDateFormat"]);
                string starDate = txtFromDate.Text.Trim();
                string enndDate = txtToDate.Text.Trim();
                starDate = objCommon.DateConvertion(gstrDateFormat, starDate);
                enndDate = objCommon.DateConvertion(gstrDateFormat, enndDate);
                DateTime dtFrom = Convert.ToDateTime(starDate);
                DateTime fromdt = dtFrom.Date;
                DateTime todt = DateTime.Parse(enndDate);
                TimeSpan dtResult;
                dtResult = todt.Subtract(fromdt);
                int intDays = dtResult.Days;
                intDays = intDays + 1;
                if (intDays > 31)
                {
                    Message("Selected Date range should not exceed 31 Days");
                    return;
                }
            }
            commonfieldsAndValues();
            ds = getAttendanceData();
            // Checks the table named "Table", the default name for the first table a data adapter
            // fills. A missing table or an empty one stops with a no-record message.
            if (ds.Tables["Table"] == null || ds.Tables["Table"].Rows.Count == 0)
            {
                Message(rm.GetString("Alert_Thereisnorecord", ci));
                return;
            }
            switch (whichBtn)
            {
                case "View":
                    LoadReport(ds, isgrid);
                    break;
                case "Export":
                    // Types "0" and "2" leave through Excel_Export.aspx with the trimmed DataSet
                    // in session. "1" builds an NPOI sheet here. "3" and "4" fall through without
                    // exporting.
                    switch (rbReportType.SelectedValue)
                    {
                        case "0":
                        case "2":
                            removeUnWantedFields(ds);
                            replaceName(ds);
                            if (rbReportType.SelectedValue == "2")
                            {
                                if (ds.Tables[0].Columns.Contains("secondsession"))
                                {
                                    ds.Tables[0].Columns.Remove("secondsession");
                                }
                            }
                            Session.Add("Export_ExcelData", ds);
                            Response.Redirect("Excel_Export.aspx?ReportName=Monthly Attendance&FrmDate=" + Convert.ToString(txtFromDate.Text) + "&toDate=" + Convert.ToString(txtToDate.Text));
                            break;
                        case "1":
                            ExportToExcelHorizontal(ds);
                            break;
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// hdnRemve holds comma-separated column names chosen on the client; each one found in table 0
    /// is removed, and unknown names are ignored. When table 1 has level details, the three level
    /// columns are added to table 0 and filled by position: row j of table 1 goes to row j of table
    /// 0, which must have at least as many rows. With hdnRemve empty, only AcceptChanges runs.
    /// </summary>
    private void removeUnWantedFields(DataSet dsEmp)
    {
        if (Convert.ToString(hdnRemve.Value) != "")
        {
            string Remove = Convert.ToString(hdnRemve.Value);
            string[] RemoveColumns;
            RemoveColumns = Remove.Split(',');
            for (int i = 0; i < RemoveColumns.Length; i++)
            {
                if (dsEmp.Tables[0].Columns.Contains(RemoveColumns[i]))
                {
                    dsEmp.Tables[0].Columns.Remove(RemoveColumns[i]);
                }
            }

            if (dsEmp.Tables[1].Columns.Contains("Level1Details"))
            {

                if (!dsEmp.Tables[0].Columns.Contains("Level1Details"))
                {
                    dsEmp.Tables[0].Columns.Add("Level1Details");
                }
                if (!dsEmp.Tables[0].Columns.Contains("Level2Details"))
                {
                    dsEmp.Tables[0].Columns.Add("Level2Details");
                }
                if (!dsEmp.Tables[0].Columns.Contains("Level3Details"))
                {
                    dsEmp.Tables[0].Columns.Add("Level3Details");
                }
                int count = 0;
                for (int j = 0; j < dsEmp.Tables[1].Rows.Count; j++)
                {
                    foreach (DataColumn column in dsEmp.Tables[1].Columns)
                    {
                        dsEmp.Tables[0].Rows[count]["Level1Details"] = dsEmp.Tables[1].Rows[j]["Level1Details"];
                        dsEmp.Tables[0].Rows[count]["Level2Details"] = dsEmp.Tables[1].Rows[j]["Level2Details"];
                        dsEmp.Tables[0].Rows[count]["Level3Details"] = dsEmp.Tables[1].Rows[j]["Level3Details"];
                    }
                    count++;
                }

            }
        }
        dsEmp.AcceptChanges();
    }

    /// <summary>
    /// Renames the BRANCHNAME column to "Department" for the exported header; the data itself is
    /// unchanged.
    /// </summary>
    private void replaceName(DataSet dsEmp)
    {
        if (dsEmp.Tables[0].Columns.Contains("BRANCHNAME"))
        {
            dsEmp.Tables[0].Columns["BRANCHNAME"].ColumnName = "Department";
        }
    }
    /// <summary>
    /// For "0" and "2" with grid 1, the data is bound to gvData. Every other path stores it in
    /// session under a key per type and opens TA_UI_Report_ReportViewer.aspx in a new window with
    /// the filters in the query string. UrlValue encodes the text values; numeric ones are added as
    /// they are.
    /// </summary>
    private void LoadReport(DataSet dsEmp, int grid)
    {
        switch (rbReportType.SelectedValue)
        {
            case "0":
            case "2":
                if (grid == 1)
                {
                    gvData.Visible = true;
                    btnCustWindow.Visible = true;
                    lnkbtnpdf.Visible = true;
                    lnktbnexcel.Visible = true;
                    lnbtnClear.Visible = true;
                    lblmanual.Visible = true;
                    lnkbtnCSV.Visible = false;
                    lnkbtnCollapse.Visible = true;
                    lnkbtnExpand.Visible = true;
                    // The daily columns must exist in the table before DataBind, so the grid
                    // columns for them have data.
                    AddDailyStatusColumns(dsEmp.Tables[0]);
                    gvData.DataSource = dsEmp;
                    gvData.DataBind();
                    if (!DailyStatusRequested()) { ShowDailyStatusColumns(); }
                    gvData.SearchPanelFilter = "";
                    gvData.SettingsText.Title = "Monthly Attendance Report - " + txtFromDate.Text + " To " + txtToDate.Text;
                    ApplyLayout(0);
                    // These columns are hidden by their position in gvData.Columns, so adding or
                    // reordering grid columns in the markup changes which ones are hidden. Package
                    // 161 keeps them all.
                    if (!(Convert.ToString(Session["packageID"]) != "" && Convert.ToString(Session["packageID"]) == "161"))
                    {
                        gvData.Columns[6].Visible = false;
                        gvData.Columns[7].Visible = false;
                        gvData.Columns[8].Visible = false;
                        gvData.Columns[9].Visible = false;
                        gvData.Columns[10].Visible = false;
                        gvData.Columns[11].Visible = false;
                        gvData.Columns[12].Visible = false;
                        gvData.Columns[13].Visible = false;
                        gvData.Columns[14].Visible = false;
                        gvData.Columns[15].Visible = false;
                        gvData.Columns[17].Visible = false;

                    }
                    if (rbReportType.SelectedValue == "2")
                    {
                        gvData.Columns[24].Visible = false;
                    }
                    // In daily mode this rearranges and restyles the grid; otherwise it hides the
                    // daily columns again.
                    ShowDailyStatusColumns(true);
                    if (Convert.ToString(Session["packageID"]) != "" && Convert.ToString(Session["packageID"]) == "156")
                    {
                        DisableControls();
                    }
                    // Saved so Page_Load can reattach the data on later postbacks.
                    Session["MonthlyAttendanceGrid"] = dsEmp;
                }
                else
                {
                    Session["MonthlyAttendanceVertical"] = dsEmp;
                    // Iscustomizedrpt is 0 when the first option of rdbtnReport is selected and 1
                    // otherwise.
                    OpenreportViewer("window.open('TA_UI_Report_ReportViewer.aspx?isStraightReport="+ rbReportType.SelectedValue + "&Iscustomizedrpt="+ (rdbtnReport.Items[0].Selected ? 0 : 1) + "&ReportName=MonthlyAttendance&MonthlydataLoadingVer=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + "&dtFrom=" + UrlValue(dtFrom) + "&dtTo=" + UrlValue(dtTo) + "&empid=" + UrlValue(empId) + "&shft=" + shift + "&EmpName=" + UrlValue(employeeName) + "&Level=" + UrlValue(Level) + "&EmpCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + "&EmpType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + "&ParentLevelId=" + Convert.ToInt16(Session["parentLevelId"]) + "&UserGroupName=" + UrlValue(Convert.ToString(Session["UserGroupName"])) + "&GradeLevel=" + UrlValue(Convert.ToString(Session["GradeLevel"])) + "&MinWorkHours=" + UrlValue(MinWorkHours) + "&SwipeCard=" + UrlValue(strSwipeCard) + "&Designation=" + Convert.ToInt32(ddlDesignation.SelectedValue) + "&Gender=" + UrlValue(ddlGender.SelectedValue) + "','','left=10px, top=60px, width=1000px, height=600px, scrollbars=yes, status=no, resizable=yes');");
                }
                break;
            case "1":
                Session["MonthlyAttendanceHorizontal"] = dsEmp;
                OpenreportViewer("window.open('TA_UI_Report_ReportViewer.aspx?ReportName=MonthlyAttendanceDetail&MonthlydataLoadingVer=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + "&dtFrom=" + UrlValue(dtFrom) + "&dtTo=" + UrlValue(dtTo) + "&empid=" + UrlValue(empId) + "&shft=" + shift + "&EmpName=" + UrlValue(employeeName) + "&Level=" + UrlValue(Level) + "&EmpCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + "&EmpType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + "&ParentLevelId=" + Convert.ToInt16(Session["parentLevelId"]) + "&UserGroupName=" + UrlValue(Convert.ToString(Session["UserGroupName"])) + "&GradeLevel=" + UrlValue(Convert.ToString(Session["GradeLevel"])) + "&MinWorkHours=" + UrlValue(MinWorkHours) + "&SwipeCard=" + UrlValue(strSwipeCard) + "&Designation=" + Convert.ToInt32(ddlDesignation.SelectedValue) + "&Gender=" + UrlValue(ddlGender.SelectedValue) + "','','left=10px, top=60px, width=1000px, height=600px, scrollbars=yes, status=no, resizable=yes');");
                break;
            case "3":
                Session["MonthlyAttendanceVertical"] = dsEmp;
                OpenreportViewer("window.open('TA_UI_Report_ReportViewer.aspx?isStraightReport=" + rbReportType.SelectedValue + "&Iscustomizedrpt=" + (rdbtnReport.Items[0].Selected ? 0 : 1) + "&ReportName=MonthlyAttendance&MonthlydataLoadingVer=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + "&dtFrom=" + UrlValue(dtFrom) + "&dtTo=" + UrlValue(dtTo) + "&empid=" + UrlValue(empId) + "&shft=" + shift + "&EmpName=" + UrlValue(employeeName) + "&Level=" + UrlValue(Level) + "&EmpCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + "&EmpType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + "&ParentLevelId=" + Convert.ToInt16(Session["parentLevelId"]) + "&UserGroupName=" + UrlValue(Convert.ToString(Session["UserGroupName"])) + "&GradeLevel=" + UrlValue(Convert.ToString(Session["GradeLevel"])) + "&MinWorkHours=" + UrlValue(MinWorkHours) + "&SwipeCard=" + UrlValue(strSwipeCard) + "&Designation=" + Convert.ToInt32(ddlDesignation.SelectedValue) + "&Gender=" + UrlValue(ddlGender.SelectedValue) + "','','left=10px, top=60px, width=1000px, height=600px, scrollbars=yes, status=no, resizable=yes');");
                break;
            case "4":
                // Blanks the other two session keys, then stores the break-hours data under its
                // own key.
                Session["MonthlyAttendanceHorizontal"] ="";
                Session["MonthlyAttendanceVertical"] = "";
                Session["MonthlyAttendanceBreakHours"] = dsEmp;
                OpenreportViewer("window.open('TA_UI_Report_ReportViewer.aspx?isStraightReport=" + rbReportType.SelectedValue + "&Iscustomizedrpt=" + (rdbtnReport.Items[0].Selected ? 0 : 1) + "&ReportName=MonthlyAttendanceBreakHours&MonthlydataLoadingVer=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + "&dtFrom=" + UrlValue(dtFrom) + "&dtTo=" + UrlValue(dtTo) + "&empid=" + UrlValue(empId) + "&shft=" + shift + "&EmpName=" + UrlValue(employeeName) + "&Level=" + UrlValue(Level) + "&EmpCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + "&EmpType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + "&ParentLevelId=" + Convert.ToInt16(Session["parentLevelId"]) + "&UserGroupName=" + UrlValue(Convert.ToString(Session["UserGroupName"])) + "&GradeLevel=" + UrlValue(Convert.ToString(Session["GradeLevel"])) + "&MinWorkHours=" + UrlValue(MinWorkHours) + "&SwipeCard=" + UrlValue(strSwipeCard) + "&Designation=" + Convert.ToInt32(ddlDesignation.SelectedValue) + "&Gender=" + UrlValue(ddlGender.SelectedValue) + "','','left=10px, top=60px, width=1000px, height=600px, scrollbars=yes, status=no, resizable=yes');");
                break;
        }
    }
    /// <summary>
    /// Sets column visibility by position from the rdbtnReport choice. The first option hides
    /// columns 10, 11, 13, 14 and 17; any other shows those and column 16. Called for package 156
    /// after binding and before each grid export.
    /// </summary>
    private void DisableControls()
    {
        if (rdbtnReport.Items[0].Selected)
        {
            gvData.Columns[10].Visible = false;
            gvData.Columns[11].Visible = false;
            gvData.Columns[13].Visible = false;
            gvData.Columns[14].Visible = false;
            gvData.Columns[17].Visible = false;
        }
        else
        {
            gvData.Columns[10].Visible = true;
            gvData.Columns[11].Visible = true;
            gvData.Columns[13].Visible = true;
            gvData.Columns[14].Visible = true;
            gvData.Columns[16].Visible = true;
            gvData.Columns[17].Visible = true;
        }
    }
    /// <summary>
    /// Writes the script straight into the response, ahead of the page's own markup, so window.open
    /// runs as soon as the browser reads it.
    /// </summary>
    private void OpenreportViewer(string redirection)
    {
        string strScript = "";
        strScript = "<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>";
        strScript = strScript + "<meta http-equiv='X-UA-Compatible' content='IE=edge' />";
        strScript = strScript + "<script language='javascript'>";
        strScript = strScript + redirection;
        strScript = strScript + "</script>";
        Response.Write(strScript);
    }
    /// <summary>
    /// Makes a value fit inside a single-quoted JavaScript string that holds a URL. Null becomes
    /// empty, UrlEncode escapes it for the query string, and JavaScriptStringEncode then escapes
    /// quotes and backslashes. For example "a b&amp;c" becomes "a+b%26c".
    /// </summary>
    private static string UrlValue(string value)
    {
        return HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(value ?? string.Empty));
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            string strSwipeCard = "";

            if (Page.IsValid)
            {
                string Level = string.Empty;
                string employeeName = string.Empty;
                string empId = string.Empty;
                int shift = Convert.ToInt32(ddlShift.SelectedValue);
                // An individual user saves only the session employee code; name and level stay
                // empty.
                if (intIndividualUser >= 1)
                {
                    Level = string.Empty;
                    empId = Convert.ToString(Session["EmployeeCodeId"]);
                }
                else
                {
                    empId = Convert.ToString(txtEmployeeId.Text.Trim());
                    employeeName = txtEmployeeName.Text.Replace("'", "''");
                    Level = rptcommon.getNodes(Convert.ToInt16(Session["parentLevelId"]), Convert.ToString(Session["LevelRights"]));
                    if (Level.Contains(","))
                        Level = Level.Replace(",", "~");
                    if (employeeName.Contains(","))
                        employeeName = employeeName.Replace(",", "~");
                    if (empId.Contains(","))
                        empId = empId.Replace(",", "~");
                }

                strSwipeCard = txtSwipeCard.Text.ToString().Trim().Replace("'", "''");

                string minWorkHours = Convert.ToString(txtMinWorkHours.Text);

                StringBuilder selectionCriteria = new StringBuilder();

                switch (rbReportType.SelectedValue)
                {
                    // Types "0" and "2" write 18 pairs ending with @Export. Type "1" writes 17,
                    // ending at @EmpAutoId. Types "3" and "4" write none and save an empty string.
                    case "0":
                    case "2":
                        selectionCriteria.Append("@MinWorkHours=" + minWorkHours + ",");
                        selectionCriteria.Append("@fromDat= Duration_From" + ",");
                        selectionCriteria.Append("@ToDat= Duration_To" + ",");
                        selectionCriteria.Append("@EmployeeId=" + empId + ",");
                        selectionCriteria.Append("@shift=" + shift + ",");
                        selectionCriteria.Append("@EmployeeName=" + employeeName + ",");
                        selectionCriteria.Append("@LevelID=" + Level + ",");
                        selectionCriteria.Append("@employeeCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + ",");
                        selectionCriteria.Append("@employeeType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + ",");
                        selectionCriteria.Append("@UserGroupName=" + Convert.ToString(Session["UserGroupName"]) + ",");
                        selectionCriteria.Append("@GradeLevel=" + Convert.ToString(Session["GradeLevel"]) + ",");
                        selectionCriteria.Append("@EmpSwipeCard=" + strSwipeCard + ",");
                        selectionCriteria.Append("@ParentId=" + Convert.ToInt32(Session["parentLevelId"]) + ",");
                        selectionCriteria.Append("@DesignationID=" + ddlDesignation.SelectedValue + ",");
                        selectionCriteria.Append("@Gender=" + ddlGender.SelectedValue + ",");
                        selectionCriteria.Append("@DataLoading=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + ",");
                        selectionCriteria.Append("@EmpAutoId=0" + ",");
                        selectionCriteria.Append("@Export=" + 0 + "");
                        break;
                    case "1":
                        selectionCriteria.Append("@MinWorkHours=" + minWorkHours + ",");
                        selectionCriteria.Append("@fromDat= Duration_From" + ",");
                        selectionCriteria.Append("@ToDat= Duration_To" + ",");
                        selectionCriteria.Append("@EmployeeId=" + empId + ",");
                        selectionCriteria.Append("@shift=" + shift + ",");
                        selectionCriteria.Append("@EmployeeName=" + employeeName + ",");
                        selectionCriteria.Append("@LevelID=" + Level + ",");
                        selectionCriteria.Append("@employeeCategory=" + Convert.ToInt32(ddlEmpCatagory.SelectedValue) + ",");
                        selectionCriteria.Append("@employeeType=" + Convert.ToInt32(ddlEmpType.SelectedValue) + ",");
                        selectionCriteria.Append("@UserGroupName=" + Convert.ToString(Session["UserGroupName"]) + ",");
                        selectionCriteria.Append("@GradeLevel=" + Convert.ToString(Session["GradeLevel"]) + ",");
                        selectionCriteria.Append("@EmpSwipeCard=" + strSwipeCard + ",");
                        selectionCriteria.Append("@ParentId=" + Convert.ToInt32(Session["parentLevelId"]) + ",");
                        selectionCriteria.Append("@DesignationID=" + ddlDesignation.SelectedValue + ",");
                        selectionCriteria.Append("@Gender=" + ddlGender.SelectedValue + ",");
                        selectionCriteria.Append("@DataLoading=" + Convert.ToInt32(ddlDataLoading.SelectedValue) + ",");
                        selectionCriteria.Append("@EmpAutoId=0" + "");
                        break;

                }

                // Session holds the StringBuilder itself; readers get the text through
                // Convert.ToString.
                Session["hdnReportFilters"] = string.Empty;
                Session["hdnReportFilters"] = selectionCriteria;

                Session["ReportType"] = rbReportType.SelectedValue;
                string strScript = "";
                strScript = "<script language=\"javascript\">";
                // Copies the criteria, report type and parent level into hidden fields of the top
                // window, found by these fixed client ids, then closes the modal that hosts this
                // page. Values are JavaScript-string-encoded for the single-quoted literals.
                strScript = strScript + "{window.top.parent.document.getElementById('ctl00_BodyContentPH_hdnFilters')" + ".value='" + HttpUtility.JavaScriptStringEncode(selectionCriteria.ToString()) + "'; window.top.parent.document.getElementById('ctl00_BodyContentPH_hdnReportType').value='" + HttpUtility.JavaScriptStringEncode(rbReportType.SelectedValue) + "'; window.top.parent.document.getElementById('ctl00_BodyContentPH_hdnCompanyId').value='" + Convert.ToInt32(Session["parentLevelId"]) + "';}";
                strScript = strScript + "parent.$('#myModalReport').modal('hide');";

                strScript = strScript + "</script>";
                Response.Write(strScript);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Creates the title font and five cell styles on the given workbook and assigns them to the
    /// style fields; they are valid only for that workbook's cells. The title is 16 pt bold maroon
    /// and centered. Field headers get thin borders, aqua fill and wrapped white 10 pt bold text.
    /// Details get thin borders and centering; totals get a grey fill and 12 pt bold.
    /// </summary>
    protected void getStyles(HSSFWorkbook workbook)
    {
        pageheaderFont = (HSSFFont)workbook.CreateFont();

        empDetailStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        DetailStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        MainStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        fieldHeaderStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        totalStyle = (HSSFCellStyle)workbook.CreateCellStyle();

        pageheaderFont.Boldweight = (short)FontBoldWeight.Bold;
        pageheaderFont.Color = HSSFColor.Maroon.Index;
        pageheaderFont.FontHeightInPoints = 16;

        MainStyle.SetFont(pageheaderFont);
        MainStyle.Alignment = HorizontalAlignment.Center;

        empDetailStyle.BorderTop = BorderStyle.Thin;
        empDetailStyle.BorderBottom = BorderStyle.Thin;
        empDetailStyle.BorderLeft = BorderStyle.Thin;
        empDetailStyle.BorderRight = BorderStyle.Thin;

        empDetailStyle.Alignment = HorizontalAlignment.Center;
        empDetailStyle.VerticalAlignment = VerticalAlignment.Center;
        empDetailStyle.WrapText = true;

        empDetailStyle.FillPattern = FillPattern.SolidForeground;
        HSSFFont empDetailFont = (HSSFFont)workbook.CreateFont();
        empDetailFont.Boldweight = (short)FontBoldWeight.Bold;
        empDetailFont.Color = HSSFColor.Black.Index;
        empDetailFont.FontHeightInPoints = 12;
        empDetailStyle.SetFont(empDetailFont);

        fieldHeaderStyle.BorderTop = BorderStyle.Thin;
        fieldHeaderStyle.BorderBottom = BorderStyle.Thin;
        fieldHeaderStyle.BorderLeft = BorderStyle.Thin;
        fieldHeaderStyle.BorderRight = BorderStyle.Thin;

        fieldHeaderStyle.Alignment = HorizontalAlignment.Center;
        fieldHeaderStyle.VerticalAlignment = VerticalAlignment.Center;

        fieldHeaderStyle.FillForegroundColor = HSSFColor.Aqua.Index;
        fieldHeaderStyle.WrapText = true;

        fieldHeaderStyle.FillPattern = FillPattern.SolidForeground;
        HSSFFont fieldheaderfont = (HSSFFont)workbook.CreateFont();
        fieldheaderfont.Boldweight = (short)FontBoldWeight.Bold;
        fieldheaderfont.Color = HSSFColor.White.Index;
        fieldheaderfont.FontHeightInPoints = 10;
        fieldHeaderStyle.SetFont(fieldheaderfont);

        DetailStyle.BorderTop = BorderStyle.Thin;
        DetailStyle.BorderBottom = BorderStyle.Thin;
        DetailStyle.BorderLeft = BorderStyle.Thin;
        DetailStyle.BorderRight = BorderStyle.Thin;
        DetailStyle.VerticalAlignment = VerticalAlignment.Center;
        DetailStyle.Alignment = HorizontalAlignment.Center;

        totalStyle.BorderTop = BorderStyle.Thin;
        totalStyle.BorderBottom = BorderStyle.Thin;
        totalStyle.BorderLeft = BorderStyle.Thin;
        totalStyle.BorderRight = BorderStyle.Thin;
        totalStyle.FillPattern = FillPattern.SolidForeground;
        totalStyle.VerticalAlignment = VerticalAlignment.Center;
        totalStyle.FillForegroundColor = HSSFColor.Grey25Percent.Index;
        HSSFFont totalFont = (HSSFFont)workbook.CreateFont();
        totalFont.Boldweight = (short)FontBoldWeight.Bold;
        totalFont.FontHeightInPoints = 12;
        totalStyle.SetFont(totalFont);
    }
    /// <summary>
    /// Closes the modal from the client once the page loads, without saving.
    /// </summary>
    protected void btnBack_Click(object sender, EventArgs e)
    {
        string strScript = "<script language='javascript'>";
        strScript = strScript + "parent.$('#myModalReport').modal('hide');";
        strScript = strScript + "</script>";

        Page.RegisterStartupScript("close report window", strScript);

    }
    /// <summary>
    /// The flag lives in ViewState, so daily mode stays on for later postbacks until
    /// lnkbtnGrid_Click clears it.
    /// </summary>
    protected void lnkbtnDaily_Click(object sender, EventArgs e)
    {
        ViewState["DailyStatus"] = "1";
        BindDataToReport("View", 1);
    }
    protected void btn_Export_Click(object sender, System.EventArgs e)
    {
        BindDataToReport("Export", 0);
    }
    /// <summary>
    /// Passes the employees in the current report to the consolidated attendance page. The
    /// converted dates must parse, and To must not be before From. Distinct, non-blank EMPLOYEE_ID
    /// values are collected in first-seen order, so rows E1, E2, E1 and a blank give "E1,E2". A
    /// result without that column yields no codes and the no-record message.
    /// </summary>
    protected void lnkbtnConsolidated_Click(object sender, System.EventArgs e)
    {
        if (!Page.IsValid) { return; }

        commonfieldsAndValues();

        DateTime from;
        DateTime to;
        if (!DateTime.TryParse(strFromdate, out from) || !DateTime.TryParse(strTodate, out to) || to < from)
        {
            Message("Select a valid From and To date.");
            return;
        }

        DataSet dsEmp = getAttendanceData();
        List<string> codes = new List<string>();
        if (dsEmp != null && dsEmp.Tables.Count > 0 && dsEmp.Tables[0].Columns.Contains("EMPLOYEE_ID"))
        {
            foreach (DataRow row in dsEmp.Tables[0].Rows)
            {
                string eid = Convert.ToString(row["EMPLOYEE_ID"]).Trim();
                if (eid != "" && !codes.Contains(eid)) { codes.Add(eid); }
            }
        }
        if (codes.Count == 0)
        {
            Message(rm.GetString("Alert_Thereisnorecord", ci));
            return;
        }

        Session["ZohoConsolidated_Employees"] = string.Join(",", codes.ToArray());
        Session["ZohoConsolidated_From"] = from.Date;
        Session["ZohoConsolidated_To"] = to.Date;
        // Passing false and then calling CompleteRequest ends the request without the thread abort
        // a plain Response.Redirect raises.
        Response.Redirect("TA_UI_Report_ZohoConsolidatedAttendance.aspx?src=monthly", false);
        Context.ApplicationInstance.CompleteRequest();
    }
    /// <summary>
    /// Builds an .xls file with NPOI for the horizontal layout; empDetailStyle here is a local that
    /// hides the field. Rows are an optional company header and the title, each merged over columns
    /// 0-21, then an empty row. After that comes a nine-row block per data row: details, date,
    /// attendance, shift, in, out, THW, *P Hrs and a blank.
    /// </summary>
    private void ExportToExcelHorizontal(System.Data.DataSet dsEmp)
    {
        DataTable dtHeader = new DataTable();
        HSSFWorkbook workbook = new HSSFWorkbook();
        ISheet worksheet = workbook.CreateSheet("Monthly Attendance Report");

        pageheaderFont = (HSSFFont)workbook.CreateFont();
        HSSFCellStyle empDetailStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        DetailStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        MainStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        fieldHeaderStyle = (HSSFCellStyle)workbook.CreateCellStyle();
        totalStyle = (HSSFCellStyle)workbook.CreateCellStyle();

        pageheaderFont.Boldweight = (short)FontBoldWeight.Bold;
        pageheaderFont.Color = HSSFColor.Maroon.Index;
        pageheaderFont.FontHeightInPoints = 16;

        MainStyle.SetFont(pageheaderFont);
        MainStyle.Alignment = HorizontalAlignment.Center;

        empDetailStyle.BorderTop = BorderStyle.Thin;
        empDetailStyle.BorderBottom = BorderStyle.Thin;
        empDetailStyle.BorderLeft = BorderStyle.Thin;
        empDetailStyle.BorderRight = BorderStyle.Thin;

        empDetailStyle.Alignment = HorizontalAlignment.Center;
        empDetailStyle.VerticalAlignment = VerticalAlignment.Center;
        empDetailStyle.WrapText = true;

        empDetailStyle.FillPattern = FillPattern.SolidForeground;
        HSSFFont empDetailFont = (HSSFFont)workbook.CreateFont();
        empDetailFont.Boldweight = (short)FontBoldWeight.Bold;
        empDetailFont.Color = HSSFColor.Black.Index;
        empDetailFont.FontHeightInPoints = 12;
        empDetailStyle.SetFont(empDetailFont);

        fieldHeaderStyle.BorderTop = BorderStyle.Thin;
        fieldHeaderStyle.BorderBottom = BorderStyle.Thin;
        fieldHeaderStyle.BorderLeft = BorderStyle.Thin;
        fieldHeaderStyle.BorderRight = BorderStyle.Thin;

        fieldHeaderStyle.Alignment = HorizontalAlignment.Center;
        fieldHeaderStyle.VerticalAlignment = VerticalAlignment.Center;

        fieldHeaderStyle.FillForegroundColor = HSSFColor.Aqua.Index;
        fieldHeaderStyle.WrapText = true;

        fieldHeaderStyle.FillPattern = FillPattern.SolidForeground;
        HSSFFont fieldheaderfont = (HSSFFont)workbook.CreateFont();
        fieldheaderfont.Boldweight = (short)FontBoldWeight.Bold;
        fieldheaderfont.Color = HSSFColor.White.Index;
        fieldheaderfont.FontHeightInPoints = 10;
        fieldHeaderStyle.SetFont(fieldheaderfont);

        DetailStyle.BorderTop = BorderStyle.Thin;
        DetailStyle.BorderBottom = BorderStyle.Thin;
        DetailStyle.BorderLeft = BorderStyle.Thin;
        DetailStyle.BorderRight = BorderStyle.Thin;
        DetailStyle.VerticalAlignment = VerticalAlignment.Center;
        DetailStyle.Alignment = HorizontalAlignment.Center;

        totalStyle.BorderTop = BorderStyle.Thin;
        totalStyle.BorderBottom = BorderStyle.Thin;
        totalStyle.BorderLeft = BorderStyle.Thin;
        totalStyle.BorderRight = BorderStyle.Thin;
        totalStyle.FillPattern = FillPattern.SolidForeground;
        totalStyle.VerticalAlignment = VerticalAlignment.Center;
        totalStyle.FillForegroundColor = HSSFColor.Grey25Percent.Index;
        HSSFFont totalFont = (HSSFFont)workbook.CreateFont();
        totalFont.Boldweight = (short)FontBoldWeight.Bold;
        totalFont.FontHeightInPoints = 12;
        totalStyle.SetFont(totalFont);


        worksheet.IsPrintGridlines = true;
        worksheet.VerticallyCenter = true;

        int i = 0;
        IRow row = worksheet.CreateRow(i);
        // The company header row is added only when a parent level is selected and getHeader
        // returns a row; it moves every later row down by one.
        if (Convert.ToInt16(Session["parentLevelId"]) != 0)
        {
            dtHeader = rptEmp.getHeader(Convert.ToInt16(Session["parentLevelId"]));
            if (dtHeader.Rows.Count > 0)
            {
                row.CreateCell(0).SetCellValue(Convert.ToString(dtHeader.Rows[0][0]));

                worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 0, 21));
                row.GetCell(0).CellStyle = MainStyle;
                i = i + 1;
                row = worksheet.CreateRow(i);
            }
        }
        row.CreateCell(0).SetCellValue("Monthly Attendance report From - " + Convert.ToString(txtFromDate.Text) + " To - " + Convert.ToString(txtToDate.Text));
        row.GetCell(0).CellStyle = MainStyle;
        worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 0, 21));
        i = i + 1;
        // Row index trace with the header: header at 0, title at 1, empty row at 2, first block at
        // 3. Its detail row is 3, fillCells writes rows 4 to 10, the extra i++ leaves row 11
        // blank, and the next block starts at 12.
        row = worksheet.CreateRow(i);
       
        i = i + 1;

        strFromdate = txtFromDate.Text;
        strTodate = txtToDate.Text;
        gstrDateFormat = Convert.ToString(Session["MDateFormat"]);
        strFromdate = objCommon.DateConvertion(gstrDateFormat, strFromdate);

        // Only the From date is used: the date row always lists 31 days counted from it, whatever
        // the To date.
        DateTime dtFrom = System.DateTime.Parse(strFromdate);
        int k = 0;

        try
        {
            string employeeId = string.Empty;
            
            foreach (DataRow Dr in dsEmp.Tables[0].Rows)
            {
                if (employeeId == string.Empty || employeeId != Convert.ToString(Dr["EMPLOYEEID"]))
                {
                    row = worksheet.CreateRow(i);
                    // Column 0 is a running serial over all data rows. Name, id and designation
                    // are merged over columns 1-4, 5-7 and 8-10.
                    row.CreateCell(0).SetCellValue(Convert.ToDouble(k + 1));
                    worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 0, 0));
                    row.CreateCell(1).SetCellValue(Convert.ToString(Dr["EMPLOYEEName"]));
                    worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 1, 4));
                    row.CreateCell(5).SetCellValue(Convert.ToString(Dr["EMPLOYEEID"]));
                    worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 5, 7));
                    row.CreateCell(8).SetCellValue(Convert.ToString(Dr["Designation"]));
                    worksheet.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(i, i, 8, 10));
                    i = i + 1;
                    // Each fillCells call writes its own row at the index passed, and the
                    // post-increment moves i past it.
                    fillCells(row, Dr, " ", "Date", worksheet, i++, DetailStyle, dtFrom);
                    fillCells(row, Dr, "Attn_Day", "Attendance", worksheet, i++, DetailStyle, null);
                    fillCells(row, Dr, "Shift_Day", "Shift", worksheet, i++, DetailStyle, null);
                    fillCells(row, Dr, "In_Day", "In Time", worksheet, i++, DetailStyle, null);
                    fillCells(row, Dr, "Out_Day", "Out Time", worksheet, i++, DetailStyle, null);
                    fillCells(row, Dr, "TWH_Day", "THW", worksheet, i++, DetailStyle, null);
                    fillCells(row, Dr, "LateIn_Day", "*P Hrs", worksheet, i++, DetailStyle, null);
                    i++;
                }
                else
                {
                    row = worksheet.CreateRow(i);
                    row.CreateCell(0).SetCellValue("");
                }
                k++;
            }

            ExportToExcel(workbook, "MonthlyAttendanceReport");
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing "Attn_DayN" column, is shown to the user as the full
            // exception text.
            Message(ex.ToString());
        }
    }
    #endregion

    #region Excel fuctions

    /// <summary>
    /// Writes the workbook into memory and sends it as an attachment. The file name gets the
    /// current short date for the server culture with "/" turned into "-", so a d/M/yyyy date
    /// becomes d-M-yyyy. The response is cleared, sized from the stream and ended; errors while
    /// sending are swallowed.
    /// </summary>
    public void ExportToExcel(HSSFWorkbook workbook, string fileName)
    {

        using (MemoryStream memStream = new MemoryStream())
        {
            fileName = string.Format("" + fileName + "-{0:d}.xls", DateTime.Now).Replace("/", "-");
            workbook.Write(memStream);

            memStream.Flush();
            try
            {
                HttpResponse response = HttpContext.Current.Response;

                response.ClearContent();
                response.ClearHeaders();
                response.Buffer = true;
                response.ContentType = "application/vnd.ms-excel";
                response.AddHeader("Content-Length", memStream.Length.ToString());
                response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", fileName));
                response.BinaryWrite(memStream.ToArray());
                response.Flush();
                response.End();
            }
            catch
            {
            }

        }


    }

    /// <summary>
    /// Creates one row of 32 cells at rowIndex; the row argument is replaced, not read. Cell 0
    /// holds the label. For the "Date" label, cells 1 to 31 get dt plus 0 to 30 days as dd/MM/yyyy,
    /// or are not created when dt is null. Otherwise cell i reads column fieldName + i, so "In_Day"
    /// and 5 give "In_Day5", and the row must have all 31 columns. An in or out time of "00:00" is
    /// left blank.
    /// </summary>
    private static void fillCells(IRow row, DataRow DR, string fieldName, string firstcellValue, ISheet sheet, int rowIndex, HSSFCellStyle DetailStyle, DateTime? dt)
    {
        string strval;
        row = sheet.CreateRow(rowIndex);
        for (int i = 0; i <= 31; i++)
        {
            if (i == 0)
            {
                row.CreateCell(i).SetCellValue(firstcellValue);
            }
            else if (firstcellValue == "Date")
            {
                if (dt.HasValue)
                {
                    row.CreateCell(i).SetCellValue(dt.Value.AddDays(i - 1).ToString("dd/MM/yyyy"));
                }
            }
            else
            {
                strval = fieldName + i + "";
                if ((firstcellValue == "In Time" || firstcellValue == "Out Time") && Convert.ToString(DR[strval]) == "00:00")
                {
                    row.CreateCell(i).SetCellValue("");
                }
                else
                {
                    row.CreateCell(i).SetCellValue(Convert.ToString(DR[strval]));
                }
            }

        }
    }

    #endregion

    #region ExportData with DevExpress Control

    /// <summary>
    /// Shared by the Excel, PDF and CSV buttons, which differ by CommandName; any other name writes
    /// nothing. DisableControls runs first so the exported columns follow the rdbtnReport choice.
    /// All rows are exported in landscape A3, with the date in the file name and slashes and spaces
    /// removed. The export relies on Page_Load having reattached the session data.
    /// </summary>
    protected void btnExport_Click(object sender, EventArgs e)
    {
        LinkButton lnkbtn = (LinkButton)sender;
        DisableControls();
        ASPxGridViewExporter1.Landscape = true;
        ASPxGridViewExporter1.LeftMargin = 10;
        ASPxGridViewExporter1.RightMargin = 10;
        ASPxGridViewExporter1.ExportedRowType = GridViewExportedRowType.All;
        ASPxGridViewExporter1.MaxColumnWidth = 400;
        string FileName = string.Format("Monthly Attendance Report -{0:d}", DateTime.Now).Replace("/", "-").Replace(" ", "");

        ASPxGridViewExporter1.FileName = FileName;
        ASPxGridViewExporter1.PaperKind = PaperKind.A3;

        switch (lnkbtn.CommandName)
        {
            case "excel":
                ASPxGridViewExporter1.WriteXlsxToResponse();
                break;
            case "pdf":
                ASPxGridViewExporter1.WritePdfToResponse();
                break;
            case "csv":
                ASPxGridViewExporter1.WriteCsvToResponse();
                break;
            default:
                break;
        }

    }
    #endregion

    #region Daily status view

    /// <summary>
    /// Extra string columns that AddDailyStatusColumns adds to every bound table. They are hidden
    /// outside daily mode and by RestoreGridColumns.
    /// </summary>
    static readonly string[] DailyStatusColumns = new string[]
    {
        "DayWfhSource", "DayBypassed", "DayRegularized", "DayDepartment", "DayInPunchType",
        "DayOutPunchType", "DayAttendanceStatus", "DayBypassRule", "DayRegDetails", "DayFirstIn", "DayLastOut", "DayWorkHours", "DayAllPunches", "DayLeaveType",
        "DayLeaveDetails", "DayLeaveApp", "DayRegStatus", "DayRegIn", "DayRegOut", "DayRegHours",
        "DayRegReason"
    };
    /// <summary>
    /// Columns shown in daily mode, in this order. The array index becomes each column's
    /// VisibleIndex, and names the grid lacks are skipped.
    /// </summary>
    static readonly string[] DailyLayout = new string[]
    {
        "EMPLOYEE_ID", "EMPNAME", "DATE", "DayDepartment", "SHIFT_SHORTNAME", "DayInPunchType", "DayFirstIn", "DayOutPunchType", "DayLastOut",
        "DayWorkHours", "DayAttendanceStatus", "DayLeaveType", "DayLeaveDetails", "DayLeaveApp",
        "DayRegStatus", "DayRegIn", "DayRegOut", "DayRegHours", "DayRegReason", "DayAllPunches"
    };
    /// <summary>
    /// Pinned to the left so they stay in view while the daily grid scrolls sideways.
    /// </summary>
    static readonly string[] DailyFixed = new string[] { "EMPLOYEE_ID", "EMPNAME", "DATE" };
    /// <summary>
    /// Pixel widths for daily mode. ApplyDailyStyle walks DailyLayout, so only names also listed
    /// there get a width.
    /// </summary>
    static readonly Dictionary<string, int> DailyWidths = new Dictionary<string, int>
    {
        { "EMPLOYEE_ID", 80 }, { "EMPNAME", 170 }, { "DATE", 90 }, { "DayDepartment", 120 }, { "SHIFT_SHORTNAME", 60 }, { "DayInPunchType", 100 }, { "DayFirstIn", 70 }, { "DayOutPunchType", 100 }, { "DayLastOut", 70 }, { "DayWorkHours", 70 },
        { "DayAttendanceStatus", 110 }, { "DayBypassRule", 320 }, { "DayLeaveType", 180 }, { "DayLeaveDetails", 170 }, { "DayLeaveApp", 220 },
        { "DayRegStatus", 100 }, { "DayRegIn", 90 }, { "DayRegOut", 90 }, { "DayRegHours", 90 }, { "DayRegReason", 200 }, { "DayAllPunches", 420 }
    };
    /// <summary>
    /// Kept hidden when RestoreGridColumns brings back the ordinary layout.
    /// </summary>
    static readonly string[] HiddenByDefault = new string[] { "LUNCHHOURS", "BREAKHOURS", "processMonth", "MonthNo" };
    /// <summary>
    /// Left-aligned in daily mode; all other layout columns are centered.
    /// </summary>
    static readonly string[] DailyTextColumns = new string[]
    {
        "EMPNAME", "DayDepartment", "DayAttendanceStatus", "DayBypassRule", "DayLeaveType", "DayLeaveDetails", "DayLeaveApp", "DayRegReason", "DayAllPunches"
    };

    /// <summary>
    /// True only while ViewState["DailyStatus"] is "1", which lnkbtnDaily_Click sets and
    /// lnkbtnGrid_Click clears.
    /// </summary>
    private bool DailyStatusRequested()
    {
        return Convert.ToString(ViewState["DailyStatus"]) == "1";
    }
    /// <summary>
    /// Handles three cases. Outside daily mode it hides the daily columns. In daily mode without
    /// applyLayout it only restyles, which is what Page_Load uses when it reattaches session data.
    /// With applyLayout it hides every column, makes each available in the customization form, and
    /// shows the DailyLayout columns in order.
    /// </summary>
    private void ShowDailyStatusColumns(bool applyLayout = false)
    {
        if (!DailyStatusRequested())
        {
            // Hide the daily status columns.
            foreach (string name in DailyStatusColumns)
            {
                GridViewColumn column = gvData.Columns[name];
                if (column != null) { column.Visible = false; }
            }
        }
        else if (!applyLayout)
        {
            // A sort or filter postback must not rearrange the grid.
            ApplyDailyStyle();
        }
        else
        {
            foreach (GridViewColumn column in gvData.Columns)
            {
                column.Visible = false;
                column.ShowInCustomizationForm = true;
            }
            for (int i = 0; i < DailyLayout.Length; i++)
            {
                GridViewColumn column = gvData.Columns[DailyLayout[i]];
                if (column != null) { column.Visible = true; column.VisibleIndex = i; }
            }
            SetCaption("SHIFT_SHORTNAME", "Shift");
            ApplyDailyStyle();
        }
    }
    /// <summary>
    /// The width snapshot lets RestoreGridColumns put columns back. It is keyed by field name,
    /// stores "" for an unset width, and keeps the first column seen for a field. Each layout
    /// column then gets its width, wrapping, alignment and pinning. The grid gets a horizontal
    /// scroll bar and the dailyGrid class, added only once: "grid" becomes "grid dailyGrid" and
    /// stays that way on later calls.
    /// </summary>
    private void ApplyDailyStyle()
    {
        // Save each startup width once, so it can be restored later.
        if (ViewState["GridWidths"] == null)
        {
            Dictionary<string, string> widths = new Dictionary<string, string>();
            foreach (GridViewColumn column in gvData.Columns)
            {
                GridViewDataColumn data = column as GridViewDataColumn;
                if (data != null && !string.IsNullOrEmpty(data.FieldName) && !widths.ContainsKey(data.FieldName))
                {
                    widths[data.FieldName] = column.Width.IsEmpty ? "" : column.Width.ToString();
                }
            }
            ViewState["GridWidths"] = widths;
        }
        foreach (string name in DailyLayout)
        {
            GridViewColumn column = gvData.Columns[name];
            if (column == null) { continue; }
            int width;
            if (DailyWidths.TryGetValue(name, out width)) { column.Width = Unit.Pixel(width); }
            column.HeaderStyle.Wrap = DefaultBoolean.True;
            column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            column.HeaderStyle.VerticalAlign = VerticalAlign.Middle;
            column.CellStyle.Wrap = DefaultBoolean.True;
            column.CellStyle.VerticalAlign = VerticalAlign.Top;
            column.CellStyle.HorizontalAlign = Array.IndexOf(DailyTextColumns, name) >= 0 ? HorizontalAlign.Left : HorizontalAlign.Center;
            column.FixedStyle = Array.IndexOf(DailyFixed, name) >= 0 ? GridViewColumnFixedStyle.Left : GridViewColumnFixedStyle.None;
        }
        gvData.Settings.HorizontalScrollBarMode = ScrollBarMode.Visible;
        gvData.Styles.Header.Wrap = DefaultBoolean.True;
        if (!(" " + gvData.CssClass + " ").Contains(" dailyGrid "))
        {
            gvData.CssClass = (gvData.CssClass + " dailyGrid").Trim();
        }
    }
    /// <summary>
    /// Undoes daily mode. Columns are shown again except HiddenByDefault and DailyStatusColumns,
    /// with consecutive visible indices and -1 for hidden ones, no pinning, and widths from the
    /// snapshot. Clearing the snapshot lets the next daily mode take a fresh one. The class is
    /// removed after padding with spaces, so " grid dailyGrid " ends as "grid", and the shift
    /// caption returns to "SSN".
    /// </summary>
    private void RestoreGridColumns()
    {
        int visibleIndex = 0;
        foreach (GridViewColumn column in gvData.Columns)
        {
            //Show every column again, apart from the hidden-by-default
            //and daily status columns.
            GridViewDataColumn data = column as GridViewDataColumn;
            string name = data != null ? data.FieldName : "";
            bool hidden = Array.IndexOf(HiddenByDefault, name) >= 0 || Array.IndexOf(DailyStatusColumns, name) >= 0;
            column.Visible = !hidden;
            column.VisibleIndex = hidden ? -1 : visibleIndex++;
            column.FixedStyle = GridViewColumnFixedStyle.None;
            if (ViewState["GridWidths"] is Dictionary<string, string>)
            {
                string saved;
                if (((Dictionary<string, string>)ViewState["GridWidths"]).TryGetValue(name, out saved))
                {
                    column.Width = saved == "" ? Unit.Empty : Unit.Parse(saved);
                }
            }
        }
        ViewState["GridWidths"] = null;
        gvData.CssClass = (" " + gvData.CssClass + " ").Replace(" dailyGrid ", " ").Trim();
        gvData.Settings.HorizontalScrollBarMode = ScrollBarMode.Auto;
        SetCaption("SHIFT_SHORTNAME", "SSN");
    }
    /// <summary>
    /// Does nothing when the grid has no column for the field.
    /// </summary>
    private void SetCaption(string field, string caption)
    {
        GridViewColumn column = gvData.Columns[field];
        if (column != null) { column.Caption = caption; }
    }
    /// <summary>
    /// Returns "" when the row, column or value is missing or blank. Parses with the invariant
    /// culture and prints 12-hour "hh:mm tt" when Session["ITimeFormat"] is "hh:mm tt" or "LT",
    /// otherwise 24-hour "HH:mm"; "14:05" becomes "02:05 PM" or "14:05". Text that does not parse
    /// is returned unchanged.
    /// </summary>
    private string TimeText(DataRow row, string name)
    {
        if (row == null || !row.Table.Columns.Contains(name) || row[name] == DBNull.Value || Convert.ToString(row[name]).Trim() == "") { return ""; }
        string format = Convert.ToString(Session["ITimeFormat"]) == "hh:mm tt" || Convert.ToString(Session["ITimeFormat"]) == "LT" ? "hh:mm tt" : "HH:mm";
        DateTime parsed;
        if (DateTime.TryParse(Convert.ToString(row[name]), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) { return parsed.ToString(format, CultureInfo.InvariantCulture); }
        return Convert.ToString(row[name]);
    }
    /// <summary>
    /// Returns "" when the row or column is missing; a DBNull value also gives "" through
    /// Convert.ToString.
    /// </summary>
    private static string Field(DataRow row, string name)
    {
        return row == null || !row.Table.Columns.Contains(name) ? "" : Convert.ToString(row[name]);
    }
    /// <summary>
    /// Adds the daily columns to the bound table, then fills them from
    /// Proc_TA_RptMonthlyAttendanceDailyProcessed for the same From/To range. Result rows are keyed
    /// "code|yyyyMMdd" without regard to case, and a later row replaces an earlier one with the
    /// same key. Detail fields are copied only in daily mode when the result has InPunchType. WFH
    /// sessions, WFH source, bypassed punches and the regularized flag are filled for matched rows
    /// in every mode.
    /// </summary>
    private void AddDailyStatusColumns(DataTable table)
    {
        foreach (string name in DailyStatusColumns)
        {
            if (!table.Columns.Contains(name)) { table.Columns.Add(name, typeof(string)); }
        }
        bool show = DailyStatusRequested();
        // Without both key columns no row can be matched, so the added columns stay empty.
        if (!table.Columns.Contains("EMPLOYEE_ID") || !table.Columns.Contains("DATE")) { return; }
        try
        {
            Hashtable parameters = new Hashtable();
            parameters.Add("@FromDate", DateTime.Parse(strFromdate));
            parameters.Add("@ToDate", DateTime.Parse(strTodate));
            DataSet result = new DataSet();
            using (SqlCommand sqlcmd = GetReports.GetDataCommand("Proc_TA_RptMonthlyAttendanceDailyProcessed", parameters))
            using (SqlDataAdapter da = new SqlDataAdapter(sqlcmd))
            {
                // The command may run up to 600 seconds; the connection is closed in finally even
                // when Fill throws.
                sqlcmd.CommandTimeout = 600;
                try { da.Fill(result); }
                finally { sqlcmd.Connection.Close(); }
            }
            if (result == null || result.Tables.Count == 0) { return; }
            // In daily mode a result without InPunchType only warns. The detail columns then stay
            // empty, while the status fields below are still filled.
            if (show && !result.Tables[0].Columns.Contains("InPunchType"))
            {
                Message("Punch type, first IN / last OUT, attendance status and bypassed rule status need 25_ZohoShiftAndLeaveBalance.sql on this database.");
            }
            Dictionary<string, DataRow> map = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow item in result.Tables[0].Rows)
            {
                // Example key: employee E101 on the 5th of March gives "E101|yyyy0305", with the
                // year in front.
                map[Convert.ToString(item["EmployeeCode"]).Trim() + "|" + Convert.ToDateTime(item["AttendanceDate"]).ToString("yyyyMMdd")] = item;
            }
            foreach (DataRow row in table.Rows)
            {
                DateTime day;
                object raw = row["DATE"];
                // DATE may be a DateTime or text. Text is tried first through DateConvertion with
                // the session format, then as typed, and rows whose date still fails are skipped.
                if (raw is DateTime) { day = (DateTime)raw; }
                else if (!DateTime.TryParse(objCommon.DateConvertion(gstrDateFormat, Convert.ToString(raw)), out day) && !DateTime.TryParse(Convert.ToString(raw), out day)) { continue; }
                string key = Convert.ToString(row["EMPLOYEE_ID"]).Trim() + "|" + day.ToString("yyyyMMdd");
                DataRow detail;
                if (show && map.TryGetValue(key, out detail) && detail.Table.Columns.Contains("InPunchType"))
                {
                    row["DayDepartment"] = Field(detail, "Department");
                    row["DayInPunchType"] = Field(detail, "InPunchType");
                    row["DayOutPunchType"] = Field(detail, "OutPunchType");
                    row["DayAttendanceStatus"] = Field(detail, "AttendanceStatus");
                    row["DayBypassed"] = Field(detail, "BypassedPunches");
                    row["DayBypassRule"] = Field(detail, "BypassRuleStatus");
                    row["DayRegDetails"] = Field(detail, "RegularizationDetails");
                    row["DayFirstIn"] = TimeText(detail, "InPunchTime");
                    row["DayLastOut"] = TimeText(detail, "OutPunchTime");
                    row["DayWorkHours"] = Field(detail, "TotalWorkHours");
                    row["DayAllPunches"] = Field(detail, "AllPunches");
                    row["DayLeaveType"] = Field(detail, "ZohoLeaveType");
                    row["DayLeaveDetails"] = Field(detail, "LeaveDetails");
                    row["DayLeaveApp"] = Field(detail, "LeaveApplication");
                    row["DayRegStatus"] = Field(detail, "RegStatus");
                    row["DayRegIn"] = TimeText(detail, "RegIn");
                    row["DayRegOut"] = TimeText(detail, "RegOut");
                    row["DayRegHours"] = Field(detail, "RegHours");
                    row["DayRegReason"] = Field(detail, "RegReason");
                    string detailShift = Field(detail, "Shift");
                    // The shift short name becomes "OFF" only when the detail says OFF and the
                    // column is writable; other shift values leave it unchanged.
                    if (detailShift == "OFF" && row.Table.Columns.Contains("SHIFT_SHORTNAME") && !row.Table.Columns["SHIFT_SHORTNAME"].ReadOnly) { row["SHIFT_SHORTNAME"] = "OFF"; }
                }
                DataRow sourceRow;
                string attendanceStatus;
                if (map.TryGetValue(key, out sourceRow))
                {
                    // The status row must carry Status, WfhSource, BypassedPunches and
                    // Regularized. A missing one throws and ends the loop through the outer catch;
                    // rows already done keep their values.
                    attendanceStatus = Convert.ToString(sourceRow["Status"]);

                    //WFH is shown as two half-day sessions
                    if (attendanceStatus.StartsWith("WFH", StringComparison.OrdinalIgnoreCase))
                    {
                        MarkWfhSession(row, "FIRSTSESSION");
                        MarkWfhSession(row, "SECONDSESSION");
                    }
                    row["DayWfhSource"] = Convert.ToString(sourceRow["WfhSource"]);

                    //Fill the bypassed punches from the status row when still blank
                    if (row["DayBypassed"] == DBNull.Value || Convert.ToString(row["DayBypassed"]) == "") { row["DayBypassed"] = Convert.ToString(sourceRow["BypassedPunches"]); }
                    row["DayRegularized"] = Convert.ToString(sourceRow["Regularized"]);
                }

            }
        }
        catch (Exception ex) { if (!show) { return; } Message(ex.Message.Contains("Could not find stored procedure") ? "The day status is not installed on this database. Run 25_ZohoShiftAndLeaveBalance.sql." : "The day status could not be loaded: " + ex.Message); }
    }
    /// <summary>
    /// "Present..." becomes "WFH(Present)", and a blank or "Absent..." becomes "WFH(Absent)". Other
    /// values stay, and a table without the column is left alone.
    /// </summary>
    private static void MarkWfhSession(DataRow row, string column)
    {
        if (!row.Table.Columns.Contains(column)) { return; }
        string session = Convert.ToString(row[column]).Trim();
        if (session.StartsWith("Present", StringComparison.OrdinalIgnoreCase))
        {
            row[column] = "WFH(Present)";
        }
        else if (session.Length == 0 || session.StartsWith("Absent", StringComparison.OrdinalIgnoreCase))
        {
            row[column] = "WFH(Absent)";
        }
    }
    /// <summary>
    /// Turns daily mode off and restores the columns before binding, so LoadReport starts from the
    /// ordinary layout.
    /// </summary>
    protected void lnkbtnGrid_Click(object sender, EventArgs e)
    {
        ViewState["DailyStatus"] = "";
        RestoreGridColumns();
        BindDataToReport("View", 1);
    }
    /// <summary>
    /// Resets only data and controls. ViewState["DailyStatus"] is kept, so the next grid view uses
    /// the same mode.
    /// </summary>
    protected void lnbtnClear_Click(object sender, EventArgs e)
    {
        // Clear the bound grid data so the grid
        // no longer retains the previously generated report.
        gvData.DataSource = null;
        gvData.DataBind();

        // Remove the session's report data used by the grid.
        Session.Remove("MonthlyAttendanceGrid");

        // Hide the grid because no report data is shown anymore.
        gvData.Visible = false;

        // Reset grid action buttons and export controls.
        lnkbtnCollapse.Visible = false;
        lnkbtnExpand.Visible = false;
        lnkbtnpdf.Visible = false;
        lnktbnexcel.Visible = false;
        lblmanual.Visible = false;
        lnkbtnCSV.Visible = false;
        lnbtnClear.Visible = false;

        // Clear any active grid filter.
        gvData.FilterExpression = "";

        btnCustWindow.Visible = false;
    }
    /// <summary>
    /// Highlights cells in the attendance status and bypass rule columns whose text contains
    /// "Bypassed" or starts with "Shift-", ignoring case, using a light background and dark red
    /// text.
    /// </summary>
    protected void gvData_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
    {
        if ((e.DataColumn.FieldName == "DayAttendanceStatus" || e.DataColumn.FieldName == "DayBypassRule") && (Convert.ToString(e.CellValue).IndexOf("Bypassed", StringComparison.OrdinalIgnoreCase) >= 0 || Convert.ToString(e.CellValue).StartsWith("Shift-", StringComparison.OrdinalIgnoreCase)))
        {
            e.Cell.BackColor = System.Drawing.Color.FromArgb(252, 228, 214);
            e.Cell.ForeColor = System.Drawing.Color.FromArgb(156, 39, 6);
        }
    }
    /// <summary>
    /// Clears sorting and groups the grid for a layout index inside BeginUpdate/EndUpdate, so the
    /// grid rebuilds once. 0 groups by Month, 1 and 2 by Employee Id, and 3 and 4 by Employee Id
    /// then Shift Name; other values only clear sorting. All groups are then expanded.
    /// </summary>
    private void ApplyLayout(int layoutIndex)
    {
        gvData.BeginUpdate();
        try
        {
            gvData.ClearSort();

            switch (layoutIndex)
            {
                case 0:
                    gvData.GroupBy(gvData.Columns["Month"]);
                    break;

                case 1:
                    gvData.GroupBy(gvData.Columns["Employee Id"]);
                    break;

                case 2:
                    gvData.GroupBy(gvData.Columns["Employee Id"]);
                    break;

                case 3:
                    gvData.GroupBy(gvData.Columns["Employee Id"]);
                    gvData.GroupBy(gvData.Columns["Shift Name"]);
                    break;

                case 4:
                    gvData.GroupBy(gvData.Columns["Employee Id"]);
                    gvData.GroupBy(gvData.Columns["Shift Name"]);
                    break;
            }
        }
        finally
        {
            gvData.EndUpdate();
        }

        gvData.ExpandAll();
    }

    protected void gvData_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // The client sends the layout index as the callback parameter; int.Parse throws on
        // non-numeric text.
        ApplyLayout(int.Parse(e.Parameters));
    }
    /// <summary>
    /// One handler serves both buttons: the expand button turns on auto-expand of all groups, and
    /// any other sender turns it off.
    /// </summary>
    protected void lnkbtnExpandCollapse_Click(object sender, System.EventArgs e)
    {
        gvData.SettingsBehavior.AutoExpandAllGroups = sender == lnkbtnExpand;
    }
    /// <summary>
    /// Type "0" enables the grid button. "4" asks the client-side setConfirmation to run after load
    /// and leaves the button as it is. Any other type disables it.
    /// </summary>
    protected void rbReportType_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (rbReportType.SelectedValue == "0")
        {
            lnkbtnGrid.Enabled = true;
        }
        else if (rbReportType.SelectedValue == "4")
        {
            string strScript = "";
            strScript = "<script language='javascript'>";
            strScript = strScript + "setConfirmation();";
            strScript = strScript + "</script>";
            Page.RegisterStartupScript("SetAlertMessages", strScript);
        }
        else
        {
            lnkbtnGrid.Enabled = false;
        }
    }
    #endregion
}
