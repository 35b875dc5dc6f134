// Stand-in for DevExpress XAF (DevExpress.ExpressApp, .Editors): views, view items, property editors, list editors and
// collection sources, written from the project's callers. A view reads its items from its model node; the Win layer
// builds the controls.
using System.Collections;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;

namespace DevExpress.ExpressApp
{

    public abstract class View : ISelectionContext, IDisposable
    {
        protected View(IObjectSpace objectSpace, bool isRoot)
        {
            ObjectSpace = objectSpace;
            IsRoot = isRoot;
        }

        public string Id { get; set; }
        public string Caption { get; set; }
        public IObjectSpace ObjectSpace { get; }
        public bool IsRoot { get; }
        public Frame Frame { get; internal set; }
        public object Control { get; protected set; }
        public bool IsControlCreated => Control != null;
        public object Tag { get; set; }
        public IModelView Model { get; set; }
        public virtual ITypeInfo ObjectTypeInfo => null;
        public Utils.BoolList AllowEdit { get; } = new();
        public Utils.BoolList AllowNew { get; } = new();
        public Utils.BoolList AllowDelete { get; } = new();
        public virtual object CurrentObject { get; set; }
        public virtual IList SelectedObjects => CurrentObject == null ? new List<object>() : new List<object> { CurrentObject };
        string ISelectionContext.Name => Id;
        public event EventHandler ControlsCreated;
        public event EventHandler SelectionChanged;
        public event EventHandler CurrentObjectChanged;
        public event EventHandler ModelChanged;
        public event EventHandler Closing;
        public event EventHandler Closed;
        public event EventHandler<CancelEventArgs> QueryCanClose;

        /// <summary>Builds the view's controls (through the Win layer's factory) and tells the controllers.</summary>
        public void CreateControls()
        {
            if (Control == null)
            {
                Control = ViewControlFactory.Create(this);
                // As XAF's views, a view shows its objects anew once its object space has read them again.
                if (ObjectSpace != null) ObjectSpace.Reloaded += (s, e) => Refresh();
                ControlsCreated?.Invoke(this, EventArgs.Empty);
                Frame?.NotifyControlsCreated();
            }
        }

        protected void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            // CurrentObjectChanged is raised on every selection change, even when the current
            // object stays the same, whereas XAF raises it only when the current object changes.
            CurrentObjectChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnModelChanged() => ModelChanged?.Invoke(this, EventArgs.Empty);

        public virtual void Refresh() => ViewControlFactory.Refresh(this);
        public void RefreshDataSource() => Refresh();

        public bool Close()
        {
            var args = new CancelEventArgs();
            QueryCanClose?.Invoke(this, args);
            if (args.Cancel)
            {
                return false;
            }
            Closing?.Invoke(this, EventArgs.Empty);
            (Frame as Window)?.Close();
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Disposing a view releases nothing here, so its control and items stay; XAF's view
        /// disposes its control and, in a composite view, its items.
        /// </summary>
        public virtual void Dispose() { }
        public override string ToString() => Caption ?? Id;
    }

    /// <summary>The Win layer registers how view controls are built and refreshed.</summary>
    public static class ViewControlFactory
    {
        public static Func<View, object> Creator { get; set; }
        public static Action<View> Refresher { get; set; }
        internal static object Create(View view) => Creator?.Invoke(view) ?? new object();
        internal static void Refresh(View view) => Refresher?.Invoke(view);
    }

    public abstract class ObjectView : View
    {
        private readonly ITypeInfo tipo;
        protected ObjectView(IObjectSpace objectSpace, ITypeInfo typeInfo, bool isRoot) : base(objectSpace, isRoot) { tipo = typeInfo; }
        public override ITypeInfo ObjectTypeInfo => tipo;
        public Type ObjectType => ObjectTypeInfo?.Type;
    }

    public abstract class CompositeView : ObjectView
    {
        private readonly List<ViewItem> itens = new();

