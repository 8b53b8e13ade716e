// Stand-in for Zoho's accounts server (OAuth 2.0, https://accounts.zoho.com) and Zoho People API server
// (https://people.zoho.com), for the endpoints the Zoho API Configuration page calls with its default URLs.
// Zoho is an outside service; scripts/zoho-hosts.sh points accounts.zoho.com and people.zoho.com at 127.0.0.1
// and makes a certificate for them from a local CA that the machine (and Mono) trusts.
//
// Run:  dotnet Zoho.dll --cert <cert.pem> --key <key.pem> [--data <zoho-data.json>]
//       (or ZOHO_CERT / ZOHO_KEY / ZOHO_DATA); listens HTTPS on 127.0.0.1:443.
//
// Everything it answers comes from the data file (zoho-data.json, copied next to the dll): the OAuth clients with
// their secrets and refresh tokens, each refresh token with the scopes it was granted, and the People data
// (employees, attendance entries, WFH requests, forms, leave; days are offsets from today).
//   POST /oauth/v2/token  grant_type=refresh_token, client_id, client_secret, refresh_token (form or query)
//        -> {access_token, scope (space separated), api_domain, token_type, expires_in: 3600}; Zoho answers its
//           errors with HTTP 200 too: {"error":"invalid_client"} (unknown client or wrong secret),
//           {"error":"invalid_code"} (refresh token not issued to that client), {"error":"unsupported_grant_type"}.
// People endpoints take "Authorization: Zoho-oauthtoken <access token>". A token this server did not issue, or
// one older than expires_in, gets code 7202; a token without ZOHOPEOPLE.<scope>.READ or .ALL gets code 7218.
// v1 / v3 errors: {"response":{"message":"Error occurred","uri":..,"errors":{"code":..,"message":..},"status":1}}
// with HTTP 401 (token, scope) or 400 (input); v2 (leave) errors: {"errors":{"code":..,"message":..}} with HTTP 200.
//   GET /api/attendance/fetchLatestAttEntries?duration=<minutes, 1-600>&dateTimeFormat=   scope attendance
//   GET /people/api/v3/attendance/entries?from_date=&to_date=&offset=   (org date format)   scope attendance
//   GET /api/attendance/wfh/requests?sDate=&eDate=&startIndex=          (org date format)   scope attendance
//   GET /api/forms                                                                           scope forms
//   GET /api/v2/leavetracker/leaves/records?from=&to=&dateFormat=&startIndex=&limit=&approvalStatus=&employee=
//                                                                                            scope leave
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
string Setting(string name) => builder.Configuration[name] ?? Environment.GetEnvironmentVariable("ZOHO_" + name.ToUpperInvariant());
string certPath = Setting("cert"), keyPath = Setting("key");
if (certPath == null || keyPath == null)
{
    Console.Error.WriteLine("usage: Zoho --cert <cert.pem> --key <key.pem> [--data <zoho-data.json>]");
    return 2;
}
JsonNode data = JsonNode.Parse(File.ReadAllText(Setting("data") ?? Path.Combine(AppContext.BaseDirectory, "zoho-data.json")));
var certificate = X509Certificate2.CreateFromPemFile(certPath, keyPath);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(certificate)));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var jsonOptions = new JsonSerializerOptions();
var issued = new ConcurrentDictionary<string, (string[] Scopes, DateTime Expires)>();
string orgDateFormat = (string)data["orgDateFormat"] ?? "dd-MMM-yyyy";
JsonArray List(string name) => data[name]?.AsArray() ?? new JsonArray();
IResult Json(object body, int status = 200) => Results.Json(body, jsonOptions, statusCode: status);
JsonNode Employee(string id) => List("employees").FirstOrDefault(e => (string)e["employeeId"] == id);
DateTime Day(JsonNode offset) => DateTime.Today.AddDays((int)offset);
bool IsFormat(string format)
{
    try { return DateTime.TryParseExact(new DateTime(2001, 2, 3).ToString(format, CultureInfo.InvariantCulture), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d.Date == new DateTime(2001, 2, 3); }
    catch (FormatException) { return false; }
}
bool ParseDate(string text, string format, out DateTime date) =>
    DateTime.TryParseExact(text ?? "", format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
int Int(string text, int fallback) => int.TryParse(text, out int n) ? n : fallback;

// ---- accounts: refresh-token grant ----
app.MapPost("/oauth/v2/token", async (HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    string P(string name) => form?[name].FirstOrDefault() ?? request.Query[name].FirstOrDefault() ?? "";
    if (P("grant_type") != "refresh_token") return Json(new { error = "unsupported_grant_type" });
    JsonNode client = List("clients").FirstOrDefault(c => (string)c["clientId"] == P("client_id"));
    if (client == null || (string)client["clientSecret"] != P("client_secret")) return Json(new { error = "invalid_client" });
    JsonNode refresh = client["refreshTokens"].AsArray().FirstOrDefault(t => (string)t["token"] == P("refresh_token"));
    if (refresh == null) return Json(new { error = "invalid_code" });
    string[] scopes = refresh["scopes"].AsArray().Select(s => (string)s).ToArray();
    string token = "1000." + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)) + "." + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
    issued[token] = (scopes, DateTime.UtcNow.AddSeconds(3600));
    return Json(new { access_token = token, scope = string.Join(" ", scopes), api_domain = (string)data["apiDomain"], token_type = "Bearer", expires_in = 3600 });
});

