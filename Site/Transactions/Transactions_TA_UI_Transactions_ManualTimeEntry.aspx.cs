/*
 * Code-behind for a list page of manual time entries, with two more views that read other lists
 * through stored procedures. The radio list rblView picks the view through ZohoView. In "Manual"
 * the grid is fed by ObjectDataSource1 through DataSourceID, refreshed by Timer1, and shows add,
 * view, edit and delete actions gated by user rights. In "ZohoReg" or "ZohoWfh" the grid is handed
 * a DataTable by BindZohoGrid on every postback, and the action columns are hidden. Page_Load
 * rebuilds the resource manager and culture on each request, row creation localizes each data row,
 * and the edit, delete and export handlers work on the rows already bound.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web.UI.WebControls;

public partial class Transactions_TA_UI_Transactions_ManualTimeEntry : Base.BasePage, System.Web.SessionState.IRequiresSessionState {

    /// <summary>
    /// Resource manager for the active session language. It is rebuilt in Page_Load on each
    /// request, so every event handler that runs later in the same request can look up strings
    /// through it.
    /// </summary>
    private ResourceManager rm;
    /// <summary>
    /// Culture taken from the current thread in Page_Load; every resource lookup and the row
    /// formatting pass this value along.
    /// </summary>
    private CultureInfo ci;
    /// <summary>
    /// Name of the resource set, read from Session["Session_ActiveLanguage"]. It is passed as the
    /// base name when rm is built.
    /// </summary>
    private string source_Language;

    /// <summary>
    ///lbl_Header 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lbl_Header;
    
    /// <summary>
    ///site 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.SiteMapPath site;
    
    /// <summary>
    ///lblFilter 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblFilter;
    
    /// <summary>
    ///lblDataView 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblDataView;
    
    /// <summary>
    ///iframePopup 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl iframePopup;
    
    /// <summary>
    ///lblView 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblView;

    /// <summary>
    ///rblView 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.RadioButtonList rblView;

    /// <summary>
    ///lblEmpSwipe 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblEmpSwipe;
    
    /// <summary>
    ///txtSwipeCard 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox txtSwipeCard;
    
    /// <summary>
    ///acSwipeCardNo 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::AjaxControlToolkit.AutoCompleteExtender acSwipeCardNo;
    
    /// <summary>
    ///lblType 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblType;
    
    /// <summary>
    ///ddlType 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.DropDownList ddlType;
    
    /// <summary>
    ///trSwipeCardNo 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl trSwipeCardNo;
    
    /// <summary>
    ///lbl_EmployeeName 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lbl_EmployeeName;
    
    /// <summary>
    ///txt_EmpName 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox txt_EmpName;
    
    /// <summary>
    ///acEmpName 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::AjaxControlToolkit.AutoCompleteExtender acEmpName;
    
    /// <summary>
    ///lbl_EmployeeId 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lbl_EmployeeId;
    
    /// <summary>
    ///txtEmployeeId 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox txtEmployeeId;
    
    /// <summary>
    ///acEmployeeId 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::AjaxControlToolkit.AutoCompleteExtender acEmployeeId;
    
    /// <summary>
    ///trEmpName 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl trEmpName;
    
    /// <summary>
    ///lblTimePeriod 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblTimePeriod;
    
    /// <summary>
    ///lblStartDate 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblStartDate;
    
    /// <summary>
    ///txtStartDate 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox txtStartDate;
    
    /// <summary>
    ///lblEndDate 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblEndDate;
    
    /// <summary>
    ///txtEndDate 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.TextBox txtEndDate;
    
    /// <summary>
    ///lbl_Error 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lbl_Error;
    
    /// <summary>
    ///btn_Search 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton btn_Search;
    
    /// <summary>
    ///btn_Clear 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton btn_Clear;
    
    /// <summary>
    ///td1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl td1;
    
    /// <summary>
    ///btn_Add 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton btn_Add;

    /// <summary>
    ///btnImport 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton btnImport;

    /// <summary>
    ///spnManualActions 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl spnManualActions;

    /// <summary>
    ///btn_Cancel 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton btn_Cancel;
    
    /// <summary>
    ///lnktbnexcel 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton lnktbnexcel;
    
    /// <summary>
    ///lnkbtnpdf 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.LinkButton lnkbtnpdf;
    
    /// <summary>
    ///lblZohoInfo 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblZohoInfo;

    /// <summary>
    ///divZohoInfo 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divZohoInfo;

    /// <summary>
    ///lbl1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lbl1;

    /// <summary>
    ///Label1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label1;

    /// <summary>
    ///Label4 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label4;

    /// <summary>
    ///Label2 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label2;

    /// <summary>
    ///lblRegLegend 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblRegLegend;

    /// <summary>
    ///lblWfhLegend 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label lblWfhLegend;

    /// <summary>
    ///Label3 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label3;

    /// <summary>
    ///Label5 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label5;

    /// <summary>
    ///Label6 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.Label Label6;

    /// <summary>
    ///divManualLegend 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divManualLegend;

    /// <summary>
    ///Hidden1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.HiddenField Hidden1;
    
    /// <summary>
    ///GridView1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::DevExpress.Web.ASPxGridView GridView1;
    
    /// <summary>
    ///ASPxGridViewExporter1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::DevExpress.Web.ASPxGridViewExporter ASPxGridViewExporter1;
    
    /// <summary>
    ///UpdatePanel1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.UpdatePanel UpdatePanel1;
    
    /// <summary>
    ///Timer1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.Timer Timer1;
    
    /// <summary>
    ///ObjectDataSource1 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;
    
    /// <summary>
    ///tdAdd 控件。
    ///</summary>
    /// <remarks>
    ///自动生成的字段。
    ///若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
    ///</remarks>
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tdAdd;

    /// <summary>
    /// Worker objects and the rights DataSet are created fresh for each page instance, so nothing
    /// in them carries over from one request to the next.
    /// </summary>
    private ManualEntryEventData objManualTimeEntry = new ManualEntryEventData();
    private cls_Common objClassCommon = new cls_Common();
    private Cls_CheckUser objCheckUser = new Cls_CheckUser();
    /// <summary>
    /// Overwritten by each Userrights call; until then it is an empty DataSet.
    /// </summary>
    private DataSet ds_Checkuser = new DataSet();

    /// <summary>
    /// Runs before any control event handler in the request, so the setup here (grid CSS, rm, ci,
    /// sitemap provider) must stay ahead of code that reads those fields.
    /// </summary>
    protected override void Page_Load(object sender, EventArgs e) {
        // The base page's load logic runs first, before this page reads the session values below.
        base.Page_Load(sender, e);
        GridView1.Styles.CssFilePath = Convert.ToString(Session["GridCSS"]);
        source_Language = Convert.ToString(Session["Session_ActiveLanguage"]);
        // The satellite resources are looked up by the session language name inside the
        // App_GlobalResources assembly. If the session value is empty, the base name passed here
        // is empty too.
        rm = new ResourceManager(source_Language, Assembly.Load("App_GlobalResources"));
        ci = System.Threading.Thread.CurrentThread.CurrentCulture;
        site.SiteMapProvider = Convert.ToString(Session["SiteMapProvider"]);
        Session["parentLevelId"] = "0";
        // First-load work only: rights checks, localization, license rules and client script
        // registration. Their results persist across postbacks through view state and the page.
        if (!IsPostBack) {
            // Page id 26 is passed both here and to checkRights in Userrights, so the two must
            // change together.
            base.CheckPages(26);
            objClassCommon.menu("ManualTransaction", "26");
            // Userrights can redirect away when no rights row is returned. It runs before
            // LoadStrings, so a user without rights never reaches the localization step.
            Userrights();
            LoadStrings(ci);
            BindControlsBasedOnLicense();
            // Builds one startup script that passes localized alert texts to client functions
            // defined in the page's script. Each argument is placed between single quotes, in the
            // order the client functions expect.
            string script = "";
            script += "<script language='javascript'>";
            script += "MaxLengthh('" + rm.GetString("Alert_MaximumLengthis", ci) + "');";
            // The first SetAlertMessages call passes six texts. The second call below passes two,
            // so on the client the later call runs after the first.
            script += "SetAlertMessages('" + rm.GetString("Alert_Holiday_SelectHolidayType", ci)
                + "','" + rm.GetString("Alert_Fromdate", ci)
                + "','" + rm.GetString("Alert_ToDate", ci)
                + "','" + rm.GetString("Alert_Holiday_FillDescription", ci)
                + "','" + rm.GetString("Alert_EnterToDate", ci)
                + "','" + rm.GetString("Alert_ConfirmSave", ci) + "');";
            script += "SetAlertMessages('" + rm.GetString("Alert_FillDetails", ci)
                + "','" + rm.GetString("Alert_FillFromToDate", ci) + "');";
            // SetAlertCheckDate takes sixteen texts in a fixed order. A few keys are repeated on
            // purpose, because they fill distinct parameter positions.
            script += "SetAlertCheckDate('" + rm.GetString("Alert_Validmonthdatefourdigit", ci)
                + "','" + rm.GetString("Alert_Validdatemonthfourdigit", ci)
                + "','" + rm.GetString("Alert_Invalidyearentry", ci)
                + "','" + rm.GetString("Alert_Invalidmonthentry", ci)
                + "','" + rm.GetString("Alert_Invaliddateentry", ci)
                + "','" + rm.GetString("Alert_IncorrectdateformatDDMONYYYY", ci)
                + "','" + rm.GetString("Alert_Entertime", ci)
                + "','" + rm.GetString("Alert_Invalidvalueforhours", ci)
                + "','" + rm.GetString("Alert_Invalidvalueforminites", ci)
                + "','" + rm.GetString("Alert_Invalidtimeformat1", ci)
                + "','" + rm.GetString("Alert_PleaseentervalidDateandTime", ci)
                + "','" + rm.GetString("Alert_ValiddatemonthMMDDYYHHMM", ci)
                + "','" + rm.GetString("Alert_ValiddatemonthMMDDYYHHMMTT", ci)
                + "','" + rm.GetString("Alert_PleaseentervalidDateandTime", ci)
                + "','" + rm.GetString("Alert_Invalidvalueforhours", ci)
                + "','" + rm.GetString("Alert_Invalidvalueforminites", ci) + "');";
            script += "</script>";
            // Registered only on first load. The key "SetAlertMessages" keeps a second
            // registration with the same key from being added.
            Page.RegisterStartupScript("SetAlertMessages", script);
            btn_Add.Focus();
        }
        // The date format is written to the hidden field on every request, so client script always
        // sees the current session format, postbacks included.
        Hidden1.Value = Convert.ToString(Session["IDateFormat"]);
        // When CheckIndividualUser returns 1 or more for the session's group, the swipe card and
        // employee name filter rows are hidden. BindZohoGrid applies the same test to restrict its
        // list to the user's own EmpAutoID.
        int individualUser = objCheckUser.CheckIndividualUser(Convert.ToString(Session["UserGroupName"]));
        if (individualUser >= 1) {
            trSwipeCardNo.Visible = false;
            trEmpName.Visible = false;
        }
        // A grid fed through DataSource instead of DataSourceID has to get its data again on each
        // request. So every postback in a non-manual view reapplies the view and rebinds here,
        // before handlers such as search, clear or paging run.
        if (IsPostBack && ZohoView != "Manual") {
            ApplyView();
            BindZohoGrid();
        }
    }

    /// <summary>
    /// Current view value. When the radio list has no selection (an empty SelectedValue) the page
    /// treats itself as "Manual", so the manual list is the default.
    /// </summary>
    private string ZohoView {
        get {
            if (rblView.SelectedValue != "") {
                return rblView.SelectedValue;
            }
            return "Manual";
        }
    }

    /// <summary>
    /// On a view change the grid goes back to the first page. When switching to a non-manual view,
    /// Page_Load has already bound the new list once during this request, and the call at the end
    /// binds it again after the page index reset.
    /// </summary>
    protected void rblView_SelectedIndexChanged(object sender, EventArgs e) {
        GridView1.PageIndex = 0;
        ApplyView();
        if (ZohoView == "Manual") {
            // The in-memory DataSource from a non-manual view is cleared before DataSourceID is
            // set back, so the grid binds from ObjectDataSource1 alone.
            GridView1.DataSource = null;
            GridView1.DataSourceID = ObjectDataSource1.ID;
            GridView1.DataBind();
            return;
        }
        BindZohoGrid();
    }

    /// <summary>
    /// Switches controls between the two modes. The manual action span and Timer1 are enabled only
    /// in "Manual", and the info box only outside it, so the timer never refreshes a non-manual
    /// list.
    /// </summary>
    private void ApplyView() {
        bool isManual = ZohoView == "Manual";
        spnManualActions.Visible = isManual;
        divZohoInfo.Visible = !isManual;
        Timer1.Enabled = isManual;
        if (isManual) {
            // In manual mode the action columns are shown again according to the user's rights.
            // This also repeats the rights query and its redirect when no rights row comes back.
            Userrights();
        } else {
            // Columns 13 to 15 are the ones Userrights maps to view, modify and delete. They are
            // hidden because the non-manual rows are not manual time entries for those actions.
            GridView1.Columns[13].Visible = false;
            GridView1.Columns[14].Visible = false;
            GridView1.Columns[15].Visible = false;
        }
        // The info text is a fixed English string, not a resource lookup. Any value other than the
        // two named views clears it.
        if (ZohoView == "ZohoReg") {
            lblZohoInfo.Text = "Regularization requests from Zoho (ET = REG). Status = Zoho approval of the day; PS = P when the day's punches are processed.";
        } else if (ZohoView == "ZohoWfh") {
            lblZohoInfo.Text = "WFH days from Zoho (ET = WFH). Days posted to Manual Time Entry show its times and status; days not posted yet show the Zoho status.";
        } else {
            lblZohoInfo.Text = "";
        }
    }

    /// <summary>
    /// Binds the non-manual list for the current view. It resolves a date range, restricts
    /// individual users to their own employee id, then calls one of two stored procedures with the
    /// filter values.
    /// </summary>
    private void BindZohoGrid() {
        string view = ZohoView;
        if (view == "Manual") {
            return;
        }
        // The default range runs from 30 days before today through today, both ends counted as
        // dates only, giving 31 calendar days.
        DateTime toDate = DateTime.Today;
        DateTime fromDate = toDate.AddDays(-30);
        string dateFormat = Convert.ToString(Session["MDateFormat"]);
        // The typed dates are converted with the session's MDateFormat before parsing, the same
        // way FillGrid_Search does it.
        string fromText = objClassCommon.DateConvertion(dateFormat, txtStartDate.Text);
        string toText = objClassCommon.DateConvertion(dateFormat, txtEndDate.Text);
        DateTime parsedDate;
        // Typed dates replace the default only when both boxes convert to non-empty text and the
        // start parses. Example: with only a start date filled in, toText is empty and the 30-day
        // default stays for both ends. If the end text does not parse, toDate stays today while
        // fromDate takes the typed start.
        if (!string.IsNullOrEmpty(fromText) && !string.IsNullOrEmpty(toText) && DateTime.TryParse(fromText, out parsedDate)) {
            fromDate = parsedDate.Date;
            if (DateTime.TryParse(toText, out parsedDate)) {
                toDate = parsedDate.Date;
            }
            // A reversed range shows a message and leaves the grid as it was, without binding.
            if (toDate < fromDate) {
                base.Message(rm.GetString("Alert_FromDateShouldLesser", ci));
                return;
            }
        }
        // DataSourceID is cleared so the grid uses the DataSource set below, not
        // ObjectDataSource1.
        GridView1.DataSourceID = null;
        // Stays 0 for users who are not individual users, and 0 is what the procedure receives in
        // that case.
        int empAutoId = 0;
        if (objCheckUser.CheckIndividualUser(Convert.ToString(Session["UserGroupName"])) >= 1) {
            // An individual user whose session EmpAutoID is missing, not numeric, or 0 or less
            // gets an empty grid, not an unfiltered list.
            if (!int.TryParse(Convert.ToString(Session["EmpAutoID"]), out empAutoId) || empAutoId <= 0) {
                GridView1.DataSource = null;
                GridView1.DataBind();
                return;
            }
        }
        // The Hashtable keys are the stored procedure parameter names. The name and employee code
        // are trimmed, and empty text is passed on as an empty string.
        Hashtable parameters = new Hashtable();
        parameters.Add("@FromDate", fromDate);
        parameters.Add("@ToDate", toDate);
        parameters.Add("@EmpName", txt_EmpName.Text.Trim());
        parameters.Add("@EmpCodeId", txtEmployeeId.Text.Trim());
        parameters.Add("@EmpAutoId", empAutoId);
        try {
            // "ZohoReg" selects the regularization procedure. Any other non-manual value, which in
            // this code can only be "ZohoWfh", selects the WFH procedure.
            string procedure = view == "ZohoReg" ? "Proc_TA_GetZohoRegularizationList" : "Proc_TA_GetZohoWfhList";
            DataSet result = GetReports.GetDataSet(procedure, parameters);
            // A result with no tables binds null, which shows as an empty grid. Otherwise the
            // first table is used.
            GridView1.DataSource = result.Tables.Count > 0 ? result.Tables[0] : null;
            GridView1.DataBind();
        } catch (Exception ex) {
            GridView1.DataSource = null;
            GridView1.DataBind();
            lblZohoInfo.Text = "Zoho list not available (run 15_ZohoRegularizationRequest.sql): " + Server.HtmlEncode(ex.Message);
        }
    }

    protected void btnAdd_Click(object sender, EventArgs e) {
        Response.Redirect("../Transactions/TA_UI_Transactions_ManualTimeEntryAdd.aspx");
    }

    /// <summary>
    /// Filters are reset first. In a non-manual view the grid is then rebound with the cleared
    /// filters, which gives the 30-day default range, replacing the bind Page_Load made with the
    /// old filter values.
    /// </summary>
    protected void btn_Clear_Click(object sender, EventArgs e) {
        grid_RestoreDefault();
        if (ZohoView != "Manual") {
            BindZohoGrid();
        }
    }

    /// <summary>
    /// Non-manual views rebind from the first page with the posted filters. The manual view
    /// validates its dates and reattaches ObjectDataSource1 through FillGrid_Search.
    /// </summary>
    protected void btn_Search_Click(object sender, EventArgs e) {
        if (ZohoView != "Manual") {
            GridView1.PageIndex = 0;
            BindZohoGrid();
            return;
        }
        FillGrid_Search();
    }

    protected void btn_Cancel_Click(object sender, EventArgs e) {
        Response.Redirect("TA_UI_Transactions_ManualTimeEntryList.aspx");
    }

    /// <summary>
    /// Hides the import button with CSS display:none, so it is still rendered but not shown. All
    /// three conditions must hold. Example: packageID "160" with IndividualUsers "True" hides it,
    /// while "159" or IndividualUsers "False" leaves it visible.
    /// </summary>
    private void BindControlsBasedOnLicense() {
        // The empty-string test comes first, so Convert.ToInt32 is never reached when packageID is
        // missing from the session.
        if (Convert.ToString(Session["packageID"]) != "" && Convert.ToInt32(Session["packageID"]) >= 160 && Convert.ToString(Session["IndividualUsers"]) == "True") {
            btnImport.Style.Add("display", "none");
        }
    }

    /// <summary>
    /// Column captions are set by index. If grid columns are reordered in the markup, these indexes
    /// must be changed to match.
    /// </summary>
    private void LoadStrings(CultureInfo ci) {
        lbl_Header.Text = rm.GetString("UserGroups_ManualTimeEntry", ci);
        lbl_EmployeeName.Text = rm.GetString("email_EmployeeName", ci);
        lbl_EmployeeId.Text = rm.GetString("email_EmployeeId", ci);
        lblTimePeriod.Text = rm.GetString("ShiftExchange_DateRange", ci);
        lblStartDate.Text = rm.GetString("email_FromDate", ci);
        lblEndDate.Text = rm.GetString("email_ToDate", ci);
        // The two non-breaking spaces put a gap before each link button's caption.
        btn_Search.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Search", ci);
        btn_Clear.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Clear", ci);
        btn_Add.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Add", ci);
        btn_Cancel.Text = "&nbsp;&nbsp;" + rm.GetString("btn_Back", ci);
        GridView1.Columns[1].Caption = rm.GetString("email_EmployeeId", ci);
        GridView1.Columns[2].Caption = rm.GetString("email_EmployeeName", ci);
        GridView1.Columns[4].Caption = rm.GetString("ManualTimeEntry_InDate", ci);
        GridView1.Columns[5].Caption = rm.GetString("ManualTimeEntry_In_Time", ci);
        GridView1.Columns[3].Caption = rm.GetString("ManualTimeEntry_InPunchType", ci);
        GridView1.Columns[7].Caption = rm.GetString("ManualTimeEntry_OutDate", ci);
        GridView1.Columns[8].Caption = rm.GetString("ManualTimeEntry_Out_Time", ci);
        GridView1.Columns[6].Caption = rm.GetString("ManualTimeEntry_OutPunchType", ci);
        GridView1.Columns[9].Caption = rm.GetString("email_Reason", ci);
        GridView1.Columns[10].Caption = rm.GetString("email_Status", ci);
        lblEmpSwipe.Text = rm.GetString("TerminalDataType_Card_No", ci);
        lblTimePeriod.Text = rm.GetString("ShiftExchange_DateRange", ci);
        lblType.Text = rm.GetString("ManualTimeEntryType", ci);
        lblFilter.Text = rm.GetString("lblFilter", ci);
        lblDataView.Text = rm.GetString("lblDataView", ci);
        btnImport.Text = rm.GetString("btnImport", ci);
    }

    /// <summary>
    /// Reads the rights row for page 26 and the session's user group. Each flag shows its control
    /// only when it is non-null and equal to 1, so null or any other value hides it.
    /// </summary>
    private void Userrights() {
        ds_Checkuser = objCheckUser.checkRights(26, Convert.ToInt32(Session["userGroup_Id"]), "");
        if (ds_Checkuser.Tables[0].Rows.Count > 0) {
            DataRow rights = ds_Checkuser.Tables[0].Rows[0];
            btn_Add.Visible = rights["addPrv"] != DBNull.Value && Convert.ToInt32(rights["addPrv"]) == 1;
            // Column 14 follows modifyPrv, column 13 follows viewPrv and column 15 follows
            // deletePrv. ApplyView and DisableControls use the same three indexes.
            GridView1.Columns[14].Visible = rights["modifyPrv"] != DBNull.Value && Convert.ToInt32(rights["modifyPrv"]) == 1;
            GridView1.Columns[13].Visible = rights["viewPrv"] != DBNull.Value && Convert.ToInt32(rights["viewPrv"]) == 1;
            GridView1.Columns[15].Visible = rights["deletePrv"] != DBNull.Value && Convert.ToInt32(rights["deletePrv"]) == 1;
        } else {
            // No rights row means no access to this page, so the user is sent to the landing page.
            Response.Redirect("TransactionLandingPage.aspx");
        }
        // Export links are turned on only for SuperAdmin or users with special rights. For anyone
        // else, their visibility is left as set in the markup.
        if (Convert.ToString(Session["UserGroupName"]) == "SuperAdmin" || Convert.ToString(Session["HasSpecialRights"]) == "True") {
            lnktbnexcel.Visible = true;
            lnkbtnpdf.Visible = true;
        }
    }

    /// <summary>
    /// Clears every filter and goes back to the first grid page. ddlType needs at least one item
    /// for SelectedIndex 0.
    /// </summary>
    private void grid_RestoreDefault() {
        txt_EmpName.Text = string.Empty;
        txtEmployeeId.Text = string.Empty;
        txtStartDate.Text = string.Empty;
        txtEndDate.Text = string.Empty;
        txtSwipeCard.Text = string.Empty;
        ddlType.SelectedIndex = 0;
        GridView1.PageIndex = 0;
        // Only the manual view reattaches ObjectDataSource1. The non-manual views rely on their
        // caller to rebind with a DataSource.
        if (ZohoView == "Manual") {
            GridView1.DataSourceID = ObjectDataSource1.ID;
        }
    }

    /// <summary>
    /// Validates the manual-view filters and either reattaches ObjectDataSource1 or detaches the
    /// grid. The name and id boxes are trimmed in place, so the trimmed text is what later binding
    /// and the user see.
    /// </summary>
    private void FillGrid_Search() {
        txt_EmpName.Text = txt_EmpName.Text.Trim();
        txtEmployeeId.Text = txtEmployeeId.Text.Trim();
        string dateFormat = Convert.ToString(Session["MDateFormat"]);
        string fromDate = objClassCommon.DateConvertion(dateFormat, txtStartDate.Text);
        string toDate = objClassCommon.DateConvertion(dateFormat, txtEndDate.Text);
        // Both dates filled in: a reversed range shows a message and detaches the grid. Example:
        // from the 10th to the 5th of the same month is rejected, while the same day for both
        // passes because only the dates are compared.
        if (fromDate != string.Empty && toDate != string.Empty) {
            if (Convert.ToDateTime(toDate).Date < Convert.ToDateTime(fromDate).Date) {
                base.Message(rm.GetString("Alert_FromDateShouldLesser", ci));
                GridView1.DataSourceID = "";
                return;
            }
        } else if (fromDate != string.Empty || toDate != string.Empty) {
            GridView1.DataSourceID = "";
            return;
        }
        // A valid search always starts again at the first page. Timer1_Tick restores its own page
        // afterward.
        GridView1.PageIndex = 0;
        GridView1.DataSourceID = ObjectDataSource1.ID;
    }

    /// <summary>
    /// Handler wired from the markup to a Label, which it fills with the localized no-records text.
    /// The sender must be a Label.
    /// </summary>
    public void GetEmptyText(object sender, EventArgs e) {
        Label emptyLabel = (Label)sender;
        emptyLabel.Text = rm.GetString("Alert_Norecordsfound", ci);
    }

    /// <summary>
    /// Runs for every row the grid creates. Header and other non-data rows leave right after the
    /// base call, and data rows get their punch types, times, status, entry type and reason
    /// localized or formatted.
    /// </summary>
    protected void GridView1_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridViewTableRowEventArgs e) {
        base.Page_Load(sender, e);
        if (e.RowType != DevExpress.Web.GridViewRowType.Data) {
            return;
        }
        // rm and ci are rebuilt from the session here, in the same way as in Page_Load.
        source_Language = Convert.ToString(Session["Session_ActiveLanguage"]);
        rm = new ResourceManager(source_Language, Assembly.Load("App_GlobalResources"));
        ci = System.Threading.Thread.CurrentThread.CurrentCulture;
        Label lblReason = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lbl_reason");
        Label lblInPunchType = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lbl_InPunchType");
        if (lblInPunchType != null) {
            // Known English punch type names are swapped for resource strings. Any other text,
            // including empty, is left as it is. The out punch switch below uses the same mapping.
            switch (lblInPunchType.Text) {
                case "In": lblInPunchType.Text = rm.GetString("PunchType_In", ci); break;
                case "Out": lblInPunchType.Text = rm.GetString("PunchType_Out", ci); break;
                case "Shift In": lblInPunchType.Text = rm.GetString("PunchType_ShiftIn", ci); break;
                case "Shift Out": lblInPunchType.Text = rm.GetString("PunchType_ShiftOut", ci); break;
                case "Break In": lblInPunchType.Text = rm.GetString("PunchType_BreakIn", ci); break;
                case "Break Out": lblInPunchType.Text = rm.GetString("PunchType_BreakOut", ci); break;
                case "Lunch In": lblInPunchType.Text = rm.GetString("PunchType_LunchIn", ci); break;
                case "Lunch Out": lblInPunchType.Text = rm.GetString("PunchType_LunchOut", ci); break;
                case "In Duty": lblInPunchType.Text = rm.GetString("PunchType_InDuty", ci); break;
                case "Out Duty": lblInPunchType.Text = rm.GetString("PunchType_OutDuty", ci); break;
                case "Official In": lblInPunchType.Text = rm.GetString("PunchType_OfficialIn", ci); break;
                case "Official Out": lblInPunchType.Text = rm.GetString("PunchType_OfficialOut", ci); break;
            }
        }
        Label lblOutPunchType = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lbl_OutPunchType");
        if (lblOutPunchType != null) {
            switch (lblOutPunchType.Text) {
                case "In": lblOutPunchType.Text = rm.GetString("PunchType_In", ci); break;
                case "Out": lblOutPunchType.Text = rm.GetString("PunchType_Out", ci); break;
                case "Shift In": lblOutPunchType.Text = rm.GetString("PunchType_ShiftIn", ci); break;
                case "Shift Out": lblOutPunchType.Text = rm.GetString("PunchType_ShiftOut", ci); break;
                case "Break In": lblOutPunchType.Text = rm.GetString("PunchType_BreakIn", ci); break;
                case "Break Out": lblOutPunchType.Text = rm.GetString("PunchType_BreakOut", ci); break;
                case "Lunch In": lblOutPunchType.Text = rm.GetString("PunchType_LunchIn", ci); break;
                case "Lunch Out": lblOutPunchType.Text = rm.GetString("PunchType_LunchOut", ci); break;
                case "In Duty": lblOutPunchType.Text = rm.GetString("PunchType_InDuty", ci); break;
                case "Out Duty": lblOutPunchType.Text = rm.GetString("PunchType_OutDuty", ci); break;
                case "Official In": lblOutPunchType.Text = rm.GetString("PunchType_OfficialIn", ci); break;
                case "Official Out": lblOutPunchType.Text = rm.GetString("PunchType_OfficialOut", ci); break;
            }
        }
        // A session time format of exactly "HH:mm" gives 24-hour times with seconds. Any other
        // value gives 12-hour with AM/PM. Example: an in time of 14:05 shows as "14:05:00" in the
        // first case and "02:05:00 PM" in the second.
        string timeFormat = Convert.ToString(Session["ITimeFormat"]) == "HH:mm" ? "HH:mm:ss" : "hh:mm:ss tt";
        string inTime = Convert.ToString(e.GetValue("ManualTimeEntry_InTime"));
        if (inTime != "") {
            // These are positions in the rendered row's cells, not column indexes, and empty
            // values keep the cell's own text.
            e.Row.Cells[4].Text = Convert.ToDateTime(inTime).ToString(timeFormat);
        }
        string outTime = Convert.ToString(e.GetValue("ManualTimeEntry_OutTime"));
        if (outTime != "") {
            e.Row.Cells[7].Text = Convert.ToDateTime(outTime).ToString(timeFormat);
        }
        Label lblStatus = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lbl_status");
        if (lblStatus != null) {
            // Known status values are localized. "Rejected" maps to the btn_Reject key, and
            // anything else keeps its text.
            switch (lblStatus.Text) {
                case "Approved": lblStatus.Text = rm.GetString("btn_Approved", ci); break;
                case "Forwarded": lblStatus.Text = rm.GetString("btn_Forwarded", ci); break;
                case "Pending": lblStatus.Text = rm.GetString("btn_Pending", ci); break;
                case "Rejected": lblStatus.Text = rm.GetString("btn_Reject", ci); break;
            }
        }
        // Rows whose EntryType is "REG" get a bold entry type label with a tooltip. The text is
        // left unchanged.
        if (Convert.ToString(e.GetValue("EntryType")) == "REG") {
            Label lblEntryType = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lblEntryType");
            if (lblEntryType != null) {
                lblEntryType.Font.Bold = true;
                lblEntryType.ToolTip = "Regularization (Zoho)";
            }
        }
        // A reason starting with "WFH - Zoho", in any letter case, overrides the entry type label
        // to "WFH" with the full reason as its tooltip. This runs after the REG check, so it takes
        // priority when both match.
        if (lblReason != null && lblReason.Text.StartsWith("WFH - Zoho", StringComparison.OrdinalIgnoreCase)) {
            Label lblEntryType = (Label)GridView1.FindRowCellTemplateControl(e.VisibleIndex, null, "lblEntryType");
            if (lblEntryType != null) {
                lblEntryType.Text = "WFH";
                lblEntryType.ToolTip = lblReason.Text;
                lblEntryType.Font.Bold = true;
            }
        }
        // The reason is localized first and then copied to cell 8's tooltip, so the tooltip shows
        // the localized text.
        if (lblReason != null) {
            if (lblReason.Text == "Discrepancy Entry") {
                lblReason.Text = rm.GetString("Discrepancy_Entry", ci);
            }
            e.Row.Cells[8].ToolTip = lblReason.Text;
        }
    }

    /// <summary>
    /// The link button carries the entry id in CommandName and its status in CommandArgument. An
    /// "Approved" entry can be opened for modification only by SuperAdmin or a user with special
    /// rights.
    /// </summary>
    protected void EditLinkButton_Click(object sender, EventArgs e) {
        LinkButton button = sender as LinkButton;
        // CommandName must be an integer string, or Convert.ToInt32 throws before any check runs.
        int entryId = Convert.ToInt32(button.CommandName);
        string status = button.CommandArgument;
        if (status == "Approved" && !(Convert.ToString(Session["UserGroupName"]) == "SuperAdmin" || Convert.ToString(Session["HasSpecialRights"]) == "True")) {
            base.Message(rm.GetString("Msg_ApprovedManualTimeEntryCannotbemodified", ci));
            return;
        }
        Response.Redirect("../Transactions/TA_UI_Transactions_ManualTimeEntryModify.aspx?MID=" + entryId);
    }

    /// <summary>
    /// Uses the same id, status and approval rule as EditLinkButton_Click. After deleting, a script
    /// shows a confirmation and reloads this page.
    /// </summary>
    protected void btn_delete_Click_1(object sender, EventArgs e) {
        LinkButton button = sender as LinkButton;
        int entryId = Convert.ToInt32(button.CommandName);
        string status = button.CommandArgument;
        if (status == "Approved" && !(Convert.ToString(Session["UserGroupName"]) == "SuperAdmin" || Convert.ToString(Session["HasSpecialRights"]) == "True")) {
            base.Message(rm.GetString("Alert_ApprovedManualTimeEntryCannotbedeleted", ci));
            return;
        }
        // Session["EmpAutoID"] must be set. Calling ToString on a missing value throws before the
        // delete call.
        objManualTimeEntry.DeleteManualTimeEntry(entryId, Convert.ToInt32(Session["EmpAutoID"].ToString()));
        string script = string.Empty;
        script += "<script language='javascript'>";
        script += "alert('" + rm.GetString("Alert_ManualTimeEntryhasbeendeletedsucessfully", ci) + "');";
        // location.replace reloads the list by replacing the current history entry, so the user
        // does not land back on the postback that deleted the row.
        script += "location.replace('TA_UI_Transactions_ManualTimeEntry.aspx')";
        script += "</script>";
        Page.RegisterStartupScript("Alert", script);
    }

    /// <summary>
    /// Shared by the export links. The sender's CommandName "excel", "pdf" or "csv" picks the
    /// format, and any other value writes nothing.
    /// </summary>
    protected void lnktbnexcel_Click(object sender, EventArgs e) {
        LinkButton button = (LinkButton)sender;
        // The action columns are hidden so they are left out of the exported file.
        DisableControls();
        if (ZohoView != "Manual") {
            // In a non-manual view the view settings are applied again before export. The grid
            // data was already bound by Page_Load in this request.
            ApplyView();
        }
        ASPxGridViewExporter1.Landscape = true;
        ASPxGridViewExporter1.LeftMargin = 10;
        ASPxGridViewExporter1.RightMargin = 10;
        // Exports every row of the bound data, not just the page on screen.
        ASPxGridViewExporter1.ExportedRowType = DevExpress.Web.GridViewExportedRowType.All;
        ASPxGridViewExporter1.MaxColumnWidth = 400;
        // The short date from the current culture is folded into the name. Slashes become dashes
        // and all spaces are removed, so the name begins "ListofManualTimeEntryRecords-" followed
        // by the date.
        string fileName = string.Format("List of Manual Time Entry Records - {0:d}", DateTime.Now).Replace("/", "-").Replace(" ", "");
        ASPxGridViewExporter1.FileName = fileName;
        ASPxGridViewExporter1.PaperKind = System.Drawing.Printing.PaperKind.A3;
        switch (button.CommandName) {
            case "excel":
                ASPxGridViewExporter1.WriteXlsxToResponse();
                break;
            case "pdf":
                ASPxGridViewExporter1.WritePdfToResponse();
                break;
            case "csv":
                ASPxGridViewExporter1.WriteCsvToResponse();
                break;
        }
    }

    /// <summary>
    /// Hides the same three action columns that Userrights controls, so they must be kept in step
    /// with those indexes.
    /// </summary>
    private void DisableControls() {
        GridView1.Columns[13].Visible = false;
        GridView1.Columns[14].Visible = false;
        GridView1.Columns[15].Visible = false;
    }

    /// <summary>
    /// Timer refreshes only apply to the manual view. They go through FillGrid_Search, so the
    /// filters are checked again on each tick, and then keep the grid page the user is on.
    /// </summary>
    protected void Timer1_Tick(object sender, EventArgs e) {
        if (ZohoView != "Manual") {
            return;
        }
        // FillGrid_Search resets PageIndex to 0 on a valid search, so the index is saved first and
        // put back afterward. When the search returns early, PageIndex is untouched and putting it
        // back changes nothing.
        int pageIndex = GridView1.PageIndex;
        FillGrid_Search();
        GridView1.PageIndex = pageIndex;
    }

    /// <summary>
    /// Navigation only. Whether the button is visible is decided by BindControlsBasedOnLicense.
    /// </summary>
    protected void btnImport_Click(object sender, EventArgs e) {
        Response.Redirect("TA_UI_Transactions_ManualEntryImport.aspx");
    }
}
#pragma warning restore 1591
