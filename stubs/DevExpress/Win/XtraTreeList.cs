// Stand-in for the DevExpress tree list (DevExpress.XtraTreeList, .Nodes, .Columns, .ViewInfo, .StyleFormatConditions): the members the program calls; TreeList shows its nodes in a plain WinForms TreeView (the first visible column is the node text).
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
    public enum TreeListViewStyle { Default, TreeList, TreeView }
    public enum DragNodesMode { None, Single, Multiple, Advanced }
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    /// <summary>
    /// Fewer members than the DevExpress enum, which also has values for areas such as row
    /// indicators and column edges. CalcHitInfo here yields only Cell, Button, StateImage,
    /// SelectImage, Empty and None, and never Column, since this stub draws no column headers.
    /// </summary>
    public enum HitInfoType { None, Cell, Button, StateImage, SelectImage, Column, Empty }

    public class TreeListOptionsView
    {
        internal Action Changed;
        bool checkBoxes, buttons = true, root = true;
        public bool ShowCheckBoxes { get => checkBoxes; set { checkBoxes = value; Changed?.Invoke(); } }
        public bool ShowButtons { get => buttons; set { buttons = value; Changed?.Invoke(); } }
        public bool ShowRoot { get => root; set { root = value; Changed?.Invoke(); } }
        /// <summary>
        /// This stub only stores these four flags. Its TreeView shows no column headers, no row
        /// indicator and no grid lines, whereas the DevExpress tree list draws each of them when
        /// its flag is set.
        /// </summary>
        public bool ShowColumns { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public DrawFocusRectStyle FocusRectStyle { get; set; }
    }
    public class TreeListOptionsBehavior
    {
        /// <summary>
        /// This stub has no in-place editors, so Editable changes nothing, unlike DevExpress, where
        /// it lets users edit cell values. AutoNodeHeight is likewise only stored, and every row
        /// takes the TreeView's single ItemHeight.
        /// </summary>
        public bool Editable { get; set; } = true;
        /// <summary>
        /// Only stored. The TreeView's check boxes have two states, so an Indeterminate CheckState
        /// shows as unchecked, whereas DevExpress draws a third, indeterminate box when this is on.
        /// </summary>
        public bool AllowIndeterminateCheckState { get; set; }
        public bool AutoNodeHeight { get; set; } = true;
    }
    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }
    /// <summary>
    /// The drag mode is only stored. This stub never starts node dragging, unlike DevExpress with
    /// any mode other than None.
    /// </summary>
    public class TreeListOptionsDragAndDrop { public DragNodesMode DragNodesMode { get; set; } }
    public class TreeListAppearanceCollection
    {
        public AppearanceObject Row { get; } = new();
        /// <summary>
        /// Only Row is copied to the TreeView. SelectedRow and FocusedRow are stored but never
        /// applied, so selected and focused rows keep the TreeView's own colours.
        /// </summary>
        public AppearanceObject SelectedRow { get; } = new();
        public AppearanceObject FocusedRow { get; } = new();
    }

    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
    public class NodeEventArgs(TreeListNode node) : EventArgs { public TreeListNode Node { get; } = node; }
    public delegate void CheckNodeEventHandler(object sender, CheckNodeEventArgs e);
    public class CheckNodeEventArgs(TreeListNode node, CheckState prevState, CheckState state) : NodeEventArgs(node)
    {
        public CheckState PrevState { get; } = prevState;
        public CheckState State { get; set; } = state;
        public bool CanCheck { get; set; } = true;
    }
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public class FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : NodeEventArgs(node)
    {
        public TreeListNode OldNode { get; } = oldNode;
    }

    public class TreeListHitInfo
    {
        public TreeListNode Node { get; internal set; }
        public HitInfoType HitInfoType { get; internal set; }
    }

    public class TreeListMultiSelection : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> Items = [];
        public int Count => Items.Count;
        public TreeListNode this[int index] => Items[index];
        public void Clear() => Items.Clear();
        public void Add(TreeListNode node) { if (node != null && !Items.Contains(node)) Items.Add(node); }
        /// <summary>Walks the selection as it was when the walk began: focusing or rebuilding nodes meanwhile does not disturb it.</summary>
        public IEnumerator<TreeListNode> GetEnumerator() => Items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Nodes appended one by one (unbound) or built from DataSource by KeyFieldName and ParentFieldName.</summary>
    public class TreeList : Control, ISupportInitialize
    {
        internal readonly TreeView View = new() { Dock = DockStyle.Fill, HideSelection = false, BorderStyle = System.Windows.Forms.BorderStyle.None };
        TreeListNode focused;
        object dataSource;
        int loading;
        public TreeList()
        {
            Nodes = new TreeListNodes(this, null);
            Columns = new TreeListColumnCollection(this);
            ViewInfo = CreateViewInfo();
            OptionsView.Changed = ApplyOptions;
            Appearance.Row.Changed += (_, _) => Appearance.Row.ApplyTo(View);
            // A user's click is cancelled in the TreeView and applied afterwards as BeforeCheckNode decided.
            View.BeforeCheck += (_, e) =>
            {
                if (e.Action == TreeViewAction.Unknown || e.Node.Tag is not TreeListNode node) return;
                e.Cancel = true;
                var args = new CheckNodeEventArgs(node, node.CheckState, node.Checked ? CheckState.Unchecked : CheckState.Checked);
                BeforeCheckNode?.Invoke(this, args);
                // The new state is applied on a later message-loop turn, so code that reads
                // node.CheckState right after a click still sees the old value. No AfterCheckNode
                // event follows either, unlike DevExpress, which applies the check at once and
                // then raises AfterCheckNode.
                if (args.CanCheck) BeginInvoke(new Action(() => node.CheckState = args.State));
            };
            View.AfterSelect += (_, e) => SetFocused(e.Node?.Tag as TreeListNode);
            View.AfterExpand += (_, e) => { if (e.Node.Tag is TreeListNode n) AfterExpand?.Invoke(this, new NodeEventArgs(n)); };
            View.AfterCollapse += (_, e) => { if (e.Node.Tag is TreeListNode n) AfterCollapse?.Invoke(this, new NodeEventArgs(n)); };
            View.DoubleClick += (_, e) => OnDoubleClick(e);
            View.Click += (_, e) => OnClick(e);
            View.MouseClick += (_, e) => OnMouseClick(e);
            View.MouseDown += (_, e) => OnMouseDown(e);
            View.KeyDown += (_, e) => OnKeyDown(e);
            Controls.Add(View);
            Size = new Size(200, 200);
        }
        protected virtual TreeListViewInfo CreateViewInfo() => new(this);
        public TreeListViewInfo ViewInfo { get; }
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke(new Action(PerformLayout));
            ViewInfo.CreateResources();
            if (ViewInfo.RC.LevelWidth > 0) View.Indent = ViewInfo.RC.LevelWidth;
            ApplyOptions();
        }
        void ApplyOptions()
        {
            View.CheckBoxes = OptionsView.ShowCheckBoxes;
            View.ShowPlusMinus = OptionsView.ShowButtons;
            View.ShowRootLines = OptionsView.ShowRoot;
        }

        public TreeListNodes Nodes { get; }
        public TreeListColumnCollection Columns { get; }
        public TreeListOptionsView OptionsView { get; } = new();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new();
        public TreeListOptionsSelection OptionsSelection { get; } = new();
        public TreeListOptionsDragAndDrop OptionsDragAndDrop { get; } = new();
        public TreeListAppearanceCollection Appearance { get; } = new();
        public TreeListMultiSelection Selection { get; } = new();
        /// <summary>
        /// Only stored. The control keeps the plain TreeView look whatever style is set.
        /// </summary>
        public TreeListViewStyle ViewStyle { get; set; }
        public BorderStyles BorderStyle { get => View.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default; set => View.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";
        public string ImageIndexFieldName { get; set; } = "";
        /// <summary>
        /// Kept but never drawn, as is each node's StateImageIndex, unlike DevExpress, which shows
        /// state images from this list beside the nodes.
        /// </summary>
        public object StateImageList { get; set; }
        public object SelectImageList { get => View.ImageList; set => View.ImageList = value as ImageList; }
        public int TreeLevelWidth { get => View.Indent; set => View.Indent = value; }
        public int RowHeight { get => View.ItemHeight; set => View.ItemHeight = value; }

        public event CheckNodeEventHandler BeforeCheckNode;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event NodeEventHandler AfterExpand;
        public event NodeEventHandler AfterCollapse;

        public TreeListNode FocusedNode
        {
            get => focused;
            set { View.SelectedNode = value?.Item; SetFocused(value); }
        }
        void SetFocused(TreeListNode node)
        {
            if (node == focused) return;
            var old = focused;
            focused = node;
            Selection.Clear();
            Selection.Add(node);
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }
        public void SelectNode(TreeListNode node) { if (focused != node) FocusedNode = node; Selection.Add(node); }

        public void BeginUnboundLoad() { loading++; View.BeginUpdate(); }
        public void EndUnboundLoad() { loading--; View.EndUpdate(); }
        public void BeginInit() { }
        public void EndInit() { }
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var node = new TreeListNode(this, nodeData as object[] ?? [nodeData]);
            (parentNode?.Nodes ?? Nodes).Add(node);
            return node;
        }
        public void ClearNodes() => Nodes.Clear();
        public void ExpandAll() => View.ExpandAll();
        static IEnumerable<TreeListNode> All(TreeListNodes nodes) => nodes.SelectMany(n => All(n.Nodes).Prepend(n));
        public List<TreeListNode> GetAllCheckedNodes() => All(Nodes).Where(n => n.Checked).ToList();
        public TreeListNode FindNode(Predicate<TreeListNode> match) => All(Nodes).FirstOrDefault(n => match(n));
        /// <summary>The bound data item, or for an appended node the list of its values.</summary>
        public object GetDataRecordByNode(TreeListNode node) => node?.DataItem ?? (node == null ? null : new ArrayList(node.Values));

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var hit = View.HitTest(point);
            return new TreeListHitInfo
            {
                Node = hit.Node?.Tag as TreeListNode,
                HitInfoType = hit.Location switch
                {
                    TreeViewHitTestLocations.Image => HitInfoType.SelectImage,
                    TreeViewHitTestLocations.StateImage => HitInfoType.StateImage,
                    TreeViewHitTestLocations.PlusMinus => HitInfoType.Button,
                    TreeViewHitTestLocations.Label or TreeViewHitTestLocations.RightOfLabel or TreeViewHitTestLocations.Indent => HitInfoType.Cell,
                    _ => hit.Node == null ? HitInfoType.Empty : HitInfoType.None
                }
            };
        }

        public object DataSource { get => dataSource; set { dataSource = value; RefreshDataSource(); } }
        public void RefreshDataSource()
        {
            BeginUnboundLoad();
            try
            {
                Nodes.Clear();
                if (dataSource == null) return;
                var items = (ListBindingHelper.GetList(dataSource) as IEnumerable)?.Cast<object>().ToList() ?? [];
                var props = ListBindingHelper.GetListItemProperties(dataSource);
                PropertyDescriptor key = props.Find(KeyFieldName, true), parent = props.Find(ParentFieldName, true), image = props.Find(ImageIndexFieldName ?? "", true);
                if (Columns.Count == 0)
                    foreach (PropertyDescriptor p in props)
                        if (p.IsBrowsable && p != key && p != parent) Columns.Add(new TreeListColumn { FieldName = p.Name, Caption = p.DisplayName, Visible = true });
                var byKey = new Dictionary<object, TreeListNode>();
                var made = items.Select(i => (Item: i, Node: new TreeListNode(this, i) { Key = key?.GetValue(i) })).ToList();
                foreach (var (_, n) in made) if (n.Key != null) byKey[n.Key] = n;
                foreach (var (i, n) in made)
                {
                    if (image?.GetValue(i) is int idx) n.ImageIndex = idx;
                    var pk = parent?.GetValue(i);
                    (pk != null && byKey.TryGetValue(pk, out var p) && p != n ? p.Nodes : Nodes).Add(n);
                }
            }
            finally { EndUnboundLoad(); }
        }
        internal void RefreshTexts() { foreach (var n in All(Nodes)) n.UpdateText(); }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        internal readonly TreeNode Item;
        internal object[] Values;
        internal object DataItem;
        CheckState check;
        internal TreeListNode(TreeList tree, object[] values) : this(tree) => Values = values;
        internal TreeListNode(TreeList tree, object dataItem) : this(tree) => DataItem = dataItem;
        TreeListNode(TreeList tree)
        {
            TreeList = tree;
            Item = new TreeNode { Tag = this };
            Nodes = new TreeListNodes(tree, this);
        }
        internal object Key { get; set; }
        public TreeList TreeList { get; }
        public TreeListNodes Nodes { get; }
        public TreeListNode ParentNode { get; internal set; }
        public object Tag { get; set; }
        public bool HasChildren => Nodes.Count > 0;
        public int ImageIndex { get => Item.ImageIndex; set => Item.ImageIndex = value; }
        public int SelectImageIndex { get => Item.SelectedImageIndex; set => Item.SelectedImageIndex = value; }
        public int StateImageIndex { get; set; } = -1;
        public bool Expanded { get => Item.IsExpanded; set { if (value) Item.Expand(); else Item.Collapse(); } }
        public bool Checked { get => check == CheckState.Checked; set => CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        public CheckState CheckState { get => check; set => SetCheckState(value, true); }
        internal void SetCheckState(CheckState value, bool toView)
        {
            check = value;
            if (toView && Item.Checked != (value == CheckState.Checked)) Item.Checked = value == CheckState.Checked;
        }
        /// <summary>Checks this node and all the nodes below it.</summary>
        public void CheckAll() { Checked = true; foreach (var n in Nodes) n.CheckAll(); }
        public void UncheckAll() { Checked = false; foreach (var n in Nodes) n.UncheckAll(); }
        public object GetValue(object columnOrField)
        {
            var column = Column(columnOrField);
            if (DataItem != null)
            {
                var field = column?.FieldName ?? columnOrField as string;
                return field == null ? null : TypeDescriptor.GetProperties(DataItem).Find(field, true)?.GetValue(DataItem);
            }
            int i = column == null ? (columnOrField is int n ? n : -1) : TreeList.Columns.IndexOf(column);
            return i >= 0 && i < Values.Length ? Values[i] : null;
        }
        public void SetValue(object columnOrField, object value)
        {
            var column = Column(columnOrField);
            if (DataItem != null)
                TypeDescriptor.GetProperties(DataItem).Find(column?.FieldName ?? columnOrField as string ?? "", true)?.SetValue(DataItem, value);
            else
            {
                int i = column == null ? (columnOrField is int n ? n : -1) : TreeList.Columns.IndexOf(column);
                if (i < 0) return;
                if (i >= Values.Length) Array.Resize(ref Values, i + 1);
                Values[i] = value;
            }
            UpdateText();
        }
        public string GetDisplayText(object columnOrField) => Convert.ToString(GetValue(columnOrField));
        TreeListColumn Column(object columnOrField) => columnOrField as TreeListColumn
            ?? (columnOrField is string s ? TreeList.Columns.FirstOrDefault(c => c.FieldName == s) ?? TreeList.Columns.FirstOrDefault(c => c.Caption == s) : null);
        internal void UpdateText()
        {
            var first = TreeList.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault();
            Item.Text = first == null ? (Values?.Length > 0 ? Convert.ToString(Values[0]) : Convert.ToString(DataItem)) : GetDisplayText(first);
        }
    }

    public class TreeListNodes : Collection<TreeListNode>
    {
        readonly TreeList tree;
        readonly TreeListNode owner;
        internal TreeListNodes(TreeList tree, TreeListNode owner) => (this.tree, this.owner) = (tree, owner);
        TreeNodeCollection ViewNodes => owner?.Item.Nodes ?? tree.View.Nodes;
        protected override void InsertItem(int index, TreeListNode item)
        {
            base.InsertItem(index, item);
            item.ParentNode = owner;
            item.UpdateText();
            ViewNodes.Insert(index, item.Item);
            item.Item.Checked = item.Checked;
        }
        protected override void RemoveItem(int index)
        {
            var node = this[index];
            base.RemoveItem(index);
            node.Item.Remove();
            node.ParentNode = null;
            if (tree.FocusedNode == node) tree.FocusedNode = null;
        }
        protected override void ClearItems()
        {
            while (Count > 0) RemoveItem(Count - 1);
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        int visibleIndex = -1;
        string caption = "", fieldName = "";
        internal TreeList Tree { get; set; }
        public string Caption { get => caption; set { caption = value ?? ""; Tree?.RefreshTexts(); } }
        public string FieldName { get => fieldName; set { fieldName = value ?? ""; Tree?.RefreshTexts(); } }
        public bool Visible { get => visibleIndex >= 0; set { if (value != Visible) VisibleIndex = value ? (Tree?.Columns.Count(c => c.Visible) ?? 0) : -1; } }
        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; Tree?.RefreshTexts(); } }
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        readonly TreeList tree;
        internal TreeListColumnCollection(TreeList tree) => this.tree = tree;
        /// <summary>The column at index, or null when there is none.</summary>
        public new TreeListColumn this[int index] => index >= 0 && index < Count ? base[index] : null;
        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
        public TreeListColumn Add()
        {
            var column = new TreeListColumn();
            Add(column);
            return column;
        }
        protected override void InsertItem(int index, TreeListColumn item) { item.Tree = tree; base.InsertItem(index, item); tree.RefreshTexts(); }
        protected override void RemoveItem(int index) { base[index].Tree = null; base.RemoveItem(index); tree.RefreshTexts(); }
        protected override void ClearItems() { foreach (var c in this) c.Tree = null; base.ClearItems(); tree.RefreshTexts(); }
    }
}

namespace DevExpress.XtraTreeList.ViewInfo
{
    /// <summary>Sizes the tree uses when it lays out its nodes.</summary>
    public class ResourceInfo
    {
        public int LevelWidth { get; private set; }
        protected void SetLevelWidth(int levelWidth) => LevelWidth = levelWidth;
    }

    public class TreeListViewInfo
    {
        public TreeListViewInfo(TreeList treeList) => TreeList = treeList;
        public TreeList TreeList { get; }
        public ResourceInfo RC { get; private set; }
        protected virtual ResourceInfo CreateResourceCache() => new();
        public virtual void CreateResources() => RC = CreateResourceCache();
    }
}

namespace DevExpress.XtraTreeList.StyleFormatConditions { internal static class NamespaceMarker { } }