// ---- People: token and scope check, error shapes ----
IResult Error(HttpContext context, bool v2, int code, string message, int status) => v2
    ? Json(new { errors = new { code, message } })
    : Json(new { response = new { message = "Error occurred", uri = context.Request.Path.Value, errors = new { code, message }, status = 1 } }, status);

IResult Authorize(HttpContext context, string scope, bool v2 = false)
{
    string header = context.Request.Headers.Authorization.ToString();
    string token = header.StartsWith("Zoho-oauthtoken ", StringComparison.OrdinalIgnoreCase) ? header.Substring(16).Trim() : "";
    if (!issued.TryGetValue(token, out var grant) || grant.Expires < DateTime.UtcNow)
        return Error(context, v2, 7202, "Invalid OAuth token", 401);
    bool covered = grant.Scopes.Select(s => s.Split('.')).Any(p => p.Length == 3
        && p[0].Equals("ZohoPeople", StringComparison.OrdinalIgnoreCase) && p[1].Equals(scope, StringComparison.OrdinalIgnoreCase)
        && (p[2].Equals("READ", StringComparison.OrdinalIgnoreCase) || p[2].Equals("ALL", StringComparison.OrdinalIgnoreCase)));
    return covered ? null : Error(context, v2, 7218, "Invalid OAuthScope. Scope does not match - needs ZOHOPEOPLE." + scope + ".READ", 401);
}

IResult Result(HttpContext context, object result) =>
    Json(new { response = new { result, message = "Data fetched successfully", uri = context.Request.Path.Value, status = 0 } });

// An attendance entry's check-in / check-out as local times ("" check-out = still checked in).
(DateTime In, DateTime? Out) Times(JsonNode entry)
{
    DateTime day = Day(entry["day"]);
    string checkOut = (string)entry["checkOut"];
    return (day + TimeSpan.Parse((string)entry["checkIn"], CultureInfo.InvariantCulture),
            string.IsNullOrEmpty(checkOut) ? null : day + TimeSpan.Parse(checkOut, CultureInfo.InvariantCulture));
}

