// Stand-in for DevExpress XAF Win (DevExpress.ExpressApp.Win.Editors, .Layout, .Utils): property editors on the Xtra
// editors, the grid list editor, the layout of detail views and the controls of views and view items; and the tree list
// editor of XAF TreeListEditors Win (DevExpress.ExpressApp.TreeListEditors.Win) for lists of tree nodes.
using System.Collections;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Win.Utils
{
    public static class EditMaskHelper
    {
        public const string UseMaskAsDisplayFormatString = ";UseMaskAsDisplayFormat";
    }
}

namespace DevExpress.ExpressApp.Win.Editors
{
    public class StringEdit : TextEdit { }
    public class IntegerEdit : ButtonEdit
    {
        protected override object ParseText(string text) => int.TryParse(text, out int n) ? n : 0;
    }
    public class DecimalEdit : TextEdit
    {
        protected override object ParseText(string text) => decimal.TryParse(text, out decimal n) ? n : 0m;
    }
    public class LookupEdit : LookUpEdit
    {
        public LookupEdit() => Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
        /// <summary>The choices, read again at each drop-down, as the criteria may name the object's current values.</summary>
        public Func<IList> Opcoes;
        public override void ShowPopup()
        {
            if (Opcoes != null) Properties.DataSource = new BindingSource { DataSource = Opcoes() };
            base.ShowPopup();
        }
    }
    public class RepositoryItemTimeSpanEdit : DevExpress.XtraEditors.Repository.RepositoryItemTimeSpanEdit { }

    /// <summary>A property editor whose control is an Xtra editor bound to the member.</summary>
    public abstract class DXPropertyEditor : PropertyEditor
    {
        private bool lendo, pendente;

        protected DXPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model)
        {
            EditMask = model?.EditMask ?? model?.ModelMember?.EditMask;
            DisplayFormat = model?.DisplayFormat ?? model?.ModelMember?.DisplayFormat;
        }

        public new BaseEdit Control => (BaseEdit)base.Control;
        protected abstract BaseEdit CreateEditor();

