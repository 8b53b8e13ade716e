using System;
using System.Collections;
using System.Web.UI.WebControls;

/// <summary>
/// Code of UserControls/TA_uc_OrganizationLevels.ascx (kept in App_Code so pages compiled with Src= know the
/// type): picks an organisation level and keeps it in Session["parentLevelId"] (0 = all levels).
/// </summary>
public class UserControls_TA_uc_OrganizationLevels : System.Web.UI.UserControl
{
    protected DropDownList ddlOrganizationLevel;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack) { return; }
        ddlOrganizationLevel.DataSource = GetReports.GetDataSet("Proc_TA_SelectOrganizationLevels", new Hashtable());
        ddlOrganizationLevel.DataTextField = "LevelName";
        ddlOrganizationLevel.DataValueField = "LevelId";
        ddlOrganizationLevel.DataBind();
    }

    protected void ddlOrganizationLevel_SelectedIndexChanged(object sender, EventArgs e)
    {
        Session["parentLevelId"] = ddlOrganizationLevel.SelectedValue;
    }
}