        protected CompositeView(IObjectSpace objectSpace, ITypeInfo typeInfo, bool isRoot) : base(objectSpace, typeInfo, isRoot) { }

        public IList<ViewItem> Items => itens;
        public object LayoutManager { get; set; }

        public void AddItem(ViewItem item)
        {
            item.View = this;
            itens.Add(item);
        }

        public ViewItem FindItem(string id) => itens.FirstOrDefault(i => i.Id == id);
        public IList<T> GetItems<T>() => itens.OfType<T>().ToList();

        /// <summary>Runs the action for each item of the type once its control exists (now, or when it is created).</summary>
        public void CustomizeViewItemControl<T>(Controller controller, Action<T> customizeAction) where T : ViewItem
        {
            foreach (T item in GetItems<T>())
            {
                if (item.Control != null)
                {
                    customizeAction(item);
                }
                else
                {
                    item.ControlCreated += (s, e) => customizeAction(item);
                }
            }
        }

        public void CustomizeViewItemControl<T>(Controller controller, Action<T> customizeAction, params string[] viewItemsId) where T : ViewItem =>
            CustomizeViewItemControl<T>(controller, item => { if (viewItemsId.Length == 0 || viewItemsId.Contains(item.Id)) customizeAction(item); });
    }

    public class DetailView : CompositeView
    {
        private object atual;

        public DetailView(IObjectSpace objectSpace, object obj, XafApplication application, bool isRoot)
            : base(objectSpace, XafTypesInfo.Instance.FindTypeInfo(obj?.GetType()), isRoot)
        {
            atual = obj;
        }

        public DetailView(IModelDetailView model, IObjectSpace objectSpace, object obj, XafApplication application, bool isRoot)
            : base(objectSpace, XafTypesInfo.Instance.FindTypeInfo(model?.ModelClass?.TypeInfo?.Type ?? obj?.GetType()), isRoot)
        {
            Model = model;
            Id = model?.Id;
            Caption = model?.Caption;
            atual = obj;
        }

        public ViewEditMode ViewEditMode { get; set; } = ViewEditMode.Edit;
        public new IModelDetailView Model { get => (IModelDetailView)base.Model; set => base.Model = value; }

        public override object CurrentObject
        {
            get => atual;
            set
            {
                atual = value;
                foreach (PropertyEditor editor in GetItems<PropertyEditor>())
                {
                    editor.CurrentObject = value;
                }
                OnSelectionChanged();
            }
        }
    }

    public class DashboardView : CompositeView
    {
        public DashboardView(IModelDashboardView model, IObjectSpace objectSpace, XafApplication application, bool isRoot) : base(objectSpace, null, isRoot)
        {
            Model = model;
            Id = model?.Id;
            Caption = model?.Caption;
        }
        public new IModelDashboardView Model { get => (IModelDashboardView)base.Model; set => base.Model = value; }
    }

    public class ListView : ObjectView
    {
        private object atual;
        private IList selecionados = new List<object>();

        public ListView(IModelListView model, CollectionSourceBase collectionSource, XafApplication application, bool isRoot)
            : base(collectionSource.ObjectSpace, XafTypesInfo.Instance.FindTypeInfo(collectionSource.ObjectTypeInfo?.Type), isRoot)
        {
            Model = model;
            Id = model?.Id;
            Caption = model?.Caption;
            CollectionSource = collectionSource;
        }

        public CollectionSourceBase CollectionSource { get; }
        public ListEditor Editor { get; set; }
        public new IModelListView Model { get => (IModelListView)base.Model; set => base.Model = value; }
        public override object CurrentObject { get => atual; set { atual = value; selecionados = value == null ? new List<object>() : new List<object> { value }; OnSelectionChanged(); } }
        public override IList SelectedObjects => selecionados;

        /// <summary>Called by the list control when the user selects rows.</summary>
        public void SetSelection(object current, IList selected)
        {
            atual = current;
            selecionados = selected ?? new List<object>();
            OnSelectionChanged();
        }
    }

