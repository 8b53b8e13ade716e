using System;
using System.Collections;
using System.Data;

/// <summary>Employee masters for the filters.</summary>
public class EmployeeEventData
{
    /// <summary>Designations: TitleId, TitleName.</summary>
    public DataSet select_CommonDesignation()
    {
        return GetReports.GetDataSet("Proc_TA_SelectDesignation", new Hashtable());
    }

    /// <summary>Employee categories (CategoryId, CategoryName) whose name holds the text; all for "".</summary>
    public DataSet SelectCategoryDetailsEmployee(string categoryName)
    {
        Hashtable p = new Hashtable();
        p.Add("@CategoryName", categoryName);
        return GetReports.GetDataSet("Proc_TA_SelectCategory", p);
    }

    /// <summary>Employee types (TypeId, TypeName) whose name holds the text; all for "".</summary>
    public DataSet SelectTypeDetailsEmployee(string typeName)
    {
        Hashtable p = new Hashtable();
        p.Add("@TypeName", typeName);
        return GetReports.GetDataSet("Proc_TA_SelectType", p);
    }
}
