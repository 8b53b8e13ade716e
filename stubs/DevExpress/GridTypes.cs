// Stand-in for DevExpress ASPxGridView v14.2 (DevExpress.Web.v14.2.dll): the column, settings, style,
// enum, template container and event argument types that the pages and their markup name. Own code on
// System.Web; every property lives in a StateItem bag so the grid keeps it in its control state.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

[assembly: System.Reflection.AssemblyVersion("14.2.17.0")]

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Web
{
    using DevExpress.Utils;

    /// <summary>
    /// This stub's enum has only five row types. DevExpress GridViewRowType also names others, such
    /// as Filter, EditForm, InlineEdit and Detail, so code using those will not compile against
    /// this stub.
    /// </summary>
    public enum GridViewRowType { Data, Group, EmptyDataRow, Header, Footer }
    public enum ScrollBarMode { Hidden, Visible, Auto }
    public enum GridViewColumnFixedStyle { None, Left }
    public enum EditFormat { Date, DateTime, Time, Custom }
    public enum GridViewExportedRowType { All, Selected }
    public enum GridViewPagerMode { ShowPager, ShowAllRecords }

    /// <summary>Property bag; the grid saves every bag in its control state.</summary>
    public class StateItem
    {
        internal Hashtable P = new Hashtable();
        internal T G<T>(string key, T def) { object o = P[key]; return o == null ? def : (T)o; }
        internal void S(string key, object value) { P[key] = value; }
    }

    public class GridViewCellStyle : StateItem
    {
        public DefaultBoolean Wrap { get => G("w", DefaultBoolean.Default); set => S("w", value); }
        public HorizontalAlign HorizontalAlign { get => G("h", HorizontalAlign.NotSet); set => S("h", value); }
        public VerticalAlign VerticalAlign { get => G("v", VerticalAlign.NotSet); set => S("v", value); }
        public string CssClass { get => G("c", ""); set => S("c", value); }

        internal void ApplyTo(TableCell cell)
        {
            if (Wrap != DefaultBoolean.Default) cell.Style["white-space"] = Wrap == DefaultBoolean.True ? "normal" : "nowrap";
            if (HorizontalAlign != HorizontalAlign.NotSet) cell.HorizontalAlign = HorizontalAlign;
            if (VerticalAlign != VerticalAlign.NotSet) cell.VerticalAlign = VerticalAlign;
            if (CssClass != "") cell.CssClass = (cell.CssClass + " " + CssClass).Trim();
        }
    }

    public class GridViewHeaderStyle : GridViewCellStyle { }

    public class GridViewStyles : StateItem
    {
        readonly GridViewHeaderStyle header = new GridViewHeaderStyle();
        public string CssFilePath { get => G("css", ""); set => S("css", value); }
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewHeaderStyle Header => header;
    }

    public class ASPxGridViewSettings : StateItem
    {
        public bool ShowFilterRow { get => G("fr", false); set => S("fr", value); }
        public bool ShowHeaderFilterButton { get => G("hf", false); set => S("hf", value); }
        public bool ShowTitlePanel { get => G("tp", false); set => S("tp", value); }
        public ScrollBarMode VerticalScrollBarMode { get => G("vs", ScrollBarMode.Hidden); set => S("vs", value); }
        public int VerticalScrollableHeight { get => G("vh", 200); set => S("vh", value); }
        public ScrollBarMode HorizontalScrollBarMode { get => G("hs", ScrollBarMode.Hidden); set => S("hs", value); }
    }

    public class ASPxGridViewBehaviorSettings : StateItem
    {
        internal ASPxGridView Grid;
        public bool AllowSort { get => G("as", true); set => S("as", value); }
        /// <summary>Setting it also expands (true) or collapses (false) all groups.</summary>
        public bool AutoExpandAllGroups
        {
            get => G("ae", false);
            set { S("ae", value); if (Grid != null) Grid.Expanded = value; }
        }
    }

    public class ASPxGridViewPagerSettings : StateItem
    {
        public int PageSize { get => G("ps", 10); set => S("ps", value); }
        public GridViewPagerMode Mode { get => G("m", GridViewPagerMode.ShowPager); set => S("m", value); }
        /// <summary>A hidden pager shows all rows (the pages that hide it want one scrolling list).</summary>
        public bool Visible { get => G("v", true); set => S("v", value); }
    }

    public class ASPxGridViewSearchPanelSettings : StateItem
    {
        public bool Visible { get => G("v", false); set => S("v", value); }
    }

    public class ASPxGridViewTextSettings : StateItem
    {
        public string Title { get => G("t", ""); set => S("t", value); }
        public string EmptyDataRow { get => G("e", "No data to display"); set => S("e", value); }
    }

    public class TextBoxProperties : StateItem
    {
        public bool EncodeHtml { get => G("eh", true); set => S("eh", value); }
        public string DisplayFormatString { get => G("df", ""); set => S("df", value); }
    }

    public class DateEditProperties : StateItem
    {
        public string DisplayFormatString { get => G("df", ""); set => S("df", value); }
        public EditFormat EditFormat { get => G("ef", EditFormat.Date); set => S("ef", value); }
        public string EditFormatString { get => G("es", ""); set => S("es", value); }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class GridViewColumn : StateItem
    {
        internal ASPxGridView Grid;
        internal bool Auto;
        readonly GridViewCellStyle cellStyle = new GridViewCellStyle();
        readonly GridViewHeaderStyle headerStyle = new GridViewHeaderStyle();

        public string Name { get => G("n", ""); set => S("n", value); }
        public string Caption { get => G("c", ""); set => S("c", value); }
        public string CssClass { get => G("css", ""); set => S("css", value); }
        /// <summary>Showing a column whose VisibleIndex is -1 puts it back at its place in Columns.</summary>
        public bool Visible
        {
            get => G("v", true);
            set { S("v", value); if (value && VisibleIndex < 0) P.Remove("vi"); }
        }
        /// <summary>Order of the visible columns; -1 also hides the column.</summary>
        public int VisibleIndex
        {
            get => G("vi", -1);
            set { S("vi", value); if (value < 0) S("v", false); }
        }
        public Unit Width { get => G("wd", Unit.Empty); set => S("wd", value); }
        public GridViewColumnFixedStyle FixedStyle { get => G("fx", GridViewColumnFixedStyle.None); set => S("fx", value); }
        public bool ShowInCustomizationForm { get => G("sc", true); set => S("sc", value); }
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewCellStyle CellStyle => cellStyle;
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridViewHeaderStyle HeaderStyle => headerStyle;

        internal virtual string Field => "";
        internal virtual StateItem Props => null;
        /// <summary>Caption, else the field name split into words ("EmployeeId", "EMPLOYEE_ID").</summary>
        internal string Title
        {
            get
            {
                if (Caption != "") return Caption;
                var sb = new StringBuilder();
                string f = Field;
                for (int i = 0; i < f.Length; i++)
                {
                    if (f[i] == '_') { sb.Append(' '); continue; }
                    if (i > 0 && char.IsUpper(f[i]) && char.IsLower(f[i - 1])) sb.Append(' ');
                    sb.Append(i == 0 ? char.ToUpperInvariant(f[i]) : f[i]);
                }
                return sb.ToString();
            }
        }

        internal object Save() => new object[] { Auto ? (this is GridViewDataDateColumn ? 2 : 1) : 0, P, cellStyle.P, headerStyle.P, Props?.P };
        internal void Load(object[] s)
        {
            P = (Hashtable)s[1]; cellStyle.P = (Hashtable)s[2]; headerStyle.P = (Hashtable)s[3];
            if (Props != null && s[4] != null) Props.P = (Hashtable)s[4];
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get => G("f", ""); set => S("f", value); }
        public bool ReadOnly { get => G("ro", false); set => S("ro", value); }
        public int GroupIndex { get => G("gi", -1); set => S("gi", value); }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer)), Browsable(false)]
        public ITemplate DataItemTemplate { get; set; }
        internal override string Field => FieldName;
        internal virtual string Format => "";
        internal virtual bool Encode => true;
    }

    public class GridViewDataTextColumn : GridViewDataColumn
    {
        readonly TextBoxProperties props = new TextBoxProperties();
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TextBoxProperties PropertiesTextEdit => props;
        internal override StateItem Props => props;
        internal override string Format => props.DisplayFormatString;
        internal override bool Encode => props.EncodeHtml;
    }

    public class GridViewDataDateColumn : GridViewDataColumn
    {
        readonly DateEditProperties props = new DateEditProperties();
        [PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DateEditProperties PropertiesDateEdit => props;
        internal override StateItem Props => props;
        internal override string Format => props.DisplayFormatString == "" ? "d" : props.DisplayFormatString;
    }

    /// <summary>Columns by index, or by name, field name or caption (exact, then ignoring case).</summary>
    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        internal ASPxGridView Grid;
        public GridViewColumn this[string name]
        {
            get
            {
                foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                    foreach (GridViewColumn c in this)
                        if (string.Equals(c.Name, name, cmp) || string.Equals(c.Field, name, cmp) || string.Equals(c.Title, name, cmp)) return c;
                return null;
            }
        }
        protected override void InsertItem(int index, GridViewColumn item) { item.Grid = Grid; base.InsertItem(index, item); }
    }

    /// <summary>Naming container of one DataItemTemplate cell; Eval reads the row's DataRowView.</summary>
    public class GridViewDataItemTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public object DataItem { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public object KeyValue { get; internal set; }
        public string Text { get; internal set; }
        public GridViewDataColumn Column { get; internal set; }
        int IDataItemContainer.DataItemIndex => VisibleIndex;
        int IDataItemContainer.DisplayIndex => VisibleIndex;
    }

    /// <summary>Grid templates: EmptyDataRow is shown in the grid's empty row.</summary>
    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer)), Browsable(false)]
        public ITemplate EmptyDataRow { get; set; }
    }

    public class GridViewTemplateContainer : Control, INamingContainer { }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        readonly System.Data.DataRowView item;
        internal ASPxGridViewTableRowEventArgs(GridViewRowType type, int visibleIndex, TableRow row, System.Data.DataRowView item, object key)
        { RowType = type; VisibleIndex = visibleIndex; Row = row; this.item = item; KeyValue = key; }
        public GridViewRowType RowType { get; }
        public int VisibleIndex { get; }
        public TableRow Row { get; }
        public object KeyValue { get; }
        public object GetValue(string fieldName) => ASPxGridView.Value(item, fieldName);
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        readonly System.Data.DataRowView item;
        internal ASPxGridViewTableDataCellEventArgs(GridViewDataColumn column, int visibleIndex, TableCell cell, System.Data.DataRowView item, object key)
        { DataColumn = column; VisibleIndex = visibleIndex; Cell = cell; this.item = item; KeyValue = key; }
        public GridViewDataColumn DataColumn { get; }
        public int VisibleIndex { get; }
        public TableCell Cell { get; }
        public object KeyValue { get; }
        public object CellValue => ASPxGridView.Value(item, DataColumn.FieldName);
        public object GetValue(string fieldName) => ASPxGridView.Value(item, fieldName);
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; }
    }

    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);
    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);
    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);
}
