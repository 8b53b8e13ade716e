<%@ Page Language="C#" AutoEventWireup="true" Inherits="Base.BasePage" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="NPOI.HSSF.UserModel" %>
<%@ Import Namespace="NPOI.SS.UserModel" %>
<script runat="server">
    // Writes the rows the report page left in Session["Export_ExcelData"] as an .xls file: a title line
    // with ReportName and the period (FrmDate, toDate), the column names, then the rows.
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);
        DataSet ds = Session["Export_ExcelData"] as DataSet;
        if (ds == null || ds.Tables.Count == 0) { Response.Write("There is no record"); return; }
        DataTable table = ds.Tables[0];
        string name = Convert.ToString(Request.QueryString["ReportName"]);
        HSSFWorkbook book = new HSSFWorkbook();
        ISheet sheet = book.CreateSheet(name == "" ? "Report" : name);
        sheet.CreateRow(0).CreateCell(0).SetCellValue(name + " From - " + Request.QueryString["FrmDate"] + " To - " + Request.QueryString["toDate"]);
        IRow header = sheet.CreateRow(2);
        for (int c = 0; c < table.Columns.Count; c++) { header.CreateCell(c).SetCellValue(table.Columns[c].ColumnName); }
        for (int r = 0; r < table.Rows.Count; r++)
        {
            IRow row = sheet.CreateRow(r + 3);
            for (int c = 0; c < table.Columns.Count; c++)
            {
                object v = table.Rows[r][c];
                row.CreateCell(c).SetCellValue(v is DateTime ? ((DateTime)v).ToString("dd/MM/yyyy") : Convert.ToString(v));
            }
        }
        using (MemoryStream stream = new MemoryStream())
        {
            book.Write(stream);
            Response.Clear();
            Response.ContentType = "application/vnd.ms-excel";
            Response.AddHeader("Content-Disposition", "attachment;filename=" + (name == "" ? "Report" : name).Replace(" ", "") + ".xls");
            Response.BinaryWrite(stream.ToArray());
            Response.End();
        }
    }
</script>
