/*
 * Builds and runs the settings page for the Zoho People connection. Five field lists drive both
 * the controls created in Page_Init and the load, validate and save loops, so a setting is added
 * by adding one Field. Values are read from and written to ZohoApiConfigEventData as key/value
 * settings plus a module table; Save derives each module's enabled flag and the Leave token from
 * the settings. The test buttons refresh an OAuth access token and call one endpoint, and record
 * the result only when the credentials on screen are the saved ones. The push-now section writes a
 * request setting for a separate service to pick up, and keeps its preview table in Session
 * between postbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

#region Configuration of the Zoho People connection
/// <summary>
/// Organization / Settings / Zoho API Configuration: the Zoho account, endpoints and OAuth
/// credentials, the collection modules with their scopes and a test per module, and the
/// attendance, WFH, clock push and leave settings read by the collector service.
/// The setting controls are built from the field lists below.
/// </summary>
public partial class Organization_Settings_ZohoApiConfiguration : Base.BasePage
{
    #region Modules

    // Visibility of the WFH, Leave and later modules (clock push) on the Modules tab.
    private const bool ShowWfh = true;
    private const bool ShowLeave = true;
    /// <summary>
    /// False hides ATTENDANCE_PUSH on the Modules tab only; Save still switches that module on or
    /// off from the Zoho_ClockPushEnabled field.
    /// </summary>
    private const bool ShowLaterModules = false;

    /// <summary>
    /// Module code of the Leave row in the module table; it is compared with ModuleCode wherever
    /// the Leave row's own token, state or test is needed.
    /// </summary>
    private const string LeaveModule = "LEAVE";
    /// <summary>
    /// Key of a field that is not stored as a setting. BindFields fills it from the Leave module's
    /// IsEnabled column, and Save skips it in the settings loop and writes it as that module's
    /// enabled flag instead.
    /// </summary>
    private const string LeaveModuleKey = "Zoho_LeaveModuleEnabled";

    /// <summary>
    /// Widest manual push range. ReadPushRange rejects a span of 62 days or more, so day 1 to day
    /// 62 (61 days apart, 62 days inclusive) is the longest range accepted.
    /// </summary>
    private const int PushNowMaxDays = 62;
    /// <summary>
    /// Session slot for the preview DataTable, so the pending grid can be bound again on every
    /// postback without calling the procedure again; a fresh load removes it.
    /// </summary>
    private const string PendingSessionKey = "ZohoPushPendingList";

    /// <summary>
    /// Decides which module rows the Modules tab lists. Any code not named here is hidden, and the
    /// WFH codes appear only while ShowWfh is true.
    /// </summary>
    private static bool IsVisibleModule(string code)
    {
        if (code == "ATTENDANCE_PUSH") return ShowLaterModules;
        if (code == "ATTENDANCE") return true;
        if (code == LeaveModule) return ShowLeave;
        return ShowWfh && (code == "WFH_FORM" || code == "WFH_ONDUTY" || code == "FORMS");
    }

    /// <summary>One configurable value and its control.</summary>
    private class Field
    {
        /// <summary>
        /// Group, when set, starts a new headed section in BuildFields; the fields after it that
        /// have no Group stay in that section.
        /// </summary>
        public string Key, Label, Default, Hint, Group;
        public Kind Kind;
        /// <summary>
        /// Values of a Select list, in display order, with captions supplied by OptionText. It is
        /// null for the other kinds, and BuildFields enumerates it only for Select fields.
        /// </summary>
        public string[] Options;

        /// <summary>
        /// Group is not a constructor argument: the lists set it with an object initializer on the
        /// first field of each section.
        /// </summary>
        public Field(string key, string label, string def, Kind kind,
                     string hint = null, string[] options = null)
        {
            Key = key; Label = label; Default = def; Kind = kind;
            Hint = hint; Options = options;
        }

        /// <summary>
        /// Server ID of the field's control; Check fields also get a second radio with this ID plus
        /// _No. BuildFields writes the rendered client ID, this ID with the content placeholder
        /// prefix, literally into label for and data-for.
        /// </summary>
        public string ControlId { get { return "fld_" + Key; } }
    }

    /// <summary>
    /// Kind chooses the control (Check = Yes/No radios, Select = drop-down, Slots = hidden box
    /// edited by a client script, the rest = text boxes), its width, its MaxLength, and the checks
    /// made in Validate and IsMandatory.
    /// </summary>
    private enum Kind { Text, Check, Select, Number, Date, Time, AccountsUrl, ApiUrl, Slots }

    /// <summary>OAuth client and refresh token of a test or a save; Typed when they differ from the saved ones.</summary>
    private class Credentials
    {
        /// <summary>
        /// Plain values. The secret and refresh token are revealed from storage when their box is
        /// blank, and they are never bound back to the page.
        /// </summary>
        public string ClientId, Secret, RefreshToken;
        /// <summary>
        /// The test handlers record scope and status only when this is false, so testing unsaved
        /// typed values never overwrites the recorded state of the saved credentials.
        /// </summary>
        public bool Typed;
        /// <summary>
        /// All three must be non-empty. First returns an empty string rather than null, so
        /// comparing with the empty string is enough.
        /// </summary>
        public bool Complete { get { return ClientId != "" && Secret != "" && RefreshToken != ""; } }
    }

    /// <summary>Zoho account and endpoints.</summary>
    private static readonly Field[] ConnectionFields =
    {
        new Field("Zoho_Enabled", "Enable Zoho collection", "true", Kind.Check) { Group = "Zoho account and endpoints" },
        new Field("Zoho_AccountsUrl", "Accounts URL (data centre)", "https://accounts.zoho.com", Kind.AccountsUrl, "accounts.zoho.com (US), .eu, .in, .com.au, .jp, .com.cn, .sa or accounts.zohocloud.ca - the data centre of your Zoho account."),
        new Field("Zoho_ApiBaseUrl", "People API v3 base URL", "https://people.zoho.com/people/api/v3", Kind.ApiUrl),
        new Field("Zoho_PeopleApiUrl", "People API (v1) URL", "https://people.zoho.com/api", Kind.ApiUrl),
        new Field("Zoho_ApiMode", "Attendance API", "Latest", Kind.Select, "Latest = v1 fetchLatestAttEntries (documented; recent and back-filled punches, regularization included). Entries = v3 attendance/entries (date window); on an HTTP 500 the range is read with Latest instead.", new[] { "Latest", "Entries" }),
    };

    /// <summary>Attendance collection settings.</summary>
    private static readonly Field[] CollectionFields =
    {
        new Field("Zoho_EmployeeIdRegex", "Employee ID pattern", "^[A-Za-z]+\\d{2}(\\d+)$", Kind.Text, "Turns the Zoho ID into the Timecheck Employee ID / swipe card: the first group is kept (ELRENO21878 becomes 878). Type none to use the Zoho ID unchanged.") { Group = "Collection window" },
        new Field("Zoho_InitialFromDate", "Initial from date", "", Kind.Date, "One-time back-fill start, e.g. the 1st of September. Read once with the Entries (date range) API, then normal collection resumes. Blank = use the look-back days."),
        new Field("Zoho_BackfillApi", "Back-fill API", "Latest", Kind.Select, "Latest = last 10 hours with fetchLatestAttEntries (Zoho maximum) and the older days with getAttendanceEntries, employee by employee (recommended). Entries = v3 attendance/entries (answers HTTP 500 for some accounts).", new[] { "Latest", "Entries" }),
        new Field("Zoho_HistoryMaxCallsPerCycle", "History calls per cycle", "90", Kind.Number, "Days older than 10 hours (initial from date, service stopped) are read with getAttendanceEntries, one call per employee and day. Calls per cycle; Zoho allows 100 a minute."),
        new Field("Zoho_DailyApiLimit", "Zoho daily API limit", "5000", Kind.Number, "Your Zoho People plan's daily limit for the organisation: 5,000 Essential HR, 10,000 Professional, 15,000 Premium, 25,000 Enterprise (250 per user licence, up to that maximum). 0 = not checked."),
        new Field("Zoho_ApiReservePercent", "Reserve for live punches (%)", "20", Kind.Number, "When this service has used all but this share of the daily limit, only the live punches and the clock push still call Zoho; history, regularization, WFH, leave and the employee sync continue the next day (their look-back reads the missed days again)."),
        new Field("Zoho_RegSyncIntervalMinutes", "Regularization sync every (minutes)", "30", Kind.Number, "The regularization look-back is read at most this often (each read is 4+ calls for 90 days); 0 = every collection cycle."),
        new Field("Zoho_WFHSyncIntervalMinutes", "WFH sync every (minutes)", "30", Kind.Number, "The WFH request look-back is read at most this often (each read is 4+ calls for 90 days); 0 = every collection cycle."),
        new Field("Zoho_RecentDays", "Recent days read on each sync", "7", Kind.Number, "Leave, regularization and WFH: the whole look-back is read the first time and once a day (time below); every other sync reads only the last these days plus the look-ahead, so only new and changed records are fetched. 0 = always the whole look-back."),
        new Field("Zoho_FullSyncTime", "Full look-back read at", "02:00", Kind.Time, "Once a day from this time the whole look-back of leave, regularization and WFH is read again (picks up changes to older days)."),
        new Field("Zoho_HistoryMaxSecondsPerCycle", "History time per cycle (seconds)", "45", Kind.Number, "The day-by-day catch-up reads for at most this long in one collection cycle, so the 3-minute device collection is not held up."),
        new Field("Zoho_HistoryMaxCallsPerDay", "History calls per day", "2000", Kind.Number, "At most this many getAttendanceEntries calls a day (0 = no cap), so the history leaves room in Zoho's daily API limit for the live punches, regularization, WFH, leave and the clock push. Zoho counts all People API calls of the organisation: 250 per user licence, at most 5,000 (Essential HR) / 10,000 (Professional) / 15,000 (Premium) / 25,000 (Enterprise) a day. Example: 250 employees x 10 days = 2,500 calls."),
        new Field("Zoho_LookbackDays", "Look-back days", "1", Kind.Number),
        new Field("Zoho_OverlapMinutes", "Overlap minutes", "60", Kind.Number),
        new Field("Zoho_EntriesWindowDays", "Days per Entries request", "7", Kind.Number, "Entries API / back-fill: days read per request (1 to 30). If Zoho answers HTTP 500 the range is read again one day at a time; lower this if the log shows many server errors."),
        new Field("Zoho_RegLookbackDays", "Regularization look-back days", "90", Kind.Number),
        new Field("Zoho_QueryDateFormat", "Query date format", "dd-MMM-yyyy", Kind.Text, "Date format sent to the attendance/entries API."),

        new Field("Zoho_InDeviceId", "IN device id", "ZOHO", Kind.Text) { Group = "Device ids" },
        new Field("Zoho_OutDeviceId", "OUT device id", "ZOHO", Kind.Text),
        new Field("Zoho_RegDeviceId", "Regularization device id", "", Kind.Text, "Terminal for regularised punches; blank = same as the normal ones."),

        new Field("Zoho_AutoCreateMissingEmployee", "Create missing employees", "true", Kind.Check, "A Zoho employee that is not in the employee master is created with the Zoho Employee ID and name (other fields get placeholder values) so every punch is collected.") { Group = "Employee master" },
        new Field("Zoho_EmployeeSyncEnabled", "Sync employee master from Zoho", "true", Kind.Check, "Reads the Zoho employee view and creates / updates the employee master (all values). Needs the Forms module and the ZOHOPEOPLE.forms.READ scope on the refresh token; without it only the attendance punches create employees."),
        new Field("Zoho_EmployeeCreateMissing", "Create employees found in the Zoho employee view", "true", Kind.Check),

        new Field("Zoho_DetailedAttendanceView", "Show the Zoho daily view in Detailed Attendance", "false", Kind.Check, "Replaces the standard Detailed Attendance grid with one row per Zoho employee per day (SuperAdmin only; other users keep the standard report). Needs 2026-10-28_ZohoDetailedAttendanceDaily.sql.") { Group = "Reports" },
    };

    /// <summary>WFH collection and the posting of WFH days and regularization to Manual Time Entry.</summary>
    private static readonly Field[] WfhFields =
    {
        new Field("Zoho_WFHSource", "WFH source", "RequestApi", Kind.Select, "WFH Request API = the Zoho WFH request endpoint below. Custom Form = WFH requests in a Zoho form (forms scope). On Duty = WFH recorded as an On Duty type on attendance. Off = no WFH collection.", new[] { "RequestApi", "CustomForm", "OnDuty", "None" }) { Group = "Source" },
        new Field("Zoho_WFHRequestApiUrl", "WFH request API URL", "https://people.zoho.com/api/attendance/wfh/requests", Kind.ApiUrl, "WFH Request API source: the endpoint called with the access token. The collector reads the first array of records in its response; Test API of the WFH module (Modules & Scopes tab) shows the raw response.") { Group = "WFH Request API" },
        new Field("Zoho_WFHRequestApiParams", "Query parameters", "", Kind.Text, "Optional extra parameters, e.g. statFil=[1]. sDate and eDate (org date format = WFH date format below) and startIndex are added automatically; {from} / {to} can be used too."),

        new Field("Zoho_WFHFormName", "Form name", "", Kind.Text, "Custom Form: display name or link name; blank = find the form whose name contains WFH.") { Group = "Record field mapping (WFH Request API and Custom Form)" },
        new Field("Zoho_WFHViewName", "View name", "", Kind.Text),
        new Field("Zoho_WFHEmployeeField", "Employee field", "Employee ID", Kind.Text),
        new Field("Zoho_WFHFromField", "From date field", "From Date", Kind.Text),
        new Field("Zoho_WFHToField", "To date field", "To Date", Kind.Text),
        new Field("Zoho_WFHStatusField", "Approval status field", "Approval Status", Kind.Text),
        new Field("Zoho_WFHReasonField", "Reason field", "Reason", Kind.Text),
        new Field("Zoho_WFHApprovedValue", "Approved value", "Approved", Kind.Text),
        new Field("Zoho_WFHDateFormat", "Date format", "dd-MMM-yyyy", Kind.Text),
        new Field("Zoho_WFHLookbackDays", "Look-back days", "90", Kind.Number),

        new Field("Zoho_WFHOnDutyField", "On Duty: entry field", "attendance_status", Kind.Text, "On Duty source: field of the attendance entry that holds the type. Dotted path for nested fields.") { Group = "On Duty mapping" },
        new Field("Zoho_WFHOnDutyValue", "On Duty: WFH value", "WFH", Kind.Text, "On Duty source: the value that means work from home. Check it against a real entry before relying on it."),

        new Field("Zoho_WFHManualEntryEnabled", "Post WFH days to Manual Time Entry", "true", Kind.Check, "Each WFH day appears on the Manual Time Entry screen (View = WFH) with a \"WFH - Zoho\" remark and follows its approval workflow.") { Group = "Manual Time Entry posting" },
        new Field("Zoho_WFHManualTimeSource", "IN / OUT times from", "ZohoLog", Kind.Select, "Zoho log = WFH days by the WFH shift (short name WFH) or an approved Zoho WFH request, with the first IN and last OUT of the Zoho punches of the modes selected below; a day is posted once it is over, and the remark shows the punch mode (Web / Mobile). Fixed = approved Zoho WFH requests only, with the IN / OUT time below.", new[] { "ZohoLog", "Fixed" }),
        new Field("Zoho_WFHManualUseWeb", "Use Zoho Web punches", "true", Kind.Check, "Check-in / check-out made in the Zoho People web page."),
        new Field("Zoho_WFHManualUseMobile", "Use Zoho Mobile (phone) punches", "true", Kind.Check, "Check-in / check-out made in the Zoho People mobile app."),
        new Field("Zoho_WFHManualInTime", "IN time", "09:00", Kind.Time, "Fixed times only: time of the IN entry (24 hour)."),
        new Field("Zoho_WFHManualOutTime", "OUT time", "18:00", Kind.Time, "Fixed times only: time of the OUT entry (24 hour)."),
        new Field("Zoho_RegManualEntryEnabled", "Post approved regularization to Manual Time Entry", "true", Kind.Check, "Each approved Zoho regularization becomes an IN and an OUT Manual Time Entry with the regularized check-in / check-out (reason \"Regularization - Zoho <record id>\"), separate from the WFH entries. Pending regularizations wait for the Zoho approval; one cancelled or rejected in Zoho later has its entries deleted."),
        new Field("Zoho_WFHManualEntryStatus", "Entry status", "AsZoho", Kind.Select, "AsZoho = as in Zoho (real time): the WFH and regularization entries come from approved Zoho requests / the WFH shift, so they are Approved, and Zoho entries still Pending are approved. Pending = they wait for approval on the Manual Time Entry screen. Approved = always approved.", new[] { "AsZoho", "Pending", "Approved" }),
        new Field("Zoho_WFHManualEntryUserId", "Entered by (user id)", "1", Kind.Number),
        new Field("Zoho_WFHManualEntranceId", "Entrance id", "1", Kind.Number, "Entrance whose IN / OUT terminals the entry uses."),
        new Field("Zoho_WFHManualInPunchType", "IN punch type", "IN", Kind.Text),
        new Field("Zoho_WFHManualOutPunchType", "OUT punch type", "Out", Kind.Text),
        new Field("Zoho_WFHManualLookbackDays", "Look-back days", "30", Kind.Number, "Only WFH days inside this window are posted."),
        new Field("Zoho_WFHManualMaxPerRun", "Maximum days per run", "200", Kind.Number),
        new Field("Zoho_WFHManualSkipDaysWithoutShift", "Skip days without a shift", "true", Kind.Check, "The Manual Time Entry screen cannot take an entry for an employee with no shift on that day."),
        new Field("Zoho_RegAllocateShift", "Allocate a shift to regularization days without one", "true", Kind.Check, "An approved regularization on a day with no shift gets one in the shift allocation, then is posted: approved Zoho WFH request = WFH shift; else the employee's usual shift on that weekday; else Saturday / Sunday = weekly off, other days = WFO shift. Only empty days are filled."),
    };

    /// <summary>Push of the Timecheck clock IN / OUT to Zoho, its read-back check and the WFO / WFH punch rule.</summary>
    private static readonly Field[] PushFields =
    {
        new Field("Zoho_ClockPushEnabled", "Push Timecheck clock IN / OUT to Zoho", "false", Kind.Check, "Per employee and day with device punches, the first device IN and the last device OUT are sent to Zoho (one call each time), also when the employee checked in on the Zoho web / mobile app that day. Zoho keeps the earliest IN and latest OUT of all sources; Office In / Remote In is set in Zoho (Settings > Attendance > Office In and Remote In). Needs the ZOHOPEOPLE.attendance.ALL scope on the refresh token.") { Group = "Clock IN / OUT push" },
        new Field("Zoho_ClockPushEmployees", "Push only these employees", "", Kind.Text, "Comma separated Employee IDs or Zoho IDs, e.g. 927 or 927,878 or ELRENO21927. Only their IN / OUT are pushed. Blank = all employees."),
        new Field("Zoho_ClockPushUrl", "Zoho attendance API URL", "https://people.zoho.com/people/api/attendance", Kind.ApiUrl, "Zoho check-in / check-out API (POST ?dateFormat=&checkIn=&checkOut=&empId=). The day's first IN is sent as checkIn and the last OUT as checkOut."),
        new Field("Zoho_ClockPushLocation", "Location sent to Zoho", "WFO", Kind.Text, "Sent as location with each check-in / check-out. Only device punches are pushed, so the default is WFO (work from office); Zoho web / mobile punches (WFH) are never pushed. Blank = WFO."),
        new Field("Zoho_ClockPushIdentifier", "Employee identifier sent to Zoho", "empId", Kind.Select, "empId = the Zoho ID in Employee master Customizable Field 1 (ELRENO20022). mapId = the Timecheck card number, when Zoho uses it as the biometric mapper id.", new[] { "empId", "mapId" }),
        new Field("Zoho_ClockPushDateFormat", "Date and time format", "yyyy-MM-dd HH:mm:ss", Kind.Text, "Format of checkIn / checkOut, sent to Zoho as dateFormat."),
        new Field("Zoho_ClockPushLookbackDays", "Look-back days", "3", Kind.Number, "Only punches of the last days are considered."),
        new Field("Zoho_ClockPushFromDate", "Push backlog from", "", Kind.Date, "One-time backlog: every day from this date that was not pushed yet is sent, Maximum days per run each cycle, until all are sent; then this date is cleared automatically. Blank = only the look-back days."),
        new Field("Zoho_ClockPushSources", "Punch sources to push", "Device", Kind.Text, "Comma separated: Device, Zoho, Regularization. Default Device: punches made in Zoho (web / mobile) or set by an approved Zoho regularization are already in Zoho and are not sent again."),
        new Field("Zoho_ClockPushDelayMs", "Pause between Zoho calls (ms)", "700", Kind.Number, "Minimum pause between push calls; the calls a minute below sets the real pause."),
        new Field("Zoho_ClockPushMaxPerMinute", "Push calls a minute", "80", Kind.Number, "Zoho allows 100 check-in / check-out calls a minute, then locks the API for 5 minutes. 80 = at least 750 ms between calls (at most 100)."),
        new Field("Zoho_ClockPushOnlyDeviceDays", "Push only days with a device punch", "false", Kind.Check, "Off (default): every day from the backlog / look-back date to today is pushed with its first IN / last OUT taken from the device log, the Zoho attendance punches and approved regularization. On: days made only of Zoho punches are skipped."),
        new Field("Zoho_ClockPushOutAfterShiftEnd", "Send the check-out after the shift end", "true", Kind.Check, "Yes (default): during the day only the check-in (first device punch) is sent. The check-out is sent once the employee's shift of that day has ended (plus the minutes below), with the day's last device punch; a punch after that still updates it at the next slot. Shift of the day: temporary shift allocation, else shift allocation, else processed attendance. No shift or weekly off: after midnight. Needs 34_ZohoClockPushShiftEndSlots.sql. No: the check-out follows the check-out delay below."),
        new Field("Zoho_ClockPushOutAfterShiftMinutes", "Check-out after shift end (minutes)", "60", Kind.Number, "Minutes after the shift end before the check-out is sent, so employees who leave a little late are included, e.g. 60 for a shift ending 21:00 = from 22:00 (0 - 720)."),
        new Field("Zoho_ClockPushCheckOutDelayMinutes", "Check-out delay (minutes)", "60", Kind.Number, "Only when 'Send the check-out after the shift end' is No: the check-out is sent when the last punch is older than this, so a mid-day punch is not sent as the check-out. 0 = send at once."),
        new Field("Zoho_ClockPushSchedule", "Push time slots", "", Kind.Slots, "The Timecheck Collect Raw Data service executes the push only at the times configured above (24 hour), e.g. Slot 1 12:00 to 12:03, Slot 2 12:30 to 12:33, Slot 3 22:00 to 22:03. Only the records that are eligible at that given time are pushed from Timecheck to Zoho: the pending check-ins, and the check-outs of shifts that have ended, at about 80 a minute. Records that are not yet eligible, or do not fit in the slot, wait for the next slot. Add as many slots as needed. No slot = every collection cycle."),
        new Field("Zoho_ClockPushMaxSecondsPerCycle", "Push time per cycle (seconds)", "60", Kind.Number, "Only without time slots: the push sends for at most this long in one collection cycle, so the 3-minute device collection is not held up; the rest goes on the next cycles. With slots the service sends for the whole slot on its own timer."),
        new Field("Zoho_ClockPushMaxPerRun", "Maximum days per run", "200", Kind.Number, "Employee-days sent in one run (one Zoho call each). 1000 at 80 calls a minute takes about 13 minutes."),
        new Field("Zoho_ClockPushExcludeDevices", "Extra device ids not to push", "", Kind.Text, "Comma separated. The Zoho device ids above (and ZOHO, ZOHO_REG) are always excluded."),
        new Field("Zoho_ClockPushVerifyEnabled", "Check the pushed days in Zoho", "true", Kind.Check, "Once a day every pushed day is read back from Zoho (getAttendanceEntries, one call per employee-day). Zoho's first check-in must be at or before the device check-in sent, and its last check-out at or after the device check-out sent (an earlier / later Zoho web punch is fine). If not, it is sent again. The result shows in the Push Status of the Zoho Consolidated Attendance report.") { Group = "Zoho check (read back)" },
        new Field("Zoho_ClockPushVerifyTime", "Check at", "23:45", Kind.Time, "Daily time of the check, after the last push time (24 hour)."),
        new Field("Zoho_ClockPushVerifyDays", "Days checked", "3", Kind.Number, "Pushed days of the last N days that were not checked since their last push (at most the push look-back days)."),
        new Field("Zoho_ClockPushVerifyResends", "Send again at most (times)", "2", Kind.Number, "A day Zoho still does not have after this many re-sends is only reported (\"Different after ... re-send(s) - check in Zoho\")."),

        new Field("Zoho_WorkModeRuleEnabled", "Apply the WFO / WFH punch rule", "false", Kind.Check, "WFO day: only punching-device punches count, Zoho web / mobile punches are voided. WFH day: device punches are voided, Zoho web punches count (location mismatches stay flagged as bypassed). Approved regularization always counts. The day is processed again; the rule undoes its own voids when the plan changes.") { Group = "WFO / WFH punch rule" },
        new Field("Zoho_DefaultWorkMode", "Work mode when none is allocated", "WFO", Kind.Select, "Used for days without a work mode allocation or approved Zoho WFH request.", new[] { "WFO", "WFH" }),
        new Field("Zoho_WorkModeLookbackDays", "Look-back days", "7", Kind.Number, "Days checked every cycle (0 - 62)."),
        new Field("Zoho_WorkModeFromDate", "Rule from date", "", Kind.Date, "Optional. Every cycle also checks the days from this date (e.g. the 1st of the month), so a shift, WFH request or regularization changed after the look-back days still voids / un-voids the punches and the day is processed again. Blank = look-back days only."),
        new Field("Zoho_WebDeviceIds", "Extra web / mobile device ids", "", Kind.Text, "Comma separated device ids treated as web punches besides the Zoho IN / OUT device ids above."),
    };

    /// <summary>Leave collection, leave types and policy, and posting to Leave Application.</summary>
    private static readonly Field[] LeaveFields =
    {
        new Field(LeaveModuleKey, "Collect leave from Zoho (Leave module)", "false", Kind.Check, "Yes = the Collect Raw Data console / service reads the Leave API every sync and stages the leave. Needed for posting below. Uses the Leave refresh token (or the shared one) with scope ZOHOPEOPLE.leave.READ.") { Group = "Leave API" },
        new Field("Zoho_LeaveSource", "Leave source", "LeaveApi", Kind.Select, "Leave API = GET api/v2/leavetracker/leaves/records (recommended). Leave Form = the older leave form reader (forms scope, field mapping at the end of this section).", new[] { "LeaveApi", "Form" }),
        new Field("Zoho_LeaveApiUrl", "Leave API URL", "https://people.zoho.com/api/v2/leavetracker/leaves/records", Kind.ApiUrl, "from, to, dateFormat, startIndex and limit are added automatically. Use the people.zoho domain of your data centre (.com, .in, .eu ...)."),
        new Field("Zoho_LeaveApiParams", "Extra query parameters", "", Kind.Text, "Optional, e.g. approvalStatus=APPROVED or employee=ELRENO20022 for a test. Blank = all leave of all employees."),
        new Field("Zoho_LeaveApiDateFormat", "Date format", "yyyy-MM-dd", Kind.Text, "Sent to Zoho as dateFormat and used to read From / To and the days."),
        new Field("Zoho_LeaveLookbackDays", "Look-back days", "90", Kind.Number, "Leave from today minus these days is read every sync, so approvals and cancellations are picked up."),
        new Field("Zoho_LeaveLookaheadDays", "Look-ahead days", "60", Kind.Number, "Future leave already applied in Zoho, up to today plus these days."),
        new Field("Zoho_LeaveApiWindowDays", "Days per request", "31", Kind.Number, "The look-back / look-ahead range is read in windows of these days (1 to 365)."),
        new Field("Zoho_LeaveApiPageSize", "Records per request (limit)", "200", Kind.Number, "0 = no paging parameters are sent."),
        new Field("Zoho_LeaveApiStartIndex", "First startIndex", "0", Kind.Number, "startIndex of the first page; the next pages add the records received."),
        new Field("Zoho_LeaveSyncIntervalMinutes", "Sync every (minutes)", "30", Kind.Number, "The Leave API is read at most this often; 0 = every collection cycle."),
        new Field("Zoho_LeaveBalanceIntervalMinutes", "Leave balance sync every (minutes)", "360", Kind.Number, "Leave balances (9 calls for 250 employees) are read at most this often; default 360 = every 6 hours. 0 = with every leave sync."),

        new Field("Zoho_LeaveAutoCreateTypes", "Create missing leave types", "true", Kind.Check, "Each Zoho leave type received is checked first: same Zoho leave type id, then the same name. Only when no Timecheck leave type matches is one created, once (code from its initials, e.g. Casual Leave - IND = CL-IND), and added to the leave policies, employee leave policies and leave balances.") { Group = "Leave types and leave policy" },
        new Field("Zoho_LeaveMatchIgnoreRegion", "Match names without the region", "true", Kind.Check, "Casual Leave - IND or Maternity Leave (IND) is mapped to an existing Timecheck leave type named Casual Leave / Maternity Leave instead of creating a new one."),
        new Field("Zoho_LeavePolicyTemplateType", "Copy policy values from leave type", "", Kind.Text, "Timecheck leave type code (e.g. CL). A new leave type gets this type's values in each leave policy and employee policy (days, carry forward, LOP...). Blank = the default days below."),
        new Field("Zoho_LeaveNewTypeDefaultDays", "Default days for a Zoho leave type", "100", Kind.Number, "Days per year of every Zoho leave type in the leave policies (template type not set), and of leave balances still at 0 days. Replaced by the Zoho balance when \"Read leave balances from Zoho\" is Yes."),
        new Field("Zoho_LeaveBalanceSync", "Read leave balances from Zoho", "true", Kind.Check, "After each Leave API sync the Zoho leave balance of every employee and leave type is read (Leave API report bookedAndBalance, current year) and set as the Timecheck leave balance of the mapped leave type, so the remaining days are the same as in Zoho. Uses the Leave token (ZOHOPEOPLE.leave.READ)."),
        new Field("Zoho_LeavePolicyAllocate", "Allocate the Zoho leave policy", "true", Kind.Check, "One leave policy common for all, holding every Zoho leave type, is created and allocated for the active year to every active employee who has no leave policy (new employees too, every sync), with the leave balances. Employees who already have a leave policy keep it; the leave types created from Zoho are added to it."),
        new Field("Zoho_LeavePolicyName", "Zoho leave policy name", "ZOHO", Kind.Text, "Name of that leave policy (Masters > Leave Policy). An existing policy of this name is used."),

        new Field("Zoho_LeavePostEnabled", "Post Zoho leave to Leave Application", "false", Kind.Check, "Zoho leave is applied in Timecheck Leave Application (same procedures as the screen) and listed there. Rejected / cancelled leave is not posted; a posted leave cancelled in Zoho is cancelled in Timecheck while it is still pending.") { Group = "Posting to Leave Application" },
        new Field("Zoho_LeavePostStatus", "Status of the posted leave", "AsZoho", Kind.Select, "AsZoho = as in Zoho (real time): approved in Zoho = Approved (balance deducted, day processed again), pending = Pending, rejected / cancelled in Zoho = the application is cancelled, also when already approved (balance given back). Pending = Timecheck's own sanction flow approves it. Approved = posted approved.", new[] { "AsZoho", "Pending", "Approved" }),
        new Field("Zoho_LeavePostPendingLeave", "Post Zoho pending leave", "true", Kind.Check, "Yes = leave still pending in Zoho is posted as Pending, so every Zoho leave is on the Leave Application list; when Zoho approves it the same application is kept (and approved when the status above is Approved). No = it waits for the Zoho approval."),
        new Field("Zoho_LeavePostApprovedValues", "Zoho approved values", "Approved", Kind.Text, "Comma separated ApprovalStatus values that are posted with the status above."),
        new Field("Zoho_LeavePostPendingValues", "Zoho pending values", "Pending,Submitted,Awaiting Approval", Kind.Text, "Comma separated values posted as Pending (or waiting, see above); anything else is not posted."),
        new Field("Zoho_LeavePostUserId", "Posted by (user id)", "1", Kind.Number),
        new Field("Zoho_LeavePostMaxPerRun", "Maximum leave per run", "100", Kind.Number),

        new Field("Zoho_LeaveFormName", "Form name", "leave", Kind.Text) { Group = "Leave form mapping (Leave Form source only)" },
        new Field("Zoho_LeaveViewName", "View name", "", Kind.Text, "Set it to skip the forms lookup (and the Forms scope)."),
        new Field("Zoho_LeaveEmployeeField", "Employee field", "Employee ID", Kind.Text),
        new Field("Zoho_LeaveTypeField", "Leave type field", "Leave Type", Kind.Text),
        new Field("Zoho_LeaveFromField", "From field", "From", Kind.Text),
        new Field("Zoho_LeaveToField", "To field", "To", Kind.Text),
        new Field("Zoho_LeaveDaysField", "Days field", "Days Taken", Kind.Text),
        new Field("Zoho_LeaveStatusField", "Approval status field", "Approval Status", Kind.Text),
        new Field("Zoho_LeaveReasonField", "Reason field", "Reason for leave", Kind.Text),
        new Field("Zoho_LeaveDateFormat", "Date format", "dd-MMM-yyyy", Kind.Text),
    };

    /// <summary>
    /// Every field this page binds and saves: the connection and collection lists filtered by
    /// IsVisibleField, then the WFH, push and leave lists in full. This matches what Page_Init
    /// builds, so every field here has a control for FieldControl to find.
    /// </summary>
    private static IEnumerable<Field> AllFields
    {
        get
        {
            // The filter runs over both lists, though only collection keys start with
            // Zoho_Employee.
            IEnumerable<Field> fields = ConnectionFields.Concat(CollectionFields).Where(IsVisibleField);
            fields = fields.Concat(WfhFields);
            fields = fields.Concat(PushFields);
            fields = fields.Concat(LeaveFields);
            return fields;
        }
    }

    private static bool IsVisibleField(Field f)
    {
        // Hides Zoho_EmployeeIdRegex and Zoho_AutoCreateMissingEmployee, the Zoho_Employee keys
        // other than the two named. Their controls are therefore neither built, bound nor saved,
        // and whatever the database holds for them is left as it is.
        return !f.Key.StartsWith("Zoho_Employee", StringComparison.Ordinal)
            || f.Key == "Zoho_EmployeeSyncEnabled" || f.Key == "Zoho_EmployeeCreateMissing";
    }

    #endregion

    /// <summary>
    /// Data access for settings, modules, token refresh and API calls. The page reads through it
    /// again after each change instead of keeping values between requests.
    /// </summary>
    private ZohoApiConfigEventData objZoho = new ZohoApiConfigEventData();
    private Cls_CheckUser objCheckUser = new Cls_CheckUser();
    private cls_Common objClassCommon = new cls_Common();
    /// <summary>
    /// Set by CheckRights on every request, before the buttons' visibility and the controls'
    /// Enabled state are decided; each handler that changes data checks it again through
    /// RequireEdit.
    /// </summary>
    private bool canEdit;

    /// <summary>
    /// The picker's date format, in the session's upper-case style (DD/MM/YYYY when none is set).
    /// It is sent to the client in Hidden1 and quoted in the error messages.
    /// </summary>
    protected string PickerDateFormat
    {
        get
        {
            string format = Convert.ToString(Session["IDateFormat"]);
            return !string.IsNullOrWhiteSpace(format) ? format : "DD/MM/YYYY";
        }
    }

    private string DisplayDateFormat
    {
        // Turns the picker format into a .NET pattern: DD/MM/YYYY becomes dd/MM/yyyy. Only DD and
        // YYYY are replaced, so MM stays a month. All parsing of typed dates and all display of
        // stored dates use this pattern.
        get { return PickerDateFormat.Replace("DD", "dd").Replace("YYYY", "yyyy"); }
    }

    #region Page

    /// <summary>
    /// The setting controls are created here, in Init, on every request, so ASP.NET restores their
    /// posted values and view state before Page_Load and the click handlers read them. Controls
    /// created later would lose what the user posted.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        BuildFields(phConnection, ConnectionFields);
        BuildFields(phCollection, CollectionFields.Where(IsVisibleField).ToArray());
        BuildFields(phWfh, WfhFields);
        BuildFields(phPush, PushFields);
        BuildFields(phLeave, LeaveFields);
    }

    /// <summary>
    /// Runs after Page_Init has built the controls. The order matters: rights first (which may
    /// redirect), then visibility by canEdit, then the Session-backed grid, then the binding done
    /// on first load only.
    /// </summary>
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        site.SiteMapProvider = Convert.ToString(Session["SiteMapProvider"]);
        if (!IsPostBack)
        {
            objClassCommon.menu("Configuration", "51");
            base.CheckPages(51);
            Hidden1.Value = PickerDateFormat;
        }
        // Runs on postbacks too, so canEdit is set before the visibility lines below and before
        // any event handler reads it.
        CheckRights();
        pnlWfh.Visible = ShowWfh;
        pnlLeave.Visible = ShowLeave;
        // Buttons that change data are hidden from view-only users; their handlers still call
        // RequireEdit in case such a postback arrives anyway.
        btnSave.Visible = btnTestShared.Visible = btnResetCheckpoint.Visible = btnTestLeave.Visible = canEdit;
        btnPushNow.Visible = btnPushNowPopup.Visible = chkPushRetryFailed.Visible = canEdit;
        // The preview table lasts one visit of the page. A fresh load drops it, and a postback
        // binds the grid from it so the grid has its data for paging.
        if (!IsPostBack)
            Session.Remove(PendingSessionKey);
        else
            BindPendingGrid();
        if (!canEdit)
            btnClearLeaveToken.Visible = false;
        txtLeaveRefreshToken.Enabled = canEdit;

        // First load only. On a postback the controls keep their posted values, and binding again
        // here would overwrite what the user typed before the click handler saves it.
        if (!IsPostBack)
        {
            try
            {
                BindFields();
                BindShared(objZoho.GetSettings(), objZoho.GetModules());
                BindModules();
                InitPushNow();
            }
            catch (Exception ex)
            {
                Alert("The Zoho configuration tables could not be read. Run DatabaseChanges/2026-10-22_ZohoApiConfiguration.sql on this database.\n" + ex.Message);
            }
        }
    }

    private void CheckRights()
    {
        DataSet rights = objCheckUser.checkRights(51, Convert.ToInt32(Session["userGroup_Id"]), "");
        // No rights row, or a null or zero viewPrv, means the user may not view the page.
        if (rights.Tables[0].Rows.Count == 0
            || Convert.ToInt32(rights.Tables[0].Rows[0]["viewPrv"] == DBNull.Value ? (object)0 : rights.Tables[0].Rows[0]["viewPrv"]) == 0)
        {
            // Response.Redirect with one argument ends the request, so nothing after it runs for
            // such a user.
            Response.Redirect("OrganizationLandingPage.aspx");
            return;
        }
        DataRow row = rights.Tables[0].Rows[0];
        // Either the add right or the modify right, with value 1, allows changes; a null column
        // counts as no right.
        canEdit = (row["addPrv"] != DBNull.Value && Convert.ToInt32(row["addPrv"]) == 1)
               || (row["modifyPrv"] != DBNull.Value && Convert.ToInt32(row["modifyPrv"]) == 1);
    }

    private bool RequireEdit()
    {
        if (canEdit) return true;
        Alert("You do not have permission to change the Zoho configuration.");
        return false;
    }

    #endregion

    #region Alerts

    // Client messages are shown with alert() from a startup script - never as page text.
    private int alertCount;

    /// <summary>
    /// Each call registers its script under a new key (zcAlert0, zcAlert1, ...), because
    /// RegisterStartupScript keeps only the first script for a key; this way several messages in
    /// one request all appear. JavaScriptStringEncode keeps quotes and line breaks in the message
    /// from breaking the script.
    /// </summary>
    private void Alert(string message)
    {
        ClientScript.RegisterStartupScript(GetType(), "zcAlert" + alertCount++,
            "alert('" + HttpUtility.JavaScriptStringEncode(message) + "');", true);
    }

    #endregion

    #region Setting controls

    /// <summary>
    /// Writes the fields into the placeholder as Bootstrap rows, grouped into sections. A section
    /// opens at the first field and again whenever a field's Group differs from the current one; a
    /// field with no Group stays in the open section. In the collection list, for example,
    /// Zoho_InDeviceId closes 'Collection window' and opens 'Device ids'.
    /// </summary>
    private void BuildFields(PlaceHolder holder, Field[] fields)
    {
        string group = null;
        bool open = false;
        foreach (Field field in fields)
        {
            if (!open || (field.Group != null && field.Group != group))
            {
                if (open)
                    holder.Controls.Add(new LiteralControl("</div><div class=\"clearfix\"></div>"));
                // Keeps the previous group when this field has none. That only happens for the
                // first field of a list without a Group, and such a section gets no heading.
                group = field.Group ?? group;
                if (group != null)
                    holder.Controls.Add(new LiteralControl("<div class=\"config-hdr con-spc\"><div class=\"row\"><div class=\"col-md-12\"><h3><span style=\"font-weight:bold\">" + HttpUtility.HtmlEncode(group) + "</span></h3></div></div></div>"));
                holder.Controls.Add(new LiteralControl("<div class=\"col-md-12 config-table\">"));
                open = true;
            }

            // Slots render a hidden text box plus an empty div that a client script turns into the
            // slot editor. data-for names the hidden box by its client ID, and the value posted
            // back is whatever that script writes into the box.
            if (field.Kind == Kind.Slots)
            {
                holder.Controls.Add(new LiteralControl("<div class=\"row form-group\"><div class=\"col-md-12\"><div class=\"row\"><div class=\"lve-polhdr1\"><h3>" + HttpUtility.HtmlEncode(field.Label) + "</h3></div></div><div class=\"lvepol-table\"><div class=\"row\"><div class=\"table-responsive zc-slot-wrap\">"));
                var box = new TextBox { ID = field.ControlId, CssClass = "zc-slots-value", MaxLength = 2000 };
                box.Style["display"] = "none";
                holder.Controls.Add(box);
                holder.Controls.Add(new LiteralControl("<div class=\"zc-slots\" data-for=\"ctl00_BodyContentPH_" + field.ControlId + "\"></div></div></div><div class=\"clearfix\"></div></div>"));
                if (!string.IsNullOrEmpty(field.Hint))
                    holder.Controls.Add(new LiteralControl("<div class=\"zc-hint zc-slot-hint\">" + HttpUtility.HtmlEncode(field.Hint) + "</div>"));
                holder.Controls.Add(new LiteralControl("</div></div>"));
                continue;
            }

            bool mandatory = IsMandatory(field);
            // Short-value kinds get a 3-column box; text and URL fields get a 7-column one.
            bool narrow = field.Kind == Kind.Number || field.Kind == Kind.Date || field.Kind == Kind.Time
                       || field.Kind == Kind.Select || field.Kind == Kind.Check;
            // The label's for and the slot div's data-for hard-code the content placeholder's
            // client ID prefix, so they match only while the rendered IDs carry that prefix.
            holder.Controls.Add(new LiteralControl("<div class=\"row form-group\"><div class=\"col-md-12\"><div class=\"row\"><div class=\"col-sm-3 con-top\"><label for=\"ctl00_BodyContentPH_" + field.ControlId + "\" style=\"font-weight:normal\">" + HttpUtility.HtmlEncode(field.Label) + "</label></div><div class=\"" + (narrow ? "col-sm-3" : "col-sm-7") + "\">"));

            switch (field.Kind)
            {
                case Kind.Check:
                    holder.Controls.Add(new LiteralControl("<div class=\"row\"><div class=\"col-md-6\">"));
                    // Both radios share one group name, so only one can be on. The Yes radio
                    // carries ControlId and is the control that FieldValue and BindFields read;
                    // the No radio is found by ControlId plus _No.
                    holder.Controls.Add(new RadioButton { ID = field.ControlId, GroupName = field.ControlId, Text = "Yes", CssClass = "radio radio-primary" });
                    holder.Controls.Add(new LiteralControl("</div><div class=\"col-md-6\">"));
                    holder.Controls.Add(new RadioButton { ID = field.ControlId + "_No", GroupName = field.ControlId, Text = "No", CssClass = "radio radio-primary" });
                    holder.Controls.Add(new LiteralControl("</div></div>"));
                    break;

                case Kind.Select:
                    var list = new DropDownList { ID = field.ControlId, CssClass = "form-control" + (mandatory ? " man-dat" : "") };
                    foreach (string option in field.Options)
                        list.Items.Add(new ListItem(OptionText(option), option));
                    holder.Controls.Add(list);
                    break;

                default:
                    // MaxLength depends on the kind. Nine digits keeps any typed number inside the
                    // int range (999,999,999 is below int.MaxValue); 11 is for the display date, 5
                    // for HH:mm and 300 for everything else.
                    var text = new TextBox
                    {
                        ID = field.ControlId,
                        CssClass = "form-control" + (mandatory ? " man-dat" : "")
                                 + (field.Kind == Kind.Date ? " zc-date" : field.Kind == Kind.Time ? " zc-time" : ""),
                        MaxLength = field.Kind == Kind.Number ? 9 : field.Kind == Kind.Date ? 11 : field.Kind == Kind.Time ? 5 : 300
                    };
                    text.Attributes["autocomplete"] = "off";
                    // Allows only digits while typing; charCode 0 lets keys such as Backspace and
                    // the arrows through where the browser fires keypress for them. Pasted text is
                    // not filtered, so Validate still checks the number.
                    if (field.Kind == Kind.Number)
                        text.Attributes["onkeypress"] = "return event.charCode == 0 || (event.charCode >= 48 && event.charCode <= 57);";
                    // Date and time boxes refuse cut and drop, so they change only through the
                    // zc-date and zc-time pickers or by typing.
                    if (field.Kind == Kind.Date || field.Kind == Kind.Time)
                    {
                        text.Attributes["oncut"] = "return false;";
                        text.Attributes["ondrop"] = "return false;";
                    }
                    holder.Controls.Add(text);
                    break;
            }

            holder.Controls.Add(new LiteralControl("</div>"));
            if (!string.IsNullOrEmpty(field.Hint))
                holder.Controls.Add(new LiteralControl("<div class=\"col-sm-offset-3 col-sm-7\"><div class=\"zc-hint\">" + HttpUtility.HtmlEncode(field.Hint) + "</div></div>"));
            holder.Controls.Add(new LiteralControl("</div></div></div>"));
        }
        // Closes the last section; an empty list opens none.
        if (open)
            holder.Controls.Add(new LiteralControl("</div><div class=\"clearfix\"></div>"));
    }

    /// <summary>
    /// Mandatory means the control is marked man-dat and counted by MandatoryCount. URLs, numbers,
    /// times and selects always are; text fields are only for the keys in IsRequiredText. Check,
    /// Date and Slots fields never are.
    /// </summary>
    private static bool IsMandatory(Field f)
    {
        return f.Kind == Kind.AccountsUrl || f.Kind == Kind.ApiUrl || f.Kind == Kind.Number
            || f.Kind == Kind.Time || f.Kind == Kind.Select || IsRequiredText(f.Key);
    }

    /// <summary>
    /// Number of mandatory fields per tab, for the page markup. Connection adds three controls that
    /// are outside the field list: its four mandatory fields (accounts URL, two API URLs, the
    /// Attendance API select) give 7. Save separately requires Client ID, Client Secret and Refresh
    /// Token. An unknown tab gives 0.
    /// </summary>
    protected int MandatoryCount(string tab)
    {
        switch (tab)
        {
            case "Connection": return ConnectionFields.Count(IsMandatory) + 3;
            case "Attendance": return CollectionFields.Where(IsVisibleField).Count(IsMandatory);
            case "Wfh": return WfhFields.Count(IsMandatory);
            case "Push": return PushFields.Count(IsMandatory);
            case "Leave": return LeaveFields.Count(IsMandatory);
        }
        return 0;
    }

    /// <summary>
    /// Captions for stored option values. Values not listed here (Latest, Entries, RequestApi,
    /// AsZoho, Pending, Approved, WFO, WFH, empId, mapId) are shown as they are.
    /// </summary>
    private static string OptionText(string option)
    {
        switch (option)
        {
            case "CustomForm": return "Custom Form";
            case "OnDuty": return "On Duty";
            case "None": return "Off";
            case "LeaveApi": return "Leave API";
            case "Form": return "Leave Form";
            case "ZohoLog": return "Zoho log (first IN / last OUT)";
            case "Fixed": return "Fixed IN / OUT time";
            default: return option;
        }
    }

    /// <summary>
    /// Looks the control up by server ID from the page root on every call. The fld_ prefix keeps
    /// these IDs apart from the page's own controls. A field that was not built gives null.
    /// </summary>
    private Control FieldControl(Field f)
    {
        return FindControlRecursive(Page, f.ControlId);
    }

    /// <summary>
    /// Depth-first search through all nested controls. The first match wins, so if two naming
    /// containers held the same ID, the one found earlier would be returned.
    /// </summary>
    private static Control FindControlRecursive(Control root, string id)
    {
        if (root.ID == id) return root;
        foreach (Control child in root.Controls)
        {
            Control found = FindControlRecursive(child, id);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Reads a field's posted value in the form it is stored: true or false for Check, the option
    /// value for Select, trimmed text otherwise. RadioButton derives from CheckBox, so the Yes
    /// radio is caught by the first test, and a Check field whose No radio is on reads as false.
    /// </summary>
    private string FieldValue(Field f)
    {
        Control control = FieldControl(f);
        if (control is CheckBox)
            return ((CheckBox)control).Checked ? "true" : "false";
        if (control is DropDownList)
            return ((DropDownList)control).SelectedValue;

        string value = ((TextBox)control).Text.Trim();
        // Slots are stored sorted by start, in HH:mm-HH:mm form: '22:00-22:03, 12:00' becomes
        // '12:00-12:03,22:00-22:03'. If any slot has an error, the raw text is returned so that
        // Validate can report it.
        if (f.Kind == Kind.Slots)
        {
            var errors = new List<string>();
            List<int[]> slots = ParseSlots(value, errors);
            if (errors.Count > 0) return value;
            return string.Join(",", slots.OrderBy(s => s[0]).Select(s => SlotText(s)).ToArray());
        }
        DateTime date;
        // A typed date is converted from the user's format to yyyy-MM-dd, and a blank stays blank.
        // A date that does not parse stays as typed, so Validate then fails to read it as
        // yyyy-MM-dd and reports it.
        if (f.Kind == Kind.Date && value != ""
            && DateTime.TryParseExact(value, DisplayDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return value;
    }

    /// <summary>
    /// Fills every field control from the saved settings; it is called on first load only, since
    /// after a save the controls already hold the posted values.
    /// </summary>
    private void BindFields()
    {
        Dictionary<string, string> settings = objZoho.GetSettings();
        DataRow leave = objZoho.GetModules().Rows.Cast<DataRow>()
            .FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == LeaveModule);
        // The Leave switch is read from the module row, not from a setting, and put into the
        // dictionary so the loop below treats it like any other field. A missing row or a null
        // IsEnabled reads as false.
        settings[LeaveModuleKey] = leave != null && leave["IsEnabled"] != DBNull.Value && Convert.ToBoolean(leave["IsEnabled"]) ? "true" : "false";

        foreach (Field field in AllFields)
        {
            string value;
            // A missing key takes the default. An empty stored value takes it too, except for Text
            // and Date fields, where blank is meaningful (for example, no initial from date). An
            // empty Number such as History calls per day therefore shows 2000 again rather than
            // blank.
            if (!settings.TryGetValue(field.Key, out value) || (value == "" && field.Kind != Kind.Text && field.Kind != Kind.Date))
                value = field.Default;

            Control control = FieldControl(field);
            if (control is CheckBox)
            {
                bool yes = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
                ((CheckBox)control).Checked = yes;
                // The No radio is not the field's control, so it is set and disabled here
                // separately. NamingContainer is the container that holds both radios.
                var no = control.NamingContainer.FindControl(field.ControlId + "_No") as RadioButton;
                if (no != null)
                {
                    no.Checked = !yes;
                    if (!canEdit) no.Enabled = false;
                }
            }
            else if (control is DropDownList)
            {
                var list = (DropDownList)control;
                // A stored value that is not among the options falls back to the first option,
                // because IndexOf of a null item is -1; Save then writes that option back.
                list.SelectedIndex = Math.Max(0, list.Items.IndexOf(list.Items.FindByValue(value)));
            }
            else
            {
                DateTime date;
                // Stored dates are yyyy-MM-dd and are shown in the user's format; any other stored
                // text is shown unchanged.
                if (field.Kind == Kind.Date && DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    value = date.ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
                ((TextBox)control).Text = value;
            }
            // View-only users see every field control disabled; this covers the Yes radio, and the
            // No radio was handled above.
            if (!canEdit && control is WebControl)
                ((WebControl)control).Enabled = false;
        }
        // Only the client ID is shown. The secret and refresh token boxes stay blank, and
        // BindShared puts a placeholder in them when a value is saved.
        txtClientId.Text = Get(settings, "Zoho_ClientId");
    }

    /// <summary>
    /// A missing key reads as the empty string, so callers compare with the empty string.
    /// </summary>
    private static string Get(Dictionary<string, string> settings, string key)
    {
        string value;
        return settings.TryGetValue(key, out value) ? value : "";
    }

    #endregion

    #region Token state and checkpoint

    /// <summary>
    /// Refreshes the Connection tab's state from the given settings and modules: the 'saved'
    /// placeholders, the shared token label with its granted scope and status, the Leave token
    /// state, and the last sync and API usage line. Every action that changes these calls it
    /// afterwards.
    /// </summary>
    private void BindShared(Dictionary<string, string> settings, DataTable modules)
    {
        bool hasSecret = Get(settings, "Zoho_ClientSecret") != "";
        bool hasToken = Get(settings, "Zoho_RefreshToken") != "";
        txtClientSecret.Attributes["placeholder"] = hasSecret ? "Saved - leave blank to keep" : "";
        txtRefreshToken.Attributes["placeholder"] = hasToken ? "Saved - leave blank to keep" : "";
        lblSharedState.Text = StateHtml(hasToken ? "Refresh token saved" : "No refresh token", hasToken,
            Get(settings, "Zoho_GrantedScope"), Get(settings, "Zoho_TokenStatus"), null);
        BindLeaveToken(settings, modules);

        DateTime lastSync;
        // Zoho_LastSync is a round-trip ('o') timestamp. A missing or unreadable one shows the
        // muted note instead.
        lblLastSync.Text = DateTime.TryParseExact(Get(settings, "Zoho_LastSync"), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastSync)
            ? HttpUtility.HtmlEncode(lastSync.ToString(DisplayDateFormat + " HH:mm", CultureInfo.InvariantCulture))
            : "<span class=\"text-muted\">Not recorded in the database yet - written after the next collection cycle.</span>";
        lblLastSync.Text += ApiUsageHtml(Get(settings, "Zoho_ApiUsage"));
    }

    /// <summary>
    /// Reads the usage setting as day|calls|limit, split on '|'. The day must be yyyy-MM-dd, and a
    /// non-empty third part adds the red daily-limit note. Fewer than two parts, or a day that does
    /// not parse, gives no line at all.
    /// </summary>
    private string ApiUsageHtml(string usage)
    {
        string[] parts = (usage ?? "").Split('|');
        DateTime day;
        if (parts.Length < 2 || !DateTime.TryParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
            return "";
        string html = "<br />Zoho API calls on " + HttpUtility.HtmlEncode(day.ToString(DisplayDateFormat, CultureInfo.InvariantCulture))
                    + ": " + HttpUtility.HtmlEncode(parts[1]) + " (this service)";
        if (parts.Length > 2 && parts[2] != "")
            html += " - <span class=\"text-danger\">daily API limit " + HttpUtility.HtmlEncode(parts[2]) + "</span>";
        return html;
    }

    /// <summary>
    /// Makes the collector read again from a chosen day by writing three settings: the last sync
    /// set to midnight of that day, the initial from date set to the same day, and the
    /// back-fill-done marker cleared. A future date is refused; today is allowed.
    /// </summary>
    protected void btnResetCheckpoint_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        DateTime from;
        if (!DateTime.TryParseExact(txtResetFrom.Text.Trim(), DisplayDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
        {
            Alert("Enter the date to collect again from (" + PickerDateFormat + ").");
            return;
        }
        if (from.Date > DateTime.Today)
        {
            Alert("The date cannot be in the future.");
            return;
        }
        try
        {
            string user = Convert.ToString(Session["EmpAutoID"]);
            objZoho.SaveSetting("Zoho_LastSync", from.Date.ToString("o", CultureInfo.InvariantCulture), user);
            objZoho.SaveSetting("Zoho_InitialFromDate", from.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), user);
            objZoho.SaveSetting("Zoho_BackfillDone", "", user);
        }
        catch (Exception ex)
        {
            Alert("The checkpoint could not be reset: " + ex.Message);
            return;
        }
        txtResetFrom.Text = "";
        // The Initial from date box shows the reset date too, so a Save on this page keeps it.
        ((TextBox)FieldControl(CollectionFields.First(f => f.Key == "Zoho_InitialFromDate"))).Text = from.ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        Alert("The next collection cycle will collect again from " + from.ToString(DisplayDateFormat, CultureInfo.InvariantCulture)
            + ". Duplicate punches are ignored.\n\nThat window is read once with the Entries (date range) API, then the collector goes back to the Attendance API setting.");
    }

    /// <summary>
    /// Clone copies only the schema. Rows that pass IsVisibleModule are imported into it, so hidden
    /// modules keep their rows in the database but get no repeater item.
    /// </summary>
    private void BindModules()
    {
        DataTable modules = objZoho.GetModules();
        DataTable visible = modules.Clone();
        foreach (DataRow row in modules.Rows)
            if (IsVisibleModule(Convert.ToString(row["ModuleCode"])))
                visible.ImportRow(row);
        rptModules.DataSource = visible;
        rptModules.DataBind();
    }

    protected void rptModules_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem) return;

        var row = (DataRowView)e.Item.DataItem;
        string code = Convert.ToString(row["ModuleCode"]);
        var enabled = (CheckBox)e.Item.FindControl("chkEnabled");
        enabled.Checked = Convert.ToBoolean(row["IsEnabled"]);
        // Attendance always shows as on. The modules whose state Save derives from the settings
        // (ATTENDANCE, WFH_FORM, WFH_ONDUTY, FORMS, LEAVE) are read-only here, so an editor can
        // tick only the other modules' boxes.
        if (code == "ATTENDANCE")
            enabled.Checked = true;
        if (code == "ATTENDANCE" || code == "WFH_FORM" || code == "WFH_ONDUTY" || code == "FORMS" || code == LeaveModule)
            enabled.Enabled = false;
        ((Label)e.Item.FindControl("lblModState")).Text = ModuleStateHtml(row.Row, objZoho.GetSettings());
        // The Test button is hidden from view-only users; rptModules_ItemCommand checks the right
        // again.
        e.Item.FindControl("btnModTest").Visible = canEdit;
        if (!canEdit)
            enabled.Enabled = false;
    }

    /// <summary>
    /// Returns the Leave row's stored, still protected refresh token, or empty when there is no
    /// Leave row or the column is null. Callers only compare it with empty or pass it to Reveal.
    /// </summary>
    private static string LeaveTokenStored(DataTable modules)
    {
        DataRow leave = modules.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == LeaveModule);
        return leave != null && leave["RefreshToken"] != DBNull.Value ? Convert.ToString(leave["RefreshToken"]) : "";
    }

    /// <summary>
    /// Sets the Leave token box's placeholder and state label; the Clear button appears only for
    /// editors, and only when a Leave token is stored.
    /// </summary>
    private void BindLeaveToken(Dictionary<string, string> settings, DataTable modules)
    {
        bool stored = LeaveTokenStored(modules) != "";
        txtLeaveRefreshToken.Attributes["placeholder"] = stored ? "Saved - leave blank to keep" : "Not set - the shared refresh token is used";
        btnClearLeaveToken.Visible = canEdit && stored;
        DataRow leave = modules.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == LeaveModule);
        lblLeaveTokenState.Text = leave == null
            ? "<span class=\"label label-danger\">Leave module missing - run DatabaseChanges/2026-10-22_ZohoApiConfiguration.sql</span>"
            : ModuleStateHtml(leave, settings);
    }

    /// <summary>
    /// State label for one module. A Leave row with its own token shows that token's scope and
    /// status. Any other row, including Leave without a token, shows whether the shared token is
    /// saved, the module's granted scope (or the shared one when blank) and the module's status. In
    /// both cases the granted scope is compared with the required one.
    /// </summary>
    private static string ModuleStateHtml(DataRow row, Dictionary<string, string> settings)
    {
        if (Convert.ToString(row["ModuleCode"]) == LeaveModule && row["RefreshToken"] != DBNull.Value && Convert.ToString(row["RefreshToken"]) != "")
        {
            return StateHtml("Leave refresh token saved", true,
                row["GrantedScope"] == DBNull.Value ? "" : Convert.ToString(row["GrantedScope"]),
                row["TokenStatus"] == DBNull.Value ? "" : Convert.ToString(row["TokenStatus"]),
                Convert.ToString(row["RequiredScope"]));
        }
        bool hasToken = Get(settings, "Zoho_RefreshToken") != "";
        string granted = row["GrantedScope"] == DBNull.Value ? "" : Convert.ToString(row["GrantedScope"]);
        string status = row["TokenStatus"] == DBNull.Value ? "" : Convert.ToString(row["TokenStatus"]);
        if (granted == "")
            granted = Get(settings, "Zoho_GrantedScope");
        return StateHtml(hasToken ? "Refresh token saved" : "No refresh token", hasToken, granted, status, Convert.ToString(row["RequiredScope"]));
    }

    /// <summary>
    /// Builds the state HTML: a green or red token label; the granted scope, with a 'scope OK' or
    /// 'missing' label when a required scope is given; a 'not verified' label when a token exists
    /// but no scope is recorded; and the status line. Passing null as required, as the shared state
    /// does, skips the comparison. All text is HTML-encoded.
    /// </summary>
    private static string StateHtml(string tokenText, bool hasToken, string granted, string status, string required)
    {
        var html = new StringBuilder();
        html.Append("<span class=\"label label-" + (hasToken ? "success" : "danger") + "\">" + HttpUtility.HtmlEncode(tokenText) + "</span> ");
        if (!string.IsNullOrWhiteSpace(granted))
        {
            html.Append("Granted: <code>" + HttpUtility.HtmlEncode(granted) + "</code> ");
            if (required != null)
            {
                bool covered = ZohoApiConfigEventData.ScopeCovers(granted, required);
                html.Append("<span class=\"label label-" + (covered ? "success" : "danger") + "\">"
                    + (covered ? "scope OK" : "missing " + HttpUtility.HtmlEncode(required)) + "</span> ");
            }
        }
        else if (hasToken)
        {
            html.Append("<span class=\"label label-default\">scope not verified - click Test</span> ");
        }
        if (!string.IsNullOrWhiteSpace(status))
            html.Append("<br/><small>" + HttpUtility.HtmlEncode(status) + "</small>");
        return html.ToString();
    }

    #endregion

    #region Validation

    /// <summary>
    /// Checks the posted values of the given fields and returns one message per problem; an empty
    /// list means the values are valid. The rules for a field form one else-if chain, so each field
    /// gives at most one message. Values are kept by key for the cross-field checks at the end,
    /// which fire only when both fields were among those validated.
    /// </summary>
    private List<string> Validate(IEnumerable<Field> fields)
    {
        var errors = new List<string>();
        var values = new Dictionary<string, string>();
        foreach (Field field in fields)
        {
            string value = FieldValue(field);
            values[field.Key] = value;
            int number;
            DateTime date;

            // The URL rules come from ZohoApiConfigEventData. Numbers are parsed with
            // NumberStyles.None, so '-1', '1,000' and blank fail while 0 passes. Dates are checked
            // after FieldValue has converted them, hence yyyy-MM-dd. Times must run from 00:00 to
            // 23:59 with two-digit hours, so 9:00 fails.
            if (field.Kind == Kind.AccountsUrl && !ZohoApiConfigEventData.IsZohoAccountsUrl(value))
                errors.Add(field.Label + " must be an https Zoho accounts server, e.g. https://accounts.zoho.com.");
            else if (field.Kind == Kind.ApiUrl && !ZohoApiConfigEventData.IsZohoApiUrl(value))
                errors.Add(field.Label + " must be an https Zoho URL.");
            else if (field.Kind == Kind.Number && !int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                errors.Add(field.Label + " must be a whole number (0 or more).");
            else if (field.Kind == Kind.Date && value != "" && !DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                errors.Add(field.Label + " must be a valid date (" + PickerDateFormat + ").");
            else if (field.Kind == Kind.Time && !Regex.IsMatch(value, "^([01]\\d|2[0-3]):[0-5]\\d$"))
                errors.Add(field.Label + " must be a time in HH:mm (24 hour).");
            else if (field.Kind == Kind.Slots)
            {
                // The key rules after the slots branch run only when the kind rule passed.
                // Shift-end minutes may be 0 to 720 and the leave window 1 to 365; the three date
                // formats must format today's date; the policy name may have up to 50 characters
                // and the template code up to 10. A key in IsRequiredText may be blank only if its
                // default is blank.
                var slotErrors = new List<string>();
                ParseSlots(value, slotErrors);
                foreach (string slotError in slotErrors)
                    errors.Add(field.Label + ": " + slotError);
            }
            else if (field.Key == "Zoho_ClockPushOutAfterShiftMinutes" && int.TryParse(value, out number) && number > 720)
                errors.Add(field.Label + " can be 720 at most.");
            else if ((field.Key == "Zoho_QueryDateFormat" || field.Key == "Zoho_ClockPushDateFormat" || field.Key == "Zoho_LeaveApiDateFormat")
                     && !IsValidDateFormat(value))
                errors.Add(field.Label + " is not a valid date format (for example dd-MMM-yyyy).");
            else if (field.Key == "Zoho_LeaveApiWindowDays" && (value == "0" || (int.TryParse(value, out number) && number > 365)))
                errors.Add("Leave: " + field.Label + " must be between 1 and 365.");
            else if (field.Key == "Zoho_LeavePolicyName" && value.Length > 50)
                errors.Add("Leave: " + field.Label + " can be 50 characters at most.");
            else if (field.Key == "Zoho_LeavePolicyTemplateType" && value.Length > 10)
                errors.Add("Leave: " + field.Label + " is a Timecheck leave type code (10 characters at most), e.g. CL.");
            else if (field.Kind == Kind.Text && value.Length == 0 && field.Default.Length > 0 && IsRequiredText(field.Key))
                errors.Add(field.Label + " is required.");
        }

        // Posting leave needs leave collection: with the Leave module off nothing is read, so the
        // posting has nothing to work on. This fires only when both keys were validated, as on
        // Save.
        string postEnabled, collectLeave;
        if (values.TryGetValue("Zoho_LeavePostEnabled", out postEnabled) && postEnabled == "true"
            && values.TryGetValue(LeaveModuleKey, out collectLeave) && collectLeave != "true")
            errors.Add("Leave: set 'Collect leave from Zoho' to Yes; otherwise no Zoho leave is read, so nothing can be posted to Leave Application.");

        // With ZohoLog times, at least one punch mode must be chosen; with both off there would be
        // no punches to take the IN and OUT from.
        string timeSource, useWeb, useMobile;
        if (values.TryGetValue("Zoho_WFHManualTimeSource", out timeSource) && timeSource == "ZohoLog"
            && values.TryGetValue("Zoho_WFHManualUseWeb", out useWeb) && values.TryGetValue("Zoho_WFHManualUseMobile", out useMobile)
            && useWeb != "true" && useMobile != "true")
            errors.Add("WFH: select Web, Mobile or both punch modes when the times come from the Zoho log.");

        return errors;
    }

    /// <summary>
    /// Text keys that must not be blank. Validate applies this only to Text fields with a non-empty
    /// default, and IsMandatory marks them.
    /// </summary>
    private static bool IsRequiredText(string key)
    {
        return key == "Zoho_QueryDateFormat" || key == "Zoho_ClockPushDateFormat" || key == "Zoho_InDeviceId"
            || key == "Zoho_OutDeviceId" || key == "Zoho_WFHManualEntryStatus" || key == "Zoho_WFHManualInPunchType"
            || key == "Zoho_WFHManualOutPunchType" || key == "Zoho_LeaveApiDateFormat" || key == "Zoho_LeavePostApprovedValues";
    }

    /// <summary>
    /// Parses the slot text into [start, end] minute pairs and adds a message for each bad or
    /// overlapping slot, still returning the good ones. Parts are split on comma, semicolon and
    /// line breaks, and an en dash counts as a hyphen. A slot with only a start lasts three
    /// minutes, so 23:58 becomes 1438 to 1, past midnight. Messages number the non-empty parts, so
    /// the numbers match what the user typed.
    /// </summary>
    private static List<int[]> ParseSlots(string text, List<string> errors)
    {
        var slots = new List<int[]>();
        var names = new List<string>();
        int number = 0;
        foreach (string part in (text ?? "").Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string slot = part.Trim();
            if (slot.Length == 0) continue;
            number++;
            string[] times = slot.Replace('\u2013', '-').Split('-');
            int start, end = -1;
            if (times.Length > 2 || !TryMinutes(times[0], out start) || (times.Length == 2 && !TryMinutes(times[1], out end)))
            {
                errors.Add("slot " + number + " (" + slot + ") needs a start and an end time in HH:mm (24 hour), e.g. 12:00 to 12:03.");
                continue;
            }
            if (times.Length == 1)
                end = (start + 3) % 1440;
            // A slot that starts and ends at the same minute is refused. An end before the start
            // is allowed and means the slot runs past midnight.
            if (end == start)
            {
                errors.Add("slot " + number + " (" + slot + ") ends when it starts.");
                continue;
            }
            slots.Add(new[] { start, end });
            names.Add("slot " + number + " (" + SlotText(new[] { start, end }) + ")");
        }
        // Each pair is compared once, and the later slot is reported as overlapping the earlier
        // one.
        for (int i = 0; i < slots.Count; i++)
            for (int j = i + 1; j < slots.Count; j++)
                if (SlotsOverlap(slots[i], slots[j]))
                    errors.Add(names[j] + " overlaps " + names[i] + ".");
        return slots;
    }

    /// <summary>
    /// Accepts 24-hour times with one or two hour digits: '9:05' gives 545 and '23:59' gives 1439.
    /// Anything else returns false with -1.
    /// </summary>
    private static bool TryMinutes(string text, out int minutes)
    {
        minutes = -1;
        DateTime time;
        if (!DateTime.TryParseExact((text ?? "").Trim(), new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            return false;
        minutes = time.Hour * 60 + time.Minute;
        return true;
    }

    /// <summary>
    /// A slot whose end is not after its start is treated as ending the next day by adding 1440.
    /// The ranges are then tested with b moved a day back, not moved, and a day forward. For
    /// example, 23:58-00:01 (1438 to 1441) and 00:00-00:03 moved forward (1440 to 1443) overlap,
    /// because 1438 &lt; 1443 and 1440 &lt; 1441. Touching slots such as 12:00-12:03 and
    /// 12:03-12:06 do not.
    /// </summary>
    private static bool SlotsOverlap(int[] a, int[] b)
    {
        int endA = a[1] > a[0] ? a[1] : a[1] + 1440;
        int endB = b[1] > b[0] ? b[1] : b[1] + 1440;
        foreach (int shift in new[] { -1440, 0, 1440 })
            if (a[0] < endB + shift && b[0] + shift < endA)
                return true;
        return false;
    }

    /// <summary>
    /// Formats minutes back to HH:mm-HH:mm; 1438 and 1 give 23:58-00:01.
    /// </summary>
    private static string SlotText(int[] slot)
    {
        return (slot[0] / 60).ToString("00") + ":" + (slot[0] % 60).ToString("00") + "-"
             + (slot[1] / 60).ToString("00") + ":" + (slot[1] % 60).ToString("00");
    }

    /// <summary>
    /// A format is accepted when formatting today's date with it does not throw FormatException.
    /// Most non-blank strings pass, because .NET copies characters it does not know as literals.
    /// </summary>
    private static bool IsValidDateFormat(string format)
    {
        if (string.IsNullOrWhiteSpace(format)) return false;
        try
        {
            return DateTime.Today.ToString(format, CultureInfo.InvariantCulture).Length > 0;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Before a test, checks the three connection URLs by position (accounts, v3 base, v1) and the
    /// WFH request URL. The indexes follow the order of ConnectionFields, so reordering that list
    /// changes what is checked. Errors are appended to the caller's list.
    /// </summary>
    private bool ValidateApiFields(List<string> errors)
    {
        errors.AddRange(Validate(new[] { ConnectionFields[1], ConnectionFields[2], ConnectionFields[3] }));
        errors.AddRange(Validate(new[] { WfhFields.First(f => f.Key == "Zoho_WFHRequestApiUrl") }));
        return errors.Count == 0;
    }

    /// <summary>
    /// Takes each credential from its box when something is typed there, otherwise from the saved
    /// settings, revealing the secret and token. Typed is true when a secret or token is typed or
    /// the client ID differs from the saved one. An unchanged client ID with both boxes blank
    /// therefore tests the saved credentials, and the result can be recorded.
    /// </summary>
    private Credentials ReadCredentials(Dictionary<string, string> saved)
    {
        var credentials = new Credentials();
        string savedClientId = Get(saved, "Zoho_ClientId");
        credentials.ClientId = First(txtClientId.Text, savedClientId);
        credentials.Secret = First(txtClientSecret.Text, ZohoApiConfigEventData.Reveal(Get(saved, "Zoho_ClientSecret")));
        credentials.RefreshToken = First(txtRefreshToken.Text, ZohoApiConfigEventData.Reveal(Get(saved, "Zoho_RefreshToken")));
        credentials.Typed = txtClientSecret.Text.Trim() != "" || txtRefreshToken.Text.Trim() != ""
                         || !string.Equals(txtClientId.Text.Trim(), savedClientId, StringComparison.Ordinal);
        return credentials;
    }

    #endregion

    #region Push now

    /// <summary>
    /// Defaults the push-now range to the push look-back days before today, up to today. A missing,
    /// unreadable or negative look-back uses 3.
    /// </summary>
    private void InitPushNow()
    {
        int lookback;
        if (!int.TryParse(Get(objZoho.GetSettings(), "Zoho_ClockPushLookbackDays"), out lookback) || lookback < 0)
            lookback = 3;
        txtPushFrom.Text = DateTime.Today.AddDays(-lookback).ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
        txtPushTo.Text = DateTime.Today.ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
        BindPushNowState();
    }

    /// <summary>
    /// Reads From and To in the user's date format. It returns false with an alert when either date
    /// is unreadable, To is after today, From is after To, or the span is 62 days or more. Both out
    /// values are assigned even on failure, as C# requires.
    /// </summary>
    private bool ReadPushRange(out DateTime from, out DateTime to)
    {
        to = DateTime.Today;
        if (!DateTime.TryParseExact(txtPushFrom.Text.Trim(), DisplayDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out from)
            || !DateTime.TryParseExact(txtPushTo.Text.Trim(), DisplayDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out to))
        {
            Alert("Enter the From date and To date (" + PickerDateFormat + ").");
            return false;
        }
        if (to > DateTime.Today)
        {
            Alert("The To date cannot be in the future.");
            return false;
        }
        if (from > to)
        {
            Alert("The From date must be on or before the To date.");
            return false;
        }
        if ((to - from).TotalDays >= PushNowMaxDays)
        {
            Alert("Choose at most " + PushNowMaxDays + " days at a time.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Preview only: it needs no edit right and writes nothing; it opens the pending list for the
    /// range.
    /// </summary>
    protected void btnPushPreview_Click(object sender, EventArgs e)
    {
        DateTime from, to;
        if (ReadPushRange(out from, out to))
            ShowPushPending(from, to);
        BindPushNowState();
    }

    protected void btnPushStatus_Click(object sender, EventArgs e)
    {
        BindPushNowState();
    }

    /// <summary>
    /// Does not push anything itself. It stores a request for the service to pick up, after
    /// checking the saved push switch rather than the one on screen, so the setting must be saved
    /// first.
    /// </summary>
    protected void btnPushNow_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        DateTime from, to;
        if (!ReadPushRange(out from, out to))
        {
            BindPushNowState();
            return;
        }
        Dictionary<string, string> settings = objZoho.GetSettings();
        if (!string.Equals(Get(settings, "Zoho_ClockPushEnabled"), "true", StringComparison.OrdinalIgnoreCase))
        {
            Alert("'Push Timecheck clock IN / OUT to Zoho' is No. Set it to Yes and click Save first.");
            return;
        }

        // A request the service has not picked up yet is widened to cover both ranges.
        string[] pending = Get(settings, "Zoho_ClockPushRunNow").Split('|');
        DateTime pendingFrom, pendingTo;
        // The stored request is from|to|requested at|user, with yyyy-MM-dd dates. A pending
        // request for days 1 to 5 and a new one for days 3 to 10 become days 1 to 10. A request
        // that cannot be read is ignored and replaced.
        if (pending.Length >= 2
            && DateTime.TryParseExact(pending[0].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out pendingFrom)
            && DateTime.TryParseExact(pending[1].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out pendingTo))
        {
            if (pendingFrom < from) from = pendingFrom;
            if (pendingTo > to) to = pendingTo;
        }

        string user = Convert.ToString(Session["EmpAutoID"]);
        string range = from.ToString(DisplayDateFormat, CultureInfo.InvariantCulture) + " to " + to.ToString(DisplayDateFormat, CultureInfo.InvariantCulture);
        int retried = 0;
        try
        {
            // With the box ticked, the procedure is first asked to retry the failed days in the
            // range; its first cell is the count shown in the confirmation.
            if (chkPushRetryFailed.Checked)
            {
                var parameters = new System.Collections.Hashtable();
                parameters.Add("@From", from);
                parameters.Add("@To", to);
                DataSet result = GetReports.GetDataSet("Proc_TA_ZohoClockPushRetryFailed", parameters);
                if (result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                    retried = Convert.ToInt32(result.Tables[0].Rows[0][0]);
            }
            // The request time is stored in local time with seconds, so BindPushNowState can tell
            // how long the request has been waiting.
            objZoho.SaveSetting("Zoho_ClockPushRunNow",
                from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "|" + to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                + "|" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "|" + user, user);
            objZoho.SaveSetting("Zoho_ClockPushRunNowStatus",
                "Requested " + DateTime.Now.ToString("dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture) + " for " + range + "; waiting for the Timecheck service.", user);
        }
        catch (Exception ex)
        {
            // The script hint is added only when the error text names a push procedure.
            Alert("The push could not be requested: " + ex.Message
                + (ex.Message.IndexOf("Proc_TA_ZohoClockPush", StringComparison.OrdinalIgnoreCase) >= 0 ? "\nRun 35_ZohoClockPushRunNow.sql on this database." : ""));
            return;
        }
        BindPushNowState();
        Alert("Requested: the Timecheck service sends the pending records of " + range + " to Zoho within about a minute"
            + (retried > 0 ? " (" + retried + " failed day(s) will be sent again)" : "") + ".\nClick Refresh status to see the result.");
    }

    /// <summary>
    /// Calls the pending-list procedure for the range with at most 500 detail rows. Table 0 is one
    /// summary row with the counts, and table 1 holds the grid rows. The converted table goes into
    /// Session, the grid returns to page 1, and a startup script opens the modal. On any error the
    /// grid gets an empty table and the label shows the encoded message.
    /// </summary>
    private void ShowPushPending(DateTime from, DateTime to)
    {
        DataTable table;
        try
        {
            var parameters = new System.Collections.Hashtable();
            parameters.Add("@From", from);
            parameters.Add("@To", to);
            parameters.Add("@MaxRows", 500);
            DataSet result = GetReports.GetDataSet("Proc_TA_ZohoClockPushPendingList", parameters);
            DataRow summary = result.Tables[0].Rows[0];
            int daysToSend = Convert.ToInt32(summary["DaysToSend"]);
            int givenUp = Convert.ToInt32(summary["GivenUpDays"]);
            string text = from.ToString(DisplayDateFormat, CultureInfo.InvariantCulture) + " to " + to.ToString(DisplayDateFormat, CultureInfo.InvariantCulture)
                + ": <b>" + daysToSend + "</b> employee-day(s) of " + Convert.ToInt32(summary["Employees"]) + " employee(s) to send: <b>"
                + Convert.ToInt32(summary["CheckInsToSend"]) + "</b> check-in(s) and <b>" + Convert.ToInt32(summary["CheckOutsToSend"]) + "</b> check-out(s).";
            // Given-up days are those that failed the summary's MaxAttempts times; they are listed
            // in the grid too, in red.
            if (givenUp > 0)
                text += " <span class=\"text-danger\">" + givenUp + " day(s) failed " + Convert.ToInt32(summary["MaxAttempts"])
                      + " times and were given up (red rows): tick 'Also send again' to include them.</span>";
            text += "<br/><small>The button sends these at once: no time slot, shift-end or check-out delay check.</small>";
            table = PendingGridTable(result.Tables.Count > 1 ? result.Tables[1] : null);
            // 500 is the @MaxRows passed above, so a full list means there may be more rows than
            // shown.
            if (table.Rows.Count >= 500)
                text += "<br/><small>The first 500 are listed; all of them are sent.</small>";
            lblPushPending.Text = text;
        }
        catch (Exception ex)
        {
            lblPushPending.Text = "<span class=\"text-danger\">The pending records could not be read: " + HttpUtility.HtmlEncode(ex.Message)
                + (ex.Message.IndexOf("Proc_TA_ZohoClockPush", StringComparison.OrdinalIgnoreCase) >= 0 ? " Run 35_ZohoClockPushRunNow.sql on this database." : "")
                + "</span>";
            table = PendingGridTable(null);
        }
        Session[PendingSessionKey] = table;
        grdPushPending.PageIndex = 0;
        BindPendingGrid();
        ClientScript.RegisterStartupScript(GetType(), "zcPendingModal", "$(document).ready(function(){$('#zcPendingModal').modal('show');});", true);
    }

    /// <summary>
    /// Copies the procedure's rows, whose column names contain spaces, into a fixed schema with
    /// plain names that the grid columns bind to. Punch texts are trimmed and null counts become 0.
    /// With null it returns the empty schema, so the grid still binds.
    /// </summary>
    private static DataTable PendingGridTable(DataTable source)
    {
        var table = new DataTable("Pending");
        table.Columns.Add("PunchDate", typeof(DateTime));
        foreach (string column in new[] { "Employee", "ZohoId", "FirstPunch", "LastPunch", "ShiftEnd", "ToSend" })
            table.Columns.Add(column, typeof(string));
        table.Columns.Add("FailedAttempts", typeof(int));
        table.Columns.Add("LastError", typeof(string));
        table.Columns.Add("GivenUp", typeof(int));
        if (source == null) return table;

        foreach (DataRow row in source.Rows)
        {
            table.Rows.Add(
                row["Date"] == DBNull.Value ? DBNull.Value : (object)Convert.ToDateTime(row["Date"]),
                Convert.ToString(row["Employee"]),
                Convert.ToString(row["Zoho ID"]),
                Convert.ToString(row["First punch"]).Trim(),
                Convert.ToString(row["Last punch"]).Trim(),
                Convert.ToString(row["Shift end"]).Trim(),
                Convert.ToString(row["To send"]),
                row["Failed attempts"] == DBNull.Value ? 0 : Convert.ToInt32(row["Failed attempts"]),
                Convert.ToString(row["Last error"]),
                row["GivenUp"] == DBNull.Value ? 0 : Convert.ToInt32(row["GivenUp"]));
        }
        return table;
    }

    private void BindPendingGrid()
    {
        // The date column shows dates in the user's format. If the column is not a date column the
        // cast gives null, and the grid keeps its own format.
        var dateColumn = grdPushPending.Columns["PunchDate"] as DevExpress.Web.GridViewDataDateColumn;
        if (dateColumn != null)
        {
            dateColumn.PropertiesDateEdit.DisplayFormatString = DisplayDateFormat;
            dateColumn.PropertiesDateEdit.EditFormat = DevExpress.Web.EditFormat.Custom;
            dateColumn.PropertiesDateEdit.EditFormatString = DisplayDateFormat;
        }
        // Falls back to an empty table when Session holds none, for example after the session has
        // expired.
        grdPushPending.DataSource = Session[PendingSessionKey] as DataTable ?? PendingGridTable(null);
        grdPushPending.DataBind();
    }

    /// <summary>
    /// Rows with GivenUp = 1 get the red text and background that the preview message refers to.
    /// </summary>
    protected void grdPushPending_HtmlRowPrepared(object sender, DevExpress.Web.ASPxGridViewTableRowEventArgs e)
    {
        if (e.RowType != DevExpress.Web.GridViewRowType.Data) return;
        object givenUp = e.GetValue("GivenUp");
        if (givenUp != null && givenUp != DBNull.Value && Convert.ToInt32(givenUp) == 1)
        {
            e.Row.BackColor = System.Drawing.Color.FromArgb(242, 222, 222);
            e.Row.ForeColor = System.Drawing.Color.FromArgb(169, 68, 66);
        }
    }

    /// <summary>
    /// Shows the status text of the last request. When the request time, the third '|' part, is
    /// more than three minutes old, it also shows how many minutes the request has waited.
    /// </summary>
    private void BindPushNowState()
    {
        Dictionary<string, string> settings = objZoho.GetSettings();
        string request = Get(settings, "Zoho_ClockPushRunNow");
        string status = Get(settings, "Zoho_ClockPushRunNowStatus");
        if (request == "" && status == "")
        {
            lblPushNowState.Text = "";
            return;
        }
        string html = "<b>Last request:</b> " + HttpUtility.HtmlEncode(status);
        string[] parts = request.Split('|');
        DateTime requested;
        if (request != "" && parts.Length > 2
            && DateTime.TryParseExact(parts[2], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out requested)
            && DateTime.Now - requested > TimeSpan.FromMinutes(3))
        {
            html += "<br/><span class=\"text-danger\">The service has not picked up the request for " + (int)(DateTime.Now - requested).TotalMinutes
                  + " minutes: check that the Timecheck service is running and has the build with this button (05-Nov-2026 or later).</span>";
        }
        lblPushNowState.Text = html;
    }

    #endregion

    #region Save and tests

    /// <summary>
    /// Validates every field and the credentials, then saves every setting, the credentials and the
    /// modules, marks stale token states, and rebinds the state labels. If any check fails nothing
    /// is written, and one alert lists all the messages.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        Dictionary<string, string> saved = objZoho.GetSettings();
        List<string> errors = Validate(AllFields);
        Credentials credentials = ReadCredentials(saved);
        if (credentials.ClientId == "") errors.Add("Client ID is required.");
        if (credentials.Secret == "") errors.Add("Client Secret is required.");
        if (credentials.RefreshToken == "") errors.Add("Refresh Token is required.");
        // Index 4 of ConnectionFields is the Attendance API select. As the message states, an
        // initial from date is refused together with Latest.
        if (FieldValue(ConnectionFields[4]) == "Latest" && FieldValue(CollectionFields.First(f => f.Key == "Zoho_InitialFromDate")) != "")
            errors.Add("Initial from date needs Attendance API = Entries (the collector rejects it with Latest).");
        if (errors.Count > 0)
        {
            Alert("Please correct the following:\n\n- " + string.Join("\n- ", errors.ToArray()));
            return;
        }

        string user = Convert.ToString(Session["EmpAutoID"]);
        try
        {
            // The Leave switch is skipped here; it is saved below as the Leave module's enabled
            // flag.
            foreach (Field field in AllFields)
                if (field.Key != LeaveModuleKey)
                    objZoho.SaveSetting(field.Key, FieldValue(field), user);

            objZoho.SaveSetting("Zoho_ClientId", credentials.ClientId, user);
            // A blank secret or token box keeps the saved value; a typed one is stored through
            // Protect.
            if (txtClientSecret.Text.Trim() != "")
                objZoho.SaveSetting("Zoho_ClientSecret", ZohoApiConfigEventData.Protect(txtClientSecret.Text.Trim()), user);
            if (txtRefreshToken.Text.Trim() != "")
                objZoho.SaveSetting("Zoho_RefreshToken", ZohoApiConfigEventData.Protect(txtRefreshToken.Text.Trim()), user);
            objZoho.SaveSetting("Zoho_ModulesManaged", "true", user);

            bool sharedChanged = credentials.Typed;
            string leaveToken = txtLeaveRefreshToken.Text.Trim();
            // The Leave row's status is marked stale when its own token is typed, when the client
            // secret or ID changed (both are shared with the Leave token), or when the shared
            // credentials changed while the Leave module has no token of its own and so uses the
            // shared one.
            bool leaveChanged = leaveToken != "" || txtClientSecret.Text.Trim() != ""
                || !string.Equals(txtClientId.Text.Trim(), Get(saved, "Zoho_ClientId"), StringComparison.Ordinal)
                || (sharedChanged && LeaveTokenStored(objZoho.GetModules()) == "");
            // New shared credentials invalidate the recorded scope, and the status tells the user
            // to test again.
            if (sharedChanged)
            {
                objZoho.SaveSetting("Zoho_GrantedScope", "", user);
                objZoho.SaveSetting("Zoho_TokenStatus", Stamp("Credentials changed - run Test"), user);
            }

            // Modules are switched on and off by the settings that need them.
            string wfhSource = FieldValue(WfhFields[0]);
            bool employeeSync = FieldValue(CollectionFields.First(f => f.Key == "Zoho_EmployeeSyncEnabled")) == "true";
            // The forms module is needed by the employee sync, and by a Custom Form WFH source
            // without a view name, where the form has to be looked up.
            bool formsNeeded = employeeSync
                || (wfhSource == "CustomForm" && FieldValue(WfhFields.First(f => f.Key == "Zoho_WFHViewName")) == "");

            foreach (DataRow module in objZoho.GetModules().Rows)
            {
                string code = Convert.ToString(module["ModuleCode"]);
                bool enabled;
                // Module switches follow the settings, not the Modules tab. Attendance is always
                // on; WFH_ONDUTY serves both the On Duty and the Request API sources; the push
                // module follows PushFields[0]; Leave follows the Leave switch; any other code is
                // turned off.
                switch (code)
                {
                    case "ATTENDANCE": enabled = true; break;
                    case "WFH_FORM": enabled = wfhSource == "CustomForm"; break;
                    case "WFH_ONDUTY": enabled = wfhSource == "OnDuty" || wfhSource == "RequestApi"; break;
                    case "FORMS": enabled = formsNeeded; break;
                    case "ATTENDANCE_PUSH": enabled = FieldValue(PushFields[0]) == "true"; break;
                    case LeaveModule: enabled = FieldValue(AllFields.First(f => f.Key == LeaveModuleKey)) == "true"; break;
                    default: enabled = false; break;
                }
                // Only the Leave row gets a token argument: the typed Leave token, which is empty
                // when nothing was typed. The other rows get null.
                objZoho.SaveModule(code, enabled, null, null, code == LeaveModule ? leaveToken : null, user);
                // The stale stamp goes to the Leave row when the Leave credentials changed, and to
                // every other row when the shared ones changed.
                if (code == LeaveModule ? leaveChanged : sharedChanged)
                    objZoho.SaveModuleTokenResult(code, null, Stamp("Credentials changed - run Test"));
            }
        }
        catch (Exception ex)
        {
            Alert("Save failed: " + ex.Message);
            return;
        }

        // The secret boxes are cleared after saving so the values are not sent back to the
        // browser; the placeholders then show that they are saved.
        txtClientSecret.Text = "";
        txtRefreshToken.Text = "";
        txtLeaveRefreshToken.Text = "";
        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        BindModules();
        Alert("Zoho API configuration saved. The collector service will use it on its next cycle.");
    }

    /// <summary>
    /// Refreshes an access token against the accounts URL on screen, using the typed or saved
    /// credentials. The shared granted scope and status are stored only when the credentials are
    /// the saved ones; otherwise the alert asks the user to save first.
    /// </summary>
    protected void btnTestShared_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        Dictionary<string, string> saved = objZoho.GetSettings();
        var errors = new List<string>();
        if (!ValidateApiFields(errors))
        {
            Alert(string.Join("\n", errors.ToArray()));
            return;
        }
        Credentials credentials = ReadCredentials(saved);
        if (!credentials.Complete)
        {
            Alert("Enter the Client ID, Client Secret and Refresh Token before testing.");
            return;
        }
        ZohoTokenResult token = objZoho.RefreshAccessToken(FieldValue(ConnectionFields[1]), credentials.ClientId, credentials.Secret, credentials.RefreshToken);
        string user = Convert.ToString(Session["EmpAutoID"]);
        string message = token.Success
            ? "Connection OK." + (string.IsNullOrEmpty(token.Scope) ? "" : "\nGranted scope: " + token.Scope)
            : "Connection failed: " + token.Error;
        if (!credentials.Typed)
        {
            if (token.Success)
                objZoho.SaveSetting("Zoho_GrantedScope", token.Scope ?? "", user);
            objZoho.SaveSetting("Zoho_TokenStatus", Stamp(token.Success ? "Connection OK" : "Connection failed: " + token.Error), user);
        }
        else
        {
            message += "\n\nThe values on screen are not saved yet - click Save, then Test, to record the result.";
        }
        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        BindModules();
        Alert(message);
    }

    /// <summary>
    /// Client ID and secret come from ReadCredentials. The refresh token is the typed Leave token,
    /// else the stored Leave token, else the shared one. Typed is then always true for a typed
    /// Leave token, true for a stored Leave token only when the client changed, and for the shared
    /// path it keeps ReadCredentials' flag.
    /// </summary>
    private Credentials ReadLeaveCredentials(Dictionary<string, string> saved, DataTable modules)
    {
        Credentials credentials = ReadCredentials(saved);
        bool clientTyped = txtClientSecret.Text.Trim() != ""
            || !string.Equals(txtClientId.Text.Trim(), Get(saved, "Zoho_ClientId"), StringComparison.Ordinal);
        string typedToken = txtLeaveRefreshToken.Text.Trim();
        string storedToken = LeaveTokenStored(modules);
        if (typedToken != "")
        {
            credentials.RefreshToken = typedToken;
            credentials.Typed = true;
        }
        else if (storedToken != "")
        {
            credentials.RefreshToken = ZohoApiConfigEventData.Reveal(storedToken);
            credentials.Typed = clientTyped;
        }
        return credentials;
    }

    /// <summary>
    /// Builds the Leave test URL from the values on screen for the last seven days (today minus 6
    /// to today) in the leave date format, using yyyy-MM-dd when that format is invalid. Extra
    /// parameters follow the fixed ones. Paging is added only for a page size above 0: 200 with
    /// start 0 gives &amp;startIndex=0&amp;limit=200. Unreadable numbers count as 0.
    /// </summary>
    private string LeaveTestUrl()
    {
        string url = FieldValue(LeaveFields.First(f => f.Key == "Zoho_LeaveApiUrl")).Trim().TrimEnd('?', '&');
        string dateFormat = FieldValue(LeaveFields.First(f => f.Key == "Zoho_LeaveApiDateFormat"));
        if (!IsValidDateFormat(dateFormat))
            dateFormat = "yyyy-MM-dd";
        string extra = FieldValue(LeaveFields.First(f => f.Key == "Zoho_LeaveApiParams")).Trim().TrimStart('?', '&');
        int pageSize;
        int.TryParse(FieldValue(LeaveFields.First(f => f.Key == "Zoho_LeaveApiPageSize")), out pageSize);
        int startIndex;
        int.TryParse(FieldValue(LeaveFields.First(f => f.Key == "Zoho_LeaveApiStartIndex")), out startIndex);

        string query = "from=" + Uri.EscapeDataString(DateTime.Today.AddDays(-6).ToString(dateFormat, CultureInfo.InvariantCulture))
            + "&to=" + Uri.EscapeDataString(DateTime.Today.ToString(dateFormat, CultureInfo.InvariantCulture))
            + "&dateFormat=" + Uri.EscapeDataString(dateFormat)
            + (extra.Length > 0 ? "&" + extra : "")
            + (pageSize > 0 ? "&startIndex=" + startIndex + "&limit=" + pageSize : "");
        return url + (url.Contains("?") ? "&" : "?") + query;
    }

    /// <summary>
    /// Runs the Leave module test and returns its message. It checks that the Leave row exists,
    /// validates the accounts and Leave URLs, refreshes a token with the Leave credentials and
    /// calls the Leave API. Results are stored on the Leave row only when the credentials are the
    /// saved ones.
    /// </summary>
    private string RunLeaveTest()
    {
        Dictionary<string, string> saved = objZoho.GetSettings();
        DataTable modules = objZoho.GetModules();
        DataRow leave = modules.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == LeaveModule);
        if (leave == null)
            return "The Leave module is missing: run DatabaseChanges/2026-10-22_ZohoApiConfiguration.sql.";

        List<string> errors = Validate(new[] { ConnectionFields[1], LeaveFields.First(f => f.Key == "Zoho_LeaveApiUrl") });
        if (errors.Count > 0)
            return string.Join("\n", errors.ToArray());

        Credentials credentials = ReadLeaveCredentials(saved, modules);
        if (!credentials.Complete)
            return "Enter the Client ID and Client Secret (Connection tab) and a Leave or shared Refresh Token before testing.";

        string requiredScope = Convert.ToString(leave["RequiredScope"]);
        string message;
        ZohoTokenResult token = objZoho.RefreshAccessToken(FieldValue(ConnectionFields[1]), credentials.ClientId, credentials.Secret, credentials.RefreshToken);
        if (!token.Success)
        {
            message = "Leave: the access token could not be generated from the refresh token - " + token.Error;
            if (!credentials.Typed)
                objZoho.SaveModuleTokenResult(LeaveModule, null, Stamp("Connection failed: " + token.Error));
        }
        else
        {
            ZohoTokenResult call = objZoho.CallApi(LeaveTestUrl(), token.AccessToken);
            // A body that starts with an errors object counts as a failure even though the call
            // itself succeeded, and the body becomes the error text.
            if (call.Success && Regex.IsMatch(call.Body ?? "", "^\\s*\\{\\s*\"errors\""))
            {
                call.Success = false;
                call.Error = call.Body;
            }
            if (call.Success)
            {
                // Records are counted by the occurrences of "Zoho.ID" in the body; the count only
                // chooses between the two wordings.
                int records = Regex.Matches(call.Body ?? "", "\"Zoho\\.ID\"").Count;
                message = "Leave API call succeeded (access token generated" + (string.IsNullOrEmpty(token.Scope) ? "" : ", scope " + token.Scope)
                        + ").\n\nLast 7 days: " + (records > 0 ? "leave records received" : "no leave record in the first part of the response")
                        + ".\n\nResponse starts:\n" + call.Body;
                // On success the required scope is recorded as granted for the Leave row; on
                // failure the scope reported with the token is stored instead.
                if (!credentials.Typed)
                    objZoho.SaveModuleTokenResult(LeaveModule, requiredScope, Stamp("Leave API test OK"));
            }
            else
            {
                message = "Leave API call failed (needs " + requiredScope + " or ZohoPeople.leave.ALL).\n" + call.Error;
                if (!credentials.Typed)
                    objZoho.SaveModuleTokenResult(LeaveModule, token.Scope, Stamp("Leave API test failed: " + call.Error));
            }
        }
        if (credentials.Typed)
            message += "\n\nThe values on screen are not saved yet - click Save, then Test, to record the result.";
        return message;
    }

    /// <summary>
    /// The Modules tab's Test button for Leave takes the same path through rptModules_ItemCommand.
    /// </summary>
    protected void btnTestLeave_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        string message = RunLeaveTest();
        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        RefreshModuleState(LeaveModule);
        Alert(message);
    }

    /// <summary>
    /// Removes the Leave module's own credentials, after which the Leave API uses the shared token,
    /// and then rebinds the labels.
    /// </summary>
    protected void btnClearLeaveToken_Click(object sender, EventArgs e)
    {
        if (!RequireEdit()) return;
        try
        {
            objZoho.ClearModuleCredentials(LeaveModule, Convert.ToString(Session["EmpAutoID"]));
        }
        catch (Exception ex)
        {
            Alert("The Leave refresh token could not be removed: " + ex.Message);
            return;
        }
        txtLeaveRefreshToken.Text = "";
        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        RefreshModuleState(LeaveModule);
        Alert("The Leave refresh token was removed. The Leave API now uses the shared refresh token of the Connection tab - click Test Leave API to verify its scope.");
    }

    /// <summary>
    /// Updates one repeater row's state label without rebinding the repeater; the row is found by
    /// its hfCode hidden field. Nothing happens when the module row or the repeater row is missing,
    /// as for a hidden module.
    /// </summary>
    private void RefreshModuleState(string code)
    {
        DataRow module = objZoho.GetModules().Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == code);
        RepeaterItem item = rptModules.Items.Cast<RepeaterItem>()
            .FirstOrDefault(i => ((HiddenField)i.FindControl("hfCode")).Value == code);
        if (module != null && item != null)
            ((Label)item.FindControl("lblModState")).Text = ModuleStateHtml(module, objZoho.GetSettings());
    }

    /// <summary>
    /// Tests one module row. Leave goes to RunLeaveTest with its own token. Other modules refresh a
    /// token with the shared credentials and call the module's test URL; a success also marks the
    /// shared token as connected, and a failure stores the scope reported with the token. Results
    /// are stored only when the credentials are the saved ones.
    /// </summary>
    protected void rptModules_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        if (e.CommandName != "Test" || !RequireEdit()) return;

        string code = Convert.ToString(e.CommandArgument);
        if (code == LeaveModule)
        {
            string leaveMessage = RunLeaveTest();
            BindShared(objZoho.GetSettings(), objZoho.GetModules());
            RefreshModuleState(LeaveModule);
            Alert(leaveMessage);
            return;
        }

        DataRow module = objZoho.GetModules().Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["ModuleCode"]) == code);
        if (module == null) return;

        Dictionary<string, string> saved = objZoho.GetSettings();
        var errors = new List<string>();
        if (!ValidateApiFields(errors))
        {
            Alert(string.Join("\n", errors.ToArray()));
            return;
        }
        Credentials credentials = ReadCredentials(saved);
        if (!credentials.Complete)
        {
            Alert("Enter the Client ID, Client Secret and Refresh Token before testing.");
            return;
        }

        string moduleName = Convert.ToString(module["ModuleName"]);
        string requiredScope = Convert.ToString(module["RequiredScope"]);
        string user = Convert.ToString(Session["EmpAutoID"]);
        string message;
        ZohoTokenResult token = objZoho.RefreshAccessToken(FieldValue(ConnectionFields[1]), credentials.ClientId, credentials.Secret, credentials.RefreshToken);
        if (!token.Success)
        {
            message = moduleName + ": the access token could not be obtained - " + token.Error;
            if (!credentials.Typed)
                objZoho.SaveModuleTokenResult(code, null, Stamp("Connection failed: " + token.Error));
        }
        else
        {
            ZohoTokenResult call = objZoho.CallApi(ModuleTestUrl(code), token.AccessToken);
            if (call.Success)
            {
                message = moduleName + ": API call succeeded. Scope " + requiredScope + " is accepted."
                        + (code == "WFH_ONDUTY" && !string.IsNullOrEmpty(call.Body) ? "\n\nResponse starts:\n" + call.Body : "");
                if (!credentials.Typed)
                {
                    objZoho.SaveModuleTokenResult(code, requiredScope, Stamp("API test OK"));
                    objZoho.SaveSetting("Zoho_TokenStatus", Stamp("Connection OK"), user);
                }
            }
            else
            {
                message = moduleName + ": API call failed (needs " + requiredScope + ").\n" + call.Error;
                if (!credentials.Typed)
                    objZoho.SaveModuleTokenResult(code, token.Scope, Stamp("API test failed: " + call.Error));
            }
        }
        if (credentials.Typed)
            message += "\n\nThe values on screen are not saved yet - click Save, then Test, to record the result.";

        BindShared(objZoho.GetSettings(), objZoho.GetModules());
        // The row is read again so the label shows the result just stored; First is used because
        // the row was found above.
        DataRow updated = objZoho.GetModules().Rows.Cast<DataRow>().First(r => Convert.ToString(r["ModuleCode"]) == code);
        ((Label)e.Item.FindControl("lblModState")).Text = ModuleStateHtml(updated, objZoho.GetSettings());
        Alert(message);
    }

    /// <summary>
    /// Picks a module's test URL from the values on screen. WFH_ONDUTY with the Request API source
    /// calls the WFH request URL for the last 30 days. ATTENDANCE and WFH_ONDUTY otherwise call
    /// today's Entries window or fetchLatestAttEntries, depending on the Attendance API setting.
    /// Every other module calls the v1 forms endpoint.
    /// </summary>
    private string ModuleTestUrl(string code)
    {
        if (code == "WFH_ONDUTY" && FieldValue(WfhFields[0]) == "RequestApi")
        {
            string url = FieldValue(WfhFields.First(f => f.Key == "Zoho_WFHRequestApiUrl"));
            string query = FieldValue(WfhFields.First(f => f.Key == "Zoho_WFHRequestApiParams"));
            string dateFormat = FieldValue(WfhFields.First(f => f.Key == "Zoho_WFHDateFormat"));
            if (!IsValidDateFormat(dateFormat))
                dateFormat = "dd-MMM-yyyy";
            url = url.TrimEnd('/');
            // Trailing slashes are removed first, then a URL ending in /wfh/request becomes
            // /wfh/requests.
            if (url.EndsWith("/wfh/request", StringComparison.OrdinalIgnoreCase))
                url += "s";
            string from = Uri.EscapeDataString(DateTime.Today.AddDays(-29).ToString(dateFormat, CultureInfo.InvariantCulture));
            string to = Uri.EscapeDataString(DateTime.Today.ToString(dateFormat, CultureInfo.InvariantCulture));
            // {from} and {to} are replaced, then any missing date is added in front. Blank
            // parameters give sDate=<from>&eDate=<to>, and statFil=[1] gives
            // sDate=<from>&eDate=<to>&statFil=[1]. Parameters that already contain both dates keep
            // them as typed.
            query = query.Replace("{from}", from).Replace("{to}", to).TrimStart('?', '&');
            if (query.IndexOf("eDate=", StringComparison.OrdinalIgnoreCase) < 0)
                query = "eDate=" + to + (query.Length > 0 ? "&" + query : "");
            if (query.IndexOf("sDate=", StringComparison.OrdinalIgnoreCase) < 0)
                query = "sDate=" + from + "&" + query;
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
        if (code == "ATTENDANCE" || code == "WFH_ONDUTY")
        {
            if (FieldValue(ConnectionFields[4]) == "Entries")
            {
                string queryFormat = FieldValue(CollectionFields.First(f => f.Key == "Zoho_QueryDateFormat"));
                if (!IsValidDateFormat(queryFormat))
                    queryFormat = "dd-MMM-yyyy";
                string today = Uri.EscapeDataString(DateTime.Today.ToString(queryFormat, CultureInfo.InvariantCulture));
                return FieldValue(ConnectionFields[2]).TrimEnd('/') + "/attendance/entries?from_date=" + today + "&to_date=" + today
                     + "&group_entries_by_date=false&group_entries_by_employee=false&offset=0";
            }
            return FieldValue(ConnectionFields[3]).TrimEnd('/') + "/attendance/fetchLatestAttEntries?duration=5&dateTimeFormat="
                 + Uri.EscapeDataString("dd-MM-yyyy HH:mm:ss");
        }
        return FieldValue(ConnectionFields[3]).TrimEnd('/') + "/forms";
    }

    /// <summary>
    /// Returns the first non-blank value, trimmed, or the empty string when all are blank or null.
    /// </summary>
    private static string First(params string[] values)
    {
        foreach (string value in values)
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        return "";
    }

    /// <summary>
    /// Appends the local time as yyyy-MM-dd HH:mm, so stored statuses show when they were set.
    /// </summary>
    private static string Stamp(string text)
    {
        return text + " (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + ")";
    }

    #endregion
}
#endregion