    /// <summary>The list a list editor shows: the collection source's objects.</summary>
    public class ProxyCollection(IObjectSpace objectSpace, ITypeInfo typeInfo, IList list) : IList
    {
        private readonly IList lista = list;
        public IObjectSpace ObjectSpace { get; } = objectSpace;
        public ITypeInfo ObjectTypeInfo { get; } = typeInfo;
        public object this[int index] { get => lista[index]; set => lista[index] = value; }
        public int Count => lista.Count;
        public bool IsReadOnly => lista.IsReadOnly;
        public bool IsFixedSize => lista.IsFixedSize;
        public bool IsSynchronized => false;
        public object SyncRoot => this;
        public int Add(object value) => lista.Add(value);
        public void Clear() => lista.Clear();
        public bool Contains(object value) => lista.Contains(value);
        public int IndexOf(object value) => lista.IndexOf(value);
        public void Insert(int index, object value) => lista.Insert(index, value);
        public void Remove(object value) => lista.Remove(value);
        public void RemoveAt(int index) => lista.RemoveAt(index);
        public void CopyTo(Array array, int index) => lista.CopyTo(array, index);
        public IEnumerator GetEnumerator() => lista.GetEnumerator();
    }

    public abstract class CollectionSourceBase
    {
        protected CollectionSourceBase(IObjectSpace objectSpace, Type objectType)
        {
            ObjectSpace = objectSpace;
            ObjectTypeInfo = XafTypesInfo.Instance.FindTypeInfo(objectType);
        }

        public IObjectSpace ObjectSpace { get; }
        public ITypeInfo ObjectTypeInfo { get; }
        /// <summary>
        /// A plain dictionary: adding or removing a criterion filters nothing and raises no
        /// CriteriaApplied until List is read again; in XAF, changing Criteria applies it to the
        /// collection at once and raises CriteriaApplied.
        /// </summary>
        public Dictionary<string, CriteriaOperator> Criteria { get; } = new();
        public event EventHandler CriteriaApplied;

        /// <summary>The objects that every criterion of the source allows.</summary>
        public virtual IList List
        {
            get
            {
                CriteriaOperator criterio = CriteriaOperator.And(Criteria.Values.ToArray());
                // Each read runs a new query on the object space and returns a new collection,
                // whereas XAF's collection source keeps one collection and hands it out until it
                // is reloaded.
                return ObjectSpace.GetObjects(ObjectTypeInfo.Type, criterio);
            }
        }

        /// <summary>
        /// Reload only raises CriteriaApplied and reads nothing; XAF's Reload rebuilds the source's
        /// collection from the object space.
        /// </summary>
        public void Reload() => CriteriaApplied?.Invoke(this, EventArgs.Empty);
    }

    public class CollectionSource(IObjectSpace objectSpace, Type objectType) : CollectionSourceBase(objectSpace, objectType) { }

