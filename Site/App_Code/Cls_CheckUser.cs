using System;
using System.Collections;
using System.Data;

/// <summary>Rights of the signed-in user's group.</summary>
public class Cls_CheckUser
{
    /// <summary>The group's viewPrv, addPrv, modifyPrv and deletePrv on a page (no row: no rights).</summary>
    public DataSet checkRights(int pageId, int userGroupId, string right)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("@PageId", pageId);
        parameters.Add("@UserGroupId", userGroupId);
        return GetReports.GetDataSet("Proc_TA_CheckUserRights", parameters);
    }

    /// <summary>1 when the group is one of individual users (each sees only his own data).</summary>
    public int CheckIndividualUser(string userGroupName)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("@UserGroupName", userGroupName);
        DataSet ds = GetReports.GetDataSet("Proc_TA_CheckIndividualUser", parameters);
        return Convert.ToInt32(ds.Tables[0].Rows[0]["IsIndividual"]);
    }
}