// ---- attendance: entries added or changed in the last <duration> minutes (v1) ----
app.MapGet("/api/attendance/fetchLatestAttEntries", (HttpContext context) =>
{
    if (Authorize(context, "attendance") is IResult denied) return denied;
    var query = context.Request.Query;
    int duration = Int(query["duration"], -1);
    if (duration < 1 || duration > 600) return Error(context, false, 7034, "Invalid input value: duration (1 to 600 minutes)", 400);
    string format = query["dateTimeFormat"].FirstOrDefault() ?? "dd-MM-yyyy HH:mm:ss";
    if (!IsFormat(format)) return Error(context, false, 7055, "Invalid date format", 400);
    DateTime now = DateTime.Now, since = now.AddMinutes(-duration);
    bool Recent(DateTime? t) => t >= since && t <= now;
    var result = List("attendance").Where(a => Recent(Times(a).In) || Recent(Times(a).Out))
        .GroupBy(a => (string)a["employeeId"]).Select(g =>
        {
            JsonNode emp = Employee(g.Key);
            object Entry(JsonNode a) => new { checkInTime = Times(a).In.ToString(format, CultureInfo.InvariantCulture), checkOutTime = Times(a).Out?.ToString(format, CultureInfo.InvariantCulture) ?? "", sourceOfPunch = (string)a["source"], attendanceStatus = (string)a["status"] };
            bool IsReg(JsonNode a) => (string)a["source"] == "Regularization";
            return new
            {
                employeeId = g.Key, erecno = (string)emp?["erecno"], firstName = (string)emp?["firstName"], lastName = (string)emp?["lastName"], emailId = (string)emp?["email"],
                entries = new[] { new { attEntries = g.Where(a => !IsReg(a)).Select(Entry).ToArray(), singleRegEntries = g.Where(IsReg).Select(Entry).ToArray(), multiRegEntries = Array.Empty<object>() } },
            };
        }).ToArray();
    return Result(context, result);
});

// ---- attendance: entries of a date window (v3), 200 a page from offset ----
app.MapGet("/people/api/v3/attendance/entries", (HttpContext context) =>
{
    if (Authorize(context, "attendance") is IResult denied) return denied;
    var query = context.Request.Query;
    if (!ParseDate(query["from_date"], orgDateFormat, out DateTime from) || !ParseDate(query["to_date"], orgDateFormat, out DateTime to))
        return Error(context, false, 7055, "Invalid date format: from_date / to_date must be " + orgDateFormat, 400);
    if (from > to) return Error(context, false, 7105, "from_date is ahead of to_date", 400);
    int offset = Math.Max(0, Int(query["offset"], 0));
    var all = List("attendance").Where(a => Day(a["day"]) >= from && Day(a["day"]) <= to)
        .OrderBy(a => Times(a).In).ThenBy(a => (string)a["employeeId"]).ToList();
    var page = all.Skip(offset).Take(200).Select(a => new
    {
        employee_id = (string)a["employeeId"], erecno = (string)Employee((string)a["employeeId"])?["erecno"],
        date = Day(a["day"]).ToString(orgDateFormat, CultureInfo.InvariantCulture),
        check_in = Times(a).In.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        check_out = Times(a).Out?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) ?? "",
        source = (string)a["source"], attendance_status = (string)a["status"],
    }).ToArray();
    return Json(new { data = page, info = new { count = page.Length, offset, more_records = offset + page.Length < all.Count } });
});

// ---- WFH requests overlapping sDate..eDate (org date format), 200 a page from startIndex ----
app.MapGet("/api/attendance/wfh/requests", (HttpContext context) =>
{
    if (Authorize(context, "attendance") is IResult denied) return denied;
    var query = context.Request.Query;
    if (!ParseDate(query["sDate"], orgDateFormat, out DateTime from) || !ParseDate(query["eDate"], orgDateFormat, out DateTime to))
        return Error(context, false, 7055, "Invalid date format: sDate / eDate must be " + orgDateFormat, 400);
    if (from > to) return Error(context, false, 7105, "sDate is ahead of eDate", 400);
    var result = List("wfhRequests").Where(w => Day(w["from"]) <= to && Day(w["to"]) >= from)
        .Skip(Math.Max(0, Int(query["startIndex"], 0))).Take(200).Select(w => new Dictionary<string, object>
        {
            ["recordId"] = (string)w["recordId"],
            ["Employee ID"] = (string)w["employeeId"],
            ["Employee Name"] = (string)Employee((string)w["employeeId"])?["firstName"] + " " + (string)Employee((string)w["employeeId"])?["lastName"],
            ["From Date"] = Day(w["from"]).ToString(orgDateFormat, CultureInfo.InvariantCulture),
            ["To Date"] = Day(w["to"]).ToString(orgDateFormat, CultureInfo.InvariantCulture),
            ["Approval Status"] = (string)w["status"],
            ["Reason"] = (string)w["reason"],
        }).ToArray();
    return Result(context, result);
});

