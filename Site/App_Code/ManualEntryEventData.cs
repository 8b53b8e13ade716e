using System;
using System.Collections;
using System.Data;

/// <summary>
/// Manual time entries (DatabaseChanges/12_ManualTimeEntry.sql) for the Manual Time Entry list.
/// </summary>
public class ManualEntryEventData {

    /// <summary>
    /// Select method of the list's ObjectDataSource1: the filter boxes as typed, the dates in the
    /// session's MDateFormat (one that does not convert is no limit). An individual user gets only
    /// their own entries.
    /// </summary>
    public DataView GetManualTimeEntryList(string empName, string empCodeId, string swipeCardNo, string entryType,
        string fromDate, string toDate, string dateFormat, string userGroupName, object empAutoId) {
        cls_Common common = new cls_Common();
        int empId = 0;
        if (new Cls_CheckUser().CheckIndividualUser(userGroupName) >= 1 && (!int.TryParse(Convert.ToString(empAutoId), out empId) || empId <= 0)) {
            empId = -1;
        }
        string from = common.DateConvertion(dateFormat, fromDate ?? "");
        string to = common.DateConvertion(dateFormat, toDate ?? "");
        Hashtable parameters = new Hashtable();
        parameters.Add("@EmpName", (empName ?? "").Trim());
        parameters.Add("@EmpCodeId", (empCodeId ?? "").Trim());
        parameters.Add("@SwipeCardNo", (swipeCardNo ?? "").Trim());
        parameters.Add("@EntryType", entryType ?? "");
        parameters.Add("@FromDate", from == "" ? (object)DBNull.Value : from);
        parameters.Add("@ToDate", to == "" ? (object)DBNull.Value : to);
        parameters.Add("@EmpAutoId", empId);
        return GetReports.GetDataSet("Proc_TA_GetManualTimeEntryList", parameters).Tables[0].DefaultView;
    }

    /// <summary>Deletes an entry; empAutoId is the signed-in employee, kept as who deleted it.</summary>
    public void DeleteManualTimeEntry(int manualTimeEntryId, int empAutoId) {
        Hashtable parameters = new Hashtable();
        parameters.Add("@ManualTimeEntryId", manualTimeEntryId);
        parameters.Add("@EmpAutoId", empAutoId);
        GetReports.GetDataSet("Proc_TA_DeleteManualTimeEntry", parameters);
    }
}
