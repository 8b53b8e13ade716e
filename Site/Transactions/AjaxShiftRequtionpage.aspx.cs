/*
 * Returns the session employee's details, fetched through the shift allocation data object, as an
 * XML response instead of rendering the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;

public partial class Transactions_AjaxShiftRequtionpage : System.Web.UI.Page
{
  
    ShiftAllocationEvendata ObjShift = new ShiftAllocationEvendata();

    protected void Page_Load(object sender, EventArgs e)
    {
        DataSet ds = new DataSet();
            // With no employee id in session, nothing is written and normal page rendering
            // continues.
            if (Session["EmpAutoID"] == null) return;
            int empAutoId = Convert.ToInt32(Session["EmpAutoID"]);
            ds = ObjShift.SelectEmployeeDetails(empAutoId);
            Response.ContentType = "text/xml";
            Response.Write(ds.GetXml());
            ds.Dispose();
            // Ends the response so no page markup follows the XML.
            Response.End();
    }
}
