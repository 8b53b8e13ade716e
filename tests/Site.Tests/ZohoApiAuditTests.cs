/*
 * Tests the Zoho API daily audit report from the database to the rendered page. Each test first
 * replaces the call log for its own days with Log. It then runs the counting procedures with Count
 * and a chosen daily limit, because the page shows the counted tables rather than the raw log.
 * Post then submits a date range and a button, and Rows, Message and Tile pull the grids, the
 * message label and the tiles out of the HTML with regular expressions. The export test reads the
 * returned workbook with NPOI.
 */
using System.Net;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Site.Tests;

/// <summary>Zoho API Daily Audit (Reports/TA_UI_Report_ZohoApiAudit.aspx); each test owns the call log of its days.</summary>
[Collection("Site")]
public class ZohoApiAuditTests
{
    /// <summary>
    /// F prefixes the form field names of the body controls; in the HTML ids the same controls
    /// appear with underscores, as ctl00_BodyContentPH_, which is the prefix the regex helpers look
    /// for.
    /// </summary>
    const string Page = "/Reports/TA_UI_Report_ZohoApiAudit.aspx", F = "ctl00$BodyContentPH$";

    /// <summary>Replaces the call log of the days from..to with the calls ("yyyy-MM-dd HH:mm", API, success, error code, records).</summary>
    static void Log(string from, string to, params (string at, string api, bool ok, int? code, int? records)[] calls)
    {
        // The upper bound is midnight after the To day, and it is exclusive, so every call on the
        // last day is removed too. Only the given days are cleared, so the days owned by other
        // tests are left alone.
        Db.Exec("DELETE FROM TA_ZohoApiCallLog WHERE CallTime >= @f AND CallTime < @t + INTERVAL 1 DAY", ("@f", from), ("@t", to));
        // The log is replaced rather than added to, so the counts that follow come only from the
        // listed calls, in the order given.
        foreach (var c in calls)
            Db.Exec("INSERT INTO TA_ZohoApiCallLog (CallTime, Api, IsSuccess, ErrorCode, Records) VALUES (@a, @p, @o, @c, @r)",
                ("@a", c.at), ("@p", c.api), ("@o", c.ok), ("@c", c.code), ("@r", c.records));
    }

    /// <summary>Runs the counting procedures (31 and, unless dailyOnly, 32) with the daily API limit set to limit.</summary>
    static void Count(string from, string to, int limit, bool dailyOnly = false)
    {
        // The current limit is kept so it can be put back at the end; null means the key did not
        // exist before.
        var old = Db.Scalar("SELECT SettingValue FROM TA_ZohoApiSettings WHERE SettingKey = 'Zoho_DailyApiLimit'");
        // Inserts the key or overwrites its value, so both procedures read limit as the daily
        // allocation.
        Db.Exec("INSERT INTO TA_ZohoApiSettings (SettingKey, SettingValue) VALUES ('Zoho_DailyApiLimit', @v) ON DUPLICATE KEY UPDATE SettingValue = @v", ("@v", limit.ToString()));
        // The daily procedure fills the per-day audit rows; the second procedure fills the
        // per-day, per-API summary. When dailyOnly is set, the export test uses this to leave the
        // summary empty.
        Db.Exec("CALL Proc_TA_ZohoApiDailyAuditRefresh(@f, @t)", ("@f", from), ("@t", to));
        if (!dailyOnly) Db.Exec("CALL Proc_TA_ZohoApiDailyApiSummaryRefresh(@f, @t)", ("@f", from), ("@t", to));
        // Puts the setting back as it was: removed if it was absent before, otherwise rewritten
        // with the old value.
        if (old == null) Db.Exec("DELETE FROM TA_ZohoApiSettings WHERE SettingKey = 'Zoho_DailyApiLimit'");
        else Db.Exec("UPDATE TA_ZohoApiSettings SET SettingValue = @v WHERE SettingKey = 'Zoho_DailyApiLimit'", ("@v", old));
    }