    public class PropertyCollectionSource(IObjectSpace objectSpace, Type masterObjectType, object masterObject, IMemberInfo memberInfo)
        : CollectionSourceBase(objectSpace, memberInfo.ListElementType)
    {
        private object mestre = masterObject;
        public object MasterObject
        {
            get => mestre;
            set
            {
                mestre = value;
                MasterObjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler MasterObjectChanged;
        public IMemberInfo MemberInfo { get; } = memberInfo;
        public Type MasterObjectType { get; } = masterObjectType;
        /// <summary>The master's collection itself, which the nested list's actions change.</summary>
        internal IList Colecao => MemberInfo.GetValue(MasterObject) as IList;

        public override IList List
        {
            get
            {
                var todos = ((IEnumerable)MemberInfo.GetValue(MasterObject) ?? new List<object>()).Cast<object>();
                CriteriaOperator criterio = CriteriaOperator.And(Criteria.Values.ToArray());
                // A filtered copy of the master's collection is returned, so adding to it or
                // taking from it does not reach the master object (Colecao gives the collection
                // itself); in XAF a nested list view's collection is bound to the master's
                // collection.
                return (ReferenceEquals(criterio, null) ? todos : todos.Where(o => DevExpress.Data.Filtering.CriteriaEvaluator.Verdadeiro(criterio.Evaluate(o)))).ToList();
            }
        }
    }
}

namespace DevExpress.ExpressApp.Editors
{
    public enum ViewEditMode { View, Edit }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewItemAttribute(Type modelNodeType) : Attribute
    {
        public Type ModelNodeType { get; } = modelNodeType;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PropertyEditorAttribute(Type propertyType, bool isDefaultEditor) : Attribute
    {
        public PropertyEditorAttribute(Type propertyType, string alias, bool isDefaultEditor) : this(propertyType, isDefaultEditor) { Alias = alias; }
        public Type PropertyType { get; } = propertyType;
        public string Alias { get; }
        public bool IsDefaultEditor { get; } = isDefaultEditor;
    }

    public abstract class ViewItem : IDisposable
    {
        protected ViewItem(Type objectType, string id)
        {
            ObjectType = objectType;
            Id = id;
        }

        public string Id { get; }
        public Type ObjectType { get; }
        public string Caption { get; set; }
        public CompositeView View { get; internal set; }
        public XafApplication Application => View?.Frame?.Application;
        public object Control { get; private set; }
        public virtual object CurrentObject { get; set; }
        public event EventHandler<EventArgs> ControlCreated;

        protected abstract object CreateControlCore();

        public void CreateControl()
        {
            if (Control == null)
            {
                Control = CreateControlCore();
                OnControlCreated();
                ControlCreated?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnControlCreated() { }
        public virtual void Refresh() { }
        public virtual void Dispose() { }
        public override string ToString() => Id;
    }

    public abstract class PropertyEditor : ViewItem
    {
        private object valorAtual;

        protected PropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model?.Id)
        {
            Model = model;
            PropertyName = model?.PropertyName;
            Caption = model?.Caption;
            MemberInfo = XafTypesInfo.Instance.FindTypeInfo(objectType)?.FindMember(PropertyName);
        }

        public IModelMemberViewItem Model { get; }
        public string PropertyName { get; }
        public IMemberInfo MemberInfo { get; }
        public bool AllowEdit { get; set; } = true;
        public string DisplayFormat { get; set; }
        public string EditMask { get; set; }
        public event EventHandler ValueRead;
        public event EventHandler ControlValueChanged;
        public event EventHandler ValueStored;

        public override object CurrentObject
        {
            get => valorAtual;
            set
            {
                valorAtual = value;
                ReadValue();
            }
        }

        public object PropertyValue
        {
            get
            {
                try
                {
                    return valorAtual == null ? null : MemberInfo?.GetValue(Dono());
                }
                catch (System.Reflection.TargetInvocationException erro)
                {
                    // A computed property that cannot be worked out yet (a new object) shows empty.
                    DevExpress.Persistent.Base.Tracer.LogError(erro.InnerException);
                    return null;
                }
            }
            set
            {
                if (Dono() is { } dono)
                {
                    MemberInfo?.SetValue(dono, value);
                }
            }
        }

        /// <summary>The object that holds the member: the view's object, or for a path (Endereco.CEP) the object at its start.</summary>
        private object Dono()
        {
            object dono = valorAtual;
            string[] partes = PropertyName?.Split('.') ?? Array.Empty<string>();
            for (int i = 0; i < partes.Length - 1 && dono != null; i++)
            {
                dono = XafTypesInfo.Instance.FindTypeInfo(dono.GetType())?.FindMember(partes[i])?.GetValue(dono);
            }
            return dono;
        }

        /// <summary>Shows the object's value in the control.</summary>
        public void ReadValue()
        {
            if (Control != null)
            {
                ReadValueCore();
            }
            ValueRead?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ReadValueCore() { }

        /// <summary>Writes the control's value back into the object.</summary>
        public void WriteValue()
        {
            if (Control != null && AllowEdit && MemberInfo != null && !MemberInfo.IsReadOnly)
            {
                PropertyValue = GetControlValueCore();
                ValueStored?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual object GetControlValueCore() => PropertyValue;

        /// <summary>Tells that the control's value changed; it is written into the object now, or later (post false) when the editor posts it.</summary>
        protected void OnControlValueChanged(bool post = true)
        {
            ControlValueChanged?.Invoke(this, EventArgs.Empty);
            if (post) WriteValue();
        }
    }

    public class StaticText : ViewItem
    {
        public StaticText(Type objectType, string id, string text) : base(objectType, id) { Text = text; }
        public string Text { get; set; }
        protected override object CreateControlCore() => ViewItemControlFactory.Create(this);
    }

    public class StaticImage : ViewItem
    {
        public StaticImage(Type objectType, string id, string imageName) : base(objectType, id) { ImageName = imageName; }
        public string ImageName { get; set; }
        protected override object CreateControlCore() => ViewItemControlFactory.Create(this);
    }

    /// <summary>The Win layer registers how plain view items get their controls.</summary>
    public static class ViewItemControlFactory
    {
        public static Func<ViewItem, object> Creator { get; set; }
        internal static object Create(ViewItem item) => Creator?.Invoke(item) ?? new object();
    }

    public abstract class ListEditor : IDisposable
    {
        protected ListEditor(IModelListView model) { Model = model; }
        public IModelListView Model { get; }
        public object Control { get; protected set; }
        public object List { get; set; }
        public virtual IList<ColumnWrapper> Columns { get; } = new List<ColumnWrapper>();
        public virtual IList GetSelectedObjects() => new List<object>();
        public event EventHandler ControlsCreated;
        public event EventHandler SelectionChanged;
        /// <summary>Raised when the user opens the focused row (a double click).</summary>
        public event EventHandler ProcessSelectedItem;
        protected void OnControlsCreated() => ControlsCreated?.Invoke(this, EventArgs.Empty);
        protected void OnProcessSelectedItem() => ProcessSelectedItem?.Invoke(this, EventArgs.Empty);
        protected void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);
        public virtual void Refresh() { }
        public virtual void Dispose() { }

        private IBindingList seguida;
        private ListChangedEventHandler aoMudar;

        /// <summary>A nested list follows its master's collection: what the program adds to it or takes from it reaches <paramref name="mudou"/> while the list's control lives.</summary>
        protected void Seguir(ListView view, ListChangedEventHandler mudou)
        {
            aoMudar = mudou;
            if (view.CollectionSource is PropertyCollectionSource fonte && fonte.Colecao is IBindingList lista && lista != seguida)
            {
                if (seguida != null) seguida.ListChanged -= Mudou;
                seguida = lista;
                seguida.ListChanged += Mudou;
            }
        }

        private void Mudou(object sender, ListChangedEventArgs e)
        {
            if (Control is System.Windows.Forms.Control { IsDisposed: true }) seguida.ListChanged -= Mudou;
            else aoMudar(sender, e);
        }
    }

    public abstract class ColumnWrapper
    {
        public abstract string Id { get; }
        public abstract string PropertyName { get; }
        public abstract string Caption { get; set; }
        public abstract bool Visible { get; }
        public abstract int Width { get; set; }
        public virtual bool AllowSortingChange { get; set; } = true;
        public virtual bool AllowGroupingChange { get; set; } = true;
        public virtual bool AllowSummaryChange { get; set; } = true;
        public virtual bool ShowInCustomizationForm { get; set; } = true;
        public virtual int SortIndex { get; set; } = -1;
        public virtual DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
        public virtual int GroupIndex { get; set; } = -1;
    }
}
