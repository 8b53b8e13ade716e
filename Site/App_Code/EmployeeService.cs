/*
 * Each of the three script methods passes its own field tag ("Card", "Name" or "Id"), the typed
 * prefix and the wanted count to Complete. Complete asks Proc_TA_EmployeeAutoComplete for the
 * matches and returns their Value column as the string array of the JSON answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Services;
using System.Web.Services;

/// <summary>
/// Completion lists of the employee search boxes (their AutoCompleteExtenders call it as JSON):
/// active employees' card numbers, names and employee IDs, for a signed-in user only.
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[ScriptService]
public class EmployeeService : WebService
{
    /// <summary>
    /// EnableSession lets Complete read the caller's session, which its sign-in check depends on.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public string[] GetSwipeCardNos(string prefixText, int count)
    {
        return Complete("Card", prefixText, count);
    }

    [WebMethod(EnableSession = true)]
    public string[] GetEmployeeNames(string prefixText, int count)
    {
        return Complete("Name", prefixText, count);
    }

    [WebMethod(EnableSession = true)]
    public string[] GetEmployeeIds(string prefixText, int count)
    {
        return Complete("Id", prefixText, count);
    }

    private string[] Complete(string field, string prefixText, int count)
    {
        List<string> values = new List<string>();
        // With no signed-in group the answer is an empty array, so the box just gets no
        // suggestions rather than an error.
        if (Session["userGroup_Id"] == null) return values.ToArray();
        Hashtable parameters = new Hashtable();
        parameters.Add("@Field", field);
        parameters.Add("@Prefix", prefixText ?? "");
        parameters.Add("@Count", count);
        foreach (DataRow row in GetReports.GetDataSet("Proc_TA_EmployeeAutoComplete", parameters).Tables[0].Rows)
            values.Add(Convert.ToString(row["Value"]));
        return values.ToArray();
    }
}
