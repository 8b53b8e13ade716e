<%@ Page Language="C#" AutoEventWireup="true" Inherits="Base.BasePage" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    // Shows the rows the report page left in the session for ReportName, under the period it passes.
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        string name = Convert.ToString(Request.QueryString["ReportName"]);
        string key = name == "MonthlyAttendanceDetail" ? "MonthlyAttendanceHorizontal" : name == "MonthlyAttendanceBreakHours" ? "MonthlyAttendanceBreakHours" : "MonthlyAttendanceVertical";
        litTitle.Text = HttpUtility.HtmlEncode(name + " " + Request.QueryString["dtFrom"] + " - " + Request.QueryString["dtTo"]);
        DataSet ds = Session[key] as DataSet;
        if (ds != null && ds.Tables.Count > 0) { gvReport.DataSource = ds.Tables[0]; gvReport.DataBind(); }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Report</title></head>
<body>
    <form id="form1" runat="server">
        <h3><asp:Literal ID="litTitle" runat="server" /></h3>
        <asp:GridView ID="gvReport" runat="server" EmptyDataText="There is no record" />
    </form>
</body>
</html>
