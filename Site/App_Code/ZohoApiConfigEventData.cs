using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>Result of a Zoho token request or API call.</summary>
public class ZohoTokenResult
{
    public bool Success;
    public string AccessToken, Scope, Error, Body;
}

/// <summary>
/// Zoho API configuration: the settings and collection modules (2026-10-22_ZohoApiConfiguration.sql),
/// the OAuth refresh-token grant and test calls to Zoho People, and the protection of the stored
/// client secret and refresh tokens (AES, key from appSettings ZohoSecretKey).
/// </summary>
public class ZohoApiConfigEventData
{
    private const string ProtectedPrefix = "aes:";
    // Data centres of Zoho: accounts.zoho.<domain> / people.zoho.<domain>, or zohocloud.ca.
    private static readonly string[] ZohoDomains = { "com", "eu", "in", "com.au", "jp", "com.cn", "sa" };

    public Dictionary<string, string> GetSettings()
    {
        var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (DataRow row in GetReports.GetDataSet("Proc_TA_ZohoApiConfigLoad", new Hashtable()).Tables[0].Rows)
            settings[Convert.ToString(row["SettingKey"])] = Convert.ToString(row["SettingValue"]);
        return settings;
    }

    public DataTable GetModules()
    {
        return GetReports.GetDataSet("Proc_TA_ZohoApiModuleList", new Hashtable()).Tables[0];
    }

    public void SaveSetting(string key, string value, string user)
    {
        Run("Proc_TA_ZohoApiConfigSave", "@SettingKey", key, "@SettingValue", value ?? "", "@User", user);
    }

    /// <summary>Null scope / status keeps the stored one; a blank or null refresh token keeps the saved token, another is stored protected.</summary>
    public void SaveModule(string code, bool enabled, string grantedScope, string tokenStatus, string refreshToken, string user)
    {
        Run("Proc_TA_ZohoApiModuleSave", "@ModuleCode", code, "@IsEnabled", enabled ? 1 : 0, "@GrantedScope", grantedScope,
            "@TokenStatus", tokenStatus, "@RefreshToken", string.IsNullOrEmpty(refreshToken) ? null : Protect(refreshToken), "@User", user);
    }

    /// <summary>Records a module test: the scope found (null = none known) and the status.</summary>
    public void SaveModuleTokenResult(string code, string grantedScope, string tokenStatus)
    {
        Run("Proc_TA_ZohoApiModuleTokenResult", "@ModuleCode", code, "@GrantedScope", grantedScope, "@TokenStatus", tokenStatus);
    }

    public void ClearModuleCredentials(string code, string user)
    {
        Run("Proc_TA_ZohoApiModuleClearCredentials", "@ModuleCode", code, "@User", user);
    }

    private static void Run(string procedure, params object[] nameValues)
    {
        var parameters = new Hashtable();
        for (int i = 0; i < nameValues.Length; i += 2)
            parameters.Add(nameValues[i], nameValues[i + 1]);
        GetReports.GetDataSet(procedure, parameters);
    }

    /// <summary>OAuth refresh-token grant at {accountsUrl}/oauth/v2/token; the Zoho error (e.g. invalid_code) on failure.</summary>
    public ZohoTokenResult RefreshAccessToken(string accountsUrl, string clientId, string secret, string refreshToken)
    {
        string form = "refresh_token=" + Uri.EscapeDataString(refreshToken) + "&client_id=" + Uri.EscapeDataString(clientId)
                    + "&client_secret=" + Uri.EscapeDataString(secret) + "&grant_type=refresh_token";
        ZohoTokenResult result = Send((accountsUrl ?? "").Trim().TrimEnd('/') + "/oauth/v2/token", form, null);
        string error = JsonText(result.Body, "error");
        result.AccessToken = JsonText(result.Body, "access_token");
        result.Scope = JsonText(result.Body, "scope");
        if (error != null)
        {
            string description = JsonText(result.Body, "error_description");
            result.Error = error + (string.IsNullOrEmpty(description) ? "" : " (" + description + ")");
        }
        else if (result.Success && string.IsNullOrEmpty(result.AccessToken))
            result.Error = "no access token in Zoho's answer: " + result.Body;
        result.Success = result.Error == null;
        return result;
    }

    /// <summary>GET with the access token; Body holds the start of the response, Error the HTTP error.</summary>
    public ZohoTokenResult CallApi(string url, string accessToken)
    {
        return Send(url, null, accessToken);
    }

