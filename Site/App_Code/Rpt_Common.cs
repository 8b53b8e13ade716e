using System;
using System.Collections;
using System.Data;

/// <summary>Report helpers.</summary>
public class Rpt_Common
{
    /// <summary>The organisation level and every level under it, comma separated; "" for no level (all).</summary>
    public string getNodes(int parentLevelId, string levelRights)
    {
        if (parentLevelId == 0) { return string.Empty; }
        Hashtable p = new Hashtable();
        p.Add("@ParentLevelId", parentLevelId);
        return Convert.ToString(GetReports.GetDataSet("Proc_TA_GetLevelNodes", p).Tables[0].Rows[0]["Nodes"]);
    }
}
