// Stand-in for DevExpress XPO (DevExpress.Xpo): sessions and units of work, written from the project's callers.
using System.Collections;
using System.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public partial class Session : IDisposable
    {
        private readonly HashSet<object> novos = new(ReferenceEqualityComparer.Instance);
        private readonly HashSet<object> alterados = new(ReferenceEqualityComparer.Instance);
        private readonly HashSet<object> excluidos = new(ReferenceEqualityComparer.Instance);

        public Session() : this(XpoDefault.DataLayer) { }
        /// <summary>
        /// disposeOnDisconnect is ignored and nothing is ever disposed, unlike XPO, which disposes
        /// these objects when the session disconnects.
        /// </summary>
        public Session(IDataLayer layer, params IDisposable[] disposeOnDisconnect) { DataLayer = layer; }

        public IDataLayer DataLayer { get; }
        public XPDictionary Dictionary => (DataLayer as SimpleDataLayer)?.Dictionary ?? XPDictionary.Default;
        public bool IsObjectsLoading { get; internal set; }
        public bool IsObjectsSaving { get; internal set; }
        public virtual bool InTransaction => false;
        public IDbConnection Connection => Store.Connection;

        /// <summary>Raised when a property of any object of the session changes (not while it loads).</summary>
        public event ObjectChangeEventHandler ObjectChanged;
        internal void AvisarMudanca(object obj, ObjectChangeEventArgs e) => ObjectChanged?.Invoke(obj, e);

        internal void RegistrarNovo(object obj) => novos.Add(obj);
        internal void MarcarAlterado(object obj)
        {
            if (!IsObjectsLoading && !novos.Contains(obj))
            {
                alterados.Add(obj);
            }
        }
        internal IEnumerable<object> Novos => novos;
        internal IEnumerable<object> Alterados => alterados;
        internal IEnumerable<object> Excluidos => excluidos;

        public bool IsNewObject(object theObject) => novos.Contains(theObject);
        public bool IsObjectToDelete(object theObject) => excluidos.Contains(theObject);
        public bool IsObjectToSave(object theObject) => novos.Contains(theObject) || alterados.Contains(theObject);
        public XPClassInfo GetClassInfo(object theObject) => Dictionary.GetClassInfo(theObject.GetType());
        public XPClassInfo GetClassInfo(Type classType) => Dictionary.GetClassInfo(classType);
        public XPClassInfo GetClassInfo<T>() => Dictionary.GetClassInfo(typeof(T));

        public virtual void Save(object theObject)
        {
            // In a UnitOfWork this only returns, so the object is written at commit only if the
            // session created it or a property change marked it; XPO's UnitOfWork.Save queues the
            // object it is given even when nothing in it changed.
            if (!InTransaction)
            {
                Gravar(new[] { theObject }, Array.Empty<object>());
            }
        }

        public virtual void Delete(object theObject)
        {
            if (theObject == null || excluidos.Contains(theObject))
            {
                return;
            }
            MarcarExclusao(theObject);
            if (!InTransaction)
            {
                Gravar(Array.Empty<object>(), new[] { theObject });
            }
        }

        public void Delete(ICollection objects)
        {
            foreach (object obj in objects.Cast<object>().ToList())
            {
                Delete(obj);
            }
        }

        /// <summary>
        /// Does nothing in this stub, while XPO loads the named members of the given objects ahead
        /// in one go; callers still get the data, since each collection here loads when it is first
        /// read.
        /// </summary>
        public void PreFetch(IEnumerable objects, params string[] propertyNames) { }

        public T GetObjectByKey<T>(object id) => (T)GetObjectByKey(typeof(T), id);
        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);
        /// <summary>
        /// selectDeleted is ignored, so this works as the overload without it, whereas in XPO
        /// passing true also returns objects marked for deferred deletion.
        /// </summary>
        public T FindObject<T>(CriteriaOperator criteria, bool selectDeleted) => (T)FindObject(typeof(T), criteria);
        public object FindObject(Type classType, CriteriaOperator criteria) => GetObjects(GetClassInfo(classType), criteria, null, 1, false, false).Cast<object>().FirstOrDefault();
        public object FindObject(XPClassInfo classInfo, CriteriaOperator criteria) => FindObject(classInfo.ClassType, criteria);
        public XPQuery<T> Query<T>() => new(this);
        public object Evaluate<T>(CriteriaOperator expression, CriteriaOperator criteria) => Evaluate(typeof(T), expression, criteria);
        public object Evaluate(Type objectType, CriteriaOperator expression, CriteriaOperator criteria) =>
            CriteriaEvaluator.Aggregate(GetObjects(GetClassInfo(objectType), criteria, null, 0, false, false).Cast<object>(), expression);

        /// <summary>The objects of every persistent class that hold a reference to the target.</summary>
        public ICollection CollectReferencingObjects(object target)
        {
            XPClassInfo alvo = GetClassInfo(target);
            var resultado = new List<object>();
            foreach (XPClassInfo classe in Dictionary.Classes.Cast<XPClassInfo>().Where(c => c.IsPersistent).ToList())
            {
                var membros = classe.OwnMembers.Where(m => m.IsPersistent && m.ReferenceType != null && alvo.IsAssignableTo(m.ReferenceType)).ToList();
                if (membros.Count == 0)
                {
                    continue;
                }
                foreach (object obj in GetObjects(classe, null, null, 0, false, false))
                {
                    if (membros.Any(m => ReferenceEquals(m.GetValue(obj), target)) && !resultado.Contains(obj))
                    {
                        resultado.Add(obj);
                    }
                }
            }
            return resultado;
        }

        public int ExecuteNonQuery(string sql) => Store.Execute(sql);
        public int ExecuteNonQuery(string sql, params object[] parameterValues) => Store.Execute(sql, parameterValues);
        public object ExecuteScalar(string sql) => Store.Scalar(sql);
        public SelectedData ExecuteQuery(string sql) => new(new SelectStatementResult(Store.Query(sql).Select(l => new SelectStatementResultRow(l)).ToArray()));

        /// <summary>
        /// Does nothing here, and InTransaction of a plain Session stays false, so Save and Delete
        /// still write at once; in XPO BeginTransaction opens a transaction and InTransaction then
        /// gives true until commit or rollback.
        /// </summary>
        public virtual void BeginTransaction() { }
        public virtual void CommitTransaction() => Gravar(novos.Concat(alterados).ToList(), excluidos.ToList());
        public virtual void RollbackTransaction()
        {
            foreach (object obj in alterados.Concat(excluidos).ToList())
            {
                if (!novos.Contains(obj))
                {
                    Reload(obj);
                }
            }
            novos.Clear();
            alterados.Clear();
            excluidos.Clear();
        }
        /// <summary>
        /// Empty here, unlike XPO, where Dispose disconnects the session.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer layer, params IDisposable[] disposeOnDisconnect) : base(layer, disposeOnDisconnect) { }
        /// <summary>
        /// The dictionary argument is ignored and the default data layer is used, unlike XPO, which
        /// builds the unit of work on the given dictionary.
        /// </summary>
        public UnitOfWork(XPDictionary dictionary) : base(XpoDefault.DataLayer) { }
        public override bool InTransaction => true;
        public void CommitChanges() => CommitTransaction();
    }

    public sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceEqualityComparer Instance = new();
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }

    public class SortProperty(string propertyName, DevExpress.Xpo.DB.SortingDirection direction)
    {
        public string PropertyName { get; } = propertyName;
        public DevExpress.Xpo.DB.SortingDirection Direction { get; } = direction;
    }

    public class SortingCollection : List<SortProperty>
    {
        public SortingCollection() { }
        public SortingCollection(params SortProperty[] sortProperties) : base(sortProperties) { }
    }

    public class XPCollection : IList, IBindingList
    {
        protected internal readonly List<object> Itens = new();
        protected internal bool Carregada;
        /// <summary>The objects linked and unlinked since the last save: a many-to-many list writes only these rows.</summary>
        protected internal readonly HashSet<object> Ligados = new(), Desligados = new();

        protected void Anotar(object item, bool adicionar)
        {
            (adicionar ? Ligados : Desligados).Add(item);
            (adicionar ? Desligados : Ligados).Remove(item);
        }

        protected XPCollection() { }
        public XPCollection(Session session, Type objType) : this(session, objType, null) { }
        public XPCollection(Session session, Type objType, CriteriaOperator criteria) : this(session, session.GetClassInfo(objType), criteria) { }
        public XPCollection(Session session, XPClassInfo classInfo, CriteriaOperator criteria)
        {
            Session = session;
            ObjectClassInfo = classInfo;
            Criteria = criteria;
        }

        public Session Session { get; protected set; }
        public XPClassInfo ObjectClassInfo { get; protected set; }
        public CriteriaOperator Criteria { get; set; }
        public CriteriaOperator Filter { get; set; }
        public SortingCollection Sorting { get; set; } = new();
        public int TopReturnedObjects { get; set; }
        public bool LoadingEnabled { get; set; } = true;

        protected virtual void Carregar()
        {
            if (Carregada || !LoadingEnabled)
            {
                return;
            }
            Carregada = true;
            Itens.AddRange(Session.GetObjects(ObjectClassInfo, Criteria, Sorting, TopReturnedObjects, false, false).Cast<object>());
        }

        protected IEnumerable<object> Visiveis()
        {
            Carregar();
            return ReferenceEquals(Filter, null) ? Itens : Itens.Where(o => Equals(Filter.Evaluate(o), true));
        }

        public void Reload()
        {
            Carregada = false;
            Itens.Clear();
        }

        public virtual int BaseAdd(object newObject)
        {
            Carregar();
            if (!Itens.Contains(newObject))
            {
                Itens.Add(newObject);
            }
            return Itens.IndexOf(newObject);
        }

        public virtual void BaseRemove(object theObject)
        {
            Carregar();
            Itens.Remove(theObject);
        }

        internal void Sincronizar(object item, bool adicionar)
        {
            if (!Carregada)
            {
                return;
            }
            if (adicionar && !Itens.Contains(item))
            {
                Itens.Add(item);
                Anotar(item, true);
                AvisarMudanca();
            }
            else if (!adicionar && Itens.Remove(item))
            {
                Anotar(item, false);
                AvisarMudanca();
            }
        }

        public int Count => Visiveis().Count();
        public object this[int index] { get => Visiveis().ElementAt(index); set => throw new NotSupportedException(); }
        public IEnumerator GetEnumerator() => Visiveis().ToList().GetEnumerator();
        public int Add(object value) => BaseAdd(value);
        public bool Contains(object value) => Visiveis().Contains(value);
        public int IndexOf(object value) => Visiveis().ToList().IndexOf(value);
        public void Remove(object value) => BaseRemove(value);
        public void RemoveAt(int index) => BaseRemove(this[index]);
        public void Clear()
        {
            foreach (object item in Visiveis().ToList())
            {
                BaseRemove(item);
            }
        }
        public void Insert(int index, object value) => BaseAdd(value);
        public void CopyTo(Array array, int index) => Visiveis().ToArray().CopyTo(array, index);
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        bool IBindingList.AllowEdit => true;
        bool IBindingList.AllowNew => false;
        bool IBindingList.AllowRemove => true;
        bool IBindingList.IsSorted => false;
        ListSortDirection IBindingList.SortDirection => ListSortDirection.Ascending;
        PropertyDescriptor IBindingList.SortProperty => null;
        bool IBindingList.SupportsChangeNotification => true;
        bool IBindingList.SupportsSearching => false;
        bool IBindingList.SupportsSorting => false;
        public event ListChangedEventHandler ListChanged;
        protected void AvisarMudanca() => ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        object IBindingList.AddNew() => throw new NotSupportedException();
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { }
        int IBindingList.Find(PropertyDescriptor property, object key) => -1;
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveSort() { }
    }

    public class XPCollection<T> : XPCollection, IList<T> where T : class
    {
        private readonly object dono;
        private readonly XPMemberInfo membro;

        public XPCollection(Session session) : this(session, (CriteriaOperator)null) { }
        public XPCollection(Session session, bool loadingEnabled) : this(session, (CriteriaOperator)null) { LoadingEnabled = loadingEnabled; }
        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties) : base(session, session.GetClassInfo(typeof(T)), criteria)
        {
            Sorting = new SortingCollection(sortProperties);
        }
        public XPCollection(IEnumerable<T> originalCollection) : base()
        {
            ObjectClassInfo = XPDictionary.Default.GetClassInfo(typeof(T));
            Itens.AddRange(originalCollection);
            Carregada = true;
        }

        internal XPCollection(Session session, object owner, XPMemberInfo member) : base(session, XPDictionary.Default.GetClassInfo(typeof(T)), null)
        {
            dono = owner;
            membro = member;
            if (session == null || session.IsNewObject(owner))
            {
                Carregada = true;
            }
        }

        public event EventHandler<XPCollectionChangedEventArgs> CollectionChanged;

        protected override void Carregar()
        {
            if (Carregada || membro == null)
            {
                base.Carregar();
                return;
            }
            Carregada = true;
            Itens.AddRange(membro.CarregarColecao(Session, dono).Cast<object>());
        }

        public override int BaseAdd(object newObject)
        {
            Carregar();
            if (Itens.Contains(newObject))
            {
                return Itens.IndexOf(newObject);
            }
            Itens.Add(newObject);
            Anotar(newObject, true);
            membro?.AoAdicionar(dono, newObject);
            CollectionChanged?.Invoke(this, new XPCollectionChangedEventArgs(XPCollectionChangedType.AfterAdd, newObject));
            AvisarMudanca();
            return Itens.Count - 1;
        }

        public override void BaseRemove(object theObject)
        {
            Carregar();
            if (Itens.Remove(theObject))
            {
                Anotar(theObject, false);
                membro?.AoRemover(dono, theObject);
                CollectionChanged?.Invoke(this, new XPCollectionChangedEventArgs(XPCollectionChangedType.AfterRemove, theObject));
                AvisarMudanca();
            }
        }

        public new T this[int index] { get => (T)base[index]; set => throw new NotSupportedException(); }
        public void Add(T item) => BaseAdd(item);
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                BaseAdd(item);
            }
        }
        public bool Contains(T item) => base.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => Visiveis().Cast<T>().ToArray().CopyTo(array, arrayIndex);
        public int IndexOf(T item) => base.IndexOf(item);
        public void Insert(int index, T item) => BaseAdd(item);
        public bool Remove(T item)
        {
            bool estava = Contains(item);
            BaseRemove(item);
            return estava;
        }
        public new IEnumerator<T> GetEnumerator() => Visiveis().Cast<T>().ToList().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    }

    public enum XPCollectionChangedType { BeforeAdd, AfterAdd, BeforeRemove, AfterRemove }

    public class XPCollectionChangedEventArgs(XPCollectionChangedType type, object changedObject) : EventArgs
    {
        public XPCollectionChangedType CollectionChangedType { get; } = type;
        public object ChangedObject { get; } = changedObject;
    }

    public class XPQuery<T> : IQueryable<T>
    {
        private readonly Session session;
        public XPQuery(Session session) { this.session = session; }
        /// <summary>
        /// Each use rebuilds this list from every object of T, so filters and projections run over
        /// all of them in memory, where XPO sends the query to the database and loads only the
        /// matching rows.
        /// </summary>
        private IQueryable<T> Fonte => new XPCollection(session, typeof(T)).Cast<T>().ToList().AsQueryable();
        public Type ElementType => typeof(T);
        public System.Linq.Expressions.Expression Expression => Fonte.Expression;
        public IQueryProvider Provider => new NullSafeProvider(Fonte.Provider);
        public IEnumerator<T> GetEnumerator() => Fonte.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>XPO runs a query in the database, where a path through a null reference gives null; here the objects are queried in memory, so such a path gives its type's default.</summary>
        private sealed class NullSafeProvider(IQueryProvider fonte) : IQueryProvider
        {
            public IQueryable CreateQuery(System.Linq.Expressions.Expression e) => fonte.CreateQuery(new DevExpress.ExpressApp.Xpo.SemNulos().Visit(e));
            public IQueryable<TE> CreateQuery<TE>(System.Linq.Expressions.Expression e) => fonte.CreateQuery<TE>(new DevExpress.ExpressApp.Xpo.SemNulos().Visit(e));
            public object Execute(System.Linq.Expressions.Expression e) => fonte.Execute(new DevExpress.ExpressApp.Xpo.SemNulos().Visit(e));
            public TR Execute<TR>(System.Linq.Expressions.Expression e) => fonte.Execute<TR>(new DevExpress.ExpressApp.Xpo.SemNulos().Visit(e));
        }
    }

    /// <summary>Rows of chosen properties (expressions) of the objects of a class that the criteria allow.</summary>
    public class XPView(Session session, Type objType) : IEnumerable
    {
        private readonly List<string> propriedades = new();
        public Session Session { get; } = session;
        public Type ObjectType { get; } = objType;
        public CriteriaOperator Criteria { get; set; }
        public void AddProperty(string property) => propriedades.Add(property);

        public IEnumerator GetEnumerator()
        {
            var expressoes = propriedades.Select(p => CriteriaOperator.Parse(p)).ToList();
            foreach (object obj in Session.GetObjects(Session.GetClassInfo(ObjectType), Criteria, null, 0, false, false))
            {
                yield return new ViewRecord(expressoes.Select(e => e.Evaluate(obj)).ToArray());
            }
        }
    }

    public class ViewRecord(object[] values)
    {
        public object this[int index] => values[index];
    }
}