        protected override object CreateControlCore()
        {
            BaseEdit editor = CreateEditor();
            editor.Properties.ReadOnly = !AllowEdit || MemberInfo == null || MemberInfo.IsReadOnly;
            // As XAF's editors, the value reaches the object when the editor is left or Enter is pressed; an ImmediatePostData member's at once.
            bool imediato = MemberInfo?.FindAttribute<ImmediatePostDataAttribute>()?.Value == true;
            editor.EditValueChanged += (s, e) => { if (!lendo) { pendente = !imediato; OnControlValueChanged(imediato); } };
            editor.Leave += (s, e) => PostValue();
            editor.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) PostValue(); };
            return editor;
        }

        /// <summary>Writes a value typed and not yet handed to the object (before an action reads the object).</summary>
        public void PostValue()
        {
            if (pendente)
            {
                pendente = false;
                WriteValue();
            }
        }

        protected override void OnControlCreated() => ReadValue();

        protected override void ReadValueCore()
        {
            lendo = true;
            pendente = false;
            try
            {
                Control.EditValue = ToEditor(PropertyValue);
            }
            finally
            {
                lendo = false;
            }
        }

        protected virtual object ToEditor(object value) => value;
        protected override object GetControlValueCore() => FromEditor(Control.EditValue);
        protected virtual object FromEditor(object value) => value;
    }

    public class StringPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor()
        {
            bool longo = (MemberInfo?.FindAttribute<DevExpress.Xpo.SizeAttribute>()?.Size ?? 100) is -1 or > 255;
            TextEdit editor = longo ? new MemoEdit() : new StringEdit();
            return editor;
        }
    }

    public class IntegerPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new IntegerEdit();
        protected override object FromEditor(object value) => Convert.ChangeType(value ?? 0, Nullable.GetUnderlyingType(MemberInfo.MemberType) ?? MemberInfo.MemberType);
    }

    public class DecimalPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new DecimalEdit();
        protected override object FromEditor(object value) => Convert.ChangeType(value ?? 0m, Nullable.GetUnderlyingType(MemberInfo.MemberType) ?? MemberInfo.MemberType);
    }

    public class DatePropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new DateEdit();
        protected override object ToEditor(object value) => value is DateTime d && d == DateTime.MinValue ? null : value;
        protected override object FromEditor(object value) => value ?? (Nullable.GetUnderlyingType(MemberInfo.MemberType) != null ? null : DateTime.MinValue);
    }

    public class BooleanPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new CheckEdit { Text = Caption };
        protected override object FromEditor(object value) => value is true;
    }

    public class EnumPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor()
        {
            var editor = new ComboBoxEdit();
            editor.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            Type tipo = Nullable.GetUnderlyingType(MemberInfo.MemberType) ?? MemberInfo.MemberType;
            foreach (object valor in Enum.GetValues(tipo))
            {
                editor.Properties.Items.Add(valor);
            }
            return editor;
        }
    }

    public class TimeSpanPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new StringEdit();
        protected override object ToEditor(object value) => value is TimeSpan t ? t.ToString(@"hh\:mm") : value?.ToString();
        protected override object FromEditor(object value) => TimeSpan.TryParse(value as string, out TimeSpan t) ? t : (Nullable.GetUnderlyingType(MemberInfo.MemberType) != null ? null : TimeSpan.Zero);
    }

    /// <summary>A reference: a lookup over the objects of the member's type that its DataSourceCriteria allows.</summary>
    public class LookupPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor()
        {
            var editor = new LookupEdit();
            // The choices and the chosen object show their class's default property.
            editor.Properties.DisplayMember = MemberInfo?.MemberTypeInfo?.DefaultMember?.Name;
            editor.Properties.NullText = "";
            editor.Properties.DataSource = new BindingSource { DataSource = Opcoes() };
            editor.Opcoes = Opcoes;
            return editor;
        }

        private IList Opcoes()
        {
            IObjectSpace os = View?.ObjectSpace;
            if (os == null || MemberInfo == null)
            {
                return new List<object>();
            }
            string criterio = MemberInfo.FindAttribute<DataSourceCriteriaAttribute>()?.DataSourceCriteria;
            if (criterio != null && CurrentObject != null)
            {
                criterio = System.Text.RegularExpressions.Regex.Replace(criterio, @"'@This\.([A-Za-z0-9_.]+)'", m =>
                    DevExpress.Data.Filtering.CriteriaOperator.Parse(m.Groups[1].Value).Evaluate(CurrentObject) is object v ? (v is string s ? "'" + s.Replace("'", "''") + "'" : Convert.ToString(os.GetKeyValue(v) ?? v, System.Globalization.CultureInfo.InvariantCulture).Insert(0, "'") + "'") : "null");
            }
            // A DataSourceProperty names the list the choices come from (a path from the object); the criteria filter it.
            var fonte = MemberInfo.FindAttribute<DataSourcePropertyAttribute>();
            if (fonte == null)
            {
                return os.GetObjects(MemberInfo.MemberType, DevExpress.Data.Filtering.CriteriaOperator.Parse(criterio)).Cast<object>().ToList();
            }
            object colecao = CurrentObject;
            foreach (string parte in fonte.DataSourceProperty.Split('.'))
            {
                colecao = colecao == null ? null : XafTypesInfo.Instance.FindTypeInfo(colecao.GetType()).FindMember(parte)?.GetValue(colecao);
            }
            var filtro = DevExpress.Data.Filtering.CriteriaOperator.Parse(criterio);
            return ((IEnumerable)colecao ?? new object[0]).Cast<object>().Where(o => ReferenceEquals(filtro, null) || DevExpress.Data.Filtering.CriteriaEvaluator.Verdadeiro(filtro.Evaluate(o))).ToList();
        }
    }

    /// <summary>Any other member: its text, read only.</summary>
    public class ObjectPropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        protected override BaseEdit CreateEditor() => new StringEdit { Enabled = false };
        protected override object ToEditor(object value) => value?.ToString();
        protected override object GetControlValueCore() => PropertyValue;
    }

    /// <summary>A Type member: a choice of the application's business classes by their captions.</summary>
    public class TypePropertyEditor(Type objectType, IModelMemberViewItem model) : DXPropertyEditor(objectType, model)
    {
        private sealed class Classe(IModelClass modelo)
        {
            public Type Tipo => modelo.TypeInfo.Type;
            public override string ToString() => modelo.Caption;
        }

        private List<Classe> classes = new();

        protected override BaseEdit CreateEditor()
        {
            var editor = new ComboBoxEdit();
            editor.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            classes = ((IEnumerable<IModelClass>)Application?.Model.BOModel ?? []).Where(c => c.TypeInfo is { IsPersistent: true, IsAbstract: false })
                .Select(c => new Classe(c)).OrderBy(c => c.ToString()).ToList();
            editor.Properties.Items.AddRange(classes);
            return editor;
        }

        protected override object ToEditor(object value) => classes.FirstOrDefault(c => c.Tipo == value as Type);
        protected override object FromEditor(object value) => (value as Classe)?.Tipo;
    }

    public class GridListEditor : ColumnsListEditor
    {
        private readonly List<ColumnWrapper> colunas = new();

        public GridListEditor(IModelListView model) : base(model) { }

        public GridControl Grid { get; private set; }
        public GridView GridView { get; private set; }
        public override IList<ColumnWrapper> Columns => colunas;

        /// <summary>Builds the grid over the list and keeps the selection in step with the view.</summary>
        public GridControl CreateControls(ListView view)
        {
            // This CreateControls takes the list view and, in one call, builds the grid, binds the
            // view's current and selected objects to it and reads the list into it. XAF's
            // ListEditor.CreateControls takes no argument and returns the control as an object.
            Grid = new GridControl { Dock = DockStyle.Fill };
            GridView = new GridView(Grid);
            // As in XAF, a list lets the user select several rows for the actions that take them.
            GridView.OptionsSelection.MultiSelect = true;
            Grid.MainView = GridView;
            foreach (IModelColumn coluna in ((IEnumerable<IModelColumn>)Model?.Columns ?? Array.Empty<IModelColumn>()).OrderBy(c => c.Index))
            {
                var gc = GridView.Columns.AddField(coluna.PropertyName);
                gc.Caption = coluna.Caption;
                gc.Visible = true;
                colunas.Add(new GridColumnWrapper(gc, coluna));
            }
            GridView.FocusedRowChanged += (s, e) => Selecionar(view);
            Grid.Grid.SelectionChanged += (s, e) => Selecionar(view);
            Grid.DoubleClick += (s, e) =>
            {
                // A row opens; below the rows stands for the grid's new-item row.
                Point ponto = Grid.Grid.PointToClient(System.Windows.Forms.Control.MousePosition);
                var alvo = Grid.Grid.HitTest(ponto.X, ponto.Y).Type;
                if (alvo == DataGridViewHitTestType.Cell) OnProcessSelectedItem();
                else if (alvo == DataGridViewHitTestType.None) NewItemRowDoubleClick?.Invoke(this, EventArgs.Empty);
            };
            // A cell holding a business object shows its class's default property, as the lookups do.
            GridView.CustomColumnDisplayText += (s, e) =>
            {
                object valor = e.Value;
                for (int nivel = 0; nivel < 3 && valor is DevExpress.Xpo.IXPSimpleObject objeto && XafTypesInfo.Instance.FindTypeInfo(objeto.GetType()).DefaultMember is { } membro; nivel++)
                {
                    valor = membro.GetValue(objeto);
                    e.DisplayText = Convert.ToString(valor);
                }
            };
            Control = Grid;
            Refresh(view);
            OnControlsCreated();
            return Grid;
        }

        private void Selecionar(ListView view)
        {
            object atual = GridView.GetFocusedRow();
            var selecionados = GridView.GetSelectedRows().Select(GridView.GetRow).Where(o => o != null).ToList();
            if (selecionados.Count == 0 && atual != null)
            {
                selecionados.Add(atual);
            }
            view.SetSelection(atual, selecionados);
            OnSelectionChanged();
        }

        public virtual void Refresh(ListView view)
        {
            Seguir(view, (s, e) => Refresh(view));
            List = new ProxyCollection(view.ObjectSpace, view.ObjectTypeInfo, view.CollectionSource.List);
            Grid.DataSource = List;
            Selecionar(view);
        }

        public override IList GetSelectedObjects() => GridView.GetSelectedRows().Select(GridView.GetRow).ToList();

        public event EventHandler NewItemRowDoubleClick;
    }

    public class GridColumnWrapper(DevExpress.XtraGrid.Columns.GridColumn column, IModelColumn model) : ColumnWrapper
    {
        public DevExpress.XtraGrid.Columns.GridColumn Column { get; } = column;
        public IModelColumn Model { get; } = model;
        public override string Id => Model.Id;
        public override string PropertyName => Model.PropertyName;
        public override string Caption { get => Column.Caption; set => Column.Caption = value; }
        public override bool Visible => Column.Visible;
        public override int Width { get => Column.Width; set => Column.Width = value; }
        // Sorting and grouping set by controllers (INoSort lists) go to the grid column.
        public override bool AllowSortingChange { get => Column.OptionsColumn.AllowSort; set => Column.OptionsColumn.AllowSort = value; }
        public override int SortIndex { get => Column.SortIndex; set => Column.SortIndex = value; }
        public override DevExpress.Data.ColumnSortOrder SortOrder { get => Column.SortOrder; set => Column.SortOrder = value; }
        public override int GroupIndex { get => Column.GroupIndex; set => Column.GroupIndex = value; }
    }


    /// <summary>Chooses the property editor of a member from its type and editor alias.</summary>
    public static class PropertyEditorFactory
    {
        public static PropertyEditor Create(Type objectType, IModelMemberViewItem model)
        {
            IMemberInfo membro = XafTypesInfo.Instance.FindTypeInfo(objectType)?.FindMember(model.PropertyName);
            if (membro == null)
            {
                return new ObjectPropertyEditor(objectType, model);
            }
            if (model.PropertyEditorType != null)
            {
                return (PropertyEditor)Activator.CreateInstance(model.PropertyEditorType, objectType, model);
            }
            if (typeof(DevExpress.Persistent.BaseImpl.Event).IsAssignableFrom(objectType) && model.PropertyName is "Label" or "Status")
            {
                return model.PropertyName == "Label" ? new DevExpress.ExpressApp.Scheduler.Win.SchedulerLabelPropertyEditor(objectType, model) : new DevExpress.ExpressApp.Scheduler.Win.SchedulerStatusPropertyEditor(objectType, model);
            }
            string alias = membro.FindAttribute<EditorAliasAttribute>()?.Alias;
            if (alias != null && EditorsByAlias.TryGetValue(alias, out Type porAlias))
            {
                return (PropertyEditor)Activator.CreateInstance(porAlias, objectType, model);
            }
            Type t = Nullable.GetUnderlyingType(membro.MemberType) ?? membro.MemberType;
            if (membro.IsList)
            {
                return new ListPropertyEditor(objectType, model);
            }
            if (t == typeof(string)) return new StringPropertyEditor(objectType, model);
            if (t == typeof(bool)) return new BooleanPropertyEditor(objectType, model);
            if (t == typeof(DateTime)) return new DatePropertyEditor(objectType, model);
            if (t == typeof(TimeSpan)) return new TimeSpanPropertyEditor(objectType, model);
            if (t.IsEnum) return new EnumPropertyEditor(objectType, model);
            if (t == typeof(Type)) return new TypePropertyEditor(objectType, model);
            if (t == typeof(int) || t == typeof(long) || t == typeof(short)) return new IntegerPropertyEditor(objectType, model);
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) return new DecimalPropertyEditor(objectType, model);
            if (typeof(DevExpress.Xpo.IXPSimpleObject).IsAssignableFrom(t) && !membro.IsAggregated) return new LookupPropertyEditor(objectType, model);
            return new ObjectPropertyEditor(objectType, model);
        }

        /// <summary>Editors registered for an EditorAlias (the Office and Scheduler layers add theirs).</summary>
        public static Dictionary<string, Type> EditorsByAlias { get; } = new()
        {
            [EditorAliases.RichTextPropertyEditor] = typeof(DevExpress.ExpressApp.Office.Win.RichTextPropertyEditor),
        };
    }
}