// ---- forms of the organisation (v1) ----
app.MapGet("/api/forms", (HttpContext context) =>
{
    if (Authorize(context, "forms") is IResult denied) return denied;
    return Result(context, List("forms").Select(f => new
    {
        componentId = (string)f["componentId"], iscustom = (bool)f["custom"], displayName = (string)f["displayName"],
        formLinkName = (string)f["formLinkName"], isVisible = true,
        viewDetails = new { view_Id = (string)f["componentId"], view_Name = (string)f["viewName"] },
    }).ToArray());
});

// ---- leave records overlapping from..to (v2) ----
app.MapGet("/api/v2/leavetracker/leaves/records", (HttpContext context) =>
{
    if (Authorize(context, "leave", v2: true) is IResult denied) return denied;
    var query = context.Request.Query;
    string format = query["dateFormat"].FirstOrDefault() ?? "yyyy-MM-dd";
    if (!IsFormat(format)) return Error(context, true, 7055, "Invalid date format", 200);
    if (string.IsNullOrEmpty(query["from"]) || string.IsNullOrEmpty(query["to"])) return Error(context, true, 7019, "Missing parameter: from / to", 200);
    if (!ParseDate(query["from"], format, out DateTime from) || !ParseDate(query["to"], format, out DateTime to))
        return Error(context, true, 7054, "Invalid date field value: from / to must be " + format, 200);
    if (from > to) return Error(context, true, 7105, "From date is ahead of To date", 200);
    int limit = Int(query["limit"], 200);
    if (limit < 1 || limit > 200) return Error(context, true, 7034, "Invalid input value: limit (1 to 200)", 200);
    string status = query["approvalStatus"].FirstOrDefault(), employee = query["employee"].FirstOrDefault();
    var records = new Dictionary<string, object>();
    foreach (JsonNode l in List("leave").Where(l => Day(l["from"]) <= to && Day(l["to"]) >= from
                 && (status == null || status.Equals((string)l["status"], StringComparison.OrdinalIgnoreCase))
                 && (employee == null || employee == (string)l["employeeId"] || employee == (string)Employee((string)l["employeeId"])?["email"]))
             .Skip(Math.Max(0, Int(query["startIndex"], 0))).Take(limit))
    {
        JsonNode emp = Employee((string)l["employeeId"]);
        DateTime first = Day(l["from"]), last = Day(l["to"]);
        var days = new Dictionary<string, object>();
        for (DateTime d = first; d <= last; d = d.AddDays(1))
            days[d.ToString(format, CultureInfo.InvariantCulture)] = new { LeaveCount = "1.0", Session = 0 };
        records[(string)l["recordId"]] = new Dictionary<string, object>
        {
            ["Employee"] = (string)emp?["firstName"] + " " + (string)emp?["lastName"] + " " + (string)l["employeeId"],
            ["Employee.ID"] = (string)emp?["erecno"], ["EmployeeId"] = (string)l["employeeId"],
            ["Leavetype"] = (string)l["type"], ["Leavetype.ID"] = (string)l["typeId"],
            ["From"] = first.ToString(format, CultureInfo.InvariantCulture), ["To"] = last.ToString(format, CultureInfo.InvariantCulture),
            ["Days"] = days, ["TotalDays"] = days.Count.ToString("0.0", CultureInfo.InvariantCulture), ["Unit"] = "Day",
            ["ApprovalStatus"] = (string)l["status"], ["Reason"] = (string)l["reason"], ["Zoho.ID"] = (string)l["recordId"],
        };
    }
    return Json(new { records, message = "Data fetched successfully" });
});

app.Run();
return 0;
