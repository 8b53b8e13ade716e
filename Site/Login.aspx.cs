/*
 * On the sign-in button, looks up the trimmed user name and the password through
 * Proc_TA_UserLogin. With no row it shows a message and leaves the session as it was; with a row
 * it copies that row's columns into the session keys the other pages read and then redirects.
 */
using System;
using System.Collections;
using System.Data;
using System.Web.UI;

/// <summary>Sign in: checks the user against the users table and fills the session the pages read.</summary>
public partial class Login : Page
{
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        Hashtable parameters = new Hashtable();
        parameters.Add("@UserName", txtUserName.Text.Trim());
        // The password is sent as typed, not trimmed like the user name.
        parameters.Add("@Password", txtPassword.Text);
        DataTable user = GetReports.GetDataSet("Proc_TA_UserLogin", parameters).Tables[0];
        if (user.Rows.Count == 0)
        {
            lblMessage.Text = "The user name or password is not correct.";
            return;
        }
        DataRow row = user.Rows[0];
        // userGroup_Id is the key BasePage.Page_Load and EmployeeService test for a signed-in
        // user.
        Session["userGroup_Id"] = row["userGroup_Id"];
        Session["UserGroupName"] = row["UserGroupName"];
        Session["EmpAutoID"] = row["EmpAutoID"];
        Session["EmployeeCodeId"] = row["EmployeeCode"];
        Session["IDateFormat"] = row["IDateFormat"];
        Session["MDateFormat"] = row["MDateFormat"];
        Session["ITimeFormat"] = row["ITimeFormat"];
        Session["Session_ActiveLanguage"] = row["ActiveLanguage"];
        Session["SiteMapProvider"] = row["SiteMapProvider"];
        Session["GridCSS"] = row["GridCSS"];
        Session["packageID"] = row["PackageId"];
        Session["LevelRights"] = row["LevelRights"];
        Session["GradeLevel"] = row["GradeLevel"];
        Session["parentLevelId"] = row["ParentLevelId"];
        Session["ReportsBasedOn"] = row["ReportsBasedOn"];
        Session["HasSpecialRights"] = row["HasSpecialRights"];
        Session["IndividualUsers"] = row["IsIndividual"];
        // Only a ReturnUrl that begins with "/" is followed, such as the encoded Request.RawUrl
        // that BasePage sends (for example /Reports/X.aspx); any other value, or none, lands on
        // the monthly attendance report.
        string returnUrl = Request.QueryString["ReturnUrl"];
        Response.Redirect(!string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith("/") ? returnUrl : "~/Reports/TA_UI_Report_MonthlyAttendance.aspx");
    }
}
