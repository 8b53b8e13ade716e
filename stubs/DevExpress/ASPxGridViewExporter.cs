// Stand-in for DevExpress ASPxGridViewExporter v14.2 (DevExpress.Web.v14.2.dll): writes the grid named by
// GridViewID (its visible columns under their captions, then all the rows it shows after filtering, group rows
// expanded, in order) to the response as xlsx (NPOI), csv or pdf (a plain text table written here:
// no PDF package is served). Own code; renders nothing on the page.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using NPOI.SS.UserModel;

namespace DevExpress.Web
{
    public class ASPxGridViewExporter : WebControl
    {
        class XRow { public bool Group; public string[] Text; public object[] Value; }

        public string GridViewID { get; set; } = "";
        public string FileName { get; set; } = "";
        public bool Landscape { get; set; }
        public int LeftMargin { get; set; } = 50;
        public int RightMargin { get; set; } = 50;
        public int MaxColumnWidth { get; set; }
        public PaperKind PaperKind { get; set; } = PaperKind.Letter;
        /// <summary>
        /// The stub never reads ExportedRowType and always exports every row the grid shows, unlike
        /// DevExpress, which exports only the selected rows when this is set to Selected.
        /// </summary>
        public GridViewExportedRowType ExportedRowType { get; set; }

        protected override void Render(HtmlTextWriter writer) { }

        public void WriteXlsxToResponse() { Send(Excel(new NPOI.XSSF.UserModel.XSSFWorkbook()), "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"); }
        public void WriteCsvToResponse() { Send(Csv(), "csv", "text/csv"); }
        public void WritePdfToResponse() { Send(Pdf(), "pdf", "application/pdf"); }

        ASPxGridView Grid()
        {
            var g = NamingContainer.FindControl(GridViewID) as ASPxGridView ?? Find(Page, GridViewID);
            if (g == null) throw new InvalidOperationException("ASPxGridViewExporter: no ASPxGridView with ID '" + GridViewID + "'.");
            return g;
        }

