// Stand-in for DevExpress ASPxGridView v14.2 (DevExpress.Web.v14.2.dll): a small working grid on ASP.NET's
// DataBoundControl that renders an HTML table. Own code, only the members the pages and their markup use.
//
// Supported markup (register: Assembly="DevExpress.Web.v14.2, Version=14.2.17.0, ..." Namespace="DevExpress.Web"):
// <dx:ASPxGridView ID runat AutoGenerateColumns KeyFieldName Width CssClass ClientInstanceName EnableViewState
//     DataSourceID OnCustomCallback OnHtmlRowCreated OnHtmlRowPrepared OnHtmlDataCellPrepared>
//   <Settings ShowFilterRow ShowHeaderFilterButton ShowTitlePanel VerticalScrollBarMode
//             VerticalScrollableHeight HorizontalScrollBarMode />   (scroll modes: Hidden | Visible | Auto)
//   <SettingsBehavior AllowSort AutoExpandAllGroups />
//   <SettingsPager PageSize Mode="ShowPager|ShowAllRecords" Visible />   (Visible="False" shows all rows)
//   <SettingsSearchPanel Visible />   <SettingsText Title EmptyDataRow />
//   <Styles CssFilePath><Header Wrap HorizontalAlign VerticalAlign CssClass /></Styles>
//   <Templates><EmptyDataRow>...</EmptyDataRow></Templates>
//   <Columns>
//     <dx:GridViewDataTextColumn FieldName Caption Name ReadOnly Width Visible VisibleIndex GroupIndex CssClass
//         FixedStyle="Left" ShowInCustomizationForm CellStyle-Wrap CellStyle-HorizontalAlign CellStyle-VerticalAlign
//         CellStyle-CssClass HeaderStyle-(same) PropertiesTextEdit-EncodeHtml PropertiesTextEdit-DisplayFormatString>
//       <PropertiesTextEdit EncodeHtml DisplayFormatString />   <DataItemTemplate>...</DataItemTemplate>
//       (template: Container.DataItem / VisibleIndex / KeyValue / Text, Eval("Field"))
//     <dx:GridViewDataDateColumn ... ><PropertiesDateEdit DisplayFormatString EditFormat EditFormatString /></...>
//   </Columns>
// </dx:ASPxGridView>
// <dx:ASPxGridViewExporter ID runat GridViewID FileName Landscape PaperKind LeftMargin RightMargin MaxColumnWidth />
// Client object (window[ClientInstanceName or ClientID]): PerformCallback(arg), a postback to the grid that
// raises CustomCallback with arg; ShowCustomizationWindow(), which opens the list of the ShowInCustomizationForm
// columns, where a check box shows or hides its column (a postback; the grid keeps it in its state).
// Groups keep the order in which their values first appear; group rows read "Caption: value".
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    [ParseChildren(true), PersistChildren(false), ToolboxData("<{0}:ASPxGridView runat=\"server\"></{0}:ASPxGridView>")]
    public class ASPxGridView : DataBoundControl, IPostBackEventHandler, INamingContainer
    {
        internal class GRow { public bool Group; public DataRowView Item; public string Text; public int VisibleIndex; }

        readonly StateItem st = new StateItem();
        readonly GridViewColumnCollection columns = new GridViewColumnCollection();
        readonly ASPxGridViewSettings settings = new ASPxGridViewSettings();
        readonly ASPxGridViewBehaviorSettings behavior = new ASPxGridViewBehaviorSettings();
        readonly ASPxGridViewPagerSettings pager = new ASPxGridViewPagerSettings();
        readonly ASPxGridViewSearchPanelSettings search = new ASPxGridViewSearchPanelSettings();
        readonly ASPxGridViewTextSettings text = new ASPxGridViewTextSettings();
        readonly GridViewStyles styles = new GridViewStyles();
        readonly GridViewTemplates gridTemplates = new GridViewTemplates();
        DataTable table;
        bool bound, building, customizing;
        object boundSource;
        string boundSourceId, builtSignature;
        int bindCount, pageCount;
        readonly Dictionary<int, List<GridViewDataItemTemplateContainer>> templates = new Dictionary<int, List<GridViewDataItemTemplateContainer>>();

        public ASPxGridView() { columns.Grid = this; behavior.Grid = this; }

        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewColumnCollection Columns => columns;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ASPxGridViewSettings Settings => settings;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ASPxGridViewBehaviorSettings SettingsBehavior => behavior;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ASPxGridViewPagerSettings SettingsPager => pager;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ASPxGridViewSearchPanelSettings SettingsSearchPanel => search;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ASPxGridViewTextSettings SettingsText => text;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewStyles Styles => styles;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewTemplates Templates => gridTemplates;

        public bool AutoGenerateColumns { get => st.G("ag", true); set => st.S("ag", value); }
        public string KeyFieldName { get => st.G("kf", ""); set => st.S("kf", value); }
        public string ClientInstanceName { get => st.G("ci", ""); set => st.S("ci", value); }
        public int PageIndex { get => st.G("pi", 0); set => st.S("pi", value); }
        public string FilterExpression { get => st.G("fe", ""); set => st.S("fe", value ?? ""); }
        public string SearchPanelFilter { get => st.G("sf", ""); set => st.S("sf", value ?? ""); }
        internal bool Expanded { get => st.G("ex", false); set => st.S("ex", value); }

        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxGridViewTableRowEventHandler HtmlRowPrepared;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;
        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;

        /// <summary>
        /// Both do nothing in this stub, whereas in DevExpress they suspend and then resume the
        /// grid's updates so that several changes apply as one.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void ExpandAll() { Expanded = true; }
        /// <summary>Clears sorting and grouping.</summary>
        public void ClearSort() { foreach (GridViewDataColumn c in columns.OfType<GridViewDataColumn>()) c.GroupIndex = -1; }
        /// <summary>Groups by the column after the groups already set; returns its group index.</summary>
        public int GroupBy(GridViewColumn column)
        {
            var c = column as GridViewDataColumn;
            if (c == null) return -1;
            if (c.GroupIndex < 0) c.GroupIndex = columns.OfType<GridViewDataColumn>().Count(x => x.GroupIndex >= 0);
            return c.GroupIndex;
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            if (!building) EnsureChildControls();
            List<GridViewDataItemTemplateContainer> list;
            if (!templates.TryGetValue(visibleIndex, out list)) return null;
            foreach (var c in list)
                if (column == null || c.Column == column) { Control found = c.FindControl(id); if (found != null) return found; }
            return null;
        }

        // ---- state ----
        StateItem[] Bags => new StateItem[] { st, settings, behavior, pager, search, text, styles, styles.Header };

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresControlState(this);
        }

        protected override object SaveControlState() =>
            new object[] { base.SaveControlState(), Bags.Select(b => (object)b.P).ToArray(), columns.Select(c => c.Save()).ToArray() };

        protected override void LoadControlState(object savedState)
        {
            var s = savedState as object[];
            if (s == null) return;
            base.LoadControlState(s[0]);
            var bags = Bags; var saved = (object[])s[1];
            for (int i = 0; i < bags.Length; i++) bags[i].P = (Hashtable)saved[i];
            var cols = (object[])s[2];
            for (int i = 0; i < cols.Length; i++)
            {
                var c = (object[])cols[i];
                if (i >= columns.Count)
                {
                    if ((int)c[0] == 0) break;
                    columns.Add((int)c[0] == 2 ? new GridViewDataDateColumn { Auto = true } : (GridViewColumn)new GridViewDataTextColumn { Auto = true });
                }
                columns[i].Load(c);
            }
        }

        // ---- binding ----
        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            table = ToTable(data);
            bound = true; bindCount++;
            boundSource = DataSource; boundSourceId = DataSourceID;
            if (AutoGenerateColumns && columns.All(c => c.Auto))
                foreach (DataColumn dc in table.Columns)
                    if (!columns.Any(c => c.Field == dc.ColumnName))
                        columns.Add(dc.DataType == typeof(DateTime) ? new GridViewDataDateColumn { Auto = true, FieldName = dc.ColumnName }
                            : (GridViewColumn)new GridViewDataTextColumn { Auto = true, FieldName = dc.ColumnName });
            ChildControlsCreated = false;
        }

        static DataTable ToTable(IEnumerable data)
        {
            var view = data as DataView;
            if (view != null) return view.ToTable();
            var t = new DataTable();
            if (data == null) return t;
            PropertyDescriptorCollection props = null;
            foreach (object o in data)
            {
                if (props == null)
                {
                    props = TypeDescriptor.GetProperties(o);
                    foreach (PropertyDescriptor p in props) t.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                }
                DataRow r = t.NewRow();
                foreach (PropertyDescriptor p in props) r[p.Name] = p.GetValue(o) ?? DBNull.Value;
                t.Rows.Add(r);
            }
            return t;
        }

        /// <summary>Binds once per request from DataSource or DataSourceID when the page did not call DataBind.</summary>
        internal void EnsureBound()
        {
            if (bound && (!ReferenceEquals(DataSource, boundSource) || DataSourceID != boundSourceId)) { bound = false; table = null; }
            if (!bound && (DataSource != null || DataSourceID != "")) DataBind();
        }

        internal static object Value(DataRowView row, string field) =>
            row != null && !string.IsNullOrEmpty(field) && row.DataView.Table.Columns.Contains(field) ? row[field] : null;

        internal static string DisplayText(GridViewDataColumn column, object value)
        {
            if (value == null || value is DBNull) return "";
            string f = column.Format;
            if (f == "") return Convert.ToString(value);
            if (f.Contains("{0")) return string.Format(f, value);
            var fv = value as IFormattable;
            return fv != null ? fv.ToString(f, null) : value.ToString();
        }

        /// <summary>Visible data columns in display order (grouped columns show in the group rows instead).</summary>
        internal List<GridViewDataColumn> VisibleColumns() =>
            columns.Select((c, i) => new { c = c as GridViewDataColumn, i })
                .Where(x => x.c != null && x.c.Visible && x.c.GroupIndex < 0)
                .OrderBy(x => x.c.VisibleIndex >= 0 ? x.c.VisibleIndex : x.i).ThenBy(x => x.i).Select(x => x.c).ToList();

        /// <summary>DevExpress criteria to DataView.RowFilter: Contains/StartsWith/EndsWith([F], 'x'), &&, ||, !=.</summary>
        static string RowFilter(string f)
        {
            // Only these three functions and the &&, || and != operators are rewritten. Other
            // DevExpress criteria functions, such as IsNullOrEmpty, reach RowFilter unchanged, and
            // when RowFilter rejects them Rows drops the whole filter, so every row shows.
            f = Regex.Replace(f, @"(Contains|StartsWith|EndsWith)\(\s*(\[[^\]]+\])\s*,\s*'((?:[^']|'')*)'\s*\)", m =>
                m.Groups[2].Value + " LIKE '" + (m.Groups[1].Value.ToLower() == "startswith" ? "" : "%")
                + Regex.Replace(m.Groups[3].Value, @"[\*%\[\]]", "[$0]") + (m.Groups[1].Value.ToLower() == "endswith" ? "" : "%") + "'",
                RegexOptions.IgnoreCase);
            return f.Replace("&&", " AND ").Replace("||", " OR ").Replace("!=", "<>");
        }

        /// <summary>The rows after FilterExpression and SearchPanelFilter, with group rows; all expanded when <paramref name="all"/>.</summary>
        internal List<GRow> Rows(bool all)
        {
            var result = new List<GRow>();
            if (table == null) return result;
            var view = new DataView(table);
            if (FilterExpression.Trim() != "")
                try { view.RowFilter = RowFilter(FilterExpression); } catch (Exception) { view.RowFilter = ""; }
            IEnumerable<DataRowView> items = view.Cast<DataRowView>();
            string s = SearchPanelFilter.Trim();
            if (s != "")
            {
                var cols = columns.OfType<GridViewDataColumn>().Where(c => c.Visible).ToList();
                items = items.Where(r => cols.Any(c => DisplayText(c, Value(r, c.FieldName)).IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            var groups = columns.OfType<GridViewDataColumn>().Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            Emit(items, 0, groups, all || Expanded, result);
            for (int i = 0; i < result.Count; i++) result[i].VisibleIndex = i;
            return result;
        }

        static void Emit(IEnumerable<DataRowView> items, int level, List<GridViewDataColumn> groups, bool expand, List<GRow> result)
        {
            if (level == groups.Count) { result.AddRange(items.Select(r => new GRow { Item = r })); return; }
            var c = groups[level];
            // Unlike DevExpress, which sorts the rows by each grouped column, this stub keeps the
            // groups and their rows in the data's order.
            foreach (var g in items.GroupBy(r => DisplayText(c, Value(r, c.FieldName))))
            {
                result.Add(new GRow { Group = true, Item = g.First(), Text = new string('\u00a0', level * 4) + c.Title + ": " + g.Key });
                // Group rows get no expand button here: their rows show only when ExpandAll has
                // set Expanded or Rows was asked for all of them, whereas DevExpress lets the user
                // expand and collapse each group row.
                if (expand) Emit(g, level + 1, groups, expand, result);
            }
        }

        // ---- control tree ----
        string Signature()
        {
            var sb = new StringBuilder().Append(bindCount).Append('|').Append(table == null);
            foreach (Hashtable h in Bags.Select(b => b.P).Concat(columns.SelectMany(c => new[] { c.P, c.CellStyle.P, c.HeaderStyle.P, c.Props?.P ?? new Hashtable() })))
                foreach (DictionaryEntry e in h) sb.Append(e.Key).Append('=').Append(e.Value).Append(';');
            return sb.ToString();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            ClearChildViewState();
            templates.Clear();
            EnsureBound();
            building = true;
            try { Build(); } finally { building = false; }
            builtSignature = Signature();
        }

        void Build()
        {
            var cols = VisibleColumns();
            var t = new Table { CssClass = "dxgvTable", GridLines = GridLines.Both, CellPadding = 3, EnableViewState = false };
            t.Style["border-collapse"] = "collapse";
            if (!Width.IsEmpty) t.Style["width"] = "100%";
            Controls.Add(t);
            var header = new TableHeaderRow { CssClass = "dxgvHeaderRow" };
            // No filter row or header filter button is built here, whatever ShowFilterRow and
            // ShowHeaderFilterButton hold, while DevExpress adds a filter row under the header and
            // filter buttons in its cells.
            t.Rows.Add(header);
            foreach (var c in cols)
            {
                // Header cells are plain text: a click does not sort, and nothing in this stub
                // sorts rows at all, while DevExpress sorts by a header click when sorting is
                // allowed.
                var th = new TableHeaderCell { Text = HttpUtility.HtmlEncode(c.Title), CssClass = "dxgvHeader" };
                // A declared width is also the column's least width: the table scrolls rather than squeeze it.
                if (!c.Width.IsEmpty) { th.Width = c.Width; th.Style["min-width"] = c.Width.ToString(); }
                styles.Header.ApplyTo(th);
                c.HeaderStyle.ApplyTo(th);
                Fix(th, c);
                header.Cells.Add(th);
            }
            var rows = Rows(false);
            int size = Math.Max(1, pager.PageSize);
            bool paged = pager.Visible && pager.Mode == GridViewPagerMode.ShowPager;
            pageCount = paged ? Math.Max(1, (rows.Count + size - 1) / size) : 1;
            if (PageIndex >= pageCount) PageIndex = pageCount - 1;
            if (PageIndex < 0) PageIndex = 0;
            if (paged) rows = rows.Skip(PageIndex * size).Take(size).ToList();
            if (rows.Count == 0)
            {
                var tr = new TableRow { CssClass = "dxgvEmptyDataRow" };
                t.Rows.Add(tr);
                var td = new TableCell { ColumnSpan = Math.Max(1, cols.Count), Text = HttpUtility.HtmlEncode(text.EmptyDataRow) };
                tr.Cells.Add(td);
                if (gridTemplates.EmptyDataRow != null)
                {
                    var box = new GridViewTemplateContainer { ID = "empty" };
                    gridTemplates.EmptyDataRow.InstantiateIn(box);
                    td.Controls.Add(box);
                    box.DataBind();
                }
            }
            foreach (var r in rows)
            {
                var tr = new TableRow { CssClass = r.Group ? "dxgvGroupRow" : "dxgvDataRow" };
                t.Rows.Add(tr);
                object key = Value(r.Item, KeyFieldName);
                if (r.Group)
                {
                    tr.Cells.Add(new TableCell { ColumnSpan = Math.Max(1, cols.Count), Text = "<b>" + HttpUtility.HtmlEncode(r.Text) + "</b>" });
                    RaiseRow(HtmlRowCreated, GridViewRowType.Group, r, tr, key);
                    RaiseRow(HtmlRowPrepared, GridViewRowType.Group, r, tr, key);
                    continue;
                }
                foreach (var c in cols)
                {
                    var td = new TableCell { CssClass = ("dxgv " + c.CssClass).Trim() };
                    tr.Cells.Add(td);
                    string shown = DisplayText(c, Value(r.Item, c.FieldName));
                    if (c.DataItemTemplate != null)
                    {
                        var box = new GridViewDataItemTemplateContainer
                        { ID = "r" + r.VisibleIndex + "c" + columns.IndexOf(c), DataItem = r.Item, VisibleIndex = r.VisibleIndex, KeyValue = key, Text = shown, Column = c };
                        c.DataItemTemplate.InstantiateIn(box);
                        td.Controls.Add(box);
                        box.DataBind();
                        if (!templates.ContainsKey(r.VisibleIndex)) templates[r.VisibleIndex] = new List<GridViewDataItemTemplateContainer>();
                        templates[r.VisibleIndex].Add(box);
                    }
                    else td.Text = shown == "" ? "&nbsp;" : c.Encode ? HttpUtility.HtmlEncode(shown) : shown;
                    c.CellStyle.ApplyTo(td);
                    Fix(td, c);
                }
                RaiseRow(HtmlRowCreated, GridViewRowType.Data, r, tr, key);
                if (HtmlDataCellPrepared != null)
                    for (int i = 0; i < cols.Count; i++)
                        HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs(cols[i], r.VisibleIndex, tr.Cells[i], r.Item, key));
                RaiseRow(HtmlRowPrepared, GridViewRowType.Data, r, tr, key);
            }
        }

        /// <summary>A pinned cell sticks where it stands; the client script sets its left from the header cell's place.</summary>
        static void Fix(TableCell cell, GridViewDataColumn c)
        {
            if (c.FixedStyle != GridViewColumnFixedStyle.Left) return;
            cell.CssClass = (cell.CssClass + " dxgvFixed").Trim();
            cell.Style["position"] = "sticky";
            cell.Style["z-index"] = "1";
            if (cell.BackColor.IsEmpty) cell.Style["background-color"] = "#fff";
        }

        void RaiseRow(ASPxGridViewTableRowEventHandler handler, GridViewRowType type, GRow r, TableRow tr, object key)
        {
            if (handler != null) handler(this, new ASPxGridViewTableRowEventArgs(type, r.VisibleIndex, tr, r.Item, key));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureBound();
            if (builtSignature != Signature()) ChildControlsCreated = false;
            EnsureChildControls();
            Page.ClientScript.GetPostBackEventReference(this, "");
            string uid = HttpUtility.JavaScriptStringEncode(UniqueID), name = ClientInstanceName != "" ? ClientInstanceName : ClientID;
            // PerformCallback here does a full page postback that raises CustomCallback in
            // RaisePostBackEvent, whereas DevExpress sends a callback that refreshes only the grid
            // without posting the page.
            string script = "window['" + HttpUtility.JavaScriptStringEncode(name) + "']={PerformCallback:function(a){__doPostBack('" + uid
                + "','C'+(a==null?'':a));},ShowCustomizationWindow:function(){document.getElementById('" + ClientID + "_cw').style.display='block';}};"
                // Each pinned cell sticks at the place of its header cell, so it covers no other column.
                + "(function(){var g=document.getElementById('" + ClientID + "'),t=g&&g.getElementsByTagName('table')[0],l=[];if(!t)return;var x=t.getBoundingClientRect().left;"
                + "for(var i=0;i<t.rows[0].cells.length;i++)l.push(t.rows[0].cells[i].getBoundingClientRect().left-x);"
                + "for(var r=0;r<t.rows.length;r++)for(var i=0;i<t.rows[r].cells.length;i++){var c=t.rows[r].cells[i];"
                + "if(/\\bdxgvFixed\\b/.test(c.className))c.style.left=l[i]+'px';}})();";
            if (ScriptManager.GetCurrent(Page) != null) ScriptManager.RegisterStartupScript(this, typeof(ASPxGridView), ClientID, script, true);
            else Page.ClientScript.RegisterStartupScript(typeof(ASPxGridView), ClientID, script, true);
        }

        /// <summary>
        /// Paging, searching and showing or hiding columns also arrive here as full postbacks,
        /// where DevExpress uses grid callbacks.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            string arg = eventArgument ?? "", rest = arg.Length > 0 ? arg.Substring(1) : "";
            int page;
            if (arg.StartsWith("P") && int.TryParse(rest, out page)) PageIndex = page;
            else if (arg.StartsWith("S")) { SearchPanelFilter = rest; PageIndex = 0; }
            else if (arg.StartsWith("V") && rest.Contains(":")) { columns[int.Parse(rest.Split(':')[0])].Visible = rest.EndsWith(":1"); customizing = true; }
            else if (arg.StartsWith("C") && CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(rest));
        }

        protected override void Render(HtmlTextWriter w)
        {
            EnsureChildControls();
            w.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            w.AddAttribute(HtmlTextWriterAttribute.Class, ("dxgvControl " + CssClass).Trim());
            if (!Width.IsEmpty) w.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            w.RenderBeginTag(HtmlTextWriterTag.Div);
            if (styles.CssFilePath != "") w.Write("<link rel=\"stylesheet\" href=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(styles.CssFilePath)) + "\" />");
            if (settings.ShowTitlePanel && text.Title != "") w.Write("<div class=\"dxgvTitlePanel\">" + HttpUtility.HtmlEncode(text.Title) + "</div>");
            string uid = HttpUtility.JavaScriptStringEncode(UniqueID);
            if (search.Visible)
                w.Write("<div class=\"dxgvSearchPanel\"><input type=\"text\" placeholder=\"Enter text to search...\" value=\"" + HttpUtility.HtmlAttributeEncode(SearchPanelFilter)
                    + "\" onkeydown=\"if(event.keyCode==13){__doPostBack('" + uid + "','S'+this.value);return false;}\" /></div>");
            string scroll = (settings.HorizontalScrollBarMode == ScrollBarMode.Hidden ? "" : "overflow-x:" + (settings.HorizontalScrollBarMode == ScrollBarMode.Visible ? "scroll;" : "auto;"))
                + (settings.VerticalScrollBarMode == ScrollBarMode.Hidden ? "" : "overflow-y:" + (settings.VerticalScrollBarMode == ScrollBarMode.Visible ? "scroll;" : "auto;")
                + "max-height:" + settings.VerticalScrollableHeight + "px;");
            w.Write("<div class=\"dxgvCSD\"" + (scroll == "" ? "" : " style=\"" + scroll + "\"") + ">");
            RenderChildren(w);
            w.Write("</div>");
            // Customization window: a check box per column shown in it; a change posts back and stays open.
            w.Write("<div id=\"" + ClientID + "_cw\" class=\"dxgvCustWindow\" style=\"display:" + (customizing ? "block" : "none")
                + ";position:fixed;top:80px;right:20px;z-index:10;max-height:70%;overflow-y:auto;background:#fff;border:1px solid #999;padding:6px 10px\">"
                + "<b>Columns</b> <a href=\"#\" onclick=\"this.parentNode.style.display='none';return false;\">&times;</a>");
            for (int i = 0; i < columns.Count; i++)
                if (columns[i].ShowInCustomizationForm)
                    w.Write("<label style=\"display:block;font-weight:normal\"><input type=\"checkbox\"" + (columns[i].Visible ? " checked=\"checked\"" : "")
                        + " onclick=\"__doPostBack('" + uid + "','V" + i + ":'+(this.checked?1:0))\" /> " + HttpUtility.HtmlEncode(columns[i].Title) + "</label>");
            w.Write("</div>");
            if (pageCount > 1)
            {
                w.Write("<div class=\"dxgvPager\">");
                int from = Math.Max(0, PageIndex - 5), to = Math.Min(pageCount - 1, PageIndex + 5);
                Action<int, string> link = (i, label) => w.Write(i == PageIndex ? " <b>" + label + "</b>"
                    : " <a href=\"javascript:__doPostBack('" + uid + "','P" + i + "')\">" + label + "</a>");
                if (from > 0) link(0, "&laquo;");
                for (int i = from; i <= to; i++) link(i, (i + 1).ToString());
                if (to < pageCount - 1) link(pageCount - 1, "&raquo;");
                w.Write("</div>");
            }
            w.RenderEndTag();
        }
    }
}
