/*
 * Tests the Zoho API configuration settings page through real postbacks, checking the rendered
 * HTML, the alert texts and the stored rows in the settings and module tables. Set and Setting
 * write and read the key/value settings directly. Saved signs in, saves a client with a chosen
 * refresh token and checks the save alert, so later steps in the same test act on stored
 * credentials. PushEmployee seeds an employee with punches and a given-up push day for the
 * clock-push tests. The helpers pull values, alert texts and module button targets out of the HTML
 * with regular expressions.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests;

/// <summary>Organization / Settings / Zoho API Configuration (page 51), with the Zoho stand-in's client and refresh tokens.</summary>
[Collection("Site")]
public class ZohoApiConfigurationTests
{
    const string PageUrl = "/Organization/Settings/ZohoApiConfiguration.aspx", P = "ctl00$BodyContentPH$";
    const string ClientId = "1000.TC7Q2W9ZK4XHOMESTANDIN01", Secret = "5bf161c1b7f2bd9b17c362dc6b9494faa901db535a";
    const string AllToken = "1000.8e1f4c2a9b7d6e5f4a3b2c1d0e9f8a7b.1c2d3e4f5a6b7c8d9e0f1a2b3c4d5e6f"; // attendance.ALL, forms.READ, leave.READ
    const string AttendanceToken = "1000.2a4c6e8f0b1d3f5a7c9e1b3d5f7a9c0e.9f8e7d6c5b4a3f2e1d0c9b8a7f6e5d4c"; // attendance.READ only
    const string LeaveToken = "1000.7d5b3f1e9c8a6e4c2a0f8d6b4f2e0c9a.3b5d7f9a1c3e5b7d9f1a3c5e7b9d1f3a"; // ZohoPeople.leave.ALL only

    /// <summary>
    /// A date offset from today in the page's dd/MM/yyyy format; the invariant culture keeps the
    /// slashes whatever the machine's locale.
    /// </summary>
    static string D(int days) => DateTime.Today.AddDays(days).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Writes the key whether or not a row for it already exists.
    /// </summary>
    static void Set(string key, string value) =>
        Db.Exec("REPLACE INTO TA_ZohoApiSettings (SettingKey, SettingValue) VALUES (@k, @v)", ("@k", key), ("@v", value));
    /// <summary>
    /// Convert.ToString turns a missing row into an empty string.
    /// </summary>
    static string Setting(string key) => Convert.ToString(Db.Scalar("SELECT SettingValue FROM TA_ZohoApiSettings WHERE SettingKey = @k", ("@k", key)));
    /// <summary>
    /// Reads one column of the module row with the given code.
    /// </summary>
    static string Module(string code, string column) => Convert.ToString(Db.Scalar($"SELECT {column} FROM TA_ZohoApiModule WHERE ModuleCode = @c", ("@c", code)));
    /// <summary>
    /// Collects every alert('...') call on the page. Each body is decoded as a JSON string so
    /// escapes such as \n become real line breaks, and the bodies are joined with newlines. A page
    /// with no alert gives an empty string.
    /// </summary>
    static string Alert(string html) => string.Join("\n", Regex.Matches(html, @"alert\('(.*?)'\);").Select(m => JsonSerializer.Deserialize<string>("\"" + m.Groups[1].Value + "\"")));
    /// <summary>
    /// The value attribute may come before or after the id, so there are two alternatives; only one
    /// group is filled, and joining both yields the value. Returns null when the field is not
    /// found.
    /// </summary>
    static string Value(string html, string id) => Regex.Match(html, "id=\"ctl00_BodyContentPH_" + id + "\"[^>]*value=\"([^\"]*)\"|value=\"([^\"]*)\"[^>]*id=\"ctl00_BodyContentPH_" + id + "\"") is var m && m.Success ? m.Groups[1].Value + m.Groups[2].Value : null;
    /// <summary>
    /// Finds the module's code in a value attribute, then the next __doPostBack target, whose
    /// quotes are HTML-encoded as &amp;#39;. The postback target found is then used as the event
    /// target that presses that module's Test button.
    /// </summary>
    static string ModuleTest(string html, string code) => Regex.Match(html, "value=\"" + code + "\"[\\s\\S]*?__doPostBack\\(&#39;([^&]+)&#39;").Groups[1].Value;

    /// <summary>Signed in as admin on the page after saving the stand-in's client with the given shared refresh token.</summary>
    static async Task<(SiteClient Client, string Page)> Saved(string token, Dictionary<string, string> changes = null)
    {
        // Each call signs in afresh and loads the page, so the postback starts from the saved
        // state.
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // The initial from date is sent blank and the client credentials are filled in; the
        // entries in changes then override these fields or add new ones.
        var fields = new Dictionary<string, string> { [P + "fld_Zoho_InitialFromDate"] = "", [P + "txtClientId"] = ClientId, [P + "txtClientSecret"] = Secret, [P + "txtRefreshToken"] = token };
        foreach (var change in changes ?? new()) fields[change.Key] = change.Value;
        page = await client.PostBackAsync(page, P + "btnSave", fields);
        // Every caller depends on the save succeeding, so a rejected save fails the test here.
        Assert.Contains("Zoho API configuration saved.", Alert(page));
        return (client, page);
    }

    [Fact]
    public async Task OpenBindsTheTabsToStoredSettingsAndDefaults()
    {
        // The stored look-back value must appear on the page. The overlap keys are deleted so
        // their default of 60 shows instead.
        Set("Zoho_LookbackDays", "5");
        Db.Exec("DELETE FROM TA_ZohoApiSettings WHERE SettingKey IN ('Zoho_OverlapMinutes', 'Zoho_ClockPushLookbackDays')");
        // The usage setting is "day|count|reached"; for today it shows as the count line plus the
        // limit-reached note.
        Set("Zoho_ApiUsage", DateTime.Today.ToString("yyyy-MM-dd") + "|321|reached");
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        foreach (var tab in new[] { "Connection", "Modules", "Attendance", "WFH", "Push", "Leave" })
            Assert.Contains("id=\"" + tab + "\"", page);
        Assert.Equal("5", Value(page, "fld_Zoho_LookbackDays"));
        Assert.Equal("60", Value(page, "fld_Zoho_OverlapMinutes"));
        Assert.Contains("Zoho API calls on " + D(0) + ": 321 (this service)", page);
        Assert.Contains("daily API limit reached", page);
        Assert.Contains("Leave</span>", page);
        Assert.Contains("<code>ZOHOPEOPLE.attendance.READ</code>", page);
        // The push range defaults to today minus 3 days through today.
        Assert.Equal(D(-3), Value(page, "txtPushFrom"));
        Assert.Equal(D(0), Value(page, "txtPushTo"));
        Assert.Contains(P + "btnSave", page);
    }

    [Fact]
    public async Task AViewOnlyGroupSeesAReadOnlyPageAndAGroupWithoutViewIsSentAway()
    {
        // A user with only the view right on page 51 gets disabled fields and none of the action
        // buttons.
        var viewer = await SiteClient.SignedIn(Db.AddUser("zac-view", 51, view: true), "pass123");
        string page = await viewer.GetAsync(PageUrl);
        Assert.Contains("$fld_Zoho_LookbackDays\" disabled=\"disabled\"", page);
        foreach (var button in new[] { "btnSave", "btnTestShared", "btnResetCheckpoint", "btnPushNow", "btnTestLeave", "btnModTest" })
            Assert.DoesNotContain("_" + button, page);
        // Refreshing the push status stays allowed for a viewer and returns 200.
        page = await viewer.PostBackAsync(page, null, new() { [P + "btnPushStatus"] = "Refresh status" });
        Assert.Equal(200, (int)viewer.Last.StatusCode);

        // Without the view right, the user is sent to the organization landing page.
        var outsider = await SiteClient.SignedIn(Db.AddUser("zac-none", 51, view: false), "pass123");
        await outsider.GetAsync(PageUrl);
        Assert.StartsWith("/Organization/Settings/OrganizationLandingPage.aspx", outsider.Url);
    }

    [Fact]
    public async Task SaveStoresTheSettingsWithTheSecretProtectedAndShowsThemAfterReload()
    {
        // Also sets a separate leave refresh token, which is stored on the LEAVE module row.
        var (client, _) = await Saved(AllToken, new() { [P + "fld_Zoho_LookbackDays"] = "6", [P + "txtLeaveRefreshToken"] = LeaveToken });
        Assert.Equal("6", Setting("Zoho_LookbackDays"));
        Assert.Equal(ClientId, Setting("Zoho_ClientId"));
        foreach (string stored in new[] { Setting("Zoho_ClientSecret"), Setting("Zoho_RefreshToken"), Module("LEAVE", "RefreshToken") })
        {
            // Each secret is stored with an "aes:" prefix and never as the plain text that was
            // entered.
            Assert.StartsWith("aes:", stored);
            Assert.DoesNotContain(Secret, stored);
        }
        // The leave token is stored apart from the shared token.
        Assert.NotEqual(Setting("Zoho_RefreshToken"), Module("LEAVE", "RefreshToken"));
        // Saving new credentials resets the token status until Test is run again, both in the
        // settings and on the module rows.
        Assert.StartsWith("Credentials changed - run Test", Setting("Zoho_TokenStatus"));
        Assert.StartsWith("Credentials changed - run Test", Module("FORMS", "TokenStatus"));
        Assert.Equal("1", Module("FORMS", "IsEnabled"));

        // After a reload the values come back, but the secret is replaced by a placeholder and
        // does not appear anywhere on the page.
        string page = await client.GetAsync(PageUrl);
        Assert.Equal("6", Value(page, "fld_Zoho_LookbackDays"));
        Assert.Equal(ClientId, Value(page, "txtClientId"));
        Assert.Contains("placeholder=\"Saved - leave blank to keep\"", page);
        Assert.DoesNotContain(Secret, page);
    }

    [Fact]
    public async Task SaveAnswersEveryRuleWithItsMessageAndStoresNothing()
    {
        // The look-back is stored as 7 before the invalid post, and the last assertion checks that
        // it is still 7.
        Set("Zoho_LookbackDays", "7");
        Db.Exec("DELETE FROM TA_ZohoApiSettings WHERE SettingKey IN ('Zoho_ClientId', 'Zoho_ClientSecret', 'Zoho_RefreshToken')");
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // One post breaks every rule at once. Push slot 1 ends when it starts and slot 4 has a
        // single time. Check-out after shift is 721 against a maximum of 720, leave days per
        // request are 0, and the policy name has 51 characters against a limit of 50. The leave
        // post is on while leave collection is off, and WFH has neither punch mode.
        page = await client.PostBackAsync(page, P + "btnSave", new()
        {
            [P + "fld_Zoho_LookbackDays"] = "-1", [P + "fld_Zoho_AccountsUrl"] = "http://accounts.zoho.com",
            [P + "fld_Zoho_ApiBaseUrl"] = "https://people.example.com/api", [P + "fld_Zoho_FullSyncTime"] = "24:00",
            [P + "fld_Zoho_InitialFromDate"] = "31/02/2026", [P + "fld_Zoho_ApiMode"] = "Latest", [P + "fld_Zoho_QueryDateFormat"] = "",
            [P + "fld_Zoho_InDeviceId"] = "", [P + "fld_Zoho_ClockPushSchedule"] = "12:00-12:00,13:00-13:05,13:02,25:00",
            [P + "fld_Zoho_ClockPushOutAfterShiftMinutes"] = "721", [P + "fld_Zoho_LeaveApiWindowDays"] = "0",
            [P + "fld_Zoho_LeavePolicyName"] = new string('Z', 51), [P + "fld_Zoho_LeavePolicyTemplateType"] = "ELEVENCHARS",
            [P + "fld_Zoho_LeavePostEnabled"] = "fld_Zoho_LeavePostEnabled", [P + "fld_Zoho_LeaveModuleEnabled"] = "fld_Zoho_LeaveModuleEnabled_No",
            [P + "fld_Zoho_WFHManualTimeSource"] = "ZohoLog", [P + "fld_Zoho_WFHManualUseWeb"] = "fld_Zoho_WFHManualUseWeb_No",
            [P + "fld_Zoho_WFHManualUseMobile"] = "fld_Zoho_WFHManualUseMobile_No",
        });
        // All errors come back in one alert, and nothing is saved.
        string alert = Alert(page);
        foreach (string message in new[] {
            "Please correct the following:", "- Client ID is required.", "- Client Secret is required.", "- Refresh Token is required.", "- Look-back days must be a whole number (0 or more).",
            "- Accounts URL (data centre) must be an https Zoho accounts server, e.g. https://accounts.zoho.com.",
            "- People API v3 base URL must be an https Zoho URL.", "- Full look-back read at must be a time in HH:mm (24 hour).",
            "- Initial from date must be a valid date (DD/MM/YYYY).", "- Initial from date needs Attendance API = Entries",
            "- Query date format is not a valid date format", "- IN device id is required.",
            "- Push time slots: slot 1 (12:00-12:00) ends when it starts.", "- Push time slots: slot 4 (25:00) needs a start and an end time",
            "- Push time slots: slot 3 (13:02-13:05) overlaps slot 2 (13:00-13:05).", "- Check-out after shift end (minutes) can be 720 at most.",
            "- Leave: Days per request must be between 1 and 365.", "- Leave: Zoho leave policy name can be 50 characters at most.",
            "- Leave: Copy policy values from leave type is a ", "- Leave: set 'Collect leave from Zoho' to Yes",
            "- WFH: select Web, Mobile or both punch modes" })
            Assert.Contains(message, alert);
        Assert.Equal("7", Setting("Zoho_LookbackDays"));
    }

    [Fact]
    public async Task TestApiConfigurationRecordsTheGrantedScopeOrShowsTheZohoError()
    {
        // The token carries attendance.ALL, forms.READ and leave.READ.
        var (client, page) = await Saved(AllToken);
        page = await client.PostBackAsync(page, P + "btnTestShared");
        Assert.Contains("Connection OK.\nGranted scope: ZOHOPEOPLE.attendance.ALL ZOHOPEOPLE.forms.READ ZOHOPEOPLE.leave.READ", Alert(page));
        // A successful test stores the granted scope and an OK token status.
        Assert.Equal("ZOHOPEOPLE.attendance.ALL ZOHOPEOPLE.forms.READ ZOHOPEOPLE.leave.READ", Setting("Zoho_GrantedScope"));
        Assert.StartsWith("Connection OK (", Setting("Zoho_TokenStatus"));

        // A failed test with an unsaved token on screen reports Zoho's error and warns that the
        // values are not saved; the stored status keeps the earlier OK.
        page = await client.PostBackAsync(page, P + "btnTestShared", new() { [P + "txtRefreshToken"] = "1000.wrong.token" });
        Assert.Contains("Connection failed: invalid_code", Alert(page));
        Assert.Contains("The values on screen are not saved yet", Alert(page));
        Assert.StartsWith("Connection OK (", Setting("Zoho_TokenStatus"));
    }

    [Fact]
    public async Task ModuleTestApiChecksTheModuleScopeWithTheSharedToken()
    {
        // The shared token here grants only attendance.READ.
        var (client, page) = await Saved(AttendanceToken);
        // Presses the ATTENDANCE row's Test button, found through its postback target.
        page = await client.PostBackAsync(page, ModuleTest(page, "ATTENDANCE"));
        Assert.Contains("API call succeeded. Scope ZOHOPEOPLE.attendance.READ is accepted.", Alert(page));
        Assert.StartsWith("API test OK", Module("ATTENDANCE", "TokenStatus"));
        Assert.Equal("ZOHOPEOPLE.attendance.READ", Module("ATTENDANCE", "GrantedScope"));

        // The same token lacks forms.READ, so the FORMS test fails with HTTP 401 and 7218, and the
        // page shows the missing scope.
        page = await client.PostBackAsync(page, ModuleTest(page, "FORMS"));
        Assert.Contains("API call failed (needs ZOHOPEOPLE.forms.READ).\nHTTP 401", Alert(page));
        Assert.Contains("7218", Alert(page));
        Assert.StartsWith("API test failed", Module("FORMS", "TokenStatus"));
        Assert.Contains("missing ZOHOPEOPLE.forms.READ", page);
    }

    [Fact]
    public async Task TestLeaveApiUsesTheLeaveTokenUntilItIsCleared()
    {
        // The shared token grants only attendance access, while the separate leave token grants
        // leave.ALL.
        var (client, page) = await Saved(AttendanceToken, new() { [P + "txtLeaveRefreshToken"] = LeaveToken });
        page = await client.PostBackAsync(page, P + "btnTestLeave");
        Assert.Contains("Leave API call succeeded (access token generated, scope ZohoPeople.leave.ALL).\n\nLast 7 days: leave records received", Alert(page));
        Assert.StartsWith("Leave API test OK", Module("LEAVE", "TokenStatus"));
        // The button to clear the leave token is shown once a leave token is stored.
        Assert.Contains(P + "btnClearLeaveToken", page);

        // After the leave token is removed, the leave test falls back to the shared token, which
        // lacks the leave scope, so it fails with 7218.
        page = await client.PostBackAsync(page, P + "btnClearLeaveToken");
        Assert.Contains("The Leave refresh token was removed.", Alert(page));
        Assert.Equal("", Module("LEAVE", "RefreshToken"));
        page = await client.PostBackAsync(page, P + "btnTestLeave");
        Assert.Contains("Leave API call failed (needs ZOHOPEOPLE.leave.READ or ZohoPeople.leave.ALL).", Alert(page));
        Assert.Contains("7218", Alert(page));
    }

    [Fact]
    public async Task ResetCheckpointStoresTheDateAndRefusesABadOne()
    {
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // A date one day in the future is refused.
        page = await client.PostBackAsync(page, P + "btnResetCheckpoint", new() { [P + "txtResetFrom"] = D(1) });
        Assert.Contains("The date cannot be in the future.", Alert(page));
        // An ISO date is refused because the field expects DD/MM/YYYY.
        page = await client.PostBackAsync(page, P + "btnResetCheckpoint", new() { [P + "txtResetFrom"] = "2026-01-01" });
        Assert.Contains("Enter the date to collect again from (DD/MM/YYYY).", Alert(page));
        // A valid date 10 days back is stored as the last sync at midnight and as the initial from
        // date, and it is shown on the page.
        page = await client.PostBackAsync(page, P + "btnResetCheckpoint", new() { [P + "txtResetFrom"] = D(-10) });
        Assert.Contains("The next collection cycle will collect again from " + D(-10) + ".", Alert(page));
        string day = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
        Assert.StartsWith(day + "T00:00:00", Setting("Zoho_LastSync"));
        Assert.Equal(day, Setting("Zoho_InitialFromDate"));
        Assert.Contains(D(-10) + " 00:00", page);
    }

    static int PushEmployee(string code)
    {
        // INSERT IGNORE keeps an existing employee with that code, so repeated runs reuse it. Its
        // punches and push state are then wiped and seeded again.
        Db.Exec("INSERT IGNORE INTO TA_Employee (EmployeeCode, EmployeeName, ZohoId) VALUES (@c, 'Push Tester', 'ZAC-Z1')", ("@c", code));
        int emp = Convert.ToInt32(Db.Scalar("SELECT EmpAutoID FROM TA_Employee WHERE EmployeeCode = @c", ("@c", code)));
        // Punches two days back at 09:05 and 18:10 form an IN + OUT day, and yesterday has a
        // single 09:00 punch. Yesterday's push state records 3 failed attempts and an error, which
        // marks that day as given up.
        Db.Exec("DELETE FROM TA_DevicePunch WHERE EmpAutoID = @e; DELETE FROM TA_ZohoClockPushState WHERE EmpAutoID = @e;" +
            "INSERT INTO TA_DevicePunch (EmpAutoID, PunchTime, DeviceId) VALUES (@e, CURDATE() - INTERVAL 2 DAY + INTERVAL '09:05' HOUR_MINUTE, 'D1')," +
            "(@e, CURDATE() - INTERVAL 2 DAY + INTERVAL '18:10' HOUR_MINUTE, 'D1'), (@e, CURDATE() - INTERVAL 1 DAY + INTERVAL '09:00' HOUR_MINUTE, 'D1');" +
            "INSERT INTO TA_ZohoClockPushState (EmpAutoID, PunchDate, FailedAttempts, LastError) VALUES (@e, CURDATE() - INTERVAL 1 DAY, 3, 'ZAC HTTP 500')", ("@e", emp));
        return emp;
    }

    [Fact]
    public async Task GetPendingPushRecordsShowsTheModalWithGivenUpDaysInRed()
    {
        PushEmployee("ZAC-P1");
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // The preview covers today minus 3 days through today, which includes both punch days.
        page = await client.PostBackAsync(page, null, new() { [P + "btnPushPreview"] = "x", [P + "txtPushFrom"] = D(-3), [P + "txtPushTo"] = D(0) });
        Assert.Contains("$('#zcPendingModal').modal('show')", page);
        Assert.Contains("day(s) failed 3 times and were given up (red rows)", page);
        // The given-up day's row is tinted red, written either as hex or as rgb, and shows the
        // last error.
        Assert.Matches("<tr[^>]*(#F2DEDE|242, ?222, ?222)[^>]*>(?:(?!</tr>)[\\s\\S])*ZAC-P1 - Push Tester(?:(?!</tr>)[\\s\\S])*ZAC HTTP 500", page);
        // The day with two punches shows its 18:10 out time and is sent as IN + OUT.
        Assert.Matches("ZAC-P1 - Push Tester(?:(?!</tr>)[\\s\\S])*18:10(?:(?!</tr>)[\\s\\S])*IN \\+ OUT", page);
    }

    [Fact]
    public async Task PushNowStoresTheRequestMergedWithAPendingOneAndRetriesGivenUpDays()
    {
        int emp = PushEmployee("ZAC-P2");
        Set("Zoho_ClockPushEnabled", "true");
        string pendingFrom = DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd");
        // A pending request from day −20 to day −15 is stored as from|to|requested-at|flag.
        Set("Zoho_ClockPushRunNow", pendingFrom + "|" + DateTime.Today.AddDays(-15).ToString("yyyy-MM-dd") + "|" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "|1");
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // The new request covers day −3 through today and asks to retry failed days.
        page = await client.PostBackAsync(page, null, new()
            { [P + "btnPushNow"] = "x", [P + "txtPushFrom"] = D(-3), [P + "txtPushTo"] = D(0), [P + "chkPushRetryFailed"] = "on" });
        // The pending request and the new one are merged into one range, from the earlier start
        // (day −20) to the later end (today). The \w+ in the pattern allows any service name.
        Assert.Matches(@"Requested: the \w+ service sends the pending records of " + D(-20) + " to " + D(0) + @" to Zoho within about a minute \(\d+ failed day\(s\) will be sent again\)", Alert(page));
        Assert.StartsWith(pendingFrom + "|" + DateTime.Today.ToString("yyyy-MM-dd") + "|", Setting("Zoho_ClockPushRunNow"));
        // Retrying failed days resets the given-up day's FailedAttempts to 0.
        Assert.Equal("0", Convert.ToString(Db.Scalar("SELECT FailedAttempts FROM TA_ZohoClockPushState WHERE EmpAutoID = @e", ("@e", emp))));
        Assert.Contains("<b>Last request:</b> Requested ", page);
        // The request is fresh, so no not-picked-up warning is shown.
        Assert.DoesNotContain("has not picked up", page);
    }

    [Fact]
    public async Task PushNowRulesAndTheNotPickedUpWarning()
    {
        // Push is disabled, so only the last case below passes the date rules and reaches the
        // enabled check.
        Set("Zoho_ClockPushEnabled", "false");
        var client = await SiteClient.SignedIn();
        string page = await client.GetAsync(PageUrl);
        // D(-62) through D(0) is 63 days counting both ends, one more than the 62 allowed.
        foreach (var (from, to, message) in new[] {
            (D(-1), D(-2), "The From date must be on or before the To date."), (D(-1), D(1), "The To date cannot be in the future."),
            (D(-62), D(0), "Choose at most 62 days at a time."), ("x", D(0), "Enter the From date and To date (DD/MM/YYYY)."),
            (D(-1), D(0), "clock IN / OUT to Zoho' is No. Set it to Yes and click Save first.") })
        {
            page = await client.PostBackAsync(page, null, new() { [P + "btnPushNow"] = "x", [P + "txtPushFrom"] = from, [P + "txtPushTo"] = to });
            Assert.Contains(message, Alert(page));
        }
        // A request stored 5 minutes ago that the service has not taken triggers the warning on a
        // status refresh.
        Set("Zoho_ClockPushRunNow", "2026-01-01|2026-01-02|" + DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:ss") + "|1");
        page = await client.PostBackAsync(page, null, new() { [P + "btnPushStatus"] = "x" });
        Assert.Contains("The service has not picked up the request for 5 minutes", page);
    }
}