namespace DevExpress.ExpressApp.Editors
{
    /// <summary>A list member shown as a nested list view.</summary>
    public class ListPropertyEditor(Type objectType, IModelMemberViewItem model) : PropertyEditor(objectType, model)
    {
        public ListView ListView { get; private set; }
        public NestedFrame Frame { get; private set; }

        protected override object CreateControlCore()
        {
            IObjectSpace os = View.ObjectSpace;
            var fonte = new PropertyCollectionSource(os, ObjectType, CurrentObject, MemberInfo);
            Type elemento = MemberInfo.ListElementType;
            var modelo = Application?.Model.Views[elemento.Name + "_ListView"] as IModelListView;
            ListView = ViewFactory.CreateListView(Application, modelo, fonte, false);
            Frame = Application.CreateNestedFrame(this, TemplateContext.NestedFrame);
            Frame.SetView(ListView);
            // The nested frame's actions ("Novo", the controllers' own) in a bar above the grid, as XAF's nested list toolbar.
            var botoes = new DevExpress.ExpressApp.Win.ActionButtonsPanel(Frame, a => a.Category != "ViewsNavigation");
            Frame.SetTemplate(botoes);
            var painel = new Panel { Dock = DockStyle.Fill, Height = 200 };
            painel.Controls.Add(botoes);
            // As in XAF, the list's controls come when the editor is shown, after ControlCreated: handlers of the list
            // view's ControlsCreated added then see it.
            painel.HandleCreated += (s, e) =>
            {
                if (ListView.IsControlCreated) return;
                ListView.CreateControls();
                var lista = (Control)ListView.Control;
                lista.Dock = DockStyle.Fill;
                painel.Controls.Add(lista);
                lista.BringToFront();
            };
            ListView.SelectionChanged += (s, e) => botoes.AtualizarEstado();
            // In-place lists (IEditorInLoco hides New's button) add a row at the new-item row through the New action.
            if (ListView.Editor is DevExpress.ExpressApp.Win.Editors.GridListEditor grade)
            {
                grade.NewItemRowDoubleClick += (s, e) =>
                {
                    var novo = Frame.GetController<DevExpress.ExpressApp.SystemModule.NewObjectViewController>()?.NewObjectAction;
                    if (novo != null && novo.Active && novo.Items.Count > 0) DevExpress.ExpressApp.Win.ActionButtonsPanel.ExecutarEscolha(novo, novo.Items[0]);
                };
            }
            botoes.Recriar();
            return painel;
        }

