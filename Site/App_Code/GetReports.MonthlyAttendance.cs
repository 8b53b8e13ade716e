/*
 * Builds the parameter tables of the Monthly Attendance procedures and runs them through
 * GetDataSet. MonthlyAttendanceFilters fills the seventeen filter parameters that both report
 * shapes share. The vertical report adds @Export to them and runs whichever procedure the caller
 * names, and the Torveza variant fixes that name to Proc_TA_RptMonthlyAttendance. The horizontal
 * report runs Proc_TA_RptMonthlyAttendanceDetail without @Export, while the e-mail schedule and
 * company header lookups each take a single id.
 */
using System;
using System.Collections;
using System.Data;

/// <summary>The Monthly Attendance report's procedures.</summary>
public partial class GetReports
{
    private static Hashtable MonthlyAttendanceFilters(string minWorkHours, string fromDate, string toDate, string employeeName, string level,
        string employeeId, int category, int type, string userGroupName, string gradeLevel, string swipeCard, int parentId,
        int designation, string gender, int shift, int dataLoading, long empAutoId)
    {
        Hashtable p = new Hashtable();
        p.Add("@MinWorkHours", minWorkHours);
        p.Add("@fromDat", fromDate);
        p.Add("@ToDat", toDate);
        p.Add("@EmployeeName", employeeName);
        p.Add("@LevelID", level);
        p.Add("@EmployeeId", employeeId);
        p.Add("@employeeCategory", category);
        p.Add("@employeeType", type);
        p.Add("@UserGroupName", userGroupName);
        p.Add("@GradeLevel", gradeLevel);
        p.Add("@EmpSwipeCard", swipeCard);
        p.Add("@ParentId", parentId);
        p.Add("@DesignationID", designation);
        p.Add("@Gender", gender);
        p.Add("@shift", shift);
        p.Add("@DataLoading", dataLoading);
        p.Add("@EmpAutoId", empAutoId);
        return p;
    }

    /// <summary>The vertical (or break hours) report from the named procedure.</summary>
    public DataSet SelectMonthlyAttendanceReport(string procedure, string minWorkHours, string fromDate, string toDate, string employeeName,
        string level, string employeeId, int category, int type, string userGroupName, string gradeLevel, string swipeCard, int parentId,
        int designation, string gender, int shift, int dataLoading, long empAutoId, int export)
    {
        Hashtable p = MonthlyAttendanceFilters(minWorkHours, fromDate, toDate, employeeName, level, employeeId, category, type,
            userGroupName, gradeLevel, swipeCard, parentId, designation, gender, shift, dataLoading, empAutoId);
        // @Export goes only to the vertical procedures; Hashtable.Add throws ArgumentException on
        // a key the table already holds, and the filter builder never adds this one.
        p.Add("@Export", export);
        return GetDataSet(procedure, p);
    }

    /// <summary>The vertical report of the Torveza package: the same rows, its extra columns shown by the page.</summary>
    public DataSet SelectMonthlyAttendance_Torveza(string minWorkHours, string fromDate, string toDate, string employeeName, string level,
        string employeeId, int category, int type, string userGroupName, string gradeLevel, string swipeCard, int parentId,
        int designation, string gender, int shift, int dataLoading, long empAutoId, int export)
    {
        // Runs the general vertical procedure with every argument passed through unchanged.
        return SelectMonthlyAttendanceReport("Proc_TA_RptMonthlyAttendance", minWorkHours, fromDate, toDate, employeeName, level, employeeId,
            category, type, userGroupName, gradeLevel, swipeCard, parentId, designation, gender, shift, dataLoading, empAutoId, export);
    }

    /// <summary>The horizontal report: a row per employee with the Attn_Day1..LateIn_Day31 columns.</summary>
    public DataSet SelectMonthlyAttendanceDetailReport(string minWorkHours, string fromDate, string toDate, string employeeName, string level,
        string employeeId, int category, int type, string userGroupName, string gradeLevel, string swipeCard, int parentId,
        int designation, string gender, int shift, int dataLoading, int empAutoId)
    {
        // empAutoId is an int here and widens to the long the filter builder takes; no @Export is
        // added for this procedure.
        return GetDataSet("Proc_TA_RptMonthlyAttendanceDetail", MonthlyAttendanceFilters(minWorkHours, fromDate, toDate, employeeName, level,
            employeeId, category, type, userGroupName, gradeLevel, swipeCard, parentId, designation, gender, shift, dataLoading, empAutoId));
    }

    /// <summary>The filters of an e-mail schedule (table 0) and its report type (table 1).</summary>
    public DataSet GetEmailSchedulerFilterDetails(int scheduleId)
    {
        Hashtable p = new Hashtable();
        p.Add("@ScheduleId", scheduleId);
        return GetDataSet("Proc_TA_GetEmailSchedulerFilterDetails", p);
    }

    /// <summary>The company name heading the reports of an organisation level.</summary>
    public DataTable getHeader(int parentLevelId)
    {
        Hashtable p = new Hashtable();
        p.Add("@ParentLevelId", parentLevelId);
        // Only the first result set is returned; a procedure that returned none would make
        // Tables[0] throw IndexOutOfRangeException.
        return GetDataSet("Proc_TA_GetCompanyHeader", p).Tables[0];
    }
}
