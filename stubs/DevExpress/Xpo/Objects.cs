// Stand-in for DevExpress XPO (DevExpress.Xpo): persistent base classes and collections, written from the project's callers.
using System.Collections;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface IXPSimpleObject
    {
        Session Session { get; }
        XPClassInfo ClassInfo { get; }
    }

    public interface IXPObject : IXPSimpleObject
    {
        void OnLoading();
        void OnLoaded();
        void OnSaving();
        void OnSaved();
        void OnDeleting();
        void OnDeleted();
    }

    [NonPersistent]
    public abstract class XPBaseObject : IXPObject, INotifyPropertyChanged
    {
        internal readonly Dictionary<string, object> Valores = new();
        internal readonly Dictionary<string, object> Colecoes = new();
        private Session session;

        protected XPBaseObject() { }
        protected XPBaseObject(Session session)
        {
            this.session = session;
            if (session != null && !session.IsObjectsLoading)
            {
                session.RegistrarNovo(this);
                XPMemberInfo chave = ClassInfo.KeyProperty;
                if (chave != null && chave.IsAutoGenerate && chave.MemberType == typeof(Guid))
                {
                    chave.SetValue(this, Guid.NewGuid());
                }
                AfterConstruction();
            }
        }

        [Browsable(false), NonPersistent]
        public Session Session => session;

        [Browsable(false), NonPersistent]
        public XPClassInfo ClassInfo => XPDictionary.Default.GetClassInfo(GetType());

        [Browsable(false), NonPersistent]
        public bool IsLoading { get; internal set; }

        [Browsable(false), NonPersistent]
        public bool IsSaving { get; internal set; }

        [Browsable(false), NonPersistent]
        public bool IsDeleted { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event ObjectChangeEventHandler Changed;

        public virtual void AfterConstruction() { }

        protected virtual void OnLoading() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnSaving() { }
        protected virtual void OnSaved() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }
        void IXPObject.OnLoading() => OnLoading();
        void IXPObject.OnLoaded() => OnLoaded();
        void IXPObject.OnSaving() => OnSaving();
        void IXPObject.OnSaved() => OnSaved();
        void IXPObject.OnDeleting() => OnDeleting();
        void IXPObject.OnDeleted() => OnDeleted();

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (!IsLoading)
            {
                session?.MarcarAlterado(this);
                // The reference side of an association moves the object between the owners' loaded lists.
                if (ClassInfo.FindMember(propertyName) is { IsAssociation: true, IsCollection: false } referencia && referencia.GetAssociatedMember() is XPMemberInfo lista)
                {
                    (oldValue as XPBaseObject)?.ColecaoSeCarregada(lista.Name)?.Sincronizar(this, false);
                    (newValue as XPBaseObject)?.ColecaoSeCarregada(lista.Name)?.Sincronizar(this, true);
                }
            }
            var args = new ObjectChangeEventArgs(session, this, ObjectChangeReason.PropertyChanged, propertyName, oldValue, newValue);
            Changed?.Invoke(this, args);
            if (!IsLoading)
            {
                session?.AvisarMudanca(this, args);
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnChanged(string propertyName) => OnChanged(propertyName, null, null);

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue))
            {
                return false;
            }
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        protected bool SetPropertyValue(string propertyName, object newValue)
        {
            Valores.TryGetValue(propertyName, out object oldValue);
            if (Equals(oldValue, newValue))
            {
                return false;
            }
            Valores[propertyName] = newValue;
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        protected object GetPropertyValue(string propertyName) => Valores.TryGetValue(propertyName, out object value) ? value : null;
        protected T GetPropertyValue<T>(string propertyName) => Valores.TryGetValue(propertyName, out object value) && value is T t ? t : default;

        protected XPCollection<T> GetCollection<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where T : class
        {
            if (!Colecoes.TryGetValue(propertyName, out object colecao))
            {
                colecao = new XPCollection<T>(session, this, ClassInfo.GetMember(propertyName));
                Colecoes[propertyName] = colecao;
            }
            return (XPCollection<T>)colecao;
        }

        protected XPCollection GetCollection([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            XPMemberInfo membro = ClassInfo.GetMember(propertyName);
            return (XPCollection)typeof(XPBaseObject).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(m => m.Name == nameof(GetCollection) && m.IsGenericMethodDefinition)
                .MakeGenericMethod(membro.CollectionElementType.ClassType).Invoke(this, [propertyName]);
        }

        public object GetMemberValue(string propertyName) => ClassInfo.GetMember(propertyName).GetValue(this);
        public void SetMemberValue(string propertyName, object newValue) => ClassInfo.GetMember(propertyName).SetValue(this, newValue);

        public object EvaluateAlias(string memberName)
        {
            var alias = ClassInfo.GetMember(memberName)?.GetAttributeInfo<PersistentAliasAttribute>();
            return alias == null ? null : CriteriaOperator.Parse(alias.AliasExpression).Evaluate(this);
        }

        public object Evaluate(CriteriaOperator expression) => expression?.Evaluate(this);
        public object Evaluate(string expression) => CriteriaOperator.Parse(expression).Evaluate(this);

        public virtual void Save() => session.Save(this);
        public virtual void Delete() => session.Delete(this);
        public void Reload() => session.Reload(this);
        internal void DefinirSessao(Session sessao) => session = sessao;
        internal int TravaOtimista;

        /// <summary>Marks an object built by the session for loading from the database.</summary>
        internal void IniciarCarregado(Session sessao)
        {
            IsLoading = true;
            ((IXPObject)this).OnLoading();
        }
        internal XPCollection ColecaoSeCarregada(string propertyName) => Colecoes.TryGetValue(propertyName, out object colecao) ? (XPCollection)colecao : null;
    }

    /// <summary>
    /// PersistentBase here derives from XPBaseObject and adds nothing, the reverse of XPO, where
    /// XPBaseObject derives from PersistentBase; so here an XPObject or XPLiteObject is not a
    /// PersistentBase, while in XPO it is.
    /// </summary>
    [NonPersistent]
    public abstract class PersistentBase : XPBaseObject
    {
        protected PersistentBase() { }
        protected PersistentBase(Session session) : base(session) { }
    }

    /// <summary>
    /// XPCustomObject here is the same as XPLiteObject, with no optimistic-lock field and no
    /// deferred deletion, both of which XPO's XPCustomObject adds over XPLiteObject.
    /// </summary>
    [NonPersistent]
    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject() { }
        protected XPCustomObject(Session session) : base(session) { }
    }

    [NonPersistent]
    public abstract class XPLiteObject : XPBaseObject
    {
        protected XPLiteObject() { }
        protected XPLiteObject(Session session) : base(session) { }
    }

    [NonPersistent]
    public abstract class XPObject : XPCustomObject
    {
        private int oid = -1;
        protected XPObject() { }
        protected XPObject(Session session) : base(session) { }

        [Key(AutoGenerate = true), Persistent("OID")]
        public int Oid
        {
            get => oid;
            set => SetPropertyValue(nameof(Oid), ref oid, value);
        }
    }

    public enum ObjectChangeReason { PropertyChanged, Reset, BeginEdit, EndEdit, CancelEdit }

    public class ObjectChangeEventArgs(Session session, object obj, ObjectChangeReason reason, string propertyName, object oldValue, object newValue) : EventArgs
    {
        public Session Session { get; } = session;
        public object Object { get; } = obj;
        public ObjectChangeReason Reason { get; } = reason;
        public string PropertyName { get; } = propertyName;
        public object OldValue { get; } = oldValue;
        public object NewValue { get; } = newValue;
    }

    public delegate void ObjectChangeEventHandler(object sender, ObjectChangeEventArgs e);
}