        protected override void ReadValueCore()
        {
            if (ListView?.CollectionSource is PropertyCollectionSource fonte)
            {
                fonte.MasterObject = CurrentObject;
                ListView.Refresh();
            }
        }
    }

    /// <summary>The list of a list view in a grid: one column per model column.</summary>
    public abstract class ColumnsListEditor(IModelListView model) : ListEditor(model) { }

}

namespace DevExpress.ExpressApp.Win.Layout
{
    public class ItemCreatedEventArgs(BaseLayoutItem item, ViewItem viewItem) : EventArgs
    {
        public BaseLayoutItem Item { get; } = item;
        public ViewItem ViewItem { get; } = viewItem;
    }

    /// <summary>Lays out a composite view's items in a LayoutControl (caption beside each editor).</summary>
    public class WinLayoutManager
    {
        public event EventHandler<ItemCreatedEventArgs> ItemCreated;

        public LayoutControl Layout(CompositeView view)
        {
            var layout = new LayoutControl { Dock = DockStyle.Fill };
            layout.BeginUpdate();
            // Simple editors first and the collections below them, as XAF's default layout does.
            foreach (ViewItem item in view.Items.OrderBy(i => i is ListPropertyEditor ? 1 : 0))
            {
                item.CreateControl();
                if (item.Control is not Control controle)
                {
                    continue;
                }
                if (controle.Dock != DockStyle.None)
                {
                    // The layout scrolls, so a filling control (a nested list) gets a height of its own.
                    controle.Dock = DockStyle.None;
                    controle.Height = Math.Max(controle.Height, 240);
                }
                string texto = item is PropertyEditor or DevExpress.ExpressApp.Editors.ViewItem && item.Caption != null && item is not StaticText && item is not StaticImage && !(item is PropertyEditor { Control: CheckEdit }) ? item.Caption : null;
                LayoutControlItem li = layout.AddItem(texto ?? "", controle);
                li.Name = item.Id;
                li.TextVisible = !string.IsNullOrEmpty(texto);
                ItemCreated?.Invoke(this, new ItemCreatedEventArgs(li, item));
            }
            layout.EndUpdate();
            return layout;
        }
    }
}