    private static ZohoTokenResult Send(string url, string form, string accessToken)
    {
        var result = new ZohoTokenResult();
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 30000;
            request.Accept = "application/json";
            if (accessToken != null)
                request.Headers["Authorization"] = "Zoho-oauthtoken " + accessToken;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (Stream body = request.GetRequestStream())
                    body.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
                result.Body = Read(response);
            result.Success = true;
        }
        catch (WebException ex)
        {
            var response = ex.Response as HttpWebResponse;
            if (response == null)
            {
                result.Error = ex.Message;
                return result;
            }
            using (response)
            {
                result.Body = Read(response);
                result.Error = "HTTP " + (int)response.StatusCode + " " + response.StatusDescription + (result.Body == "" ? "" : ": " + result.Body);
            }
        }
        catch (Exception ex)
        {
            result.Error = ex.Message;
        }
        return result;
    }

    private static string Read(HttpWebResponse response)
    {
        using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
        {
            // Only the start of the answer is kept (shown in the test messages).
            var buffer = new char[2000];
            int length = reader.ReadBlock(buffer, 0, buffer.Length);
            return new string(buffer, 0, length);
        }
    }

    private static string JsonText(string json, string name)
    {
        Match match = Regex.Match(json ?? "", "\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
        return match.Success ? Regex.Unescape(match.Groups[1].Value) : null;
    }

    /// <summary>
    /// True when every scope of required is granted: the same scope, or its ALL operation
    /// (ZohoPeople.leave.ALL covers ZOHOPEOPLE.leave.READ). Case is ignored; lists are split on commas and spaces.
    /// </summary>
    public static bool ScopeCovers(string granted, string required)
    {
        char[] separators = { ',', ' ' };
        string[] grants = (granted ?? "").ToUpperInvariant().Split(separators, StringSplitOptions.RemoveEmptyEntries);
        string[] needs = (required ?? "").ToUpperInvariant().Split(separators, StringSplitOptions.RemoveEmptyEntries);
        return needs.Length > 0 && needs.All(need =>
            grants.Contains(need) || (need.LastIndexOf('.') > 0 && grants.Contains(need.Substring(0, need.LastIndexOf('.')) + ".ALL")));
    }

    /// <summary>https://accounts.zoho.&lt;data centre&gt; or https://accounts.zohocloud.ca, without a path.</summary>
    public static bool IsZohoAccountsUrl(string url)
    {
        Uri uri;
        return Uri.TryCreate((url ?? "").Trim(), UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps
            && uri.AbsolutePath == "/" && uri.Query == ""
            && (uri.Host == "accounts.zohocloud.ca" || ZohoDomains.Any(d => uri.Host == "accounts.zoho." + d));
    }

    /// <summary>An https URL on a Zoho host (people.zoho.com, people.zoho.in, ... or zohocloud.ca).</summary>
    public static bool IsZohoApiUrl(string url)
    {
        Uri uri;
        return Uri.TryCreate((url ?? "").Trim(), UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps
            && (uri.Host == "zohocloud.ca" || uri.Host.EndsWith(".zohocloud.ca")
                || ZohoDomains.Any(d => uri.Host == "zoho." + d || uri.Host.EndsWith(".zoho." + d)));
    }

    /// <summary>AES-256 (random IV) with a key derived from appSettings ZohoSecretKey; "" stays "".</summary>
    public static string Protect(string value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key();
            aes.GenerateIV();
            byte[] plain = Encoding.UTF8.GetBytes(value);
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
                return ProtectedPrefix + Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }
    }

    /// <summary>The value Protect stored; "" when it is empty or cannot be read with this site's key.</summary>
    public static string Reveal(string stored)
    {
        if (string.IsNullOrEmpty(stored) || !stored.StartsWith(ProtectedPrefix, StringComparison.Ordinal)) return "";
        try
        {
            byte[] data = Convert.FromBase64String(stored.Substring(ProtectedPrefix.Length));
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key();
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
        catch (FormatException) { return ""; }
        catch (ArgumentException) { return ""; }
        catch (CryptographicException) { return ""; }
    }

    private static byte[] Key()
    {
        string secret = ConfigurationManager.AppSettings["ZohoSecretKey"];
        if (string.IsNullOrEmpty(secret))
            throw new ConfigurationErrorsException("appSettings ZohoSecretKey is missing in web.config.");
        using (SHA256 sha = SHA256.Create())
            return sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
    }
}
