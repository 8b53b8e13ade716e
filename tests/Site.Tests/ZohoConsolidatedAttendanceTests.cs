/*
 * Tests the Zoho consolidated attendance report through the pages, as a super admin and as a user
 * handed over from the monthly attendance report. Seed adds a fresh employee with a known week of
 * device punches, processed rows, Zoho punches and a regularization, so every test can assert
 * exact rows and summary counts. Admin opens the report directly, while FromMonthly posts the
 * monthly report's Consolidated link to carry over a selection. Post submits the filters with a
 * chosen button. The grid rows, message, text boxes and summary cells are then read from the HTML
 * with regular expressions.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests;

/// <summary>Reports / Zoho Consolidated Attendance (rights of page 40), opened directly or handed over from Monthly Attendance.</summary>
[Collection("Site")]
public class ZohoConsolidatedAttendanceTests
{
    const string PageUrl = "/Reports/TA_UI_Report_ZohoConsolidatedAttendance.aspx", P = "ctl00$BodyContentPH$";

    /// <summary>
    /// An employee on the General shift (09:00-18:00) with, in March 2025: 1st-2nd nothing (Absent), 3rd device
    /// punches 08:55 and 01:30 next day (Present), 4th processed Present bypassed, 5th Casual Leave, 6th Zoho WFH
    /// punches (Present WFH), 7th half day with Sick Leave and an approved regularization.
    /// </summary>
    static string Seed()
    {
        // Six characters from a new GUID make a code unique to each call, so tests never share an
        // employee.
        string code = "ZC" + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        Db.Exec("INSERT INTO TA_Employee (EmployeeCode, EmployeeName, DepartmentId) VALUES (@c, 'Zc Tester', 1)", ("@c", code));
        var id = Db.Scalar("SELECT EmpAutoID FROM TA_Employee WHERE EmployeeCode = @c", ("@c", code));
        // Shift 1 is assigned from January onward, before the seeded week. The device punch at
        // 01:30 on the 4th belongs to the shift of the 3rd, which is why that day ends "next day".
        Db.Exec(@"INSERT INTO TA_ShiftAllocation (EmpAutoID, ShiftId, FromDate) VALUES (@e, 1, '2025-01-01');
            INSERT INTO TA_DevicePunch (EmpAutoID, PunchTime) VALUES (@e, '2025-03-03 08:55'), (@e, '2025-03-04 01:30');
            INSERT INTO TA_ZohoPunch (EmpAutoID, PunchTime, WorkMode) VALUES (@e, '2025-03-06 09:00', 'WFH'), (@e, '2025-03-06 17:00', 'WFH');
            INSERT INTO TA_ProcessedAttendance (EmpAutoID, AttendanceDate, ShiftId, FirstIn, LastOut, InPunchType, OutPunchType, WorkHours, AttendanceStatus, RuleStatus, Bypassed, LeaveType) VALUES
              (@e, '2025-03-04', 1, '2025-03-04 09:00', '2025-03-04 18:00', 'Zoho', 'Zoho', 9, 'P', 'No device punch', 1, NULL),
              (@e, '2025-03-05', 1, NULL, NULL, NULL, NULL, NULL, 'L', NULL, 0, 'Casual Leave'),
              (@e, '2025-03-07', 1, '2025-03-07 09:00', '2025-03-07 13:00', 'Device', 'Device', 4, 'HD', NULL, 0, 'Sick Leave');
            INSERT INTO TA_ZohoRegularizationRequest (EmpAutoID, RequestDate, CheckIn, CheckOut, Reason, ApprovalStatus)
            VALUES (@e, '2025-03-07', '2025-03-07 09:00', '2025-03-07 13:00', 'Forgot punch', 'Approved');", ("@e", id));
        // The code is the only handle tests need, because they filter by it.
        return code;
    }

    static async Task<(SiteClient Client, string Page)> Admin()
    {
        var client = await SiteClient.SignedIn();
        return (client, await client.GetAsync(PageUrl));
    }

    /// <summary>A user of a new group with the view right on page 40, handed over from Monthly Attendance with the code.</summary>
    static async Task<(SiteClient Client, string Page)> FromMonthly(string code)
    {
        // A new user whose group has the view right on page 40 is made for each code.
        var client = await SiteClient.SignedIn(Db.AddUser("zc" + code.ToLowerInvariant(), 40, true), "pass123");
        string page = await client.GetAsync("/Reports/TA_UI_Report_MonthlyAttendance.aspx");
        // Pressing the Consolidated link with the week and the code moves the user to the
        // consolidated page with that employee selected.
        page = await client.PostBackAsync(page, P + "lnkbtnConsolidated",
            new() { [P + "txtFromDate"] = "01/03/2025", [P + "txtToDate"] = "07/03/2025", [P + "txtEmployeeId"] = code });
        return (client, page);
    }

    /// <summary>
    /// The button's own field selects the action. Unchecking the bypassed-only box passes null
    /// rather than "on".
    /// </summary>
    static Task<string> Post(SiteClient c, string page, string button, string code = "", string from = "01/03/2025", string to = "07/03/2025", bool bypassed = false) =>
        c.PostBackAsync(page, null, new() { [P + button] = "x", [P + "txtFromDate"] = from, [P + "txtToDate"] = to, [P + "txtEmployeeCode"] = code, [P + "chkBypassedOnly"] = bypassed ? "on" : null });

    /// <summary>
    /// Counts the grid's data rows by their dxgvDataRow class.
    /// </summary>
    static int Rows(string html) => Regex.Matches(html, "class=\"dxgvDataRow").Count;
    static string Message(string html) => Regex.Match(html, "id=\"ctl00_BodyContentPH_lblMessage\"[^>]*>([^<]*)<").Groups[1].Value;
    /// <summary>
    /// Here the value attribute is expected before the id; an empty string means no value was
    /// found.
    /// </summary>
    static string Box(string html, string id) => Regex.Match(html, "value=\"([^\"]*)\"[^>]*id=\"ctl00_BodyContentPH_" + id + "\"").Groups[1].Value;
    /// <summary>
    /// Takes every plain cell after the first "Attendance Summary" text and joins them with commas.
    /// The result is an empty string when the summary is not rendered.
    /// </summary>
    static string Summary(string html) => !html.Contains("Attendance Summary") ? "" :
        string.Join(",", Regex.Matches(html[html.IndexOf("Attendance Summary")..], "<td>([^<]*)</td>").Select(m => m.Groups[1].Value));
    static string D(DateTime d) => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Settings are written through the save procedure under the user name 'zctest'.
    /// </summary>
    static void Setting(string key, string value) => Db.Exec("CALL Proc_TA_ZohoApiConfigSave(@k, @v, 'zctest')", ("@k", key), ("@v", value));

    [Fact]
    public async Task OpenLetsSuperAdminPickAnyoneOthersTheHandedOverEmployeesAndSendsAwayWithoutViewRight()
    {
        var (_, page) = await Admin();
        // From defaults to the first of the current month: on the 15th, for example, 1 − 15 = −14
        // days back.
        Assert.Equal(D(DateTime.Today.AddDays(1 - DateTime.Today.Day)), Box(page, "txtFromDate"));
        Assert.Equal(D(DateTime.Today), Box(page, "txtToDate"));
        Assert.DoesNotMatch("disabled=\"disabled\"[^>]*txtEmployeeCode", page);
        Assert.DoesNotContain("employee(s) selected", page);

        string code = Seed();
        var (client, handed) = await FromMonthly(code);
        // The handed-over page opens with ?src=monthly and already shows the seven days of the
        // week.
        Assert.Equal(PageUrl + "?src=monthly", client.Url);
        Assert.Contains("1 employee(s) selected on Monthly Attendance.", handed);
        Assert.Equal("01/03/2025", Box(handed, "txtFromDate"));
        Assert.Equal(7, Rows(handed));

        // Without the view right, the user is sent to the landing page.
        var denied = await SiteClient.SignedIn(Db.AddUser("zcno" + code.ToLowerInvariant(), 40, false), "pass123");
        await denied.GetAsync(PageUrl);
        Assert.StartsWith("/Landing.aspx", denied.Url);
        // The admin's form fields are posted as an export by the denied user, with redirects
        // turned off, so the first response itself is checked.
        var fields = SiteClient.FormFields(page);
        fields[P + "btnExport"] = "x";
        fields[P + "txtEmployeeCode"] = code;
        var raw = new HttpClient(new HttpClientHandler { CookieContainer = denied.Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(SiteClient.Root) };
        var posted = await raw.PostAsync(PageUrl, new FormUrlEncodedContent(fields));
        // The post is answered with a redirect, and the body does not contain the employee's data.
        Assert.Equal(System.Net.HttpStatusCode.Redirect, posted.StatusCode);
        Assert.DoesNotContain(code, await posted.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ViewShowsVisibleColumnsFixedLeftNextDayOutAndRuleStatusInBoldOrange()
    {
        string code = Seed();
        var (client, page) = await Admin();
        page = await Post(client, page, "btnView", code);
        Assert.Equal("", Message(page));
        Assert.Equal(7, Rows(page));
        var headers = Regex.Matches(page, "<th class=\"dxgvHeader[^>]*>([^<]*)</th>").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(new[] { "Employee ID", "Employee Name", "Date", "Department", "Shift", "In Punch Type", "In Punch Time", "Out Punch Type",
            "Out Punch Time", "Total Work Hours", "Attendance Status", "Bypassed Rule Status", "Regularization Details" }, headers);
        // Three sticky header cells keep the first three columns in place while the grid scrolls.
        Assert.Equal(3, Regex.Matches(page, "<th[^>]*position:sticky").Count);
        // The 3rd runs from 08:55 to 01:30 the next day, which is 16:35 of work.
        Assert.Matches("(?s)>03/03/2025</td>.*?>Device</td>.*?>08:55</td>.*?>Device</td>.*?>01:30 \\(next day\\)</td>.*?>16:35</td>.*?>Present</td>", page);
        // The bypassed rule status cell has an orange background and bold labels, with a line
        // break between the rule and the deviation.
        Assert.Matches("background-color:#FCE4D6;color:#9C2706;[^>]*><b>Shift-GEN:</b> Bypassed \\(WFO rule\\)\n<b>Deviated Details:</b> No device punch</td>", page);
        Assert.Contains(">Present (WFH)</td>", page);
        Assert.Contains(">Approved: 09:00 - 13:00 (Forgot punch)</td>", page);
    }

    [Fact]
    public async Task SummaryCountsEachDayByStatusWithHalfDaysInPresentDays()
    {
        string code = Seed();
        var (client, page) = await Admin();
        page = await Post(client, page, "btnView", code);
        // Employees, Days, Present, WFH, Leave, Absent, Weekly Off, Holiday, Regularized, Bypassed, Present Days
        Assert.Equal("1,7,2,1,1,2,0,0,1,1,3.5", Summary(page));
        Assert.Contains("Period: 01/03/2025 to 07/03/2025", page);
    }

    [Fact]
    public async Task BypassedOnlyListsTheBypassedDaysWhileTheSummaryKeepsAll()
    {
        string code = Seed();
        var (client, page) = await Admin();
        page = await Post(client, page, "btnView", code, bypassed: true);
        // Only the 4th is bypassed, but the summary still covers all seven days.
        Assert.Equal(1, Rows(page));
        Assert.Contains(">Present (Bypassed)</td>", page);
        Assert.Equal("1,7,2,1,1,2,0,0,1,1,3.5", Summary(page));
        // The 1st to the 3rd contain no bypassed day, so the grid is empty.
        page = await Post(client, page, "btnView", code, "01/03/2025", "03/03/2025", true);
        Assert.Equal(0, Rows(page));
    }

    [Fact]
    public async Task LimitWarningShowsWhileBlockedForPeriodsReachingTheDayBeforeTheLimit()
    {
        string code = Seed();
        // The limit was reached five days ago at 10:00.
        DateTime limit = DateTime.Today.AddDays(-5).AddHours(10);
        try
        {
            Setting("Zoho_ApiLimitReachedAt", limit.ToString("o", CultureInfo.InvariantCulture));
            // While the block lasts, a period ending on the day before the limit shows the paused
            // warning; a period ending two days before does not.
            Setting("Zoho_ApiBlockedUntil", DateTime.Now.AddHours(2).ToString("o", CultureInfo.InvariantCulture));
            var (client, page) = await Admin();
            page = await Post(client, page, "btnView", code, D(limit.AddDays(-3)), D(limit.AddDays(-1)));
            Assert.Contains("<h4>Zoho collection paused</h4>", page);
            Assert.Contains("limit was reached at " + D(limit) + " 10:00 (error 7073)", page);
            page = await Post(client, page, "btnView", code, D(limit.AddDays(-3)), D(limit.AddDays(-2)));
            Assert.DoesNotContain("Zoho collection paused", page);
            // After the block has expired, even a period that contains the limit day shows no
            // warning.
            Setting("Zoho_ApiBlockedUntil", DateTime.Now.AddMinutes(-1).ToString("o", CultureInfo.InvariantCulture));
            page = await Post(client, page, "btnView", code, D(limit.AddDays(-3)), D(limit));
            Assert.DoesNotContain("Zoho collection paused", page);
        }
        finally
        {
            // The settings are cleared even when an assertion fails, so other tests are not
            // blocked.
            Setting("Zoho_ApiBlockedUntil", "");
            Setting("Zoho_ApiLimitReachedAt", "");
        }
    }

    [Fact]
    public async Task MessagesForBadOrLongRangeEmployeeOutsideSelectionAndNoSelection()
    {
        string code = Seed();
        var (client, page) = await Admin();
        const string range = "Enter a valid From and To date (DD/MM/YYYY), at most one year apart.";
        // From after To is refused with the range message.
        Assert.Equal(range, Message(await Post(client, page, "btnView", code, "07/03/2025", "01/03/2025")));
        // This span is one day too long and is refused, while the span one day shorter is
        // accepted, which pins the one-year limit.
        Assert.Equal(range, Message(await Post(client, page, "btnView", code, "01/03/2024", "03/03/2025")));
        Assert.Equal("", Message(await Post(client, page, "btnView", code, "01/03/2024", "02/03/2025")));

        var (handed, hpage) = await FromMonthly(code);
        // A handed-over user may view only the selected employees.
        Assert.Equal("Employee E001 is not in the Monthly Attendance selection.", Message(await Post(handed, hpage, "btnView", "E001")));

        // Opening the page directly, without the monthly source, disables the employee box and
        // asks the user to come from Monthly Attendance.
        page = await handed.GetAsync(PageUrl);
        Assert.Matches("disabled=\"disabled\"[^>]*txtEmployeeCode", page);
        Assert.Equal("Open this report from Monthly Attendance > Consolidated Report to select the employees.", Message(await Post(handed, page, "btnView", code)));
    }

    [Fact]
    public async Task ClearResetsFilterGridAndSummaryAndKeepsANonSuperAdminsSelection()
    {
        string code = Seed();
        var (client, page) = await Admin();
        page = await Post(client, page, "btnView", code, bypassed: true);
        // Clear empties the grid and the summary, resets To to today, and blanks the employee code
        // and the bypassed-only box.
        page = await client.PostBackAsync(page, null, new() { [P + "btnClear"] = "Clear" });
        Assert.Equal(0, Rows(page));
        Assert.Equal("", Summary(page));
        Assert.Equal(D(DateTime.Today), Box(page, "txtToDate"));
        Assert.DoesNotMatch("value=\"[^\"]*\"[^>]*txtEmployeeCode", page);
        Assert.DoesNotMatch("chkBypassedOnly\"[^>]*checked", page);

        var (handed, hpage) = await FromMonthly(code);
        // For a handed-over user, Clear keeps the monthly selection.
        hpage = await handed.PostBackAsync(hpage, null, new() { [P + "btnClear"] = "Clear" });
        Assert.Equal(0, Rows(hpage));
        Assert.Contains("1 employee(s) selected on Monthly Attendance.", hpage);
    }

    [Fact]
    public async Task ExportSendsTheXlsWithAttendanceAndSummarySheets()
    {
        string code = Seed();
        var (client, page) = await Admin();
        await Post(client, page, "btnExport", code);
        Assert.Equal("application/vnd.ms-excel", client.Last.Content.Headers.ContentType.MediaType);
        // The file name carries the range as yyyyMMdd.
        Assert.Equal("ZohoConsolidatedAttendance_20250301_20250307.xls", client.Last.Content.Headers.ContentDisposition.FileName);
        byte[] file = await client.Last.Content.ReadAsByteArrayAsync();
        // The first four bytes must match the fixed file signature checked here.
        Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, file[..4]);
        // Reading the bytes as Latin-1 makes the sheet names, titles and code searchable as text;
        // no page markup may follow the file.
        string text = Encoding.Latin1.GetString(file);
        foreach (var s in new[] { "Consolidated Attendance", "Summary", "Zoho Consolidated Attendance - Summary", "Leave Days (Zoho)", code })
            Assert.Contains(s, text);
        Assert.DoesNotContain("</html>", text);

        // A bypassed-only export for days without bypassed rows returns the message instead of a
        // file.
        page = await Post(client, page, "btnExport", code, "01/03/2025", "03/03/2025", true);
        Assert.Equal("No bypassed days in the selected period.", Message(page));
    }
}
