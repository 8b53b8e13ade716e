/*
 * Loads an attendance report for a date range from one stored procedure, shows it in a DevExpress
 * grid with a summary box and a Zoho API-limit warning, and exports the same rows to a two-sheet
 * .xls workbook. Page_Init creates the grid columns from the Columns table, Page_Load checks view
 * rights and sets the date range, and both ShowReport and btnExport_Click go through LoadData and
 * Filtered before formatting. LoadData keeps the raw procedure result in session under a key built
 * from the filter. The formatted grid table is kept under a separate key, so later postbacks can
 * rebind the grid without querying again. The employee list chosen on the Monthly Attendance
 * screen arrives in session and limits what a non-superadmin user may load. Summarize counts
 * statuses per employee for both the on-screen summary and the Summary sheet.
 */
using Base;
using DevExpress.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

public partial class Reports_TA_UI_Report_ZohoConsolidatedAttendance : BasePage
{
    /// <summary>
    /// Holds an object array of the cache key and the raw procedure table, so LoadData can reuse
    /// the result while the dates, employee code and selection stay the same.
    /// </summary>
    private const string DataKey = "ZohoConsolidated_Data";
    /// <summary>
    /// Comma-separated employee codes from Monthly Attendance; when empty, only a superadmin can
    /// load data, and a typed Employee ID must be one of these codes.
    /// </summary>
    private const string EmployeesKey = "ZohoConsolidated_Employees";
    /// <summary>
    /// The formatted string table last bound to the grid, read back in Page_Load so grid postbacks
    /// such as paging still have a data source.
    /// </summary>
    private const string ViewKey = "ZohoConsolidated_View";

    /// <summary>Dashboard date format (DD/MM/YYYY), the text box holds that value.</summary>
    private string PickerFormat
    {
        get
        {
            // Convert.ToString turns a missing session value into an empty string, which falls
            // back to the default picker pattern.
            string format = Convert.ToString(Session["IDateFormat"]);
            return string.IsNullOrWhiteSpace(format) ? "DD/MM/YYYY" : format;
        }
    }

    /// <summary>.NET pattern for display, culture independent.</summary>
    private string DateFormat
    {
        // Only the DD and year tokens differ from .NET patterns, so "DD/MM/YYYY" becomes
        // "dd/MM/yyyy" and MM passes through unchanged. ReadDates parses the text boxes with this
        // pattern, so it must match what the picker writes.
        get { return PickerFormat.Replace("DD", "dd").Replace("YYYY", "yyyy").Replace("YY", "yy"); }
    }

    /// <summary>
    /// MDateFormat is used as a .NET pattern exactly as stored; without it, the converted picker
    /// pattern is used for shown dates.
    /// </summary>
    private string ShowDateFormat
    {
        get
        {
            string format = Convert.ToString(Session["MDateFormat"]);
            return string.IsNullOrWhiteSpace(format) ? DateFormat : format;
        }
    }

    private string ShowTimeFormat
    {
        get
        {
            string format = Convert.ToString(Session["ITimeFormat"]);
            // Only these two values give a 12-hour clock; any other value, including none, gives
            // the 24-hour "HH:mm".
            return (format == "hh:mm tt" || format == "LT") ? "hh:mm tt" : "HH:mm";
        }
    }


    /// <summary>
    /// (column, caption, format, visible). The export takes the visible columns present in the data.
    /// </summary>
    private static readonly object[][] Columns =
    {
        new object[] { "EmployeeCode", "Employee ID", Fmt.Text, true },
        new object[] { "Employee", "Employee Name", Fmt.Text, true },
        new object[] { "AttendanceDate", "Date", Fmt.Date, true },
        new object[] { "Department", "Department", Fmt.Text, true },
        new object[] { "Shift", "Shift", Fmt.Text, true },
        new object[] { "InPunchType", "In Punch Type", Fmt.Text, true },
        new object[] { "InPunchTime", "In Punch Time", Fmt.Time, true },
        new object[] { "OutPunchType", "Out Punch Type", Fmt.Text, true },
        new object[] { "OutPunchTime", "Out Punch Time", Fmt.Time, true },
        new object[] { "TotalWorkHours", "Total Work Hours", Fmt.Text, true },
        new object[] { "AttendanceStatus", "Attendance Status", Fmt.Text, true },
        new object[] { "BypassRuleStatus", "Bypassed Rule Status", Fmt.Text, true },
        new object[] { "RegularizationDetails", "Regularization Details", Fmt.Text, true },
        new object[] { "Day", "Day", Fmt.Text, false },
        new object[] { "WorkMode", "Work Mode", Fmt.Text, false },
        new object[] { "WorkModeSource", "Work Mode From", Fmt.Text, false },
        new object[] { "AttendanceStatusFrom", "Status From", Fmt.Text, false },
        new object[] { "DayCount", "Day Count", Fmt.Number, false },
        new object[] { "LogUsed", "Log Used", Fmt.Text, false },
        new object[] { "ProcessedIn", "Processed In", Fmt.Text, false },
        new object[] { "ProcessedOut", "Processed Out", Fmt.Text, false },
        new object[] { "OTHours", "OT Hours", Fmt.Text, false },
        new object[] { "LateIn", "Late In", Fmt.Text, false },
        new object[] { "EarlyOut", "Early Out", Fmt.Text, false },
        new object[] { "DeviceFirstIn", "Device Log In", Fmt.Time, false },
        new object[] { "DeviceLastOut", "Device Log Out", Fmt.Time, false },
        new object[] { "DevicePunches", "Device Punches", Fmt.Number, false },
        new object[] { "ZohoFirstIn", "Zoho Log In", Fmt.Time, false },
        new object[] { "ZohoLastOut", "Zoho Log Out", Fmt.Time, false },
        new object[] { "ZohoPunches", "Zoho Punches", Fmt.Number, false },
        new object[] { "ZohoLocation", "Zoho Location", Fmt.Text, false },
        new object[] { "ManualEntryIn", "Manual Entry In", Fmt.Time, false },
        new object[] { "ManualEntryOut", "Manual Entry Out", Fmt.Time, false },
        new object[] { "ManualEntryFrom", "Manual Entry From", Fmt.Text, false },
        new object[] { "WfhRequestStatus", "WFH Request", Fmt.Text, false },
        new object[] { "ZohoLeave", "Zoho Leave Type", Fmt.Text, false },
        new object[] { "LeaveStatus", "Leave Status", Fmt.Text, false },
        new object[] { "LeaveApplicationType", "Leave Application Type", Fmt.Text, false },
        new object[] { "LeaveApplicationStatus", "Leave Application Status", Fmt.Text, false },
        new object[] { "LeaveAppliedOn", "Leave Applied On", Fmt.Date, false },
        new object[] { "LeaveApplicationFrom", "Leave From", Fmt.Date, false },
        new object[] { "LeaveApplicationTo", "Leave To", Fmt.Date, false },
        new object[] { "LeaveApplicationSessions", "Leave Sessions", Fmt.Text, false },
        new object[] { "PushStatus", "Push To Zoho", Fmt.Text, false },
        new object[] { "Remark", "Remark", Fmt.Text, false }
    };