    /// <summary>
    /// Signs in as the default user and loads the page so the postback carries its form state. It
    /// then posts both dates together with the button's own field. The client is returned as well,
    /// so callers can read the last response, such as an exported file.
    /// </summary>
    static async Task<(SiteClient, string)> Post(string from, string to, string button)
    {
        var client = await SiteClient.SignedIn();
        string html = await client.GetAsync(Page);
        // The event target is null and the button is sent as a named field with any value, which
        // is how a submit button's click is posted back.
        html = await client.PostBackAsync(html, null, new() { [F + "txtFromDate"] = from, [F + "txtToDate"] = to, [F + button] = "x" });
        return (client, html);
    }

    /// <summary>The grid's rows as "class:cell|cell|..." (header row left out).</summary>
    static List<string> Rows(string html, string grid)
    {
        // Takes the HTML from the grid's id to the first closing table tag; the match is
        // non-greedy and Singleline lets it span lines. If the grid is not rendered the match is
        // empty, and so is the returned list.
        var table = Regex.Match(html, "id=\"ctl00_BodyContentPH_" + grid + "\".*?</table>", RegexOptions.Singleline).Value;
        // Rows without a "<td>" cell, such as the header row, are dropped. Cells are HTML-decoded
        // and trimmed of non-breaking spaces, so a blank cell rendered as &nbsp; becomes an empty
        // string between the bars. A row with no class starts with a bare ":".
        return Regex.Matches(table, "<tr(?: class=\"([^\"]*)\")?>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
            .Where(m => m.Groups[2].Value.Contains("<td>"))
            .Select(m => m.Groups[1].Value + ":" + string.Join("|", Regex.Matches(m.Groups[2].Value, "<td>(.*?)</td>").Select(c => WebUtility.HtmlDecode(c.Groups[1].Value).Trim('\u00a0')))).ToList();
    }

    /// <summary>
    /// Text of the message label up to its first tag; an empty string when the label is missing or
    /// empty.
    /// </summary>
    static string Message(string html) => Regex.Match(html, "id=\"ctl00_BodyContentPH_lblMessage\"[^>]*>([^<]*)<").Groups[1].Value;

    /// <summary>
    /// Returns "class:bold text" of a tile, for example "za-tile warn:8"; both parts are empty when
    /// the tile is not found.
    /// </summary>
    static string Tile(string html, string id)
    {
        var m = Regex.Match(html, "id=\"ctl00_BodyContentPH_" + id + "\" class=\"([^\"]*)\">[^<]*<b>([^<]*)</b>");
        return m.Groups[1].Value + ":" + m.Groups[2].Value;
    }

    /// <summary>
    /// A user with the view right on page 40 still gets 403, because only super admins may open the
    /// page. The default range runs from today minus 29 days to today, which is 30 days counting
    /// both ends.
    /// </summary>
    [Fact]
    public async Task OpenIsForSuperAdminsOnlyAndShowsTheLast30Days()
    {
        var viewer = await SiteClient.SignedIn(Db.AddUser("za-viewer", 40, view: true), "pass123");
        await viewer.GetAsync(Page);
        Assert.Equal(HttpStatusCode.Forbidden, viewer.Last.StatusCode);

        var admin = await SiteClient.SignedIn();
        var fields = SiteClient.FormFields(await admin.GetAsync(Page));
        Assert.Equal(DateTime.Today.AddDays(-29).ToString("yyyy-MM-dd"), fields[F + "txtFromDate"]);
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), fields[F + "txtToDate"]);
    }

    [Fact]
    public async Task ViewShowsTheRangeAsCountedByHand()
    {
        // Allocation 10: day 1 has 8 hits (80 %, warn), day 2 a 7073 error (bad), days 3 and 4 are plain.
        Log("2003-03-01", "2003-03-04",
            ("2003-03-01 08:00", "ZA Attendance", true, null, 4), ("2003-03-01 08:10", "ZA Attendance", true, null, 4),
            ("2003-03-01 08:20", "ZA Attendance", true, null, 4), ("2003-03-01 08:30", "ZA Attendance", true, null, 4),
            ("2003-03-01 08:40", "ZA Attendance", true, null, 4), ("2003-03-01 19:00", "Clock push", true, null, 1),
            ("2003-03-01 19:01", "Clock push", true, null, 1), ("2003-03-01 19:02", "Clock push", false, null, null),
            ("2003-03-02 09:00", "ZA Attendance", true, null, 6), ("2003-03-02 10:00", "ZA Leave", true, null, null),
            ("2003-03-02 10:15", "ZA Leave", false, 7073, null),
            ("2003-03-03 07:05", "ZA Attendance", true, null, 0), ("2003-03-03 07:35", "ZA Attendance", true, null, 0),
            ("2003-03-04 06:00", "ZA Attendance", true, null, null), ("2003-03-04 06:30", "ZA Attendance", true, null, null));
        // Counts the four days against an allocation of 10.
        Count("2003-03-01", "2003-03-04", 10);

        var (_, html) = await Post("2003-03-01", "2003-03-04", "btnView");
        // Newest day first. Day 2 is za-bad at only 30 % because of its 7073 call, whose time
        // 10:15 fills the limit-time column. Day 1, at 8 of 10 = 80 % with 2 left, is za-warn.
        // Plain days get no class.
        Assert.Equal(new[] {
            ":2003-03-04|10|2|8|20|0|0|0|0|0||06:00|06:30",
            ":2003-03-03|10|2|8|20|0|0|0|0|0||07:05|07:35",
            "za-bad:2003-03-02|10|3|7|30|6|0|0|1|1|10:15|09:00|10:15",
            "za-warn:2003-03-01|10|8|2|80|20|2|1|1|0||08:00|19:02" }, Rows(html, "grdDays"));
        // Busiest first; average per day = calls / 4 days rounded half up (10 -> 3, 3 -> 1); records per call to 0.1.
        Assert.Equal(new[] {
            ":ZA Attendance|10|3|26|2.6",
            ":Clock push (check-in / check-out sent)|3|1|2|0.7",
            ":ZA Leave|2|1||" }, Rows(html, "grdApis"));
        // Each day lists one row per API and then a "99. All APIs" total classed za-total. Days 4
        // and 3 each have one API plus a total, which makes 4 rows; days 2 and 1 have 3 each, for
        // 10 in all.
        var apiDays = Rows(html, "grdApiDays");
        Assert.Equal(10, apiDays.Count);
        // Skipping the first 4 rows leaves the blocks for days 2 and 1. The day 2 total inherits
        // za-bad and adds its calls: 1 + 2 = 3, with 6 records.
        Assert.Equal(new[] {
            ":2003-03-02|ZA Attendance|1|0|0|6|09:00|09:00",
            "za-bad:2003-03-02|ZA Leave|2|1|1||10:00|10:15",
            "za-total za-bad:2003-03-02|99. All APIs|3|1|1|6|09:00|10:15",
            ":2003-03-01|Clock push|3|1|0|2|19:00|19:02",
            ":2003-03-01|ZA Attendance|5|0|0|20|08:00|08:40",
            "za-total:2003-03-01|99. All APIs|8|1|0|22|08:00|19:02" }, apiDays.Skip(4));
    }

    /// <summary>
    /// The range spans more than a year, so the page shows the message and renders no grid rows.
    /// </summary>
    [Fact]
    public async Task ARangeLongerThanAYearShowsTheMessageAndNoRows()
    {
        var (_, html) = await Post("2003-01-01", "2004-01-03", "btnView");
        Assert.Equal("Enter a valid date range of up to one year.", Message(html));
        Assert.Empty(Rows(html, "grdDays"));
    }

    [Fact]
    public async Task RebuildCountsTheDaysAgainFromTheCallLog()
    {
        // One successful call with 40 records and one failure with code 500 on the first of the
        // two days.
        Log("2004-04-01", "2004-04-02", ("2004-04-01 10:00", "ZA Employees", true, null, 40), ("2004-04-01 11:00", "ZA Employees", false, 500, null));
        Count("2004-04-01", "2004-04-02", 4);
        // A call that came in after the last count, and a day whose calls are no longer in the log.
        Db.Exec("INSERT INTO TA_ZohoApiCallLog (CallTime, Api, IsSuccess, Records) VALUES ('2004-04-01 12:00', 'ZA Employees', 1, 10)");
        // A stale audit row for the second day claims 9 hits although its log holds no calls; the
        // rebuild has to drop it.
        Db.Exec("REPLACE INTO TA_ZohoApiDailyAudit VALUES ('2004-04-02', 4, 9, 0, 0, 0, 0, 0, NULL, NULL, NULL)");

        var (_, html) = await Post("2004-04-01", "2004-04-02", "btnRebuild");
        Assert.Equal("Audit counted again from the call log for the selected days.", Message(html));
        // The allocation is read from the rebuilt row, so the expected row follows whatever limit
        // the rebuild used after Count restored the setting.
        int limit = Convert.ToInt32(Db.Scalar("SELECT AllocationPerDay FROM TA_ZohoApiDailyAudit WHERE AuditDate = '2004-04-01'"));
        // Three calls are counted, including the one added after the last count; its 12:00 becomes
        // the last call time, and records are 40 + 10 = 50. The percentage is 300 / limit rounded
        // to 2 places, and "0.##" drops trailing zeros. Only one day remains, so the stale row for
        // the second day is gone.
        Assert.Equal(new[] { $":2004-04-01|{limit:N0}|3|{limit - 3:N0}|{Math.Round(300m / limit, 2):0.##}|50|0|0|1|0||10:00|12:00" }, Rows(html, "grdDays"));
        // Records per call are 50 / 3 = 16.7.
        Assert.Equal(new[] { ":ZA Employees|3|3|50|16.7" }, Rows(html, "grdApis"));
        Assert.Equal(":2004-04-01|ZA Employees|3|1|0|50|10:00|12:00", Rows(html, "grdApiDays")[0]);
    }

    [Fact]
    public async Task ExportWritesPerDayPerApiAndWhenCountedPerDayAndApiSheets()
    {
        // Two attendance calls and one clock push on the first day; the second day has no calls.
        Log("2005-05-01", "2005-05-02", ("2005-05-01 09:00", "ZA Attendance", true, null, 7),
            ("2005-05-01 09:10", "ZA Attendance", true, null, 7), ("2005-05-01 09:30", "Clock push", true, null, 1));
        // Only the daily procedure runs, and the next line removes any per-day, per-API summary
        // rows left for that day, so that sheet has no data.
        Count("2005-05-01", "2005-05-01", 100, dailyOnly: true);
        Db.Exec("DELETE FROM TA_ZohoApiDailyApiSummary WHERE AuditDate = '2005-05-01'");

        // The range includes a day without calls; the export still returns a file because the
        // first day has data.
        var (client, _) = await Post("2005-05-01", "2005-05-02", "btnExport");
        Assert.Equal("application/vnd.ms-excel", client.Last.Content.Headers.ContentType.MediaType);
        // The body is the file alone, with no page markup written after it.
        Assert.DoesNotContain("</html>", System.Text.Encoding.Latin1.GetString(await client.Last.Content.ReadAsByteArrayAsync()));
        var book = new HSSFWorkbook(await client.Last.Content.ReadAsStreamAsync());
        // Without per-day, per-API rows the workbook holds only two sheets.
        Assert.Equal(new[] { "Per day", "Per API" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));
        // Row 2 holds the headers and row 3 the first data row; the 3 hits are the day's three
        // calls.
        Assert.Equal("API hits", book.GetSheet("Per day").GetRow(2).GetCell(2).StringCellValue);
        Assert.Equal(3, book.GetSheet("Per day").GetRow(3).GetCell(2).NumericCellValue);
        // The busiest API, with 2 calls, leads the per-API sheet.
        Assert.Equal("ZA Attendance", book.GetSheet("Per API").GetRow(3).GetCell(0).StringCellValue);

        // A full count now also builds the summary, which adds the third sheet.
        Count("2005-05-01", "2005-05-01", 100);
        (client, _) = await Post("2005-05-01", "2005-05-02", "btnExport");
        book = new HSSFWorkbook(await client.Last.Content.ReadAsStreamAsync());
        var perDayApi = book.GetSheet("Per day and API");
        // Rows 3 and 4 hold the two APIs of the day, and row 5 holds the day's total.
        Assert.Equal("99. All APIs", perDayApi.GetRow(5).GetCell(1).StringCellValue);

        // A range without calls gives the message, not a file.
        var (_, html) = await Post("2005-05-02", "2005-05-02", "btnExport");
        // The single day has no calls, so the export returns the message instead of a file.
        Assert.Equal("No Zoho API calls recorded for this range.", Message(html));
    }

    [Fact]
    public async Task TodaysTilesWarnFrom80PercentAndShowBadOnceTheLimitIsReported()
    {
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        // Only calls whose API starts with "ZA " are cleared, so other calls logged today stay and
        // are counted on the next lines.
        Db.Exec("DELETE FROM TA_ZohoApiCallLog WHERE CallTime >= CURDATE() AND Api LIKE 'ZA %'");
        // Eight calls, one second after midnight, each with 3 records.
        for (int i = 0; i < 8; i++) Db.Exec("INSERT INTO TA_ZohoApiCallLog (CallTime, Api, Records) VALUES (CURDATE() + INTERVAL 1 SECOND, 'ZA Tile', 3)");
        // Counts every call logged today, not just the ones added here, because the tiles show all
        // of them.
        int hits = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM TA_ZohoApiCallLog WHERE CallTime >= CURDATE() AND CallTime < CURDATE() + INTERVAL 1 DAY"));
        // Integer division keeps usage between 85 % and 100 %. For example, 8 hits give a limit of
        // 800 / 85 = 9, and 8 / 9 is 88.9 %.
        int limit = hits * 100 / 85; // 85 % or a little above: the warning tone
        Count(today, today, limit);

        var (_, html) = await Post(today, today, "btnView");
        // The hits tile shows the count formatted with N0 and takes the warning class.
        Assert.Equal("za-tile warn:" + hits.ToString("N0"), Tile(html, "tileHits"));
        Assert.StartsWith("za-tile warn:", Tile(html, "tileUsed"));
        // Below 100 % with no 7073 call, the limit tile reads "Not reached" with no tone class.
        Assert.Equal("za-tile:Not reached", Tile(html, "tileLimit"));

        // Zoho's 7073 at 00:00 marks the tiles bad although the count is below 100 %.
        Db.Exec("INSERT INTO TA_ZohoApiCallLog (CallTime, Api, IsSuccess, ErrorCode) VALUES (CURDATE(), 'ZA Tile', 0, 7073)");
        // Doubling the limit brings usage down to about 44 %, below the warning level, so the bad
        // tone can only come from the 7073 call.
        Count(today, today, limit * 2);
        (_, html) = await Post(today, today, "btnView");
        // The error call adds one hit to the count.
        Assert.Equal("za-tile bad:" + (hits + 1).ToString("N0"), Tile(html, "tileHits"));
        Assert.StartsWith("za-tile bad:", Tile(html, "tileUsed"));
        // The limit tile shows the time of the 7073 call.
        Assert.Equal("za-tile bad:00:00", Tile(html, "tileLimit"));
    }
}
