/*
 * Exercises the Monthly Attendance report page end to end. Each test seeds its own employees and
 * processed days under a code prefix unique to it, signs in with the default user, opens the page
 * and drives it with postbacks carrying the filter fields. Responses are read as raw HTML: alert
 * text, window.open URLs, grid rows and headers scraped by regex, and export bodies by media type
 * or content. Seeding uses INSERT IGNORE, REPLACE or delete-then-insert, so reruns against the
 * same database do not pile up duplicates.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests;

/// <summary>Reports / Monthly Attendance (page 40): views, grid, daily status, exports, hand-offs, e-mail schedule mode.</summary>
[Collection("Site")]
public class TA_UI_Report_MonthlyAttendanceTests
{
    /// <summary>
    /// P is the prefix the page's controls carry in posted names, so P + "txtFromDate" is
    /// "ctl00$BodyContentPH$txtFromDate".
    /// </summary>
    const string PageUrl = "/Reports/TA_UI_Report_MonthlyAttendance.aspx", P = "ctl00$BodyContentPH$";

    /// <summary>An employee of the test (code unique to it) with processed days; returns its EmpAutoID.</summary>
    static int Emp(string code, string name, int level = 0)
    {
        // INSERT IGNORE keeps the first row for the code, so the separate UPDATE is what applies
        // level when the employee already exists from an earlier run.
        Db.Exec("INSERT IGNORE INTO TA_Employee (EmployeeCode, EmployeeName, CategoryId, TypeId, DesignationId, DepartmentId, Gender) VALUES (@c, @n, 1, 1, 1, 1, 'F')", ("@c", code), ("@n", name));
        Db.Exec("UPDATE TA_Employee SET ParentLevelId = @l WHERE EmployeeCode = @c", ("@l", level), ("@c", code));
        return Convert.ToInt32(Db.Scalar("SELECT EmpAutoID FROM TA_Employee WHERE EmployeeCode = @c", ("@c", code)));
    }

    static void Day(int emp, string date, string status = "P", double hours = 8, bool bypassed = false, bool wfh = false, string leave = null, string rule = null, int shift = 1)
    {
        // A leave day has no punches: with a leave type, the in and out times and the punch types
        // are stored as null.
        bool punched = leave == null;
        // REPLACE overwrites any row clashing on a key, so reruns rewrite the day. FirstIn is
        // 09:00 on the date, and LastOut adds the hours as minutes, e.g. hours 7.5 gives 450
        // minutes and 16:30.
        Db.Exec("REPLACE INTO TA_ProcessedAttendance (EmpAutoID, AttendanceDate, ShiftId, FirstIn, LastOut, InPunchType, OutPunchType, WorkHours, AttendanceStatus, RuleStatus, Bypassed, LeaveType, IsWfh) " +
            "VALUES (@e, @d, @s, IF(@p, @d + INTERVAL 9 HOUR, NULL), IF(@p, @d + INTERVAL 9 HOUR + INTERVAL @h * 60 MINUTE, NULL), IF(@p, 'IN', NULL), IF(@p, 'OUT', NULL), @h, @st, @r, @b, @l, @w)",
            ("@e", emp), ("@d", date), ("@s", shift), ("@p", punched), ("@h", hours), ("@st", status), ("@r", rule), ("@b", bypassed), ("@l", leave), ("@w", wfh));
    }

    /// <summary>
    /// Dates are dd/MM/yyyy and default to January 2025, and ids is a comma-separated code list.
    /// The report type is posted only when given; otherwise the page's checked radio is kept.
    /// </summary>
    static Dictionary<string, string> Filter(string ids, string from = "01/01/2025", string to = "31/01/2025", string type = null)
    {
        var f = new Dictionary<string, string> { [P + "txtEmployeeId"] = ids, [P + "txtFromDate"] = from, [P + "txtToDate"] = to };
        if (type != null) f[P + "rbReportType"] = type;
        return f;
    }

    static async Task<(SiteClient Client, string Page)> Open(string url = PageUrl)
    {
        var client = await SiteClient.SignedIn();
        return (client, await client.GetAsync(url));
    }

    /// <summary>
    /// Joins the text of every alert("...") call in the response, one per line; no alerts gives an
    /// empty string.
    /// </summary>
    static string Alert(string html) => string.Join("\n", Regex.Matches(html, @"alert\(""(.*?)""\)").Select(m => m.Groups[1].Value));
    /// <summary>
    /// Each grid data or group row becomes its cell texts, with tags stripped, entities decoded and
    /// whitespace trimmed. A group row has one cell, which is how Groups picks them out and why
    /// tests treat longer rows as data.
    /// </summary>
    static List<string[]> Rows(string html) => Regex.Matches(html, @"<tr class=""dxgv(?:Data|Group)Row"".*?</tr>", RegexOptions.Singleline)
        .Select(tr => Regex.Matches(tr.Value, @"<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Select(td => WebUtility.HtmlDecode(Regex.Replace(td.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray()).ToList();
    static List<string> Groups(string html) => Rows(html).Where(r => r.Length == 1).Select(r => r[0].Trim('\u00a0', ' ')).ToList();
    /// <summary>
    /// Only header cells whose text holds no nested tag are caught.
    /// </summary>
    static List<string> Headers(string html) => Regex.Matches(html, @"<th[^>]*dxgvHeader[^>]*>([^<]*)</th>").Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public async Task OpenBindsTheFiltersAndTheCurrentMonth()
    {
        Db.Exec("INSERT IGNORE INTO TA_EmployeeCategory (CategoryName) VALUES ('MAO Category')");
        Db.Exec("INSERT IGNORE INTO TA_Shift (ShiftCode, ShiftName, StartTime, EndTime) VALUES ('MAO', 'MAO Shift', '08:00', '16:00')");
        // The INSERT IGNORE rows above give the category and shift drop-downs known entries to
        // find.
        var (_, page) = await Open();
        Assert.Contains(">MAO Category</option>", page);
        Assert.Contains(">MAO Shift</option>", page);
        Assert.Contains(">Administrator</option>", page);
        // The report type radio with value 0, labelled Vertical, is the one checked on open.
        Assert.Matches("value=\"0\" checked=\"checked\"[^>]*/><label[^>]*>Vertical<", page);
        // The dates are formatted with the invariant culture, so the expected text is dd/MM/yyyy
        // on any machine; From is the first of the current month and To is today.
        Assert.Contains("value=\"" + new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\" maxlength=\"10\" name=\"" + P + "txtFromDate\"", page);
        Assert.Contains("value=\"" + DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\" maxlength=\"10\" name=\"" + P + "txtToDate\"", page);
        Assert.Contains("Monthly Attendance Report", page);
        Assert.Contains("navbar", page);
    }

    [Fact]
    public async Task ViewHandsTheRowsToTheReportViewerInANewWindow()
    {
        int e = Emp("MAV1", "View Person");
        Day(e, "2025-01-10");
        var (client, page) = await Open();
        // btn_View is not in changes, so it becomes __EVENTTARGET. The answer carries a
        // window.open script for the viewer, whose relative URL is captured next.
        page = await client.PostBackAsync(page, P + "btn_View", Filter("MAV1"));
        var url = Regex.Match(page, @"window\.open\('(TA_UI_Report_ReportViewer\.aspx\?[^']*ReportName=MonthlyAttendance&[^']*)'").Groups[1].Value;
        // The posted dd/MM/yyyy range reaches the viewer as yyyy-MM-dd dates.
        Assert.Contains("dtFrom=2025-01-01&dtTo=2025-01-31", url);
        string viewer = await client.GetAsync("/Reports/" + url);
        Assert.Contains("<td>View Person</td>", viewer);
    }

    [Fact]
    public async Task HorizontalRefusesMoreThan31DaysAndAnEmptyPeriodHasNoRecord()
    {
        int e = Emp("MAH1", "Horizontal Person");
        Day(e, "2025-01-10");
        var (client, page) = await Open();
        // Posting the second radio as event target switches the page to Horizontal, and every
        // later post in this test starts from this switched page.
        page = await client.PostBackAsync(page, P + "rbReportType$1", Filter("MAH1", type: "1"));
        // 01/01 to 01/02 spans 32 days counting both ends, one over the limit.
        string refused = await client.PostBackAsync(page, P + "btn_View", Filter("MAH1", to: "01/02/2025", type: "1"));
        Assert.Equal("Selected Date range should not exceed 31 Days", Alert(refused));
        // A 2024 range has no processed days for MAH1, so nothing is reported.
        string none = await client.PostBackAsync(page, P + "btn_View", Filter("MAH1", "01/01/2024", "31/01/2024", "1"));
        Assert.Equal("There is no record.", Alert(none));
        string shown = await client.PostBackAsync(page, P + "btn_View", Filter("MAH1", type: "1"));
        Assert.Contains("ReportName=MonthlyAttendanceDetail&", shown);
        // The rows are not in this URL, so what the viewer shows depends on this client's earlier
        // View postback.
        string viewer = await client.GetAsync("/Reports/TA_UI_Report_ReportViewer.aspx?ReportName=MonthlyAttendanceDetail");
        Assert.Contains("<td>Horizontal Person</td>", viewer);
        // A 31-day range gives a column for day 31.
        Assert.Contains("Attn_Day31", viewer);
    }

    [Fact]
    public async Task GridGroupsByMonthWithTheHiddenColumnsHiddenAndWfhSessions()
    {
        int e = Emp("MAG1", "Grid Person");
        Day(e, "2025-01-10");
        Day(e, "2025-01-13", wfh: true);
        // A leave day on 03/02 with 0 hours; with To at 28/02 the range spans two months and gives
        // two group rows.
        Day(e, "2025-02-03", "L", 0, leave: "Casual Leave");
        var (client, page) = await Open();
        page = await client.PostBackAsync(page, P + "lnkbtnGrid", Filter("MAG1", to: "28/02/2025"));
        Assert.Equal(new[] { "Month: January 2025", "Month: February 2025" }, Groups(page));
        var headers = Headers(page);
        Assert.Equal(new[] { "Employee Id", "Employee Name", "Date", "SSN", "Shift Name", "In Time", "Out Time", "Work Hours", "Status", "Leave Type", "Remarks", "First Session", "Second Session" }, headers);
        // Rows longer than one cell are data rows. Indexes follow the header list, so 2 is Date,
        // 11 is First Session and 12 is Second Session.
        var rows = Rows(page).Where(r => r.Length > 1).ToList();
        Assert.Equal(new[] { "10/01/2025", "13/01/2025", "03/02/2025" }, rows.Select(r => r[2]));
        // The work-from-home day of 13/01 reads WFH(Present) in its first session, and the leave
        // day shows its leave type in its second session.
        Assert.Equal("WFH(Present)", rows[1][11]);
        Assert.Equal("Casual Leave", rows[2][12]);
        Assert.Contains("Monthly Attendance Report - 01/01/2025 To 28/02/2025", page);
    }

    [Fact]
    public async Task ColumnsWindowShowsTheLunchHoursOfTheShiftOnWorkedDaysUntilUnticked()
    {
        // A shift with 45 lunch minutes, which the Lunch Hours column is expected to show as
        // 00:45.
        Db.Exec("INSERT IGNORE INTO TA_Shift (ShiftCode, ShiftName, StartTime, EndTime, LunchMinutes) VALUES ('MAW', 'MAW Shift', '09:00', '18:00', 45)");
        int shift = Convert.ToInt32(Db.Scalar("SELECT ShiftId FROM TA_Shift WHERE ShiftCode = 'MAW'"));
        int e = Emp("MAW1", "Window Person");
        Day(e, "2025-01-02", shift: shift);
        Day(e, "2025-01-03", "L", 0, leave: "Casual Leave", shift: shift);
        var (client, page) = await Open();
        page = await client.PostBackAsync(page, P + "lnkbtnGrid", Filter("MAW1"));
        Assert.Contains("gvData.ShowCustomizationWindow();", page);
        Assert.DoesNotContain("Lunch Hours", Headers(page));
        // The column window renders a checkbox for the column whose onclick posts its token plus
        // ':1' or ':0'; the regex takes the token of the Lunch Hours box.
        string box = Regex.Match(page, @"'(V\d+):'\+\(this\.checked\?1:0\)\)"" /> Lunch Hours</label>").Groups[1].Value;
        // Posting the grid as event target with token:1 does what ticking the box does in a
        // browser.
        page = await client.PostBackAsync(page, P + "gvData", null, box + ":1");
        page = await client.PostBackAsync(page, P + "lnkbtnExpand");
        int lunch = Headers(page).IndexOf("Lunch Hours");
        // The worked day of 02/01 shows the shift's 00:45, and the leave day of 03/01 shows 00:00.
        Assert.Equal(new[] { "00:45", "00:00" }, Rows(page).Where(r => r.Length > 1).Select(r => r[lunch]));
        await client.PostBackAsync(page, P + "lnktbnexcel");
        // The xlsx response is a zip package, and header text lives in its shared strings part.
        using (var xlsx = new System.IO.Compression.ZipArchive(new MemoryStream(await client.Last.Content.ReadAsByteArrayAsync())))
            Assert.Contains("Lunch Hours", new StreamReader(xlsx.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd());
        // The same token with :0 unticks the box, and the column leaves the headers again.
        page = await client.PostBackAsync(page, P + "gvData", null, box + ":0");
        Assert.DoesNotContain("Lunch Hours", Headers(page));
    }

    [Fact]
    public async Task GridLayoutsExpandCollapseAndClear()
    {
        int a = Emp("MAL1", "Layout One"), b = Emp("MAL2", "Layout Two");
        Day(a, "2025-01-10");
        Day(b, "2025-01-10", shift: 1);
        var (client, page) = await Open();
        page = await client.PostBackAsync(page, P + "lnkbtnGrid", Filter("MAL1,MAL2"));
        // Each layout post starts from the same grid page. The test expects the C1 argument to
        // group by Employee Id and C3 to nest Shift Name under it.
        string byEmployee = await client.PostBackAsync(page, P + "gvData", null, "C1");
        Assert.Equal(new[] { "Employee Id: MAL1", "Employee Id: MAL2" }, Groups(byEmployee));
        string byShift = await client.PostBackAsync(page, P + "gvData", null, "C3");
        Assert.Equal(new[] { "Employee Id: MAL1", "Shift Name: General", "Employee Id: MAL2", "Shift Name: General" }, Groups(byShift));
        string collapsed = await client.PostBackAsync(page, P + "lnkbtnCollapse");
        // Collapsed, a single row remains and collapsing again keeps one. Expanding gives three,
        // matching the one month group and the two employees' days.
        Assert.Single(Rows(collapsed));
        Assert.Single(Rows(await client.PostBackAsync(collapsed, P + "lnkbtnCollapse")));
        Assert.Equal(3, Rows(await client.PostBackAsync(collapsed, P + "lnkbtnExpand")).Count);
        string cleared = await client.PostBackAsync(page, P + "lnbtnClear");
        // Clear takes the grid and its export links off the page.
        Assert.DoesNotContain("dxgvControl", cleared);
        Assert.DoesNotContain(P + "lnktbnexcel", cleared);
    }

    [Fact]
    public async Task EachUsersGridKeepsItsOwnRowsWhenAnotherUserShowsAGrid()
    {
        Day(Emp("MAU1", "User One Person"), "2025-01-10");
        Day(Emp("MAU2", "User Two Person"), "2025-01-10");
        var (one, page) = await Open();
        page = await one.PostBackAsync(page, P + "lnkbtnGrid", Filter("MAU1"));
        // A second client signs in with its own cookies and shows a grid for another employee in
        // between.
        var (two, other) = await Open();
        await two.PostBackAsync(other, P + "lnkbtnGrid", Filter("MAU2"));
        // The first client's expand must still list only its own rows, so grid data is not shared
        // between signed-in clients.
        string expanded = await one.PostBackAsync(page, P + "lnkbtnExpand");
        Assert.Contains("User One Person", expanded);
        Assert.DoesNotContain("User Two Person", expanded);
    }

    [Fact]
    public async Task DailyStatusShowsTheProcessedDayAndColoursBypassedCells()
    {
        int e = Emp("MAD1", "Daily Person");
        // A bypassed day with a rule status; work hours default to 8, from 09:00 to 17:00.
        Day(e, "2025-01-10", bypassed: true, rule: "Shift-early out");
        // DELETE before INSERT leaves one pair of punches and one request on reruns, where a plain
        // INSERT would add more each time.
        Db.Exec("DELETE FROM TA_DevicePunch WHERE EmpAutoID = @e", ("@e", e));
        Db.Exec("INSERT INTO TA_DevicePunch (EmpAutoID, PunchTime, PunchType) VALUES (@e, '2025-01-10 09:00', 'IN'), (@e, '2025-01-10 17:00', 'OUT')", ("@e", e));
        Db.Exec("DELETE FROM TA_ZohoRegularizationRequest WHERE EmpAutoID = @e", ("@e", e));
        // An approved regularization from 08:30 to 17:30, which the report turns into 09:00
        // regularized hours.
        Db.Exec("INSERT INTO TA_ZohoRegularizationRequest (EmpAutoID, RequestDate, CheckIn, CheckOut, Reason, ApprovalStatus) VALUES (@e, '2025-01-10', '2025-01-10 08:30', '2025-01-10 17:30', 'Forgot card', 'Approved')", ("@e", e));
        var (client, page) = await Open();
        page = await client.PostBackAsync(page, P + "lnkbtnDaily", Filter("MAD1"));
        Assert.Equal(new[] { "Employee Id", "Employee Name", "Date", "Department", "Shift", "In Punch Type", "First IN", "Out Punch Type", "Last OUT", "Total Work Hours",
            "Attendance Status", "Leave Type", "Leave Details", "Leave Application", "Regularization Status", "Regularized In", "Regularized Out", "Regularized Hours", "Regularization Reason", "All Punches" }, Headers(page));
        var row = Rows(page).Single(r => r.Length > 1);
        // Take(11) checks Employee Id through Attendance Status, and Skip(14) below starts at
        // Regularization Status, past the three leave columns.
        Assert.Equal(new[] { "MAD1", "Daily Person", "10/01/2025", "Administration", "GEN", "IN", "09:00", "OUT", "17:00", "08:00", "P (Bypassed)" }, row.Take(11));
        Assert.Equal(new[] { "Approved", "08:30", "17:30", "09:00", "Forgot card", "09:00 IN (Device), 17:00 OUT (Device)" }, row.Skip(14));
        // The bypassed status cell carries its own background colour in an inline style.
        Assert.Matches("background-color:#FCE4D6;[^>]*>P \\(Bypassed\\)<", page);
    }

    [Fact]
    public async Task ExportWritesVerticalThroughExcelExportAndHorizontalFromThePage()
    {
        int e = Emp("MAE1", "Export Person");
        Day(e, "2025-01-02", hours: 7.5);
        var (client, page) = await Open();
        string vertical = await client.PostBackAsync(page, P + "btn_Export", Filter("MAE1"));
        // The vertical export redirects to a separate export page with the report name and dates
        // in its query, and Url now points there.
        Assert.StartsWith("/Reports/Excel_Export.aspx?ReportName=Monthly%20Attendance&FrmDate=01/01/2025&toDate=31/01/2025", client.Url);
        Assert.Equal("application/vnd.ms-excel", client.Last.Content.Headers.ContentType.MediaType);
        Assert.Contains("Export Person", Latin(await client.Last.Content.ReadAsByteArrayAsync()));
        // Url is set back to the report page, because the next postback posts to Url and would
        // otherwise go to the export URL.
        client.Url = PageUrl;
        // The horizontal export is answered by the report page itself as an attachment.
        page = await client.PostBackAsync(page, P + "rbReportType$1", Filter("MAE1", type: "1"));
        await client.PostBackAsync(page, P + "btn_Export", Filter("MAE1", type: "1"));
        Assert.Contains("filename=MonthlyAttendanceReport-", client.Last.Content.Headers.ContentDisposition.ToString());
        string xls = Latin(await client.Last.Content.ReadAsByteArrayAsync());
        Assert.Contains("Monthly Attendance report From - 01/01/2025 To - 31/01/2025", xls);
        Assert.Contains("Export Person", xls);
        // The seeded 7.5 hours appear as 07:30.
        Assert.Contains("07:30", xls);
    }

    /// <summary>
    /// Latin1 maps each byte to one char, so ASCII text can be searched in an export of any
    /// encoding without decoding errors.
    /// </summary>
    static string Latin(byte[] bytes) => System.Text.Encoding.Latin1.GetString(bytes);

    [Fact]
    public async Task GridExportsToExcelAndPdf()
    {
        int e = Emp("MAX1", "Grid Export Person");
        Day(e, "2025-01-02");
        var (client, page) = await Open();
        page = await client.PostBackAsync(page, P + "lnkbtnGrid", Filter("MAX1"));
        // The grid offers no CSV link.
        Assert.DoesNotContain(P + "lnkbtnCSV", page);
        await client.PostBackAsync(page, P + "lnktbnexcel");
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", client.Last.Content.Headers.ContentType.MediaType);
        string pdf = await client.PostBackAsync(page, P + "lnkbtnpdf");
        // A PDF body begins with the %PDF signature, checked here on the text PostBackAsync read
        // back.
        Assert.StartsWith("%PDF", pdf);
    }

    [Fact]
    public async Task ConsolidatedHandsTheReportedEmployeesToTheZohoReport()
    {
        int e = Emp("MAC1", "Consolidated Person");
        Day(e, "2025-01-02");
        var (client, page) = await Open();
        await client.PostBackAsync(page, P + "lnkbtnConsolidated", Filter("MAC1"));
        // The postback ends in a redirect to the consolidated report, and Url shows where it
        // landed.
        Assert.StartsWith("/Reports/TA_UI_Report_ZohoConsolidatedAttendance.aspx?src=monthly", client.Url);
    }

    [Fact]
    public async Task EmailScheduleModeReadsTheFiltersSavesThemToTheOpenerAndCloses()
    {
        // REPLACE seeds schedule 94001 with fixed filter values and rewrites it on reruns.
        Db.Exec("REPLACE INTO TA_EmailSchedulerFilter (ScheduleId, EmployeeName, EmployeeID, EmployeeCategory, EmployeeType, DesignationID, Gender, shift, MinWorkHours, ParentID, ReportType) " +
            "VALUES (94001, 'Mail Person', 'MAM1', 1, 1, 1, 'F', 1, '08:00', 0, '1')");
        // With Source=Email and a ScheduleId, the page opens in schedule mode with the stored
        // filters and without navigation or date fields.
        var (client, page) = await Open(PageUrl + "?Source=Email&ScheduleId=94001");
        Assert.DoesNotContain("navbar", page);
        Assert.DoesNotContain(P + "txtFromDate", page);
        Assert.Contains("GethiddenValue();", page);
        var fields = SiteClient.FormFields(page);
        // FormFields reads the values the page bound from the schedule row, including the checked
        // report type and the selected gender.
        Assert.Equal(("Mail Person", "MAM1", "08:00", "1", "F"), (fields[P + "txtEmployeeName"], fields[P + "txtEmployeeId"], fields[P + "txtMinWorkHours"], fields[P + "rbReportType"], fields[P + "ddlGender"]));
        string saved = await client.PostBackAsync(page, P + "btnSave");
        // The dates are saved as the Duration_From and Duration_To placeholders rather than as a
        // range.
        Assert.Contains("getElementById('ctl00_BodyContentPH_hdnFilters').value='@MinWorkHours=08:00,@fromDat= Duration_From,@ToDat= Duration_To,@EmployeeId=MAM1,@shift=1,@EmployeeName=Mail Person,", saved);
        Assert.Contains("getElementById('ctl00_BodyContentPH_hdnReportType').value='1'", saved);

        // Opened again without ScheduleId, the page still shows the same filters, so they come
        // from this client's earlier requests and not from the query.
        page = await client.GetAsync(PageUrl + "?Source=Email");
        fields = SiteClient.FormFields(page);
        Assert.Equal(("Mail Person", "MAM1", "1"), (fields[P + "txtEmployeeName"], fields[P + "txtEmployeeId"], fields[P + "ddlShift"]));
        string back = await client.PostBackAsync(page, P + "btnBack");
        // Back answers with a script that hides the modal in the parent window.
        Assert.Contains("parent.$('#myModalReport').modal('hide');", back);
    }

    [Fact]
    public async Task FiltersPickTheLevelAndTheMinimumWorkHours()
    {
        // INSERT ... SELECT ... WHERE NOT EXISTS adds the level only when the name is missing, so
        // reruns do not duplicate it.
        Db.Exec("INSERT INTO TA_OrganizationLevel (LevelName, ParentLevelId) SELECT 'MAF Company', 0 WHERE NOT EXISTS (SELECT 1 FROM TA_OrganizationLevel WHERE LevelName = 'MAF Company')");
        int company = Convert.ToInt32(Db.Scalar("SELECT LevelId FROM TA_OrganizationLevel WHERE LevelName = 'MAF Company'"));
        Db.Exec("INSERT INTO TA_OrganizationLevel (LevelName, ParentLevelId) SELECT 'MAF Branch', @c WHERE NOT EXISTS (SELECT 1 FROM TA_OrganizationLevel WHERE LevelName = 'MAF Branch')", ("@c", company));
        int branch = Convert.ToInt32(Db.Scalar("SELECT LevelId FROM TA_OrganizationLevel WHERE LevelName = 'MAF Branch'"));
        // MAF1 is placed in the branch under the company, while MAF2 keeps level 0.
        int inBranch = Emp("MAF1", "Branch Person", branch), outside = Emp("MAF2", "Outside Person");
        Day(inBranch, "2025-01-02", hours: 9);
        Day(inBranch, "2025-01-03", hours: 6);
        Day(outside, "2025-01-02", hours: 9);
        var (client, page) = await Open();
        var filter = Filter("MAF1,MAF2");
        // Picking the company level is expected to take in the branch below it. The 08:30 minimum
        // then keeps only MAF1's 9-hour day of 02/01 and drops its 6-hour day, while MAF2 is
        // outside the level.
        filter[P + "ucOrganizationLevel$ddlOrganizationLevel"] = company.ToString();
        filter[P + "txtMinWorkHours"] = "08:30";
        page = await client.PostBackAsync(page, P + "lnkbtnGrid", filter);
        Assert.Equal(new[] { "MAF1|02/01/2025" }, Rows(page).Where(r => r.Length > 1).Select(r => r[0] + "|" + r[2]));
        page = await client.PostBackAsync(page, P + "rbReportType$1", Filter("MAF1,MAF2", type: "1"));
        await client.PostBackAsync(page, P + "btn_Export", Filter("MAF1,MAF2", type: "1"));
        // The horizontal export names the chosen level.
        Assert.Contains("MAF Company", Latin(await client.Last.Content.ReadAsByteArrayAsync()));
    }
}