    /// <summary>
    /// Set from the session group name on every Page_Load, before any click handler runs; it is not
    /// kept between requests.
    /// </summary>
    private bool isSuperAdmin;

    /// <summary>
    /// Pinned to the left in the grid; they are also the first three Columns entries, which the
    /// three-column Excel freeze pane relies on when they are present.
    /// </summary>
    private static readonly string[] FixedColumns = { "EmployeeCode", "Employee", "AttendanceDate" };

    /// <summary>
    /// Grid widths in pixels; columns not listed here get 110 pixels in Page_Init.
    /// </summary>
    private static readonly Dictionary<string, int> Widths = new Dictionary<string, int>
    {
        { "EmployeeCode", 80 }, { "Employee", 170 }, { "AttendanceDate", 90 }, { "Department", 120 },
        { "Shift", 60 }, { "InPunchType", 100 }, { "InPunchTime", 70 }, { "OutPunchType", 100 },
        { "OutPunchTime", 70 }, { "TotalWorkHours", 70 }, { "AttendanceStatus", 110 },
        { "BypassRuleStatus", 320 }, { "RegularizationDetails", 260 }, { "AttendanceStatusFrom", 300 },
        { "Remark", 300 }, { "ZohoLeave", 180 }, { "LogUsed", 180 }, { "ZohoLocation", 160 },
        { "PushStatus", 230 }
    };

    /// <summary>
    /// Left-aligned in grid cells; every other column is centred.
    /// </summary>
    private static readonly string[] TextColumns =
    {
        "Employee", "Department", "AttendanceStatus", "BypassRuleStatus", "RegularizationDetails", "WorkModeSource",
        "AttendanceStatusFrom", "LogUsed", "ZohoLocation", "ManualEntryFrom", "ZohoLeave", "PushStatus", "Remark"
    };

    /// <summary>
    /// Chooses how FormatValue renders a value and whether the export writes a numeric cell.
    /// </summary>
    private enum Fmt { Text, Date, Time, Number }

    #region "Events and loading"

