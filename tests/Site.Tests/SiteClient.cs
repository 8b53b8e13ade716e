/*
 * Drives the running site like a browser for the tests. One HttpClient shares a cookie container,
 * so the sign-in cookie rides on every later request. GetAsync and PostBackAsync both record the
 * last response and the final URL after redirects. PostBackAsync rebuilds a page's form with
 * FormFields and posts it back to that URL, so calls must follow page order: a postback goes to
 * whatever URL the previous request ended on.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests;

/// <summary>
/// Tests in the "Site" collection run one at a time, because they share the one running site and
/// the rows they seed.
/// </summary>
[CollectionDefinition("Site", DisableParallelization = true)]
public class SiteCollection { }

/// <summary>A browser-like client of the running site: cookies, GET, and postbacks with the page's hidden fields.</summary>
public class SiteClient
{
    public const string Root = "http://127.0.0.1:8080";
    public readonly CookieContainer Cookies = new CookieContainer();
    public readonly HttpClient Http;
    public HttpResponseMessage Last;
    public string Url;

    public SiteClient()
    {
        // The handler keeps cookies in Cookies and follows redirects itself, so callers only see
        // the final response.
        Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true }) { BaseAddress = new Uri(Root), Timeout = TimeSpan.FromMinutes(5) };
    }

    /// <summary>Signs in at /Login.aspx; returns the page that sign-in leads to.</summary>
    public static async Task<SiteClient> SignedIn(string user = "admin", string password = "admin123", string returnUrl = null)
    {
        var client = new SiteClient();
        await client.LoginAsync(user, password, returnUrl);
        return client;
    }

    public async Task<string> LoginAsync(string user, string password, string returnUrl = null)
    {
        string page = await GetAsync("/Login.aspx" + (returnUrl == null ? "" : "?ReturnUrl=" + Uri.EscapeDataString(returnUrl)));
        return await PostBackAsync(page, "btnLogin", new() { ["txtUserName"] = user, ["txtPassword"] = password, ["btnLogin"] = "Sign in" });
    }

    public async Task<string> GetAsync(string url)
    {
        Last = await Http.GetAsync(url);
        // RequestMessage is the last request sent, so after a redirect this is the target's path
        // and query, which later postbacks post to.
        Url = Last.RequestMessage.RequestUri.PathAndQuery;
        return await Last.Content.ReadAsStringAsync();
    }

    /// <summary>The form's fields as a browser would post them (inputs, checked boxes, selected options, text areas).</summary>
    public static Dictionary<string, string> FormFields(string html)
    {
        var fields = new Dictionary<string, string>();
        // A later tag with the same name overwrites an earlier one, and unchecked radios are
        // skipped, so a radio group ends with its checked value.
        foreach (Match m in Regex.Matches(html, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
        {
            // An input without a type counts as text; an attribute without quotes is not read by
            // Attr and counts as absent.
            string tag = m.Value, name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
            // Submit, button and image inputs are left out, as a browser posts them only when
            // clicked; callers add them through changes.
            if (name == null || type == "submit" || type == "button" || type == "image") continue;
            if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(tag, @"\bchecked\b", RegexOptions.IgnoreCase)) continue;
            // A checked box without a value posts "on".
            fields[name] = WebUtility.HtmlDecode(Attr(tag, "value") ?? (type == "checkbox" || type == "radio" ? "on" : ""));
        }
        foreach (Match m in Regex.Matches(html, @"<select\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            if (name == null) continue;
            var options = Regex.Matches(m.Groups[2].Value, @"<option\b([^>]*)>", RegexOptions.IgnoreCase);
            // With no selected option the first one is posted, e.g. options A and B post A; a
            // select with no options adds no field.
            var chosen = options.FirstOrDefault(o => Regex.IsMatch(o.Value, @"\bselected\b", RegexOptions.IgnoreCase)) ?? options.FirstOrDefault();
            if (chosen != null) fields[name] = WebUtility.HtmlDecode(Attr(chosen.Value, "value") ?? "");
        }
        foreach (Match m in Regex.Matches(html, @"<textarea\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            string name = Attr(m.Groups[1].Value, "name");
            if (name != null) fields[name] = WebUtility.HtmlDecode(m.Groups[2].Value);
        }
        return fields;
    }

    static string Attr(string tag, string name)
    {
        // The attribute name goes into the pattern as is. Group 2 holds a double-quoted value and
        // group 3 a single-quoted one, and null means the attribute was not found.
        var m = Regex.Match(tag, @"\b" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
    }

    /// <summary>
    /// Posts the page back to its own URL with its fields, the changed ones and __EVENTTARGET
    /// (a button's name is posted as itself: pass it in changes, and target null).
    /// </summary>
    public async Task<string> PostBackAsync(string html, string eventTarget, Dictionary<string, string> changes = null, string eventArgument = "")
    {
        var fields = FormFields(html);
        // A button whose name is in changes is posted as its own field, and __EVENTTARGET stays as
        // the page had it; e.g. LoginAsync passes btnLogin both ways.
        if (eventTarget != null && (changes == null || !changes.ContainsKey(eventTarget)))
        {
            fields["__EVENTTARGET"] = eventTarget;
            fields["__EVENTARGUMENT"] = eventArgument;
        }
        // Changes are applied last so they override page values, and a null value removes the
        // field from the post.
        foreach (var change in changes ?? new()) if (change.Value == null) fields.Remove(change.Key); else fields[change.Key] = change.Value;
        // Posts to Url, so the html passed in must be the page Url last pointed at; after a
        // request that moved elsewhere, the caller must set Url back first.
        Last = await Http.PostAsync(Url, new FormUrlEncodedContent(fields));
        Url = Last.RequestMessage.RequestUri.PathAndQuery;
        return await Last.Content.ReadAsStringAsync();
    }
}
