/*
 * xUnit tests of the manual time entry list page, run against the live site and database. Each
 * test seeds its own employees under random codes through Db, signs in with SiteClient, posts back
 * buttons, the radio view list, the timer or the grid, and reads the answer's HTML with regular
 * expressions. Dates are built relative to today: dd/MM/yyyy for the page's boxes and grid, and
 * yyyy-MM-dd for SQL. Entries dated 2099 sort to the top of the newest-first list. The "Site"
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests;

/// <summary>Transactions / Manual Time Entry list (page 26): manual, Zoho regularization and Zoho WFH views.</summary>
[Collection("Site")]
public class ManualTimeEntryTests
{
    /// <summary>
    /// P is the prefix of the page's form field names; the event targets and field keys below are
    /// built from it.
    /// </summary>
    const string PageUrl = "/Transactions/TA_UI_Transactions_ManualTimeEntry.aspx", P = "ctl00$BodyContentPH$";

    /// <summary>
    /// "MT" plus the first 8 hex digits of a new GUID in upper case, 10 characters in all; the
    /// random part lets a test find its own rows in a shared database.
    /// </summary>
    static string Code() => "MT" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();
    /// <summary>
    /// D(-1) is yesterday in dd/MM/yyyy, the form the search boxes take and the grid shows.
    /// </summary>
    static string D(int days) => DateTime.Today.AddDays(days).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Sql(-1, "09:00") is yesterday as yyyy-MM-dd, then a space, then 09:00; with an empty time it
    /// is the bare date plus a trailing space.
    /// </summary>
    static string Sql(int days, string time) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd ", CultureInfo.InvariantCulture) + time;

    static int Emp(string code, string card = null)
    {
        // A null card is stored as NULL; the EmpAutoID is then read back by the unique random
        // code.
        Db.Exec("INSERT INTO TA_Employee (EmployeeCode, EmployeeName, SwipeCardNo) VALUES (@c, @n, @s)", ("@c", code), ("@n", "Name " + code), ("@s", card));
        return Convert.ToInt32(Db.Scalar("SELECT EmpAutoID FROM TA_Employee WHERE EmployeeCode = @c", ("@c", code)));
    }

    /// <summary>An entry; future days keep it at the top of the list, which shows the newest first.</summary>
    static int Entry(int emp, string inTime, string status = "Pending", string type = "MAN", string reason = "Forgot card", string outTime = null, string inType = "In") =>
        Convert.ToInt32(Db.Scalar("INSERT INTO TA_ManualTimeEntry (EmpAutoID, InPunchType, InTime, OutPunchType, OutTime, Reason, Status, EntryType) " +
            "VALUES (@e, @it, @i, 'Out', @o, @r, @s, @t); SELECT LAST_INSERT_ID()",
            ("@e", emp), ("@it", inType), ("@i", inTime), ("@o", outTime), ("@r", reason), ("@s", status), ("@t", type)));

    /// <summary>The grid's data rows, each as its cells' text joined by " | ".</summary>
    static List<string> Rows(string html) =>
        Regex.Matches(html, "<tr class=\"dxgvDataRow\">(.*?)</tr>", RegexOptions.Singleline).Select(r => string.Join(" | ",
            Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
                .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]+>", "")).Trim()))).ToList();

    /// <summary>The HTML of the first row of an employee that contains the text.</summary>
    static string RowHtml(string html, string code, string text = "") =>
        Regex.Matches(html, "<tr class=\"dxgvDataRow\">(.*?)</tr>", RegexOptions.Singleline).Select(m => m.Value).First(r => r.Contains(">" + code + "<") && r.Contains(text));

    /// <summary>The postback target of a row's button (btn_Edit, btn_delete).</summary>
    static string Target(string html, string code, string button, string text) =>
        Regex.Match(RowHtml(html, code, text), @"__doPostBack\(&#39;([^&]+\$" + button + ")&#39;").Groups[1].Value;

    /// <summary>
    /// Text of every alert(...) call with its outer quotes trimmed, one per line; the result is ""
    /// when the page raises no alert.
    /// </summary>
    static string Alerts(string html) => string.Join("\n", Regex.Matches(html, @"alert\((.*?)\);").Select(m => m.Groups[1].Value.Trim('"', '\'')));

    /// <summary>
    /// Defaults to the admin account. The page HTML is returned so that postbacks can be made from
    /// its form.
    /// </summary>
    static async Task<(SiteClient Client, string Page)> Open(string user = "admin", string password = "admin123")
    {
        var client = await SiteClient.SignedIn(user, password);
        return (client, await client.GetAsync(PageUrl));
    }

    /// <summary>
    /// Every filter box is posted, with "" for the boxes the caller leaves out.
    /// </summary>
    static Task<string> Search(SiteClient client, string page, string code, string from = "", string to = "", string name = "", string card = "", string type = "") =>
        client.PostBackAsync(page, P + "btn_Search", new() { [P + "txtEmployeeId"] = code, [P + "txtStartDate"] = from, [P + "txtEndDate"] = to,
            [P + "txt_EmpName"] = name, [P + "txtSwipeCard"] = card, [P + "ddlType"] = type });

    /// <summary>
    /// The event target is the radio item rblView$index. In the tests, index 0 is Manual, 1 the
    /// regularization view and 2 the WFH view. The employee code is resent so the new view stays
    /// filtered to the test's employee.
    /// </summary>
    static Task<string> View(SiteClient client, string page, int index, string value, string code) =>
        client.PostBackAsync(page, P + "rblView$" + index, new() { [P + "rblView"] = value, [P + "txtEmployeeId"] = code });

    [Fact]
    public async Task OpenListsEntriesWithTheRightsControlsAndExportLinksForSuperAdmin()
    {
        string code = Code();
        Entry(Emp(code), "2099-12-31 23:59");
        var (_, page) = await Open();
        // The 2099-12-31 entry is the newest, so it is the first row. A row reads code, name,
        // punch type, date and time with seconds.
        Assert.StartsWith(code + " | Name " + code + " | In | 31/12/2099 | 23:59:00", Rows(page)[0]);
        foreach (var id in new[] { "btn_Add", "btnImport", "lnktbnexcel", "lnkbtnpdf", "txt_EmpName", "txtSwipeCard" }) Assert.Contains(P + id, page);
        Assert.Contains("$btn_Edit", RowHtml(page, code));
        Assert.Contains("$btn_delete", RowHtml(page, code));
        // alert-info marks the info line that the other two views show; the manual view has none.
        Assert.DoesNotContain("alert-info", page);
        Assert.Contains("<li class=\"active\"><a href=\"/Transactions/TA_UI_Transactions_ManualTimeEntry.aspx\"", page);
    }

    [Fact]
    public async Task TheSearchBoxesSuggestActiveEmployeesFromTheCompletionServiceToASignedInUser()
    {
        string code = Code(), other = Code();
        Emp(code, "C" + code);
        Emp(other, "C" + other);
        // The inactive employee must not be suggested (checked at 363).
        Db.Exec("UPDATE TA_Employee SET IsActive = 0 WHERE EmployeeCode = @c", ("@c", other));
        var (client, page) = await Open();
        async Task<string> Suggest(SiteClient who, string box, string prefix)
        {
            // Takes the completion service URL from the box's autocomplete script, which follows
            // the element whose id ends in _list and contains x.open('POST', url).
            string url = Regex.Match(page, @"id=""ctl00_BodyContentPH_" + box + @"_list"".*?x\.open\('POST','([^']+)'", RegexOptions.Singleline).Groups[1].Value;
            // The request body holds prefixText and count; the answer's list comes wrapped in a
            // "d" property.
            var answer = await who.Http.PostAsync(url, new StringContent("{\"prefixText\":\"" + prefix + "\",\"count\":10}", System.Text.Encoding.UTF8, "application/json"));
            return await answer.Content.ReadAsStringAsync();
        }
        // code[..^1] drops the last character, so this is a prefix match. code[2..] drops "MT", so
        // the name box matches text inside "Name MT…", not only at its start.
        Assert.Equal("{\"d\":[\"" + code + "\"]}", await Suggest(client, "acEmployeeId", code[..^1]));
        Assert.Equal("{\"d\":[\"Name " + code + "\"]}", await Suggest(client, "acEmpName", code[2..]));
        Assert.Equal("{\"d\":[\"C" + code + "\"]}", await Suggest(client, "acSwipeCardNo", "C" + code));
        Assert.Equal("{\"d\":[]}", await Suggest(client, "acEmployeeId", other));
        // A client that has not signed in gets an empty list.
        Assert.Equal("{\"d\":[]}", await Suggest(new SiteClient(), "acEmployeeId", code));
    }

    [Fact]
    public async Task RightsOfTheGroupDecideTheControlsAndAGroupWithoutRightsIsSentAway()
    {
        string code = Code();
        Entry(Emp(code), "2099-12-31 23:59");
        var (_, page) = await Open(Db.AddUser("mtv-" + code, 26, view: true), "pass123");
        Assert.Contains(code, page);
        foreach (var id in new[] { "btn_Add", "lnktbnexcel", "lnkbtnpdf", "$btn_Edit", "$btn_delete" }) Assert.DoesNotContain(id, page);
        // View-only rows still carry the mteView call, even though the add, export, edit and
        // delete controls are gone.
        Assert.Contains("return mteView(", page);

        // The group has no TA_UserRights row at all, and the user is added straight into it by
        // group name.
        Db.Exec("INSERT INTO TA_UserGroup (UserGroupName) VALUES (@g)", ("@g", "mtn-" + code));
        Db.Exec("INSERT INTO TA_User (UserName, PasswordHash, UserGroupId) SELECT @g, SHA2('pass123', 256), UserGroupId FROM TA_UserGroup WHERE UserGroupName = @g", ("@g", "mtn-" + code));
        var client = await SiteClient.SignedIn("mtn-" + code, "pass123");
        await client.GetAsync(PageUrl);
        // Without rights on the page, the user ends up on the transactions landing page.
        Assert.StartsWith("/Transactions/TransactionLandingPage.aspx", client.Url);
    }

    [Fact]
    public async Task SearchFiltersByEachBoxTheTimerKeepsTheFiltersAndClearShowsAllAgain()
    {
        string a = Code(), b = Code(), card = "C" + a;
        int ea = Emp(a, card), eb = Emp(b);
        Entry(ea, Sql(-2, "09:00"));
        Entry(ea, Sql(-1, "09:00"), type: "REG");
        // This entry is stored with the default type MAN, but its reason makes it list as WFH: the
        // WFH filter finds it (396) and the MAN filter leaves it out (397).
        Entry(eb, Sql(-1, "10:00"), reason: "WFH - Zoho (Web)");
        var (client, page) = await Open();
        // The stored name has no leading space, so finding both rows shows that the name box is
        // trimmed.
        Assert.Equal(new[] { a, a }, Rows(await Search(client, page, "", name: " Name " + a)).Select(r => r.Split(" | ")[0]));
        Assert.Equal(new[] { a, a }, Rows(await Search(client, page, "", card: card)).Select(r => r.Split(" | ")[0]));
        Assert.Single(Rows(await Search(client, page, a, type: "REG")), r => r.Contains(" | REG | "));
        Assert.Single(Rows(await Search(client, page, b, type: "WFH")), r => r.Contains(" | WFH | "));
        Assert.Empty(Rows(await Search(client, page, b, type: "MAN")));
        // A one-day range of yesterday keeps only a's REG entry from day -1.
        page = await Search(client, page, a, D(-1), D(-1));
        Assert.Single(Rows(page));
        // The timer postback re-runs the search with the same filters, so the same single row
        // comes back.
        page = await client.PostBackAsync(page, P + "Timer1");
        Assert.Single(Rows(page), r => r.StartsWith(a + " | ") && r.Contains(D(-1)));
        page = await client.PostBackAsync(page, P + "btn_Clear");
        // After Clear, the employee box is rendered without a value attribute, and the list shows
        // at least the three seeded entries.
        Assert.Contains("id=\"ctl00_BodyContentPH_txtEmployeeId\" class=\"form-control\" />", page);
        Assert.True(Rows(page).Count >= 3);
    }

    [Fact]
    public async Task TheTimerKeepsTheGridPageTheUserIsOn()
    {
        string code = Code();
        int emp = Emp(code);
        // 21 entries on the 21 days before today: the grid's second page (argument P1) then holds
        // only the oldest one, day -21, which shows a page holds 20 rows.
        for (int i = 1; i <= 21; i++) Entry(emp, Sql(-i, "09:00"));
        var (client, page) = await Open();
        page = await client.PostBackAsync(await Search(client, page, code), P + "GridView1", null, "P1");
        Assert.Contains(" | " + D(-21) + " | ", Rows(page).Single());
        // The timer refresh stays on the second page instead of going back to the first.
        page = await client.PostBackAsync(page, P + "Timer1");
        Assert.Contains(" | " + D(-21) + " | ", Rows(page).Single());
    }

    [Fact]
    public async Task AReversedRangeShowsTheMessageAndAHalfFilledRangeListsNothing()
    {
        string code = Code();
        Entry(Emp(code), Sql(-1, "09:00"));
        var (client, page) = await Open();
        string reversed = await Search(client, page, code, D(0), D(-2));
        Assert.Contains("From date should be less than or equal to To date.", Alerts(reversed));
        Assert.Contains("No records found.", reversed);
        Assert.Empty(Rows(reversed));
        // With only the from date filled, nothing is listed and no alert is raised.
        string half = await Search(client, page, code, D(-2));
        Assert.Empty(Rows(half));
        Assert.Equal("", Alerts(half));
        // An unparsable from date with an empty to date is ignored, so the entry is listed.
        Assert.Single(Rows(await Search(client, page, code, "not a date", "")));
    }

    [Fact]
    public async Task ZohoViewsListTheirRequestsOfTheLast30DaysWithTheInfoLineAndNoRowActions()
    {
        string code = Code();
        int emp = Emp(code);
        // The day -1 request has times and is approved; the day -40 request has no times and lies
        // outside the view's default 30-day window.
        Db.Exec("INSERT INTO TA_ZohoRegularizationRequest (EmpAutoID, RequestDate, CheckIn, CheckOut, Reason, ApprovalStatus) VALUES " +
            "(@e, @d1, @i1, @o1, 'Missed punch', 'Approved'), (@e, @d40, NULL, NULL, 'Old one', 'Pending')",
            ("@e", emp), ("@d1", Sql(-1, "")), ("@i1", Sql(-1, "09:15")), ("@o1", Sql(-1, "18:30")), ("@d40", Sql(-40, "")));
        // A processed attendance row for the day -1 request; the listed row for that request ends
        // with a P cell.
        Db.Exec("INSERT INTO TA_ProcessedAttendance (EmpAutoID, AttendanceDate) VALUES (@e, @d)", ("@e", emp), ("@d", Sql(-1, "")));
        Db.Exec("INSERT INTO TA_ZohoWfhRequest (EmpAutoID, WfhDate, Reason, ApprovalStatus) VALUES (@e, @d3, 'Home', 'Approved'), (@e, @d5, 'Plumber', 'Pending')",
            ("@e", emp), ("@d3", Sql(-3, "")), ("@d5", Sql(-5, "")));
        // On day -3 this manual WFH entry is listed instead of the approved WFH request of that
        // day (see 462).
        Entry(emp, Sql(-3, "08:45"), "Approved", reason: "WFH - Zoho (Mobile)", outTime: Sql(-3, "17:00"));

        var (client, page) = await Open();
        page = await View(client, page, 1, "ZohoReg", code);
        Assert.Equal(new[] { $"{code} | Name {code} | In | {D(-1)} | 09:15:00 | Out | {D(-1)} | 18:30:00 | Missed punch | Approved | REG | P" }, Rows(page));
        Assert.Contains("Regularization requests from Zoho (ET = REG).", page);
        // The regularization view has no row actions and no add button.
        foreach (var id in new[] { "$btn_Edit", "$btn_delete", "return mteView(", P + "btn_Add" }) Assert.DoesNotContain(id, page);
        page = await Search(client, page, code, D(-45), D(0));
        // A search back to day -45 also reaches the day -40 request, giving two rows.
        Assert.Equal(2, Rows(page).Count);
        // Clear returns to the default window and keeps the employee filter, so the old request
        // drops out again.
        page = await client.PostBackAsync(page, P + "btn_Clear", new() { [P + "txtEmployeeId"] = code });
        Assert.Contains("Missed punch", page);
        Assert.DoesNotContain("Old one", page);

        page = await View(client, page, 2, "ZohoWfh", code);
        Assert.Contains("WFH days from Zoho (ET = WFH).", page);
        // Day -3 takes its times, reason and status from the manual entry. Day -5 has no entry, so
        // its time cells are blank and the request's own reason and status are shown.
        Assert.Equal(new[] { $"{code} | Name {code} | In | {D(-3)} | 08:45:00 | Out | {D(-3)} | 17:00:00 | WFH - Zoho (Mobile) | Approved | WFH | ",
            $"{code} | Name {code} |  | {D(-5)} |  |  |  |  | Plumber | Pending | WFH | " }, Rows(page));
        Assert.DoesNotContain("$btn_delete", page);

        page = await View(client, page, 0, "Manual", code);
        Assert.Contains(P + "btn_Add", page);
        Assert.DoesNotContain("alert-info", page);
    }

    [Fact]
    public async Task AnIndividualUserHasNoEmployeeFiltersAndSeesOnlyOwnRows()
    {
        string own = Code(), other = Code();
        int emp = Emp(own), otherEmp = Emp(other);
        Entry(emp, "2099-01-03 10:00");
        Entry(otherEmp, "2099-01-03 11:00");
        Db.Exec("INSERT INTO TA_ZohoRegularizationRequest (EmpAutoID, RequestDate, Reason) VALUES (@e, @d, 'Own'), (@o, @d, 'Other')",
            ("@e", emp), ("@o", otherEmp), ("@d", Sql(-2, "")));
        var (client, page) = await Open(Db.AddUser("mti-" + own, 26, view: true, individual: true, empAutoId: emp), "pass123");
        Assert.DoesNotContain(P + "txt_EmpName", page);
        Assert.DoesNotContain(P + "txtSwipeCard", page);
        Assert.Contains(own, page);
        Assert.DoesNotContain(other, page);
        // No employee code is posted, yet only the user's own request is listed.
        page = await client.PostBackAsync(page, P + "rblView$1", new() { [P + "rblView"] = "ZohoReg" });
        Assert.All(Rows(page), r => Assert.StartsWith(own + " | ", r));
        Assert.Single(Rows(page));
    }

    [Fact]
    public async Task RowsShowTimesInTheSessionFormatBoldRegularizationAndWfhType()
    {
        string code = Code();
        int emp = Emp(code);
        Entry(emp, "2099-02-01 14:05", reason: "Discrepancy Entry", outTime: "2099-02-01 18:10", inType: "Shift In");
        Entry(emp, "2099-02-02 09:00", "Approved", "REG", "Regularization - Zoho 9");
        // The reason is in lower case and still lists as WFH, so it is matched without regard to
        // case.
        Entry(emp, "2099-02-03 09:00", "Rejected", reason: "wfh - zoho (Web)");
        var (client, page) = await Open();
        page = await Search(client, page, code);
        Assert.Contains(Rows(page), r => r.StartsWith(code + " | Name " + code + " | Shift In | 01/02/2099 | 14:05:00 | Out | 01/02/2099 | 18:10:00 | Discrepancy Entry | Pending | MAN"));
        Assert.Contains("title=\"Regularization (Zoho)\" style=\"font-weight:bold;\">REG<", RowHtml(page, code, "Zoho 9"));
        Assert.Contains("title=\"wfh - zoho (Web)\" style=\"font-weight:bold;\">WFH<", RowHtml(page, code, "Rejected"));

        // The company's time format is saved here so the finally block can restore it even if
        // sign-in throws.
        string format = Convert.ToString(Db.Scalar("SELECT ITimeFormat FROM TA_CompanySettings WHERE CompanyId = 1"));
        Db.Exec("UPDATE TA_CompanySettings SET ITimeFormat = 'hh:mm tt' WHERE CompanyId = 1");
        // The new format only shows after a fresh sign-in, which gives the next search its own
        // session.
        try { client = await SiteClient.SignedIn(); }
        finally { Db.Exec("UPDATE TA_CompanySettings SET ITimeFormat = @f WHERE CompanyId = 1", ("@f", format)); }
        page = await Search(client, await client.GetAsync(PageUrl), code);
        // With the 12-hour format, 14:05 shows as 02:05:00 pm and 18:10 as 06:10:00 pm.
        Assert.Contains(Rows(page), r => Regex.IsMatch(r, @"\| 02:05:00 pm \| .* \| 06:10:00 pm \|", RegexOptions.IgnoreCase));
    }

    [Fact]
    public async Task DeleteRemovesAnEntryAndAnApprovedOneOnlyForSuperAdminOrSpecialRights()
    {
        string code = Code();
        int emp = Emp(code);
        Entry(emp, "2099-03-01 10:00");
        int approved = Entry(emp, "2099-03-02 10:00", "Approved");
        string user = Db.AddUser("mtd-" + code, 26, view: true, add: true, modify: true, delete: true);
        var (client, page) = await Open(user, "pass123");
        // Even with every right on page 26, the Excel link is hidden until the group has special
        // rights (see 533).
        Assert.DoesNotContain("lnktbnexcel", page);
        page = await Search(client, page, code);
        // Target finds the delete button's postback target in the row that holds the code and the
        // given date.
        string refused = await client.PostBackAsync(page, Target(page, code, "btn_delete", "02/03/2099"));
        Assert.Contains("Approved manual time entry cannot be deleted.", Alerts(refused));
        // Deletion sets IsDeleted, so the refused approved entry keeps 0.
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT IsDeleted FROM TA_ManualTimeEntry WHERE ManualTimeEntry_Id = @i", ("@i", approved))));
        string done = await client.PostBackAsync(page, Target(page, code, "btn_delete", "01/03/2099"));
        Assert.Contains("Manual time entry has been deleted successfully.", Alerts(done));
        // After a delete, the page reloads itself with location.replace, so the list is fetched
        // again with GetAsync.
        Assert.Contains("location.replace('TA_UI_Transactions_ManualTimeEntry.aspx')", done);
        Assert.Single(Rows(await Search(client, await client.GetAsync(PageUrl), code)), r => r.Contains("02/03/2099"));

        // Special rights are read at sign-in, so Open signs the user in again.
        Db.Exec("UPDATE TA_UserGroup SET HasSpecialRights = 1 WHERE UserGroupName = @g", ("@g", user));
        (client, page) = await Open(user, "pass123");
        Assert.Contains(P + "lnktbnexcel", page);
        page = await Search(client, page, code);
        await client.PostBackAsync(page, Target(page, code, "btn_delete", "02/03/2099"));
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT IsDeleted FROM TA_ManualTimeEntry WHERE ManualTimeEntry_Id = @i", ("@i", approved))));
        // With both entries deleted, the employee has no undeleted rows left.
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM TA_ManualTimeEntry WHERE EmpAutoID = @e AND IsDeleted = 0", ("@e", emp))));
    }

    [Fact]
    public async Task EditRefusesAnApprovedEntryForAPlainUserElseRedirectsToTheModifyPage()
    {
        string code = Code();
        int emp = Emp(code);
        int pending = Entry(emp, "2099-04-01 10:00");
        Entry(emp, "2099-04-02 10:00", "Approved");
        var (client, page) = await Open(Db.AddUser("mte-" + code, 26, view: true, modify: true), "pass123");
        page = await Search(client, page, code);
        Assert.Contains("Approved manual time entry cannot be modified.", Alerts(await client.PostBackAsync(page, Target(page, code, "btn_Edit", "02/04/2099"))));
        await client.PostBackAsync(page, Target(page, code, "btn_Edit", "01/04/2099"));
        // A pending entry redirects to the modify page, with MID set to the entry's id.
        Assert.Equal("/Transactions/TA_UI_Transactions_ManualTimeEntryModify.aspx?MID=" + pending, client.Url);
    }

    [Fact]
    public async Task ExportWritesTheListToExcelAndPdf()
    {
        string code = Code();
        Entry(Emp(code), "2099-05-01 10:00");
        var (client, page) = await Open();
        page = await Search(client, page, code);
        await client.PostBackAsync(page, P + "lnktbnexcel");
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", client.Last.Content.Headers.ContentType.MediaType);
        // An xlsx file is a zip archive, so its first two bytes are "PK".
        Assert.Equal("PK", System.Text.Encoding.ASCII.GetString((await client.Last.Content.ReadAsByteArrayAsync())[..2]));
        string pdf = await client.PostBackAsync(page, P + "lnkbtnpdf");
        Assert.StartsWith("%PDF", pdf);
        // The PDF carries text as literal strings in parentheses, so the code shows up as
        // "(code)", and the row actions' Delete text does not appear.
        Assert.Contains("(" + code + ")", pdf);
        Assert.DoesNotContain("(Delete)", pdf);
    }
}
