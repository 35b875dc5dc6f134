// Stand-in for the DevExpress data grid (DevExpress.XtraGrid and its Views, Columns namespaces): the members the program calls; GridControl shows its main view in a plain virtual-mode DataGridView (no group rows, no in-grid filtering).
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Data
{
    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);
    public class CustomSummaryEventArgs : EventArgs
    {
        public CustomSummaryProcess SummaryProcess { get; internal set; }
        public object Item { get; internal set; }
        public object Row { get; internal set; }
        public int RowHandle { get; internal set; }
        public object FieldValue { get; internal set; }
        public object TotalValue { get; set; }
    }
}

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridSummaryItem
    {
        public GridSummaryItem() { }
        public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) =>
            (SummaryType, FieldName, DisplayFormat) = (summaryType, fieldName, displayFormat);
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; } = "";
        public string DisplayFormat { get; set; } = "";
        public object SummaryValue { get; internal set; }
        public string GetDisplayText(object value) =>
            value is null ? "" : string.IsNullOrEmpty(DisplayFormat) ? Convert.ToString(value) : string.Format(DisplayFormat, value);
    }
    public class GridColumnSummaryItem : GridSummaryItem
    {
        public GridColumnSummaryItem() { }
        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) : base(summaryType, fieldName, displayFormat) { }
    }
    public class GridColumnSummaryItemCollection : ObservableCollection<GridColumnSummaryItem>
    {
        public GridColumnSummaryItem Add(SummaryItemType type, string fieldName, string displayFormat = "")
        {
            var item = new GridColumnSummaryItem(type, fieldName, displayFormat);
            Add(item);
            return item;
        }
    }

    /// <summary>Hosts its main view; the rows are drawn by an inner DataGridView in virtual mode.</summary>
    public class GridControl : Control, ISupportInitialize
    {
        BaseView mainView;
        object dataSource;
        internal readonly DataGridView Grid = new()
        {
            Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, BorderStyle = BorderStyle.None,
            BackgroundColor = SystemColors.Window, AutoGenerateColumns = false, MultiSelect = false
        };
        internal readonly Label Footer = new() { Dock = DockStyle.Bottom, AutoSize = true, Visible = false, Padding = new Padding(4) };
        public GridControl()
        {
            Controls.Add(Grid);
            Controls.Add(Footer);
            Size = new Size(400, 200);
            ColumnView View() => mainView as ColumnView;
            Grid.CellValueNeeded += (_, e) => View()?.CellValueNeeded(e);
            Grid.CellValuePushed += (_, e) => View()?.CellValuePushed(e);
            Grid.CellFormatting += (_, e) => View()?.CellFormatting(e);
            Grid.CellPainting += (_, e) => View()?.CellPainting(e);
            Grid.ColumnHeaderMouseClick += (_, e) => View()?.HeaderClick(e.ColumnIndex);
            Grid.CurrentCellChanged += (_, _) => View()?.CurrentRowChanged();
            Grid.DoubleClick += (_, e) => { OnDoubleClick(e); mainView?.OnDoubleClick(e); };
            Grid.MouseDown += (_, e) => OnMouseDown(e);
            Grid.KeyDown += (_, e) => { OnKeyDown(e); mainView?.OnKeyDown(e); };
        }
        // Mono lays out the children of a plain Control only once they have handles. The view renders again then, so
        // options set after its controls were made (headers, indicator by the list controllers) show from the start.
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); BeginInvoke(new Action(() => { mainView?.RefreshData(); PerformLayout(); })); }
        public object DataSource
        {
            get => dataSource;
            set { dataSource = value; mainView?.OnDataSourceChanged(); DataSourceChanged?.Invoke(this, EventArgs.Empty); }
        }
        public event EventHandler DataSourceChanged;
        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value == null) return;
                value.GridControl = this;
                if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                value.OnDataSourceChanged();
            }
        }
        public List<BaseView> ViewCollection { get; } = [];
        /// <summary>
        /// The flag is stored but this stub shows no data navigator, unlike DevExpress, which docks
        /// a record navigator under the grid when it is true.
        /// </summary>
        public bool UseEmbeddedNavigator { get; set; }
        public void RefreshDataSource() => mainView?.RefreshData();
        public void BeginInit() { }
        public void EndInit() => mainView?.RefreshData();
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumnFilter { public bool AllowFilter { get; set; } = true; }
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridColumn
    {
        int visibleIndex = -1, sortIndex = -1, groupIndex = -1, width = 75;
        ColumnSortOrder sortOrder;
        string caption = "";
        public GridColumn() { }
        internal ColumnView OwnerView { get; set; }
        void Changed() => OwnerView?.RefreshData();
        public string Name { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string Caption { get => caption; set { caption = value ?? ""; Changed(); } }
        public string GetCaption() => caption.Length > 0 ? caption : FieldName;
        public int Width { get => width; set { width = value; Changed(); } }
        public int AbsoluteIndex
        {
            get => OwnerView?.Columns.IndexOf(this) ?? -1;
            set { var cols = OwnerView?.Columns; if (cols == null || value < 0 || value >= cols.Count) return; cols.Move(cols.IndexOf(this), value); }
        }
        public bool Visible { get => visibleIndex >= 0; set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; } }
        /// <summary>Position among the visible columns; setting it moves the column there and renumbers the others.</summary>
        public int VisibleIndex
        {
            get => visibleIndex;
            set
            {
                if (OwnerView == null) { visibleIndex = value; return; }
                var shown = OwnerView.Columns.Where(c => c.Visible && c != this).OrderBy(c => c.visibleIndex).ToList();
                if (value >= 0) shown.Insert(Math.Min(value, shown.Count), this); else visibleIndex = -1;
                for (int i = 0; i < shown.Count; i++) shown[i].visibleIndex = i;
                Changed();
            }
        }
        public ColumnSortOrder SortOrder
        {
            get => sortOrder;
            set
            {
                sortOrder = value;
                if (value == ColumnSortOrder.None) sortIndex = -1;
                else if (sortIndex < 0) sortIndex = (OwnerView?.Columns.Max(c => c.sortIndex) ?? -1) + 1;
                Changed();
            }
        }
        public int SortIndex
        {
            get => sortIndex;
            set { sortIndex = value; if (value < 0) sortOrder = ColumnSortOrder.None; else if (sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending; Changed(); }
        }
        public ColumnSortMode SortMode { get; set; }
        public int GroupIndex { get => groupIndex; set { groupIndex = value; Changed(); } }
        public UnboundColumnType UnboundType { get; set; }
        public FormatInfo DisplayFormat { get; } = new();
        public OptionsColumnFilter OptionsFilter { get; } = new();
        public OptionsColumn OptionsColumn { get; } = new();
        public AppearanceObject AppearanceCell { get; } = new();
        public AppearanceObject AppearanceHeader { get; } = new();
        public GridColumnSummaryItemCollection Summary { get; } = new();
        public override string ToString() => GetCaption();
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        readonly ColumnView view;
        internal GridColumnCollection(ColumnView view) => this.view = view;
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);
        public GridColumn ColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);
        public GridColumn AddField(string fieldName)
        {
            var c = new GridColumn { FieldName = fieldName };
            Add(c);
            return c;
        }
        public GridColumn AddVisible(string fieldName, string caption = null)
        {
            var c = AddField(fieldName);
            if (caption != null) c.Caption = caption;
            c.Visible = true;
            return c;
        }
        protected override void InsertItem(int index, GridColumn item)
        {
            item.OwnerView = view;
            int shown = item.VisibleIndex;
            base.InsertItem(index, item);
            if (shown >= 0) item.VisibleIndex = shown;
            view.RefreshData();
        }
        protected override void RemoveItem(int index) { this[index].OwnerView = null; base.RemoveItem(index); view.RefreshData(); }
        protected override void MoveItem(int oldIndex, int newIndex) { base.MoveItem(oldIndex, newIndex); view.RefreshData(); }
        protected override void ClearItems() { foreach (var c in this) c.OwnerView = null; base.ClearItems(); view.RefreshData(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class ColumnViewOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public object Value1 { get; internal set; }
        public object Value2 { get; internal set; }
        public int ListDataSourceRowIndex1 { get; internal set; }
        public int ListDataSourceRowIndex2 { get; internal set; }
        public ColumnSortOrder SortOrder { get; internal set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);
    public class CustomColumnDataEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public int ListSourceRowIndex { get; internal set; }
        public object Row { get; internal set; }
        public bool IsGetData { get; internal set; }
        public bool IsSetData => !IsGetData;
        public object Value { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public object Value { get; internal set; }
        public int ListSourceRowIndex { get; internal set; }
        public string DisplayText { get; set; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
    public class FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) : EventArgs
    {
        public int PrevFocusedRowHandle { get; } = prevFocusedRowHandle;
        public int FocusedRowHandle { get; } = focusedRowHandle;
    }

    public abstract class BaseView : Component, ISupportInitialize
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; } = "";
        public event EventHandler DoubleClick;
        public event KeyEventHandler KeyDown;
        protected internal virtual void OnDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);
        protected internal virtual void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected internal virtual void OnDataSourceChanged() => RefreshData();
        public abstract void RefreshData();
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, so changes made between them refresh the
        /// view one by one; in DevExpress they hold back updates until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Rows of the grid's data source, ordered by the sorted and grouped columns; a row handle is a position in that order.</summary>
    public abstract class ColumnView : BaseView
    {
        IList list = new object[0];
        List<int> rows = [];
        List<GridColumn> shown = [];
        /// <summary>
        /// Without a focused row this stub uses -1, unlike DevExpress, where
        /// GridControl.InvalidRowHandle (int.MinValue) marks no row and other negative handles
        /// belong to group rows.
        /// </summary>
        int focused = -1;
        bool refreshing;
        readonly Dictionary<(Font, FontStyle), Font> fonts = [];
        protected ColumnView() => Columns = new GridColumnCollection(this);
        public GridColumnCollection Columns { get; }
        public ColumnViewOptionsBehavior OptionsBehavior { get; } = new();
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        internal DataGridView Grid => GridControl?.MainView == this ? GridControl.Grid : null;

        protected internal override void OnDataSourceChanged()
        {
            if (Columns.Count == 0 && GridControl?.DataSource is { } ds)
                foreach (PropertyDescriptor p in ListBindingHelper.GetListItemProperties(ds))
                    if (p.IsBrowsable) Columns.AddVisible(p.Name, p.DisplayName == p.Name ? null : p.DisplayName);
            RefreshData();
        }
        public override void RefreshData()
        {
            if (refreshing) return;
            var ds = GridControl?.DataSource;
            var data = ds == null ? null : ListBindingHelper.GetList(ds);
            list = data as IList ?? (data as IEnumerable)?.Cast<object>().ToList() ?? (IList)new object[0];
            rows = Enumerable.Range(0, list.Count).ToList();
            var keys = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex)
                .Concat(Columns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex)).ToList();
            if (keys.Count > 0) rows.Sort((a, b) => Compare(keys, a, b));
            Render();
        }
        int Compare(List<GridColumn> keys, int a, int b)
        {
            foreach (var c in keys)
            {
                object v1 = ListValue(a, c), v2 = ListValue(b, c);
                var order = c.SortOrder == ColumnSortOrder.None ? ColumnSortOrder.Ascending : c.SortOrder;
                var e = new CustomColumnSortEventArgs { Column = c, Value1 = v1, Value2 = v2, ListDataSourceRowIndex1 = a, ListDataSourceRowIndex2 = b, SortOrder = order };
                if (c.SortMode == ColumnSortMode.Custom) CustomColumnSort?.Invoke(this, e);
                int r = e.Handled ? e.Result : c.SortMode == ColumnSortMode.DisplayText
                    ? string.Compare(DisplayText(c, v1, a), DisplayText(c, v2, b), StringComparison.CurrentCulture) : CompareValues(v1, v2);
                if (r != 0) return order == ColumnSortOrder.Descending ? -r : r;
            }
            return a.CompareTo(b);
        }
        static int CompareValues(object a, object b) =>
            a is null ? (b is null ? 0 : -1) : b is null ? 1
            : a is IComparable ca && a.GetType() == b.GetType() ? ca.CompareTo(b)
            : string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);

        static object Path(object row, string field)
        {
            foreach (var part in (field ?? "").TrimEnd('!').Split('.'))
            {
                if (row is null) return null;
                var p = TypeDescriptor.GetProperties(row).Find(part, false);
                if (p == null) return null;
                // A getter that throws (a row not filled in yet) shows an empty cell.
                try { row = p.GetValue(row); }
                catch (System.Reflection.TargetInvocationException) { return null; }
            }
            return row;
        }
        object ListValue(int listIndex, GridColumn c)
        {
            if (listIndex < 0 || listIndex >= list.Count) return null;
            if (c.UnboundType == UnboundColumnType.Bound) return Path(list[listIndex], c.FieldName);
            var e = new CustomColumnDataEventArgs { Column = c, ListSourceRowIndex = listIndex, Row = list[listIndex], IsGetData = true };
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }
        string DisplayText(GridColumn c, object value, int listIndex)
        {
            var e = new CustomColumnDisplayTextEventArgs { Column = c, Value = value, ListSourceRowIndex = listIndex, DisplayText = c.DisplayFormat.GetDisplayText(value) };
            CustomColumnDisplayText?.Invoke(this, e);
            return e.DisplayText;
        }

        public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count;
        /// <summary>
        /// Always false in this stub, which makes no group rows, unlike DevExpress, where the
        /// negative handles of group rows give true.
        /// </summary>
        public bool IsGroupRow(int rowHandle) => false;
        public int GetDataSourceRowIndex(int rowHandle) => IsValidRowHandle(rowHandle) ? rows[rowHandle] : -1;
        public object GetRow(int rowHandle) => IsValidRowHandle(rowHandle) ? list[rows[rowHandle]] : null;
        public object GetFocusedRow() => GetRow(FocusedRowHandle);
        public object GetRowCellValue(int rowHandle, string fieldName) => GetRowCellValue(rowHandle, Columns[fieldName] ?? new GridColumn { FieldName = fieldName });
        public object GetRowCellValue(int rowHandle, GridColumn column) => ListValue(GetDataSourceRowIndex(rowHandle), column);
        public object GetListSourceRowCellValue(int listSourceRowIndex, string fieldName) =>
            ListValue(listSourceRowIndex, Columns[fieldName] ?? new GridColumn { FieldName = fieldName });
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) =>
            DisplayText(column, GetRowCellValue(rowHandle, column), GetDataSourceRowIndex(rowHandle));
        public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, Columns[fieldName] ?? new GridColumn { FieldName = fieldName }, value);
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            int index = GetDataSourceRowIndex(rowHandle);
            if (index < 0) return;
            if (column.UnboundType != UnboundColumnType.Bound)
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs { Column = column, ListSourceRowIndex = index, Row = list[index], Value = value });
            else
            {
                var parts = column.FieldName.Split('.');
                var owner = Path(list[index], string.Join(".", parts.Take(parts.Length - 1)));
                var p = owner == null ? null : TypeDescriptor.GetProperties(owner).Find(parts.Last(), false);
                if (p == null) return;
                p.SetValue(owner, value is null || p.PropertyType.IsInstanceOfType(value) ? value : p.Converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value));
            }
            Grid?.InvalidateRow(rowHandle);
        }
        public int FocusedRowHandle
        {
            get => focused;
            set
            {
                if (Grid is { } g && IsValidRowHandle(value) && shown.Count > 0) g.CurrentCell = g.Rows[value].Cells[Math.Max(0, g.CurrentCell?.ColumnIndex ?? 0)];
                else SetFocused(IsValidRowHandle(value) ? value : -1);
            }
        }
        void SetFocused(int handle)
        {
            if (handle == focused) return;
            var e = new FocusedRowChangedEventArgs(focused, handle);
            focused = handle;
            FocusedRowChanged?.Invoke(this, e);
        }
        public int[] GetSelectedRows() => Grid is { } g ? g.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray()
            : focused >= 0 ? [focused] : [];
        public bool IsRowSelected(int rowHandle) => GetSelectedRows().Contains(rowHandle);
        public void ClearSorting()
        {
            refreshing = true;
            foreach (var c in Columns) c.SortOrder = ColumnSortOrder.None;
            refreshing = false;
            RefreshData();
        }
        internal void CurrentRowChanged() => SetFocused(Grid?.CurrentCell?.RowIndex ?? -1);

        protected virtual bool ShowHeaders => true;
        protected virtual bool ShowIndicator => true;
        protected virtual bool AutoWidth => false;
        protected virtual bool MultiSelect => false;
        protected virtual int RowHeightValue => -1;
        protected virtual bool VerticalLines => true;

        /// <summary>Copies the columns, row count and options of the view onto the DataGridView.</summary>
        protected void Render()
        {
            var g = Grid;
            if (g == null) return;
            // No group rows here: grouped columns lead, so their values stay in sight.
            var grouped = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            // OptionsView.ShowGroupedColumns is not read here, so grouped columns always stay in
            // the data area; in DevExpress they leave it while that option is false.
            shown = grouped.Concat(Columns.Where(c => c.Visible && !grouped.Contains(c)).OrderBy(c => c.VisibleIndex)).ToList();
            g.RowCount = 0;
            g.Columns.Clear();
            foreach (var c in shown)
            {
                var col = new DataGridViewTextBoxColumn { HeaderText = c.GetCaption(), Width = Math.Max(c.Width, 20), SortMode = DataGridViewColumnSortMode.Programmatic, ReadOnly = !c.OptionsColumn.AllowEdit };
                col.DefaultCellStyle.Alignment = (DataGridViewContentAlignment)c.AppearanceCell.TextOptions.ToContentAlignment(ContentAlignment.MiddleLeft);
                col.HeaderCell.Style.Alignment = (DataGridViewContentAlignment)c.AppearanceHeader.TextOptions.ToContentAlignment(ContentAlignment.MiddleLeft);
                if (c.SortOrder != ColumnSortOrder.None) col.HeaderCell.SortGlyphDirection = c.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                g.Columns.Add(col);
            }
            g.ReadOnly = !OptionsBehavior.Editable;
            g.ColumnHeadersVisible = ShowHeaders;
            g.RowHeadersVisible = ShowIndicator;
            g.MultiSelect = MultiSelect;
            g.AutoSizeColumnsMode = AutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            g.CellBorderStyle = VerticalLines ? DataGridViewCellBorderStyle.Single : DataGridViewCellBorderStyle.SingleHorizontal;
            if (RowHeightValue > 0) g.RowTemplate.Height = RowHeightValue;
            if (shown.Count > 0) g.RowCount = rows.Count;
            SetFocused(g.CurrentCell?.RowIndex ?? -1);
            RenderFooter(GridControl.Footer, shown, list, rows);
        }
        protected virtual void RenderFooter(Label footer, List<GridColumn> columns, IList data, List<int> order) => footer.Visible = false;

        internal void CellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex < shown.Count) e.Value = GetRowCellDisplayText(e.RowIndex, shown[e.ColumnIndex]);
        }
        internal void CellValuePushed(DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex < shown.Count) SetRowCellValue(e.RowIndex, shown[e.ColumnIndex], e.Value);
        }
        internal void HeaderClick(int columnIndex)
        {
            if (columnIndex < 0 || columnIndex >= shown.Count || !AllowSort || !shown[columnIndex].OptionsColumn.AllowSort) return;
            var c = shown[columnIndex];
            var order = c.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            refreshing = true;
            foreach (var other in Columns.Where(o => o != c && o.GroupIndex < 0)) other.SortOrder = ColumnSortOrder.None;
            c.SortOrder = order;
            refreshing = false;
            RefreshData();
        }
        protected virtual bool AllowSort => true;
        protected virtual AppearanceObject CellAppearance(int rowHandle, GridColumn column) => null;
        internal Font CellFont(AppearanceObject a, Font baseFont)
        {
            var f = a.Options.UseFont && a.Font != null ? a.Font : baseFont;
            if (a.FontStyleDelta == FontStyle.Regular) return f;
            return fonts.TryGetValue((f, a.FontStyleDelta), out var r) ? r : fonts[(f, a.FontStyleDelta)] = new Font(f, f.Style | a.FontStyleDelta);
        }
        internal void CellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.ColumnIndex >= shown.Count || CellAppearance(e.RowIndex, shown[e.ColumnIndex]) is not { } a) return;
            bool high = a is StyledAppearance { HighPriority: true };
            if (a.Options.UseBackColor) { e.CellStyle.BackColor = a.BackColor; if (high) e.CellStyle.SelectionBackColor = a.BackColor; }
            if (a.Options.UseForeColor) { e.CellStyle.ForeColor = a.ForeColor; if (high) e.CellStyle.SelectionForeColor = a.ForeColor; }
            e.CellStyle.Font = CellFont(a, e.CellStyle.Font ?? GridControl.Font);
        }
        protected virtual void CellPainting(DataGridViewCellPaintingEventArgs e, GridColumn column) { }
        internal void CellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.ColumnIndex < shown.Count) CellPainting(e, shown[e.ColumnIndex]);
        }
        internal sealed class StyledAppearance : AppearanceObject { public bool HighPriority; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode { RowSelect, CellSelect }

    public class GridOptionsView
    {
        /// <summary>
        /// Only stored: this stub draws no group panel, unlike DevExpress, which shows one above
        /// the headers while this is true.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowGroupedColumns { get; set; }
        public bool ColumnAutoWidth { get; set; } = true;
        public bool ShowFooter { get; set; }
        public DefaultBoolean ShowPreviewRowLines { get; set; }
        public DefaultBoolean ShowVerticalLines { get; set; }
    }
    public class GridOptionsSelection
    {
        public bool MultiSelect { get; set; }
        /// <summary>
        /// Only stored: this stub selects whole rows even when CellSelect is set, unlike
        /// DevExpress, which then selects single cells.
        /// </summary>
        public GridMultiSelectMode MultiSelectMode { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public DefaultBoolean EnableAppearanceHotTrackedRow { get; set; }
    }
    public class GridOptionsCustomization
    {
        public bool AllowGroup { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }
    public class GridOptionsMenu
    {
        public bool EnableGroupPanelMenu { get; set; } = true;
    }
    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new();
        public AppearanceObject FocusedRow { get; } = new();
        public AppearanceObject SelectedRow { get; } = new();
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);
    public class RowStyleEventArgs(int rowHandle, AppearanceObject appearance) : EventArgs
    {
        public int RowHandle { get; } = rowHandle;
        public AppearanceObject Appearance { get; } = appearance;
        public bool HighPriority { get; set; }
    }
    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);
    public class RowCellStyleEventArgs(int rowHandle, GridColumn column, object cellValue, AppearanceObject appearance) : EventArgs
    {
        public int RowHandle { get; } = rowHandle;
        public GridColumn Column { get; } = column;
        public object CellValue { get; } = cellValue;
        public AppearanceObject Appearance { get; } = appearance;
    }
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        internal Action<RowCellCustomDrawEventArgs> Draw;
        public GraphicsCache Cache { get; internal set; }
        public Rectangle Bounds { get; internal set; }
        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; }
        public string DisplayText { get; set; }
        public AppearanceObject Appearance { get; internal set; }
        public bool Handled { get; set; }
        /// <summary>Paints the cell background and the current DisplayText.</summary>
        public void DefaultDraw() => Draw(this);
    }

    public class GridView : ColumnView
    {
        int rowHeight = -1;
        public GridView() { }
        public GridView(GridControl gridControl) => GridControl = gridControl;
        public GridOptionsView OptionsView { get; } = new();
        public GridOptionsSelection OptionsSelection { get; } = new();
        public GridOptionsCustomization OptionsCustomization { get; } = new();
        public GridOptionsMenu OptionsMenu { get; } = new();
        public GridViewAppearances Appearance { get; } = new();
        public string GroupFormat { get; set; } = "{0}: [#image]{1} {2}";
        public int RowHeight { get => rowHeight; set { rowHeight = value; if (Grid is { } g) { g.RowTemplate.Height = value; RefreshData(); } } }
        public event RowStyleEventHandler RowStyle;
        public event RowCellStyleEventHandler RowCellStyle;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event CustomSummaryEventHandler CustomSummaryCalculate;
        /// <summary>The plain rendering has no group rows, so there is nothing to expand or collapse.</summary>
        public void ExpandAllGroups() { }
        public void BestFitColumns() => Grid?.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        public GridViewInfo GetViewInfo() => new(this);
        protected override bool ShowHeaders => OptionsView.ShowColumnHeaders;
        protected override bool ShowIndicator => OptionsView.ShowIndicator;
        protected override bool AutoWidth => OptionsView.ColumnAutoWidth;
        protected override bool MultiSelect => OptionsSelection.MultiSelect;
        protected override int RowHeightValue => rowHeight;
        protected override bool VerticalLines => OptionsView.ShowVerticalLines != DefaultBoolean.False;
        protected override bool AllowSort => OptionsCustomization.AllowSort;

        protected override AppearanceObject CellAppearance(int rowHandle, GridColumn column)
        {
            if (RowStyle == null && RowCellStyle == null && !column.AppearanceCell.Options.UseForeColor && !column.AppearanceCell.Options.UseBackColor) return null;
            var a = new StyledAppearance();
            a.Assign(column.AppearanceCell);
            var rowArgs = new RowStyleEventArgs(rowHandle, a);
            // RowStyle is raised here once per cell, with the column's cell appearance already
            // copied in, unlike DevExpress, which raises it once per row.
            RowStyle?.Invoke(this, rowArgs);
            a.HighPriority = rowArgs.HighPriority;
            RowCellStyle?.Invoke(this, new RowCellStyleEventArgs(rowHandle, column, GetRowCellValue(rowHandle, column), a));
            return a;
        }

        protected override void CellPainting(DataGridViewCellPaintingEventArgs e, GridColumn column)
        {
            if (CustomDrawCell == null) return;
            var style = e.CellStyle;
            var appearance = new AppearanceObject { BackColor = style.BackColor, ForeColor = style.ForeColor, Font = style.Font };
            var args = new RowCellCustomDrawEventArgs
            {
                Cache = new GraphicsCache(e.Graphics), Bounds = e.CellBounds, Column = column, RowHandle = e.RowIndex,
                DisplayText = Convert.ToString(e.FormattedValue), Appearance = appearance,
                Draw = a =>
                {
                    e.PaintBackground(e.ClipBounds, true);
                    bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
                    TextRenderer.DrawText(e.Graphics, a.DisplayText, a.Appearance.GetFont(), e.CellBounds,
                        selected ? style.SelectionForeColor : a.Appearance.GetForeColor(), TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            };
            CustomDrawCell(this, args);
            e.Handled = args.Handled;
        }

        protected override void RenderFooter(Label footer, List<GridColumn> columns, IList data, List<int> order)
        {
            var parts = new List<string>();
            foreach (var column in Columns)
                foreach (var item in column.Summary)
                {
                    item.SummaryValue = Summary(item, data, order);
                    parts.Add(column.GetCaption() + ": " + item.GetDisplayText(item.SummaryValue));
                }
            footer.Text = string.Join("    ", parts);
            footer.Visible = OptionsView.ShowFooter && parts.Count > 0;
        }
        object Summary(GridSummaryItem item, IList data, List<int> order)
        {
            var column = Columns[item.FieldName] ?? new GridColumn { FieldName = item.FieldName };
            if (item.SummaryType == SummaryItemType.Custom)
            {
                var e = new CustomSummaryEventArgs { Item = item, SummaryProcess = CustomSummaryProcess.Start };
                CustomSummaryCalculate?.Invoke(this, e);
                for (int h = 0; h < order.Count; h++)
                {
                    e.SummaryProcess = CustomSummaryProcess.Calculate;
                    e.RowHandle = h; e.Row = data[order[h]]; e.FieldValue = GetRowCellValue(h, column);
                    CustomSummaryCalculate?.Invoke(this, e);
                }
                e.SummaryProcess = CustomSummaryProcess.Finalize;
                e.Row = null; e.FieldValue = null; e.RowHandle = -1;
                CustomSummaryCalculate?.Invoke(this, e);
                return e.TotalValue;
            }
            var values = Enumerable.Range(0, order.Count).Select(h => GetRowCellValue(h, column)).Where(v => v is not null and not DBNull).ToList();
            if (item.SummaryType == SummaryItemType.Count) return values.Count;
            if (item.SummaryType == SummaryItemType.None || values.Count == 0) return null;
            var numbers = values.Select(v => Convert.ToDecimal(v)).ToList();
            return item.SummaryType switch
            {
                SummaryItemType.Sum => numbers.Sum(), SummaryItemType.Average => numbers.Average(),
                SummaryItemType.Min => numbers.Min(), SummaryItemType.Max => numbers.Max(), _ => null
            };
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>The appearances the plain grid paints with: the view's own, or the system selection colours.</summary>
    public class GridViewInfo(GridView view)
    {
        public GridView View { get; } = view;
        public GridViewAppearances PaintAppearance
        {
            get
            {
                var paint = new GridViewAppearances();
                paint.FocusedRow.Assign(view.Appearance.FocusedRow);
                if (!paint.FocusedRow.Options.UseBackColor) paint.FocusedRow.BackColor = SystemColors.Highlight;
                if (!paint.FocusedRow.Options.UseForeColor) paint.FocusedRow.ForeColor = SystemColors.HighlightText;
                paint.Row.Assign(view.Appearance.Row);
                paint.SelectedRow.Assign(view.Appearance.SelectedRow);
                return paint;
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.WinExplorer
{
    public enum WinExplorerViewStyle { Default, Large }
    public class WinExplorerViewOptionsView { public WinExplorerViewStyle Style { get; set; } }
    public class WinExplorerViewStyleOptions { public int ItemWidth { get; set; } }
    public class WinExplorerViewOptionsViewStyles
    {
        public WinExplorerViewStyleOptions Large { get; } = new();
    }
    public class WinExplorerViewColumns
    {
        public GridColumn GroupColumn { get; set; }
    }
    public class WinExplorerViewContextButtonCustomizeEventArgs(int rowHandle, object item) : EventArgs
    {
        public int RowHandle { get; } = rowHandle;
        public object Item { get; } = item;
    }

    /// <summary>Shown as plain rows; context buttons are kept but not drawn, so their events are not raised.</summary>
    public class WinExplorerView : ColumnView
    {
        public WinExplorerViewOptionsView OptionsView { get; } = new();
        public WinExplorerViewOptionsViewStyles OptionsViewStyles { get; } = new();
        public WinExplorerViewColumns ColumnSet { get; } = new();
        public ContextItemCollection ContextButtons { get; } = new();
        public event EventHandler<WinExplorerViewContextButtonCustomizeEventArgs> ContextButtonCustomize;
        public event EventHandler<ContextItemClickEventArgs> ContextButtonClick;
    }
}

namespace DevExpress.XtraGrid.Design { internal static class NamespaceMarker { } }