namespace DevExpress.ExpressApp.TreeListEditors.Win
{
    using DevExpress.ExpressApp.Win.Controls;
    using DevExpress.XtraTreeList.Nodes;

    /// <summary>A list of tree nodes (ITreeNode) in an ObjectTreeList: the objects without a parent, each with its children
    /// below it; a node's Tag is its object and its text the object's value of the list's first column.</summary>
    public class TreeListEditor(IModelListView model) : ListEditor(model)
    {
        public ObjectTreeList TreeList { get; private set; }

        /// <summary>
        /// As in the grid editor, this CreateControls takes the list view and passes the focused
        /// node's object to it as the selection. XAF's ListEditor.CreateControls takes no argument.
        /// </summary>
        public ObjectTreeList CreateControls(ListView view)
        {
            TreeList = new ObjectTreeList { Dock = DockStyle.Fill };
            TreeList.FocusedNodeChanged += (s, e) => { view.SetSelection(e.Node?.Tag, new List<object> { e.Node?.Tag }.Where(o => o != null).ToList()); OnSelectionChanged(); };
            Control = TreeList;
            Refresh(view);
            OnControlsCreated();
            return TreeList;
        }

        /// <summary>Builds the nodes again, and follows the member's list: an object added to it is added as a node.</summary>
        public void Refresh(ListView view)
        {
            Seguir(view, (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.ItemAdded && ((IList)s)[e.NewIndex] is ITreeNode novo) Adicionar(novo, null);
                else Refresh(view);
            });
            TreeList.Nodes.Clear();
            foreach (var objeto in view.CollectionSource.List.OfType<ITreeNode>().Where(o => o.Parent == null)) Adicionar(objeto, null);
        }

        private void Adicionar(ITreeNode objeto, TreeListNode pai)
        {
            var coluna = ((IEnumerable<IModelColumn>)Model?.Columns ?? []).OrderBy(c => c.Index).FirstOrDefault();
            object texto = coluna == null ? null : TypeDescriptor.GetProperties(objeto).Find(coluna.PropertyName, false)?.GetValue(objeto);
            var no = TreeList.AppendNode(texto ?? objeto.Name, pai);
            no.Tag = objeto;
            foreach (var filho in ((IEnumerable)objeto.Children ?? Array.Empty<object>()).OfType<ITreeNode>()) Adicionar(filho, no);
        }
    }
}
