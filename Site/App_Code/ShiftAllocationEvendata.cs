using System.Collections;
using System.Data;

/// <summary>Shift allocation data.</summary>
public class ShiftAllocationEvendata
{
    /// <summary>The employee's details with the shift allocated today.</summary>
    public DataSet SelectEmployeeDetails(int empAutoId)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("@EmpAutoID", empAutoId);
        return GetReports.GetDataSet("Proc_TA_SelectEmployeeDetails", parameters);
    }
}