        static ASPxGridView Find(Control root, string id)
        {
            foreach (Control c in root.Controls)
            {
                if (c.ID == id && c is ASPxGridView) return (ASPxGridView)c;
                var found = Find(c, id);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Header captions, then data rows (display text and raw value) and group rows (one text).</summary>
        List<XRow> Table(out string[] header)
        {
            var grid = Grid();
            grid.EnsureBound();
            var cols = grid.VisibleColumns();
            header = cols.Select(c => c.Title).ToArray();
            var rows = new List<XRow>();
            foreach (var r in grid.Rows(true))
            {
                if (r.Group) { rows.Add(new XRow { Group = true, Text = new[] { r.Text.Trim('\u00a0') } }); continue; }
                object[] values = cols.Select(c => ASPxGridView.Value(r.Item, c.FieldName)).ToArray();
                rows.Add(new XRow { Value = values, Text = cols.Select((c, i) => ASPxGridView.DisplayText(c, values[i])).ToArray() });
            }
            return rows;
        }

        void Send(byte[] data, string ext, string contentType)
        {
            var response = Page.Response;
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=" + (FileName != "" ? FileName : GridViewID) + "." + ext);
            response.BinaryWrite(data);
            response.End();
        }

        byte[] Excel(IWorkbook book)
        {
            string[] header;
            var rows = Table(out header);
            ISheet sheet = book.CreateSheet("Sheet1");
            IFont bold = book.CreateFont();
            bold.Boldweight = (short)FontBoldWeight.Bold;
            ICellStyle boldStyle = book.CreateCellStyle();
            boldStyle.SetFont(bold);
            IRow hr = sheet.CreateRow(0);
            for (int i = 0; i < header.Length; i++) { hr.CreateCell(i).SetCellValue(header[i]); hr.GetCell(i).CellStyle = boldStyle; }
            for (int n = 0; n < rows.Count; n++)
            {
                IRow xr = sheet.CreateRow(n + 1);
                if (rows[n].Group) { xr.CreateCell(0).SetCellValue(rows[n].Text[0]); xr.GetCell(0).CellStyle = boldStyle; continue; }
                for (int i = 0; i < header.Length; i++)
                {
                    object v = rows[n].Value[i];
                    bool number = v is int || v is long || v is short || v is decimal || v is double || v is float || v is byte;
                    if (number && Convert.ToString(v, CultureInfo.CurrentCulture) == rows[n].Text[i]) xr.CreateCell(i).SetCellValue(Convert.ToDouble(v));
                    else xr.CreateCell(i).SetCellValue(rows[n].Text[i]);
                }
            }
            for (int i = 0; i < header.Length; i++)
            {
                int chars = Math.Max(header[i].Length, rows.Where(r => !r.Group).Select(r => r.Text[i].Length).DefaultIfEmpty(0).Max()) + 2;
                int px = Math.Min(chars * 7, MaxColumnWidth > 0 ? MaxColumnWidth : 400);
                sheet.SetColumnWidth(i, Math.Min(255 * 256, px * 256 / 7));
            }
            using (var ms = new MemoryStream()) { book.Write(ms); return ms.ToArray(); }
        }

        byte[] Csv()
        {
            string[] header;
            var rows = Table(out header);
            Func<string, string> q = s => s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            var sb = new StringBuilder(string.Join(",", header.Select(q))).Append("\r\n");
            foreach (var r in rows.Where(r => !r.Group)) sb.Append(string.Join(",", r.Text.Select(q))).Append("\r\n");
            return new UTF8Encoding(false).GetBytes(sb.ToString());
        }

        /// <summary>PDF 1.4 with a text table in Helvetica 8 pt (header bold, repeated on every page).</summary>
        byte[] Pdf()
        {
            string[] header;
            var rows = Table(out header);
            double w = 612, h = 792;
            // Only Letter, A4 and A3 get their own page size here, and any other PaperKind is laid
            // out on Letter, unlike DevExpress, which uses the size of the chosen paper kind.
            if (PaperKind == PaperKind.A4) { w = 595; h = 842; }
            else if (PaperKind == PaperKind.A3) { w = 842; h = 1191; }
            if (Landscape) { double x = w; w = h; h = x; }
            double left = LeftMargin * 0.72, usable = w - left - RightMargin * 0.72, top = h - 36, bottom = 36;
            const double charW = 4.4, lineH = 11;
            double[] widths = header.Select((c, i) => Math.Min(60, Math.Max(c.Length, rows.Where(r => !r.Group).Select(r => r.Text[i].Length).DefaultIfEmpty(0).Max())) * charW + 8).ToArray();
            if (MaxColumnWidth > 0) widths = widths.Select(x => Math.Min(x, MaxColumnWidth * 0.75)).ToArray();
            double total = widths.Sum(), scale = total > usable ? usable / total : 1;
            widths = widths.Select(x => x * scale).ToArray();
            int perPage = Math.Max(1, (int)((top - bottom) / lineH) - 1);
            var pages = new List<string>();
            for (int start = 0; start == 0 || start < rows.Count; start += perPage)
            {
                var sb = new StringBuilder("BT\n");
                double y = top - lineH;
                Action<string[], string> line = (cells, font) =>
                {
                    double x = left;
                    for (int i = 0; i < cells.Length; i++)
                    {
                        double cw = cells.Length == 1 ? usable : widths[i];
                        string s = cells[i];
                        int max = Math.Max(1, (int)((cw - 4) / charW));
                        if (s.Length > max) s = s.Substring(0, Math.Max(0, max - 1)) + "~";
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} 8 Tf 1 0 0 1 {1:0.##} {2:0.##} Tm ({3}) Tj\n", font, x, y, PdfText(s));
                        x += cw;
                    }
                    y -= lineH;
                };
                line(header, "/F2");
                foreach (var r in rows.Skip(start).Take(perPage)) line(r.Text, r.Group ? "/F2" : "/F1");
                pages.Add(sb.Append("ET\n").ToString());
            }
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", w, h, 6 + 2 * i));
                objects.Add("<< /Length " + pages[i].Length + " >>\nstream\n" + pages[i] + "endstream");
            }
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var ms = new MemoryStream();
            Action<string> put = s => { byte[] b = latin1.GetBytes(s); ms.Write(b, 0, b.Length); };
            put("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objects.Count; i++) { offsets.Add(ms.Position); put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n"); }
            long xref = ms.Position;
            put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n")));
            put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }

        static string PdfText(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '(' || c == ')') sb.Append('\\').Append(c);
                else if (c < 32) sb.Append(' ');
                else sb.Append(c > 255 ? '?' : c);
            }
            return sb.ToString();
        }
    }
}