    /// <summary>
    /// Runs on every request, first load or postback, so the dynamically created columns exist
    /// before view state and postback events are handled.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        int visibleIndex = 0;
        foreach (object[] def in Columns)
        {
            string name = (string)def[0];
            var col = new GridViewDataTextColumn();
            col.FieldName = name;
            col.Caption = (string)def[1];
            col.Visible = (bool)def[3];
            // Hidden columns get index -1, and visible ones count up from 0 in table order, so the
            // thirteen visible entries take indexes 0 to 12. Hidden columns can still be shown
            // from the customization form.
            col.VisibleIndex = col.Visible ? visibleIndex++ : -1;
            col.ShowInCustomizationForm = true;
            int width;
            col.Width = System.Web.UI.WebControls.Unit.Pixel(Widths.TryGetValue(name, out width) ? width : 110);

            col.HeaderStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            col.HeaderStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Middle;
            col.HeaderStyle.Wrap = DevExpress.Utils.DefaultBoolean.True;
            col.HeaderStyle.CssClass = "empheader";
            col.CellStyle.Wrap = DevExpress.Utils.DefaultBoolean.True;
            if (name == "BypassRuleStatus" || name == "AttendanceStatus")
            {
                col.CellStyle.CssClass = "zc-lines";
            }
            if (name == "BypassRuleStatus")
            {
                // the rule text is stored HTML encoded
                col.PropertiesTextEdit.EncodeHtml = false;
            }
            col.CellStyle.VerticalAlign = System.Web.UI.WebControls.VerticalAlign.Top;
            col.CellStyle.HorizontalAlign = Array.IndexOf(TextColumns, name) >= 0
                ? System.Web.UI.WebControls.HorizontalAlign.Left
                : System.Web.UI.WebControls.HorizontalAlign.Center;
            if (Array.IndexOf(FixedColumns, name) >= 0)
            {
                col.FixedStyle = GridViewColumnFixedStyle.Left;
            }
            grdAttendance.Columns.Add(col);
        }
        grdAttendance.Settings.HorizontalScrollBarMode = DevExpress.Web.ScrollBarMode.Visible;
        grdAttendance.Styles.Header.Wrap = DevExpress.Utils.DefaultBoolean.True;
        grdAttendance.CssClass = "zcGrid";
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);

        // Restoring the saved view first lets grid callbacks on postback bind to the last report
        // without calling the procedure.
        DataTable view = Session[ViewKey] as DataTable;
        if (view != null)
        {
            grdAttendance.DataSource = view;
        }
        site.SiteMapProvider = Convert.ToString(Session["SiteMapProvider"]);
        isSuperAdmin = string.Equals(Convert.ToString(Session["UserGroupName"]), "SuperAdmin", StringComparison.OrdinalIgnoreCase);
        // A superadmin skips the rights lookup; everyone else needs the view right on the Monthly
        // Attendance node.
        if (!isSuperAdmin && !CanViewMonthlyAttendance())
        {
            // The true argument ends the response here, so no postback event (View, Export) runs
            // after the failed rights check.
            Response.Redirect("../Landing.aspx", true);
            Context.ApplicationInstance.CompleteRequest();
            return;
        }

        if (!IsPostBack)
        {
            // The hidden field carries the picker pattern to the page, the same pattern DateFormat
            // is derived from.
            Hidden1.Value = PickerFormat;
            // First day of the current month: on the 17th, AddDays(-16) lands on the 1st.
            DateTime from = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            DateTime to = DateTime.Today;

            // reopened from the Monthly Attendance screen, with the selected employees and period
            bool fromMonthly = Request.QueryString["src"] == "monthly" && Session[EmployeesKey] != null;
            if (fromMonthly)
            {
                // The "is DateTime" checks keep the month-to-date default when either session
                // value is missing or of another type.
                if (Session["ZohoConsolidated_From"] is DateTime)
                {
                    from = (DateTime)Session["ZohoConsolidated_From"];
                }
                if (Session["ZohoConsolidated_To"] is DateTime)
                {
                    to = (DateTime)Session["ZohoConsolidated_To"];
                }
            }
            else
            {
                // A plain open drops any earlier selection, so a non-superadmin must come through
                // Monthly Attendance again before LoadData will run.
                Session.Remove(EmployeesKey);
            }
            // With invariant culture, the "/" in the pattern stays a literal slash; with a culture
            // that uses another date separator, it would be replaced.
            txtFromDate.Text = from.ToString(DateFormat, CultureInfo.InvariantCulture);
            txtToDate.Text = to.ToString(DateFormat, CultureInfo.InvariantCulture);

            // Clearing both caches on first load means a reopened page never shows a report from
            // an earlier visit.
            Session.Remove(DataKey);
            Session.Remove(ViewKey);
            grdAttendance.DataSource = null;

            // Only the Monthly Attendance route runs the report at once; otherwise the grid stays
            // empty until View is clicked.
            if (fromMonthly)
            {
                ShowReport();
            }
        }

        // Runs on every request, so the selection note and the Employee ID box follow the current
        // session selection.
        ShowSelection();
    }

    /// <summary>View right of the user group on the "Monthly Attendance" page (node 40).</summary>
    private bool CanViewMonthlyAttendance()
    {
        try
        {
            DataSet rights = new Cls_CheckUser().checkRights(40, Convert.ToInt32(Session["userGroup_Id"]), "");
            // View is granted only when the first row of the first table has viewPrv equal to 1; a
            // missing table, a missing row or a null value denies it.
            return rights.Tables.Count > 0 && rights.Tables[0].Rows.Count > 0
                && rights.Tables[0].Rows[0]["viewPrv"] != DBNull.Value
                && Convert.ToInt32(rights.Tables[0].Rows[0]["viewPrv"]) == 1;
        }
        catch (Exception)
        {
            // Any failure during the lookup counts as no right, which sends the user to the
            // landing page.
            return false;
        }
    }

    /// <summary>Employees chosen on the Monthly Attendance screen.</summary>
    private void ShowSelection()
    {
        string selected = Convert.ToString(Session[EmployeesKey]);
        // Convert.ToString gives "" for a missing session value, so no selection counts as zero;
        // "E1,E2,E3" counts as three.
        int selectedCount = selected == "" ? 0 : selected.Split(',').Length;
        trSelected.Visible = selectedCount > 0;
        lblSelected.Text = selectedCount + " employee(s) selected on Monthly Attendance. Enter an Employee ID to see one of them.";

        // superadmin may pick any employee directly
        txtEmployeeCode.Enabled = isSuperAdmin || selectedCount > 0;
    }

    protected void btnClear_Click(object sender, EventArgs e)
    {
        // Non-superadmin users keep their selection, because without it LoadData refuses to run
        // for them.
        if (isSuperAdmin)
        {
            Session.Remove(EmployeesKey);
        }
        Session.Remove(DataKey);
        Session.Remove(ViewKey);
        txtEmployeeCode.Text = "";
        chkBypassedOnly.Checked = false;
        lblMessage.Text = "";
        txtFromDate.Text = DateTime.Today.AddDays(1 - DateTime.Today.Day).ToString(DateFormat, CultureInfo.InvariantCulture);
        txtToDate.Text = DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture);
        grdAttendance.PageIndex = 0;
        grdAttendance.DataSource = null;
        // Binding to null empties the grid. The view cache was removed above, so Page_Load will
        // not restore the old table on the next postback.
        grdAttendance.DataBind();
        litSummary.Text = "";
        litZohoLimit.Text = "";
        ShowSelection();
    }

    protected void btnView_Click(object sender, EventArgs e)
    {
        // Dropping the cached result forces a fresh procedure call even when the filter is
        // unchanged, so View always reloads from the database.
        Session.Remove(DataKey);
        grdAttendance.PageIndex = 0;
        ShowReport();
    }

    /// <summary>Deviated, bypassed and conflicting statuses in orange.</summary>
    protected void grdAttendance_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
    {
        string field = e.DataColumn.FieldName;
        if (field != "AttendanceStatus" && field != "AttendanceStatusFrom" && field != "BypassRuleStatus")
        {
            return;
        }
        // A null cell value becomes an empty string and matches nothing.
        string text = Convert.ToString(e.CellValue);
        // Matches anywhere in the text and ignores case, unlike IsDeviation, which looks only at
        // the start. "Deviated Details" and "Conflict" also colour a cell here without counting
        // the row as bypassed.
        if (text.IndexOf("Shift-", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Deviated Details", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Bypassed", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("Conflict", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // A light orange background with dark red-brown text.
            e.Cell.BackColor = Color.FromArgb(252, 228, 214);
            e.Cell.ForeColor = Color.FromArgb(156, 39, 6);
        }
    }

    private void ShowReport()
    {
        // When LoadData returns null it has already written the reason to lblMessage, so nothing
        // else changes here.
        DataTable data = LoadData();
        if (data == null)
        {
            return;
        }
        // The grid gets the filtered rows, but the summary below is built from the unfiltered
        // data. Its counts therefore cover every loaded day even with Bypassed Only checked.
        DataTable display = DisplayTable(Filtered(data));
        Session[ViewKey] = display;
        grdAttendance.DataSource = display;
        grdAttendance.DataBind();

        DateTime from, to;
        // LoadData already validated the same text boxes, so this parse succeeds here.
        ReadDates(out from, out to);
        litSummary.Text = SummaryHtml(data, from.ToString(ShowDateFormat, CultureInfo.InvariantCulture) + " to " + to.ToString(ShowDateFormat, CultureInfo.InvariantCulture));
        litZohoLimit.Text = ZohoLimitHtml(to);
    }

    /// <summary>Warning while the daily API limit stopped Zoho collection, and the days that may still change.</summary>
    private string ZohoLimitHtml(DateTime to)
    {
        try
        {
            // Keys are compared without case, and a later row with the same key replaces an
            // earlier one.
            var config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            DataSet settings = new DataSet();
            using (SqlCommand cmd = GetReports.GetDataCommand("Proc_TA_ZohoApiConfigLoad", new Hashtable()))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                // The finally block closes the connection even when Fill throws; the outer catch
                // then returns no warning.
                try { da.Fill(settings); }
                finally { cmd.Connection.Close(); }
            }
            if (settings.Tables.Count == 0)
            {
                return "";
            }
            foreach (DataRow row in settings.Tables[0].Rows)
            {
                // Column 0 is read as the setting name and column 1 as its value.
                config[Convert.ToString(row[0])] = Convert.ToString(row[1]);
            }

            string text;
            DateTime blockedUntil;
            // Without a readable block-until time, no warning is shown.
            if (!config.TryGetValue("Zoho_ApiBlockedUntil", out text) || !ParseRoundTrip(text, out blockedUntil))
            {
                return "";
            }
            DateTime now = DateTime.Now;
            // A block that has already ended means collection has resumed, so no warning is shown.
            if (blockedUntil <= now)
            {
                return "";
            }
            DateTime limitReachedAt;
            if (!config.TryGetValue("Zoho_ApiLimitReachedAt", out text) || !ParseRoundTrip(text, out limitReachedAt))
            {
                // When no limit time is recorded, the block-until time is used as the limit time
                // for both the date check and the message.
                limitReachedAt = blockedUntil;
            }
            // Reports ending more than a day before the limit day are unaffected. With the limit
            // reached on the 10th, a report to the 8th gets no warning, while a report to the 9th
            // or later does.
            if (to.Date < limitReachedAt.Date.AddDays(-1))
            {
                return "";
            }

            DateTime lastSync;
            if (!config.TryGetValue("Zoho_LastSync", out text) || !ParseRoundTrip(text, out lastSync))
            {
                // Without a last-sync time, the message gives the limit time as the point after
                // which punches wait.
                lastSync = limitReachedAt;
            }
            string fmt = ShowDateFormat + " " + ShowTimeFormat;
            return "<div class=\"callout callout-warning\"><h4>Zoho collection paused</h4><p>"
                + "Zoho's daily API limit was reached at " + HttpUtility.HtmlEncode(limitReachedAt.ToString(fmt, CultureInfo.InvariantCulture))
                + " (error 7073). Zoho punches made after "
                + HttpUtility.HtmlEncode(lastSync.ToString(fmt, CultureInfo.InvariantCulture))
                + " are collected after " + HttpUtility.HtmlEncode(blockedUntil.ToString(fmt, CultureInfo.InvariantCulture))
                + ", so Total Work Hours, Attendance Status and Bypassed Rule Status of those days can still change. Nothing is lost.</p></div>";
        }
        catch (Exception)
        {
            // Any failure while reading the settings only hides the warning; the report itself
            // still shows.
            return "";
        }
    }

    private static bool ParseRoundTrip(string text, out DateTime value)
    {
        // Only the ISO 8601 round-trip "o" pattern is accepted. A null text is parsed as an empty
        // string, which fails.
        if (!DateTime.TryParseExact(text ?? "", "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
        {
            return false;
        }
        // UTC values, written with a trailing Z, are turned into server local time so they compare
        // with DateTime.Now; local and unspecified values stay as parsed.
        if (value.Kind == DateTimeKind.Utc)
        {
            value = value.ToLocalTime();
        }
        return true;
    }

    /// <summary>
    /// A day whose rule status starts with "Shift-" or "Bypassed".
    /// </summary>
    private static bool IsBypassed(DataRow row)
    {
        // Falls back to a BypassStatus column when BypassRuleStatus is absent; with neither
        // column, Text gives "" and the row is not bypassed.
        string status = Text(row, row.Table.Columns.Contains("BypassRuleStatus") ? "BypassRuleStatus" : "BypassStatus");
        return IsDeviation(status);
    }

    private static bool IsDeviation(string status)
    {
        // Both checks ignore case and look only at the start, so "Bypassed" later in the text does
        // not count.
        return status.StartsWith("Shift-", StringComparison.OrdinalIgnoreCase)
            || status.StartsWith("Bypassed", StringComparison.OrdinalIgnoreCase);
    }

    protected void btnExport_Click(object sender, EventArgs e)
    {
        // The export repeats the validation and cache lookup used by View, so an unchanged filter
        // reuses the cached table.
        DataTable data = LoadData();
        if (data == null)
        {
            return;
        }
        // Unlike the on-screen summary, both export sheets, including the Summary totals, are
        // built from the filtered rows.
        data = Filtered(data);
        if (data.Rows.Count == 0)
        {
            // With Bypassed Only checked, an empty result means no bypassed days; otherwise the
            // period has no rows at all.
            lblMessage.Text = chkBypassedOnly.Checked ? "No bypassed days in the selected period." : "No records found for the selected period.";
            return;
        }

        DateTime from, to;
        ReadDates(out from, out to);
        byte[] workbook = BuildWorkbook(data, from, to);

        // Clearing the response drops any page output buffered so far, so only the workbook bytes
        // are sent.
        Response.Clear();
        // HSSF writes the binary .xls format, which matches this content type and the .xls file
        // name.
        Response.ContentType = "application/vnd.ms-excel";
        // The file name carries both ends of the period as yyyyMMdd.
        Response.AddHeader("Content-Disposition", "attachment; filename=ZohoConsolidatedAttendance_"
            + from.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "_"
            + to.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".xls");
        Response.BinaryWrite(workbook);
        Response.Flush();
        // SuppressContent and CompleteRequest keep the page markup from being rendered after the
        // file.
        Response.SuppressContent = true;
        Context.ApplicationInstance.CompleteRequest();
    }

    /// <summary>Rows to show: with "Bypassed Only" a day with no bypassed punch is dropped.</summary>
    private DataTable Filtered(DataTable data)
    {
        // With the box unchecked, or no status column to test, the same table instance is
        // returned, not a copy.
        if (!chkBypassedOnly.Checked || (!data.Columns.Contains("BypassRuleStatus") && !data.Columns.Contains("BypassStatus")))
        {
            return data;
        }
        // Clone copies only the schema; ImportRow then copies the matching rows, so the cached
        // table is left unchanged.
        DataTable filtered = data.Clone();
        foreach (DataRow row in data.Rows)
        {
            if (IsBypassed(row))
            {
                filtered.ImportRow(row);
            }
        }
        return filtered;
    }

    private bool ReadDates(out DateTime from, out DateTime to)
    {
        // An out parameter must be set on every path, and && skips the second parse when the first
        // fails, so to starts at MinValue.
        to = DateTime.MinValue;
        return DateTime.TryParseExact(txtFromDate.Text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
            && DateTime.TryParseExact(txtToDate.Text.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out to);
    }

    /// <summary>Loads the stored procedure result (cached in session while the filter is unchanged).</summary>
    private DataTable LoadData()
    {
        lblMessage.Text = "";
        DateTime from, to;
        // A range of up to 366 days is accepted, so a full leap year fits. A failed parse, or a To
        // date before the From date, is rejected.
        if (!ReadDates(out from, out to) || to < from || to > from.AddDays(366))
        {
            lblMessage.Text = "Enter a valid From and To date (" + PickerFormat + "), at most one year apart.";
            return null;
        }

        string employeeCode = txtEmployeeCode.Text.Trim();
        string selected = Convert.ToString(Session[EmployeesKey]);

        // superadmin sees any employee, everyone else only the ones selected on Monthly Attendance
        if (!isSuperAdmin && selected == "")
        {
            lblMessage.Text = "Open this report from Monthly Attendance > Consolidated Report to select the employees.";
            return null;
        }

        // With no selection, which only a superadmin reaches here, any code is accepted.
        if (employeeCode != "" && selected != "")
        {
            // The match is exact and case-sensitive against the comma-separated codes, and the
            // list items are not trimmed.
            if (Array.IndexOf(selected.Split(','), employeeCode) < 0)
            {
                lblMessage.Text = "Employee " + employeeCode + " is not in the Monthly Attendance selection.";
                return null;
            }
        }

        // The selection enters the key through its hash, so changing the selected employees misses
        // the cache even when the dates and code are the same.
        string key = from.ToString("yyyyMMdd") + "|" + to.ToString("yyyyMMdd") + "|" + employeeCode + "|" + selected.GetHashCode();
        object[] cached = Session[DataKey] as object[];
        if (cached != null && (string)cached[0] == key)
        {
            // A hit returns the same table instance kept in session.
            return (DataTable)cached[1];
        }

        var param = new Hashtable();
        param.Add("@FromDate", from);
        param.Add("@ToDate", to);
        param.Add("@EmployeeCode", employeeCode);
        // When one code is given the list is sent empty, so the procedure receives either the
        // single code or the selection, never both.
        param.Add("@EmployeeCodes", employeeCode != "" ? "" : selected);
        try
        {
            DataSet ds = new DataSet();
            using (SqlCommand cmd = GetReports.GetDataCommand("Proc_TA_RptZohoConsolidatedAttendance", param))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                // 600 seconds, twenty times the 30-second ADO.NET default.
                cmd.CommandTimeout = 600;
                try { da.Fill(ds); }
                finally { cmd.Connection.Close(); }
            }
            // A procedure with no result set gives an empty table, which is cached and shows as an
            // empty grid.
            DataTable table = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            Session[DataKey] = new object[] { key, table };
            return table;
        }
        catch (Exception ex)
        {
            // Errors naming the EmployeeCodes parameter or the Fn_TA_ZohoShiftWorkMode function
            // get a message pointing to the database script; any other error shows its own text.
            lblMessage.Text = ex.Message.IndexOf("EmployeeCodes", StringComparison.OrdinalIgnoreCase) >= 0
                || ex.Message.IndexOf("Fn_TA_ZohoShiftWorkMode", StringComparison.OrdinalIgnoreCase) >= 0
                ? "The report procedure is out of date. Run 20_ZohoConsolidatedMonthlyAttendance.sql on this database."
                : "The report could not be loaded: " + ex.Message;
            return null;
        }
    }

    #endregion

    #region "Display and export cells"

    private string FormatValue(object value, Fmt fmt)
    {
        if (value == null || value == DBNull.Value)
        {
            return "";
        }
        switch (fmt)
        {
            case Fmt.Date:
                // Invariant formatting keeps the separators written in the pattern instead of the
                // server culture's.
                return Convert.ToDateTime(value).ToString(ShowDateFormat, CultureInfo.InvariantCulture);
            case Fmt.Time:
                return Convert.ToDateTime(value).ToString(ShowTimeFormat, CultureInfo.InvariantCulture);
            case Fmt.Number:
                decimal n;
                // Values go through invariant text first, so 7.50 prints as "7.5" and 8.00 as "8";
                // text that is not a number is shown unchanged.
                if (!decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any,
                    CultureInfo.InvariantCulture, out n))
                {
                    return Convert.ToString(value);
                }
                return n.ToString("0.##", CultureInfo.InvariantCulture);
            default:
                return Convert.ToString(value);
        }
    }

    /// <summary>Dates use the dashboard date format, times the session time format.</summary>
    private DataTable DisplayTable(DataTable data)
    {
        DataTable dt = new DataTable();
        // A sequential integer from 0, giving each display row its own key.
        dt.Columns.Add("RowKey", typeof(int));

        var fmts = new List<object[]>();
        foreach (object[] def in Columns)
        {
            // Every Columns entry becomes a string column, even when the procedure did not return
            // it, so each grid column made in Page_Init has a field; missing ones stay empty.
            dt.Columns.Add((string)def[0], typeof(string));
            if (data.Columns.Contains((string)def[0]))
            {
                fmts.Add(def);
            }
        }
        int key = 0;
        foreach (DataRow row in data.Rows)
        {
            DataRow dest = dt.NewRow();
            dest["RowKey"] = key++;
            foreach (object[] def in fmts)
            {
                string value = CellText(row, (string)def[0], (Fmt)def[2]);
                // Rule text is HTML-encoded and marked up by RuleHtml because its grid column
                // renders without encoding.
                dest[(string)def[0]] = (string)def[0] == "BypassRuleStatus" ? RuleHtml(value) : value;
            }
            dt.Rows.Add(dest);
        }
        return dt;
    }

    /// <summary>An out punch on the next calendar day gets "(next day)".</summary>
    private string CellText(DataRow row, string column, Fmt fmt)
    {
        string text = FormatValue(row[column], fmt);
        // Used by both the grid and the export, so workbook cells and the line estimate also carry
        // the suffix.
        if (column == "OutPunchTime" && text != "" && row.Table.Columns.Contains("AttendanceDate") && row["AttendanceDate"] != DBNull.Value)
        {
            DateTime punch = Convert.ToDateTime(row[column]);
            // Compares calendar dates only: attendance on the 5th with an out punch at 02:10 on
            // the 6th gives "02:10 (next day)".
            if (punch.Date > Convert.ToDateTime(row["AttendanceDate"]).Date)
            {
                text += " (next day)";
            }
        }
        return text;
    }

    /// <summary>"Shift-09:00 to 18:00: Deviated Details:..." with the leading parts in bold.</summary>
    private static string RuleHtml(string text)
    {
        // Encoding first makes any markup in the stored text show as plain text; only the b tags
        // added below are real HTML.
        string encoded = HttpUtility.HtmlEncode(text);
        // The bold covers only "Shift-…" up to the first colon that ends the label (a colon inside
        // a clock time such as 09:00 does not), and only at the start of the text.
        encoded = Regex.Replace(encoded, @"^(Shift-[^\n]*?:)(?=\s|$)", "<b>$1</b>");
        // Every occurrence of the label is bolded here, while RuleBoldParts marks only the first
        // one for the workbook.
        return encoded.Replace("Deviated Details:", "<b>Deviated Details:</b>");
    }

    private static List<int[]> RuleBoldParts(string text)
    {
        // Each entry holds a start and an end index into the plain text, end exclusive, in the
        // form HSSFRichTextString.ApplyFont takes them.
        var parts = new List<int[]>();
        if (text.StartsWith("Shift-", StringComparison.OrdinalIgnoreCase))
        {
            // A colon followed by whitespace or the end closes the label, so for "Shift-09:00 to
            // 18:00: late" the bold runs to just after "18:00:". With no such colon, Match.Index
            // is 0 and nothing is added.
            int colon = Regex.Match(text, @":(?=\s|$)").Index;
            if (colon > 0)
            {
                // The range ends one past the colon, so the colon itself is bold.
                parts.Add(new[] { 0, colon + 1 });
            }
        }
        int deviated = text.IndexOf("Deviated Details:", StringComparison.Ordinal);
        if (deviated >= 0)
        {
            parts.Add(new[] { deviated, deviated + "Deviated Details:".Length });
        }
        return parts;
    }

    #endregion

    #region "Totals"

    /// <summary>One count per row by attendance status, plus the approved leave days.</summary>
    private class Totals
    {
        /// <summary>
        /// Taken from the first row seen for the employee.
        /// </summary>
        public string Name;
        public int Days;
        public int Present;
        public int Wfh;
        public int Leave;
        public int HalfDay;
        public int Absent;
        public int WeeklyOff;
        public int Holiday;
        public int Bypassed;
        public int Regularized;
        /// <summary>
        /// A sum of the DayCount column, not a count of rows.
        /// </summary>
        public decimal PresentDays;
        /// <summary>
        /// A sum of LeaveDays over the rows whose LeaveStatus is Approved.
        /// </summary>
        public decimal LeaveDays;
    }

    /// <summary>
    /// A missing column and a DBNull value both give "", since Convert.ToString turns DBNull into
    /// an empty string.
    /// </summary>
    private static string Text(DataRow row, string column)
    {
        return row.Table.Columns.Contains(column) ? Convert.ToString(row[column]).Trim() : "";
    }

    /// <summary>
    /// Missing columns, and values that do not parse as invariant numbers, count as 0.
    /// </summary>
    private static decimal Number(DataRow row, string column)
    {
        decimal value;
        return row.Table.Columns.Contains(column) && decimal.TryParse(Convert.ToString(row[column], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out value)
            ? value : 0;
    }

    /// <summary>
    /// Each row is counted twice, once for its employee and once into all. Rows with an empty code
    /// are grouped together under "".
    /// </summary>
    private static Dictionary<string, Totals> Summarize(DataTable data, Totals all)
    {
        var byEmployee = new Dictionary<string, Totals>();
        foreach (DataRow row in data.Rows)
        {
            string code = Text(row, "EmployeeCode");
            Totals emp;
            if (!byEmployee.TryGetValue(code, out emp))
            {
                byEmployee[code] = emp = new Totals { Name = Text(row, "Employee") };
            }
            foreach (Totals t in new[] { emp, all })
            {
                // "(Bypassed)" is removed so a bypassed day still counts under its base status;
                // for example, "Present (Bypassed)" counts as Present.
                string status = Text(row, row.Table.Columns.Contains("AttendanceStatus") ? "AttendanceStatus" : "AttendanceMark").Replace("(Bypassed)", "").Trim();
                t.Days++;
                t.PresentDays += Number(row, "DayCount");
                // Order matters. The WFH forms are tested before StartsWith("Present"), so
                // "Present (WFH)" is not counted as Present, and the slash test comes after the
                // OFF and H forms it would also match. Any other non-empty status counts as Leave;
                // an empty one adds only to Days.
                if (status == "Present (WFH)" || status == "WFH" || status == "OFF/WFH" || status == "H/WFH") { t.Wfh++; }
                else if (status.StartsWith("Present", StringComparison.OrdinalIgnoreCase) || status == "P" || status == "OFF/P" || status == "H/P") { t.Present++; }
                else if (status == "Absent" || status == "A") { t.Absent++; }
                else if (status == "Weekly Off" || status == "OFF") { t.WeeklyOff++; }
                else if (status == "Holiday" || status == "H") { t.Holiday++; }
                else if (status.Contains("/")) { t.HalfDay++; }
                else if (status != "") { t.Leave++; }

                if (Text(row, "LeaveStatus").Equals("Approved", StringComparison.OrdinalIgnoreCase))
                {
                    t.LeaveDays += Number(row, "LeaveDays");
                }
                if (IsBypassed(row)) { t.Bypassed++; }
                // RegularizationStatus is not in the Columns table, so it counts only when the
                // procedure returns that column.
                if (Text(row, "RegularizationStatus").Equals("Approved", StringComparison.OrdinalIgnoreCase)) { t.Regularized++; }
            }
        }
        return byEmployee;
    }

    private static string SummaryHtml(DataTable data, string period)
    {
        // No rows gives no summary box at all.
        if (data.Rows.Count == 0)
        {
            return "";
        }
        Totals all = new Totals();
        Dictionary<string, Totals> rows = Summarize(data, all);

        // Each entry holds a heading, a value and a CSS class name; only the first two are written
        // below.
        string[][] cards = new[]
        {
            new[] { "Employees", rows.Count.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Employee Days", all.Days.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Present", all.Present.ToString(CultureInfo.InvariantCulture), "zc-good" },
            new[] { "Work From Home", all.Wfh.ToString(CultureInfo.InvariantCulture), "zc-good" },
            new[] { "Leave", all.Leave.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Absent", all.Absent.ToString(CultureInfo.InvariantCulture), all.Absent > 0 ? "zc-alert" : "" },
            new[] { "Weekly Off", all.WeeklyOff.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Holiday", all.Holiday.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Regularized", all.Regularized.ToString(CultureInfo.InvariantCulture), "" },
            new[] { "Bypassed (WFO / WFH Rule)", all.Bypassed.ToString(CultureInfo.InvariantCulture), all.Bypassed > 0 ? "zc-alert" : "" },
            new[] { "Present Days", all.PresentDays.ToString("0.##", CultureInfo.InvariantCulture), "zc-good" }
        };

        var html = new StringBuilder();
        html.Append("<div class=\"box box-primary zc-summary\"><div class=\"box-header with-border\"><h3 class=\"box-title\">Attendance Summary</h3>");
        html.Append("<span class=\"zc-period\">Period: ").Append(HttpUtility.HtmlEncode(period)).Append("</span></div>");
        html.Append("<div class=\"box-body table-responsive\"><table class=\"table table-bordered table-condensed\"><thead><tr>");
        foreach (string[] card in cards)
        {
            // Headings, values and the period are all HTML-encoded before they go into the markup.
            html.Append("<th class=\"empheader\">").Append(HttpUtility.HtmlEncode(card[0])).Append("</th>");
        }
        html.Append("</tr></thead><tbody><tr>");
        foreach (string[] card in cards)
        {
            html.Append("<td>").Append(HttpUtility.HtmlEncode(card[1])).Append("</td>");
        }
        html.Append("</tr></tbody></table></div></div>");
        return html.ToString();
    }

    #endregion

    #region "Excel export"

    /// <summary>Attendance sheet and summary sheet, both styled.</summary>
    private byte[] BuildWorkbook(DataTable data, DateTime from, DateTime to)
    {
        var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
        NPOI.SS.UserModel.IFont titleFont = book.CreateFont();
        titleFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
        titleFont.FontHeightInPoints = 14;
        titleFont.Color = NPOI.HSSF.Util.HSSFColor.Maroon.Index;
        NPOI.SS.UserModel.ICellStyle titleStyle = book.CreateCellStyle();
        titleStyle.SetFont(titleFont);

        NPOI.SS.UserModel.IFont headerFont = book.CreateFont();
        headerFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;
        headerFont.Color = NPOI.HSSF.Util.HSSFColor.White.Index;
        // Bordered returns a fresh style on each call, so the settings below change only this
        // header style.
        NPOI.SS.UserModel.ICellStyle header = Bordered(book);
        header.SetFont(headerFont);
        header.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.DarkTeal.Index;
        header.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
        header.WrapText = true;
        header.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;

        NPOI.SS.UserModel.IFont bypassFont = book.CreateFont();
        bypassFont.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

        NPOI.SS.UserModel.ICellStyle text = Bordered(book);
        text.WrapText = true;
        text.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;
        NPOI.SS.UserModel.ICellStyle number = Bordered(book);
        number.DataFormat = book.CreateDataFormat().GetFormat("0.##");
        // Used on bypassed rows for the AttendanceStatus and BypassRuleStatus cells only: rose
        // fill with maroon text.
        NPOI.SS.UserModel.ICellStyle bypassed = Bordered(book);
        bypassed.FillForegroundColor = NPOI.HSSF.Util.HSSFColor.Rose.Index;
        bypassed.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;
        bypassed.WrapText = true;
        bypassed.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;
        NPOI.SS.UserModel.IFont orangeFont = book.CreateFont();
        orangeFont.Color = NPOI.HSSF.Util.HSSFColor.Maroon.Index;
        bypassed.SetFont(orangeFont);

        string period = "Period: " + from.ToString(ShowDateFormat, CultureInfo.InvariantCulture) + " to " + to.ToString(ShowDateFormat, CultureInfo.InvariantCulture);

        NPOI.SS.UserModel.ISheet sheet = book.CreateSheet("Consolidated Attendance");
        // Rows 0 and 1 hold the title and the period, row 2 stays empty, headers go on row 3 and
        // data starts on row 4.
        sheet.CreateRow(0).CreateCell(0).SetCellValue("Zoho Consolidated Attendance");
        sheet.GetRow(0).GetCell(0).CellStyle = titleStyle;
        sheet.CreateRow(1).CreateCell(0).SetCellValue(period + "    Generated: " + DateTime.Now.ToString(ShowDateFormat + " " + ShowTimeFormat, CultureInfo.InvariantCulture));

        var columns = new List<object[]>();
        foreach (object[] def in Columns)
        {
            // Only visible columns that the procedure returned are exported, in Columns order.
            if ((bool)def[3] && data.Columns.Contains((string)def[0]))
            {
                columns.Add(def);
            }
        }

        NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(3);
        // 30 points leaves room for wrapped two-line headings.
        headerRow.HeightInPoints = 30;
        int[] widths = new int[columns.Count];
        for (int c = 0; c < columns.Count; c++)
        {
            NPOI.SS.UserModel.ICell cell = headerRow.CreateCell(c);
            cell.SetCellValue((string)columns[c][1]);
            cell.CellStyle = header;

            string name = (string)columns[c][0];
            // Widths are in characters: 45 for the two long text columns, 25 for name and
            // department, 16 for punch types and status, and 13 otherwise. SetColumnWidth takes
            // units of 1/256 of a character, hence the multiply.
            int width = name == "BypassRuleStatus" || name == "RegularizationDetails" ? 45
                : (name == "Employee" || name == "Department" ? 25 : (name.EndsWith("PunchType") || name == "AttendanceStatus" ? 16 : 13));
            sheet.SetColumnWidth(c, width * 256);
            // Kept so TextLines can estimate wrapping in each data row.
            widths[c] = width;
        }

        int row = 4;
        foreach (DataRow source in data.Rows)
        {
            NPOI.SS.UserModel.IRow excelRow = sheet.CreateRow(row++);
            bool rowBypassed = IsBypassed(source);
            int maxLines = 1;
            for (int c = 0; c < columns.Count; c++)
            {
                string name = (string)columns[c][0];
                Fmt fmt = (Fmt)columns[c][2];
                NPOI.SS.UserModel.ICell cell = excelRow.CreateCell(c);
                object value = source[name];
                // Numbers become numeric cells so Excel can sum them; a null number falls to the
                // text branch and writes an empty string.
                if (fmt == Fmt.Number && value != DBNull.Value)
                {
                    // Number parses with invariant culture and gives 0 for a value that cannot be
                    // parsed.
                    cell.SetCellValue((double)Number(source, name));
                    cell.CellStyle = number;
                }
                else if (name == "BypassRuleStatus")
                {
                    string ruleText = SafeText(CellText(source, name, fmt));
                    var rich = new NPOI.HSSF.UserModel.HSSFRichTextString(ruleText);
                    foreach (int[] part in RuleBoldParts(ruleText))
                    {
                        // Applies the bold font to each range, leaving the rest of the text in the
                        // cell style's font.
                        rich.ApplyFont(part[0], part[1], bypassFont);
                    }
                    cell.SetCellValue(rich);
                    cell.CellStyle = rowBypassed ? bypassed : text;
                }
                else
                {
                    cell.SetCellValue(SafeText(CellText(source, name, fmt)));
                    // Other cells of a bypassed row keep the plain text style.
                    cell.CellStyle = rowBypassed && name == "AttendanceStatus" ? bypassed : text;
                }

                // rows grow with the longest wrapped value, the line count is estimated from the column width
                maxLines = Math.Max(maxLines, TextLines(CellText(source, name, fmt), widths[c]));
            }
            if (maxLines > 1)
            {
                // 15 points per line, capped at 409, the largest row height Excel allows; four
                // lines give 60 points.
                excelRow.HeightInPoints = Math.Min(409, 15 * maxLines);
            }
        }
        // Freezes the first three columns and the four rows above the data.
        sheet.CreateFreezePane(3, 4);
        // The filter covers the header row and all data rows, and it is set only when at least one
        // data row was written.
        if (row > 4)
        {
            sheet.SetAutoFilter(new NPOI.SS.Util.CellRangeAddress(3, row - 1, 0, columns.Count - 1));
        }

        // one row per employee + total
        Totals all = new Totals { Name = "Total" };
        Dictionary<string, Totals> totals = Summarize(data, all);
        NPOI.SS.UserModel.ISheet card = book.CreateSheet("Summary");
        card.CreateRow(0).CreateCell(0).SetCellValue("Zoho Consolidated Attendance - Summary");
        card.GetRow(0).GetCell(0).CellStyle = titleStyle;
        card.CreateRow(1).CreateCell(0).SetCellValue(period);
        string[] labels = { "Employee ID", "Employee Name", "Days", "Present", "WFH", "Leave", "Absent", "Weekly Off", "Holiday", "Present Days", "Leave Days (Zoho)", "Bypassed Days", "Regularized Days" };
        NPOI.SS.UserModel.IRow cardHeader = card.CreateRow(3);
        for (int c = 0; c < labels.Length; c++)
        {
            NPOI.SS.UserModel.ICell cell = cardHeader.CreateCell(c);
            cell.SetCellValue(labels[c]);
            cell.CellStyle = header;
            // Column 1 holds the employee name and gets 30 characters; the others get 13.
            card.SetColumnWidth(c, (c == 1 ? 30 : 13) * 256);
        }
        int line = 4;
        foreach (KeyValuePair<string, Totals> pair in totals)
        {
            WriteTotals(card.CreateRow(line++), pair.Key, pair.Value, text, number);
        }
        // The Total row uses the header style for its text cells and is written with an empty
        // code.
        WriteTotals(card.CreateRow(line), "", all, header, number);
        // Freezes the code and name columns and the rows above the totals.
        card.CreateFreezePane(2, 4);

        using (MemoryStream stream = new MemoryStream())
        {
            book.Write(stream);
            return stream.ToArray();
        }
    }

    /// <summary>Lines a cell value takes at the given column width.</summary>
    private static int TextLines(string text, int width)
    {
        // An empty value still takes one line.
        if (string.IsNullOrEmpty(text))
        {
            return 1;
        }
        int lines = 0;
        foreach (string line in text.Split('\n'))
        {
            // Each newline-separated part takes at least one line at about width - 1 characters
            // per line, so a 100-character line in a 45-wide column gives ceil(100 / 44) = 3.
            // Math.Max keeps the divisor at least 1.
            lines += Math.Max(1, (int)Math.Ceiling((double)line.Length / Math.Max(1, width - 1)));
        }
        return lines;
    }

    private static void WriteTotals(NPOI.SS.UserModel.IRow row, string code, Totals t, NPOI.SS.UserModel.ICellStyle text, NPOI.SS.UserModel.ICellStyle number)
    {
        // The order must match the labels array in BuildWorkbook, thirteen values for thirteen
        // headings.
        object[] values = { code, t.Name, t.Days, t.Present, t.Wfh, t.Leave, t.Absent, t.WeeklyOff, t.Holiday, t.PresentDays, t.LeaveDays, t.Bypassed, t.Regularized };
        for (int c = 0; c < values.Length; c++)
        {
            NPOI.SS.UserModel.ICell cell = row.CreateCell(c);
            // The first two cells, code and name, are written as text; the rest are counts or sums
            // written as numbers.
            if (c < 2)
            {
                cell.SetCellValue(SafeText(Convert.ToString(values[c])));
                cell.CellStyle = text;
            }
            else
            {
                cell.SetCellValue(Convert.ToDouble(values[c], CultureInfo.InvariantCulture));
                cell.CellStyle = number;
            }
        }
    }

    private static NPOI.SS.UserModel.ICellStyle Bordered(NPOI.SS.UserModel.IWorkbook book)
    {
        NPOI.SS.UserModel.ICellStyle style = book.CreateCellStyle();
        style.BorderBottom = style.BorderLeft = style.BorderRight = style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
        return style;
    }

    private static string SafeText(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }
        // A leading =, +, - or @ gets an apostrophe, so the cell text does not start with a
        // character that spreadsheet programs read as the start of a formula. For example, "-5" is
        // written as "'-5".
        if ("=+-@".IndexOf(value[0]) >= 0)
        {
            return "'" + value;
        }
        return value;
    }

    #endregion
}
