using System;
using System.Collections;
using System.Data;

/// <summary>Shifts for the filters.</summary>
public class ShiftEvenData
{
    /// <summary>Active shifts (Shift_Id, Shift_Name); shiftId 0 for all.</summary>
    public DataSet SelectShift(string userGroupName, string levelRights, int shiftId)
    {
        Hashtable p = new Hashtable();
        p.Add("@UserGroupName", userGroupName);
        p.Add("@LevelRights", levelRights);
        p.Add("@ShiftId", shiftId);
        return GetReports.GetDataSet("Proc_TA_SelectShift", p);
    }
}
