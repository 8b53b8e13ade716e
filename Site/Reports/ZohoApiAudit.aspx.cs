using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Web.Profile;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ASP;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

/// <summary>
/// Daily Zoho API audit for SuperAdmins: usage per day, per API and per day
/// and API, with an Excel export and a recount of the selected days from the
/// call log.
/// </summary>
public partial class Reports_TA_UI_Report_ZohoApiAudit : Base.BasePage
{
    /// <summary>Percentage of the allocation from which the warning colour shows.</summary>
    const decimal WarnPercent = 80m;

    /// <summary>
    /// Wire format: decimals with a point, dates as yyyy-MM-dd.
    /// </summary>
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    protected TextBox txtFromDate, txtToDate;
    protected Label lblMessage, lblApiDayMessage;
    protected GridView grdDays, grdApis, grdApiDays;
    protected Literal litLimit, litHits, litRemaining, litUsed, litCollected, litPushed, litLimitAt;
    protected HtmlGenericControl tileHits, tileUsed, tileLimit;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return Context.Profile as System.Web.Profile.DefaultProfile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return Context.ApplicationInstance as ASP.global_asax; }
    }

    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        // API call counts are platform information - SuperAdmin only.
        if (!String.Equals(Convert.ToString(Session["UserGroupName"]), "SuperAdmin", StringComparison.OrdinalIgnoreCase))
        {
            Response.StatusCode = 403;
            // Response.End stops the request here, so the return only matters if End is ever
            // changed to not throw.
            Response.End();
            return;
        }
        // Dates are filled only on the first load, so a postback keeps the range the user entered.
        if (Page.IsPostBack) return;

        // The default range is the last 30 days including today.
        txtFromDate.Text = DateTime.Today.AddDays(-29).ToString("yyyy-MM-dd", Invariant);
        txtToDate.Text = DateTime.Today.ToString("yyyy-MM-dd", Invariant);
        Show();
    }

    protected void btnView_Click(object sender, EventArgs e)
    {
        Show();
    }

    protected void btnRebuild_Click(object sender, EventArgs e)
    {
        DateTime from, to;
        if (!ReadDates(out from, out to)) return;

        try
        {
            Hashtable parms = new Hashtable();
            parms.Add("@From", from);
            parms.Add("@To", to);
            GetReports.GetDataSet("Proc_TA_ZohoApiDailyAuditRefresh", parms);
        }
        catch (Exception)
        {
            // The stored table is created by 31_ZohoApiDailyAudit.sql.
            lblMessage.Text = "The audit could not be rebuilt. Check that 31_ZohoApiDailyAudit.sql was run.";
            return;
        }
        // The per API refresh runs only after the daily refresh succeeded. Its failure is ignored
        // because the daily figures already stand.
        try
        {
            Hashtable parms = new Hashtable();
            parms.Add("@From", from);
            parms.Add("@To", to);
            GetReports.GetDataSet("Proc_TA_ZohoApiDailyApiSummaryRefresh", parms);
        }
        catch (Exception)
        {
            // Per API is an extra. The figures per day are already rebuilt.
        }
        // Show clears lblMessage first. The success text is added only if loading left no error in
        // it.
        Show();
        if (lblMessage.Text.Length == 0)
            lblMessage.Text = "Audit counted again from the call log for the selected days.";
    }

    protected void btnExport_Click(object sender, EventArgs e)
    {
        DateTime from, to;
        // LoadData reports its own errors in lblMessage, so a null result needs no further message
        // here.
        DataTable data = LoadData(out from, out to);
        if (data == null) return;
        if (data.Rows.Count == 0)
        {
            lblMessage.Text = "No Zoho API calls recorded for this range.";
            return;
        }

        // The per API table and the day and API table are built here from the same range as the
        // export.
        byte[] workbook = BuildWorkbook(data, PerApi(data), QueryApiDays(from, to), from, to);
        Response.Clear();
        Response.ContentType = "application/vnd.ms-excel";
        Response.AddHeader("Content-Disposition", "attachment; filename=ZohoApiAudit_" +
                           from.ToString("yyyyMMdd", Invariant) + "_" + to.ToString("yyyyMMdd", Invariant) + ".xls");
        Response.BinaryWrite(workbook);
        Response.Flush();
        // End stops the request here, so no page markup is appended to the workbook bytes.
        Response.End();
    }

    protected void grdDays_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType != DataControlRowType.DataRow) return;
        DataRowView row = (DataRowView)e.Row.DataItem;
        decimal used = row["UsedPercent"] == DBNull.Value ? 0m : Convert.ToDecimal(row["UsedPercent"], Invariant);
        int limitErrors = Convert.ToInt32(row["LimitErrors"], Invariant);
        // Any daily limit error outranks the percentage, so a day with such an error is bad even
        // if its used percentage is low.
        if (limitErrors > 0 || used >= 100m) e.Row.CssClass = "za-bad";
        else if (used >= WarnPercent) e.Row.CssClass = "za-warn";
    }

    protected void grdApiDays_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType != DataControlRowType.DataRow) return;
        DataRowView row = (DataRowView)e.Row.DataItem;
        // Rows whose API name starts with "99." get the total style. The limit error check below
        // can still add the bad class to them.
        bool total = Convert.ToString(row["API"], Invariant).StartsWith("99.", StringComparison.Ordinal);
        string css = total ? "za-total" : "";
        if (IntOf(row["Daily limit errors (7073)"]) > 0) css += " za-bad";
        // Trim removes the leading space when only the bad class applies, and leaves an empty
        // class when neither applies.
        e.Row.CssClass = css.Trim();
    }

    /// <summary>
    /// Loads the selected range and fills the tiles, the per-day table and
    /// the per-API breakdown.
    /// </summary>
    void Show()
    {
        // Messages are reset on every view, so an old error does not stay after a successful load.
        lblMessage.Text = "";
        lblApiDayMessage.Text = "";
        DateTime from, to;
        DataTable data = LoadData(out from, out to);
        // The grids are cleared so that they do not show figures from a previous range next to an
        // error.
        if (data == null)
        {
            // Invalid range, or the audit could not be loaded.
            grdDays.DataSource = null;
            grdDays.DataBind();
            grdApis.DataSource = null;
            grdApis.DataBind();
            grdApiDays.DataSource = null;
            grdApiDays.DataBind();
            return;
        }

        grdDays.DataSource = Days(data);
        grdDays.DataBind();
        grdApis.DataSource = PerApi(data);
        grdApis.DataBind();
        grdApiDays.DataSource = QueryApiDays(from, to);
        grdApiDays.DataBind();
        ShowToday();
    }

    /// <summary>
    /// API day summary from the stored table. Unlike the daily table this is
    /// optional, because per API figures are an extra - if the table is not
    /// there, the rest of the page still works.
    /// </summary>
    DataTable QueryApiDays(DateTime from, DateTime to)
    {
        try
        {
            Hashtable parms = new Hashtable();
            parms.Add("@From", from);
            parms.Add("@To", to);
            DataSet dsResult = GetReports.GetDataSet("Proc_TA_RptZohoApiDailyApiSummary", parms);
            // A null result makes the grid empty and makes the export leave out the day and API
            // sheet.
            return dsResult.Tables.Count > 0 ? dsResult.Tables[0] : null;
        }
        catch (Exception)
        {
            lblApiDayMessage.Text = "Per day and API is not available. Run 32_ZohoApiDailyApiSummary.sql on this database.";
            return null;
        }
    }

    /// <summary>
    /// Fills the tiles from today's row.
    /// </summary>
    void ShowToday()
    {
        DataTable today = Query(DateTime.Today, DateTime.Today);
        DataRow row = today != null && today.Rows.Count > 0 ? today.Rows[0] : null;
        // Before the first hit today there is no row yet, so the allocation is
        // taken from the most recent day that has one.
        int limit = row != null ? IntOf(row["Allocation per day"]) : LatestLimit();
        int hits = row != null ? IntOf(row["API hits"]) : 0;
        // The percentage is only computed when an allocation is known. For example, 4,100 hits on
        // a 5,000 allocation gives 82, which is at or above WarnPercent and so shows as a warning.
        decimal used = limit > 0 ? Math.Round(hits * 100m / limit, 2) : 0m;

        litLimit.Text = limit > 0 ? limit.ToString("N0", Invariant) : "-";
        litHits.Text = hits.ToString("N0", Invariant);
        // Remaining goes negative when hits exceed the allocation. It is not clamped at zero.
        litRemaining.Text = limit > 0 ? (limit - hits).ToString("N0", Invariant) : "-";
        litUsed.Text = used.ToString("0.##", Invariant) + " %";
        litCollected.Text = (row != null ? IntOf(row["Records collected"]) : 0).ToString("N0", Invariant);
        litPushed.Text = (row != null ? IntOf(row["Records pushed (employee-days)"]) : 0).ToString("N0", Invariant);
        object limitAt = row != null ? row["Daily limit reached at"] : DBNull.Value;
        litLimitAt.Text = limitAt == DBNull.Value ? "Not reached"
            : Convert.ToDateTime(limitAt, Invariant).ToString("HH:mm", Invariant);

        // A recorded time at which the limit was reached marks the tiles as bad even below 100 %.
        // Otherwise, reaching WarnPercent gives the warning tone.
        string tone = used >= 100m || limitAt != DBNull.Value ? " bad" : (used >= WarnPercent ? " warn" : "");
        tileHits.Attributes["class"] = "za-tile" + tone;
        tileUsed.Attributes["class"] = "za-tile" + tone;
        tileLimit.Attributes["class"] = "za-tile" + (limitAt != DBNull.Value ? " bad" : "");
    }

    /// <summary>
    /// Used when today has no audit row to take the allocation from.
    /// </summary>
    int LatestLimit()
    {
        DataTable recent = Query(DateTime.Today.AddDays(-90), DateTime.Today);
        if (recent == null || recent.Rows.Count == 0) return 0;
        // Takes the allocation from the first row the procedure returns for the last 90 days. If
        // no row in that window exists, it returns 0, and the tiles then show "-" for the
        // allocation and remaining calls.
        return IntOf(recent.Rows[0]["Allocation per day"]);
    }

    /// <summary>
    /// Reads the dates and runs the counting procedure. Returns null when the
    /// range is not one that can be trusted.
    /// </summary>
    DataTable LoadData(out DateTime from, out DateTime to)
    {
        if (!ReadDates(out from, out to)) return null;
        return Query(from, to);
    }

    /// <summary>
    /// yyyy-MM-dd needs no culture and cannot be read the wrong way round.
    /// </summary>
    bool ReadDates(out DateTime from, out DateTime to)
    {
        if (!DateTime.TryParseExact(txtFromDate.Text, "yyyy-MM-dd", Invariant, DateTimeStyles.None, out from) ||
            !DateTime.TryParseExact(txtToDate.Text, "yyyy-MM-dd", Invariant, DateTimeStyles.None, out to) ||
            to < from || to > from.AddDays(366))
        {
            // Both out values must be assigned even on failure, and callers stop on the false
            // return without using them.
            to = from = DateTime.Today;
            lblMessage.Text = "Enter a valid date range of up to one year.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// The stored table goes through the procedure; the page never builds the
    /// report SQL itself.
    /// </summary>
    DataTable Query(DateTime from, DateTime to)
    {
        try
        {
            Hashtable parms = new Hashtable();
            parms.Add("@From", from);
            parms.Add("@To", to);
            DataSet dsResult = GetReports.GetDataSet("Proc_TA_RptZohoApiDailyAudit", parms);
            // No result set is turned into an empty table rather than null, so callers treat it as
            // "no calls" and not as a load error.
            return dsResult.Tables.Count > 0 ? dsResult.Tables[0] : new DataTable();
        }
        catch (Exception)
        {
            // The stored table is created by 31_ZohoApiDailyAudit.sql.
            lblMessage.Text = "The audit could not be loaded. Run 31_ZohoApiDailyAudit.sql on this database.";
            // Null means the audit could not be loaded, which callers keep apart from an empty
            // range.
            return null;
        }
    }

    /// <summary>
    /// Report-ready day table with the display columns of the grid.
    /// </summary>
    static DataTable Days(DataTable data)
    {
        DataTable report = new DataTable();
        report.Columns.Add("Date", typeof(DateTime));
        foreach (string name in new string[] { "Allocation", "Hits", "Remaining", "Collected", "Pushed", "PushFailed", "Failed", "LimitErrors" })
            report.Columns.Add(name, typeof(int));
        report.Columns.Add("UsedPercent", typeof(decimal));
        report.Columns.Add("LimitAt", typeof(DateTime));
        report.Columns.Add("FirstHit", typeof(DateTime));
        report.Columns.Add("LastHit", typeof(DateTime));

        foreach (DataRow src in data.Rows)
        {
            DataRow dst = report.NewRow();
            dst["Date"] = src["Date"];
            dst["Allocation"] = IntOf(src["Allocation per day"]);
            dst["Hits"] = IntOf(src["API hits"]);
            dst["Remaining"] = IntOf(src["Remaining"]);
            // A missing percentage becomes 0, so such a day is never coloured by percentage alone.
            dst["UsedPercent"] = src["Used %"] == DBNull.Value ? 0m : Convert.ToDecimal(src["Used %"], Invariant);
            dst["Collected"] = IntOf(src["Records collected"]);
            dst["Pushed"] = IntOf(src["Records pushed (employee-days)"]);
            dst["PushFailed"] = IntOf(src["Push failed"]);
            dst["Failed"] = IntOf(src["Failed hits"]);
            dst["LimitErrors"] = IntOf(src["Daily limit errors (7073)"]);
            // The time values are copied as they come, including DBNull, because the DateTime
            // columns accept nulls.
            dst["LimitAt"] = src["Daily limit reached at"];
            dst["FirstHit"] = src["First hit"];
            dst["LastHit"] = src["Last hit"];
            report.Rows.Add(dst);
        }
        return report;
    }

    /// <summary>
    /// Per API breakdown across the whole range: total calls, the average per
    /// day over the range, and - where the API moves records - the records it
    /// produced and those records per call.
    /// </summary>
    static DataTable PerApi(DataTable data)
    {
        DataTable report = new DataTable();
        report.Columns.Add("Api", typeof(string));
        report.Columns.Add("Calls", typeof(int));
        report.Columns.Add("AvgCalls", typeof(int));
        report.Columns.Add("Records", typeof(int));
        report.Columns.Add("PerCall", typeof(decimal));

        // The day count is the number of rows the procedure returned for the range. Days with no
        // row are not counted, and Math.Max keeps an empty table from dividing by zero.
        int days = Math.Max(1, data.Rows.Count);
        foreach (DataColumn column in data.Columns)
        {
            // Any column whose name ends in " - calls" becomes an API row. A new API therefore
            // appears without code changes, as long as the procedure keeps this naming.
            if (!column.ColumnName.EndsWith(" - calls", StringComparison.Ordinal)) continue;
            string api = column.ColumnName.Substring(0, column.ColumnName.Length - " - calls".Length);
            // The clock sync pushes records, but its column is named after the
            // pushed records rather than after the call.
            string recordsColumn = api == "Clock push" ? "Records pushed (employee-days)"
                : (data.Columns.Contains(api + " - records") ? api + " - records" : null);
            bool hasRecords = recordsColumn != null;

            int calls = 0, records = 0;
            foreach (DataRow row in data.Rows)
            {
                calls += IntOf(row[column]);
                if (hasRecords) records += IntOf(row[recordsColumn]);
            }
            // APIs with no calls in the range get no row, so the grid and the Per API sheet list
            // only APIs that were used.
            if (calls == 0) continue;

            DataRow dst = report.NewRow();
            dst["Api"] = api == "Clock push" ? "Clock push (check-in / check-out sent)" : api;
            dst["Calls"] = calls;
            // Average per day rounded half up with integer arithmetic, since adding half the
            // divisor before dividing rounds to the nearest whole call. For example, 95 calls over
            // 10 days gives (95 + 5) / 10 = 10, and 94 calls gives 9.
            dst["AvgCalls"] = (calls + days / 2) / days;
            if (hasRecords)
            {
                dst["Records"] = records;
                // Calls is never zero here because of the check above. For example, 250 records
                // over 30 calls gives 8.3.
                dst["PerCall"] = Math.Round((decimal)records / calls, 1);
            }
            report.Rows.Add(dst);
        }

        // Busiest API first - the one to look at when the limit is near.
        report.DefaultView.Sort = "Calls DESC";
        // ToTable copies the rows in sorted order. Binding the original table would ignore the
        // sort.
        return report.DefaultView.ToTable();
    }

    /// <summary>
    /// Null or DBNull from the procedure counts as zero.
    /// </summary>
    static int IntOf(object value)
    {
        // Null and DBNull both count as zero. Any other value must convert to Int32 or this
        // throws.
        return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value, Invariant);
    }

    /// <summary>
    /// A sheet with a row per day and every column of the audit, a sheet that
    /// sums the calls per API over the range, and - when available - a sheet
    /// per day and API.
    /// </summary>
    static byte[] BuildWorkbook(DataTable data, DataTable apis, DataTable apiDays, DateTime from, DateTime to)
    {
        HSSFWorkbook book = new HSSFWorkbook();
        IFont titleFont = book.CreateFont();
        titleFont.Boldweight = (short)FontBoldWeight.Bold;
        titleFont.FontHeightInPoints = 14;
        ICellStyle titleStyle = book.CreateCellStyle();
        titleStyle.SetFont(titleFont);

        IFont headerFont = book.CreateFont();
        headerFont.Boldweight = (short)FontBoldWeight.Bold;
        headerFont.Color = HSSFColor.White.Index;
        ICellStyle headerStyle = Bordered(book);
        headerStyle.SetFont(headerFont);
        headerStyle.FillForegroundColor = HSSFColor.DarkTeal.Index;
        headerStyle.FillPattern = FillPattern.SolidForeground;
        headerStyle.WrapText = true;
        headerStyle.VerticalAlignment = VerticalAlignment.Center;

        ICellStyle cellStyle = Bordered(book);
        ICellStyle numberStyle = Bordered(book);
        numberStyle.DataFormat = book.CreateDataFormat().GetFormat("#,##0");
        ICellStyle percentStyle = Bordered(book);
        percentStyle.DataFormat = book.CreateDataFormat().GetFormat("0.##");

        string rangeText = from.ToString("dd-MMM-yyyy", Invariant) + " to " + to.ToString("dd-MMM-yyyy", Invariant);
        ISheet sheet = book.CreateSheet("Per day");
        Cell(sheet, 0, 0, "Zoho API Daily Audit - " + rangeText, titleStyle);
        IRow header = sheet.CreateRow(2);
        for (int c = 0; c < data.Columns.Count; c++)
        {
            ICell cell = header.CreateCell(c);
            cell.SetCellValue(data.Columns[c].ColumnName);
            cell.CellStyle = headerStyle;
            // Width is set in 1/256 of a character, so the date column is 14 characters wide and
            // the others 16.
            sheet.SetColumnWidth(c, (c == 0 ? 14 : 16) * 256);
        }
        // The taller header row leaves room for the wrapped long column names.
        header.HeightInPoints = 45;

        // Data starts on row 3, after the title on row 0, an empty row 1 and the header on row 2.
        int r = 3;
        foreach (DataRow src in data.Rows)
        {
            IRow row = sheet.CreateRow(r++);
            for (int c = 0; c < data.Columns.Count; c++)
            {
                object value = src[c];
                ICell cell = row.CreateCell(c);
                if (value == DBNull.Value)
                {
                    cell.CellStyle = cellStyle;
                }
                else if (value is DateTime)
                {
                    DateTime date = (DateTime)value;
                    // Dates are written as text rather than Excel dates. The first column is the
                    // day and the other columns are times of day.
                    cell.SetCellValue(c == 0 ? date.ToString("dd-MMM-yyyy", Invariant) : date.ToString("dd-MMM-yyyy HH:mm", Invariant));
                    cell.CellStyle = cellStyle;
                }
                else if (value is decimal || value is double)
                {
                    cell.SetCellValue(Convert.ToDouble(value, Invariant));
                    // Every decimal or double gets the "0.##" format, not only percentages.
                    cell.CellStyle = percentStyle;
                }
                else if (value is int || value is long || value is short)
                {
                    cell.SetCellValue(Convert.ToDouble(value, Invariant));
                    cell.CellStyle = numberStyle;
                }
                else
                {
                    cell.SetCellValue(Convert.ToString(value, Invariant));
                    cell.CellStyle = cellStyle;
                }
            }
        }
        // The freeze keeps the date column and the title and header rows in view while scrolling.
        sheet.CreateFreezePane(1, 3);

        ISheet perApi = book.CreateSheet("Per API");
        Cell(perApi, 0, 0, "Zoho API hits per API - " + rangeText, titleStyle);
        string[] apiHeaders = { "API", "Hits", "Hits per day (avg)", "Records", "Records per hit (avg)" };
        IRow apiHeader = perApi.CreateRow(2);
        for (int c = 0; c < apiHeaders.Length; c++)
        {
            ICell cell = apiHeader.CreateCell(c);
            cell.SetCellValue(apiHeaders[c]);
            cell.CellStyle = headerStyle;
            perApi.SetColumnWidth(c, (c == 0 ? 50 : 18) * 256);
        }
        r = 3;
        foreach (DataRow src in apis.Rows)
        {
            IRow row = perApi.CreateRow(r++);
            // Cell looks up the row just created and replaces column 0 with the API name.
            Cell(perApi, row.RowNum, 0, Convert.ToString(src["Api"], Invariant), cellStyle);
            // Columns 1 to 4 follow the column order of PerApi: Calls, AvgCalls, Records and
            // PerCall.
            for (int c = 1; c < 5; c++)
            {
                object value = src[c];
                ICell cell = row.CreateCell(c);
                if (value == DBNull.Value)
                {
                    cell.CellStyle = cellStyle;
                    continue;
                }
                cell.SetCellValue(Convert.ToDouble(value, Invariant));
                // Column 4 is Records per hit - a decimal, not a whole count.
                cell.CellStyle = c == 4 ? percentStyle : numberStyle;
            }
        }

        // Per day and API - the detail the two sheets above combine.
        if (apiDays != null && apiDays.Rows.Count > 0)
        {
            ISheet perDay = book.CreateSheet("Per day and API");
            Cell(perDay, 0, 0, "Zoho API per day and API - " + rangeText, titleStyle);
            IRow headerRow = perDay.CreateRow(2);
            for (int c = 0; c < apiDays.Columns.Count; c++)
            {
                ICell cell = headerRow.CreateCell(c);
                cell.SetCellValue(apiDays.Columns[c].ColumnName);
                cell.CellStyle = headerStyle;
                // The second column is wider because it holds the API name.
                perDay.SetColumnWidth(c, (c == 1 ? 40 : (c == 0 ? 14 : 15)) * 256);
            }
            headerRow.HeightInPoints = 45;
            r = 3;
            foreach (DataRow src in apiDays.Rows)
            {
                IRow row = perDay.CreateRow(r++);
                for (int c = 0; c < apiDays.Columns.Count; c++)
                {
                    object value = src[c];
                    ICell cell = row.CreateCell(c);
                    if (value == DBNull.Value) { cell.CellStyle = cellStyle; continue; }
                    if (value is DateTime)
                    {
                        DateTime date = (DateTime)value;
                        cell.SetCellValue(c == 0 ? date.ToString("dd-MMM-yyyy", Invariant) : date.ToString("dd-MMM-yyyy HH:mm", Invariant));
                        cell.CellStyle = cellStyle;
                    }
                    else if (value is decimal || value is double)
                    {
                        cell.SetCellValue(Convert.ToDouble(value, Invariant));
                        cell.CellStyle = percentStyle;
                    }
                    else if (value is int || value is long || value is short)
                    {
                        cell.SetCellValue(Convert.ToDouble(value, Invariant));
                        cell.CellStyle = numberStyle;
                    }
                    else
                    {
                        cell.SetCellValue(Convert.ToString(value, Invariant));
                        cell.CellStyle = cellStyle;
                    }
                }
            }
            // The freeze keeps the date and API columns in view.
            perDay.CreateFreezePane(2, 3);
        }

        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            book.Write(stream);
            return stream.ToArray();
        }
    }

    static ICellStyle Bordered(HSSFWorkbook book)
    {
        ICellStyle style = book.CreateCellStyle();
        style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
        return style;
    }

    static void Cell(ISheet sheet, int row, int column, string value, ICellStyle style)
    {
        // The row is reused if it exists, so a title and data can share one row without losing
        // cells.
        IRow target = sheet.GetRow(row) ?? sheet.CreateRow(row);
        ICell cell = target.CreateCell(column);
        cell.SetCellValue(value);
        cell.CellStyle = style;
    }
}
