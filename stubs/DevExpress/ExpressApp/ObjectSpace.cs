// Stand-in for DevExpress XAF (DevExpress.ExpressApp.Xpo, DevExpress.ExpressApp.DC): the XPO object space and the types info, over the XPO stand-in.
using System.Collections;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Xpo
{
    /// <summary>Rewrites an expression (a criterion, a query) so that, as XPO evaluates it, a member or method reached
    /// through a null object gives its default value instead of throwing.</summary>
    internal sealed class SemNulos : System.Linq.Expressions.ExpressionVisitor
    {
        public static Func<T, bool> Compilar<T>(System.Linq.Expressions.Expression<Func<T, bool>> criterio) =>
            new SemNulos().VisitAndConvert(criterio, nameof(Compilar)).Compile();

        private static System.Linq.Expressions.Expression Seguro(System.Linq.Expressions.Expression alvo, System.Linq.Expressions.Expression acesso) =>
            alvo == null || alvo.Type.IsValueType || alvo is System.Linq.Expressions.ConstantExpression or System.Linq.Expressions.ParameterExpression ? acesso
                : System.Linq.Expressions.Expression.Condition(System.Linq.Expressions.Expression.Equal(alvo, System.Linq.Expressions.Expression.Constant(null, alvo.Type)),
                    System.Linq.Expressions.Expression.Default(acesso.Type), acesso);

        protected override System.Linq.Expressions.Expression VisitMember(System.Linq.Expressions.MemberExpression node)
        {
            var alvo = Visit(node.Expression);
            return Seguro(alvo, node.Update(alvo));
        }

        protected override System.Linq.Expressions.Expression VisitMethodCall(System.Linq.Expressions.MethodCallExpression node)
        {
            var alvo = Visit(node.Object);
            return Seguro(alvo, node.Update(alvo, Visit(node.Arguments)));
        }
    }

    public class XPObjectSpace : IObjectSpace
    {
        public XPObjectSpace(ITypesInfo typesInfo, UnitOfWork session)
        {
            TypesInfo = typesInfo;
            Session = session;
            session.ObjectChanged += (s, e) => ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(e.Object, e.PropertyName, e.OldValue, e.NewValue));
        }

        public UnitOfWork Session { get; }
        public ITypesInfo TypesInfo { get; }
        public bool IsModified => Session.Novos.Any() || Session.Alterados.Any() || Session.Excluidos.Any();
        public IList ModifiedObjects => Session.Novos.Concat(Session.Alterados).Concat(Session.Excluidos).Distinct(ReferenceEqualityComparer.Instance).ToList();

        public event EventHandler Committed;
        public event EventHandler<CancelEventArgs> Committing;
        public event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        public event EventHandler Disposed;
        public event EventHandler Reloaded;

        public T CreateObject<T>() => (T)CreateObject(typeof(T));

        public object CreateObject(Type type)
        {
            object obj = type.GetConstructor(new[] { typeof(Session) }) != null ? Activator.CreateInstance(type, Session) : Activator.CreateInstance(type);
            (obj as IXafEntityObject)?.OnCreated();
            return obj;
        }

        public IList<T> GetObjects<T>() => GetObjects<T>(null);
        public IList<T> GetObjects<T>(CriteriaOperator criteria) => GetObjects(typeof(T), criteria).Cast<T>().ToList();
        /// <summary>
        /// inTransaction is ignored in this stub, unlike XAF, where true makes the search take the
        /// session's unsaved changes into account.
        /// </summary>
        public IList<T> GetObjects<T>(CriteriaOperator criteria, bool inTransaction) => GetObjects<T>(criteria);
        public IList GetObjects(Type type) => GetObjects(type, null);
        public IList GetObjects(Type type, CriteriaOperator criteria) => new XPCollection(Session, type, criteria).Cast<object>().ToList();
        public int GetObjectsCount(Type objectType, CriteriaOperator criteria = null) => GetObjects(objectType, criteria).Count;
        /// <summary>
        /// inTransaction is ignored here, and the query runs in memory over the list GetObjects has
        /// already read, unlike XAF, where the query is translated into a database query.
        /// </summary>
        public IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false) => GetObjects<T>().AsQueryable();

        public T FirstOrDefault<T>(System.Linq.Expressions.Expression<Func<T, bool>> criteriaExpression) => GetObjects<T>().FirstOrDefault(SemNulos.Compilar(criteriaExpression));
        /// <summary>In a transaction, the objects created in the session and not yet committed are searched too.</summary>
        public T FirstOrDefault<T>(System.Linq.Expressions.Expression<Func<T, bool>> criteriaExpression, bool inTransaction) =>
            inTransaction ? GetObjects<T>().Concat(Session.Novos.OfType<T>()).FirstOrDefault(SemNulos.Compilar(criteriaExpression)) : FirstOrDefault(criteriaExpression);
        public T FindObject<T>(CriteriaOperator criteria) => GetObjects<T>(criteria).FirstOrDefault();
        /// <summary>
        /// inTransaction is ignored, so unsaved objects in the session are not searched, unlike
        /// XAF, where true includes them.
        /// </summary>
        public T FindObject<T>(CriteriaOperator criteria, bool inTransaction) => FindObject<T>(criteria);
        public object FindObject(Type objectType, CriteriaOperator criteria) => GetObjects(objectType, criteria).Cast<object>().FirstOrDefault();
        public T GetObjectByKey<T>(object key) => (T)GetObjectByKey(typeof(T), key);
        public object GetObjectByKey(Type objectType, object key) => Session.GetObjectByKey(objectType, key);
        public T GetObject<T>(T obj) => (T)GetObject((object)obj);

        public object GetObject(object obj)
        {
            if (obj == null || obj is XPBaseObject xp && ReferenceEquals(xp.Session, Session))
            {
                return obj;
            }
            return obj is XPBaseObject ? GetObjectByKey(obj.GetType(), GetKeyValue(obj)) : obj;
        }

        public object GetKeyValue(object obj) => obj == null ? null : Session.GetClassInfo(obj).KeyProperty?.GetValue(obj);
        public string GetKeyValueAsString(object obj) => GetKeyValue(obj)?.ToString();
        public bool IsNewObject(object obj) => Session.IsNewObject(obj);
        public bool IsObjectToDelete(object obj) => Session.IsObjectToDelete(obj);
        public void Delete(object obj)
        {
            if (obj is IEnumerable lista && obj is not XPBaseObject)
            {
                foreach (object item in lista.Cast<object>().ToList())
                {
                    Session.Delete(item);
                }
                return;
            }
            Session.Delete(obj);
        }

        public void CommitChanges()
        {
            var args = new CancelEventArgs();
            Committing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            Session.CommitChanges();
            Committed?.Invoke(this, EventArgs.Empty);
        }

        public void Rollback() => Session.RollbackTransaction();
        /// <summary>
        /// askConfirmation is ignored in this stub and changes are dropped at once, unlike XAF,
        /// where true can ask the user to confirm first.
        /// </summary>
        public void Rollback(bool askConfirmation) => Rollback();
        /// <summary>Drops the changes (as Rollback) and reads the objects again from the database; the views show them anew.</summary>
        public void Refresh()
        {
            Session.RollbackTransaction();
            Session.Reler();
            Reloaded?.Invoke(this, EventArgs.Empty);
        }
        public object ReloadObject(object obj) { Session.Reload(obj); return obj; }

        public void Dispose()
        {
            Session.Dispose();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.ExpressApp
{
    public static class XafTypesInfo
    {
        public static ITypesInfo Instance { get; } = new DevExpress.ExpressApp.DC.TypesInfo();
    }
}

namespace DevExpress.ExpressApp.DC
{
    /// <summary>Types info read by reflection from the loaded assemblies.</summary>
    public class TypesInfo : ITypesInfo
    {
        private readonly Dictionary<Type, TypeInfo> tipos = new();

        public IEnumerable<ITypeInfo> PersistentTypes => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(t => t.IsClass && typeof(IXPSimpleObject).IsAssignableFrom(t))
            .Select(t => (ITypeInfo)FindTypeInfo(t))
            .Where(t => t.IsPersistent)
            .ToList();

        public ITypeInfo FindTypeInfo(Type type)
        {
            if (type == null)
            {
                return null;
            }
            lock (tipos)
            {
                if (!tipos.TryGetValue(type, out TypeInfo info))
                {
                    info = new TypeInfo(this, type);
                    tipos[type] = info;
                }
                return info;
            }
        }

        public ITypeInfo FindTypeInfo(string typeName) => FindTypeInfo(DevExpress.Persistent.Base.ReflectionHelper.FindType(typeName));
        /// <summary>
        /// Both RefreshInfo overloads do nothing in this stub, unlike XAF, which reads the type's
        /// metadata again.
        /// </summary>
        public void RefreshInfo(Type type) { }
        public void RefreshInfo(ITypeInfo info) { }
        /// <summary>
        /// CreateMember always throws in this stub, while XAF adds a new member to the type info.
        /// </summary>
        public IMemberInfo CreateMember(ITypeInfo owner, string name, Type memberType) => throw new NotSupportedException();
    }

    public class TypeInfo(TypesInfo typesInfo, Type type) : ITypeInfo
    {
        private readonly List<Attribute> extras = new();
        private List<IMemberInfo> membros;

        public Type Type { get; } = type;
        public string Name => Type.Name;
        public string FullName => Type.FullName;
        public bool IsPersistent => typeof(IXPSimpleObject).IsAssignableFrom(Type) && DevExpress.Xpo.Metadata.XPDictionary.Default.GetClassInfo(Type).IsPersistent;
        public bool IsDomainComponent => IsPersistent || Type.IsDefined(typeof(DomainComponentAttribute), true) || Type.IsDefined(typeof(DevExpress.Persistent.Base.DefaultClassOptionsAttribute), true);
        public bool IsAbstract => Type.IsAbstract;
        public ITypeInfo Base => typesInfo.FindTypeInfo(Type.BaseType);
        public IEnumerable<IMemberInfo> Members => membros ??= Type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0)
            .GroupBy(p => p.Name).Select(g => g.First())
            .Select(p => (IMemberInfo)new MemberInfo(typesInfo, this, p)).ToList();
        public IEnumerable<IMemberInfo> OwnMembers => Members.Cast<MemberInfo>().Where(m => m.Property.DeclaringType == Type);
        public IEnumerable<ITypeInfo> Descendants => typesInfo.PersistentTypes.Where(t => t.Type != Type && Type.IsAssignableFrom(t.Type));
        public IMemberInfo KeyMember => Members.FirstOrDefault(m => m.IsKey);
        public IMemberInfo DefaultMember
        {
            get
            {
                string nome = FindAttribute<XafDefaultPropertyAttribute>()?.Name ?? FindAttribute<DefaultPropertyAttribute>()?.Name;
                // A default property naming no member of the class falls back like a class without one.
                return FindMember(nome) ?? Members.FirstOrDefault(m => m.Name is "Name" or "Nome" or "Descricao");
            }
        }

        public IMemberInfo FindMember(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string[] partes = name.Split('.');
            IMemberInfo membro = Members.FirstOrDefault(m => m.Name == partes[0]);
            return partes.Length == 1 || membro == null ? membro : membro.MemberTypeInfo.FindMember(string.Join(".", partes.Skip(1)));
        }

        public T FindAttribute<T>() where T : Attribute => FindAttribute<T>(true);
        public T FindAttribute<T>(bool recursive) where T : Attribute => extras.OfType<T>().FirstOrDefault() ?? Type.GetCustomAttribute<T>(recursive);
        public IEnumerable<T> FindAttributes<T>() where T : Attribute => extras.OfType<T>().Concat(Type.GetCustomAttributes<T>(true));
        public bool IsAssignableFrom(ITypeInfo typeInfo) => typeInfo != null && Type.IsAssignableFrom(typeInfo.Type);
        public bool Implements<T>() => typeof(T).IsAssignableFrom(Type);
        public void AddAttribute(Attribute attribute) => extras.Add(attribute);
        public override string ToString() => FullName;
    }

    public class MemberInfo(TypesInfo typesInfo, ITypeInfo owner, PropertyInfo property) : IMemberInfo
    {
        private readonly List<Attribute> extras = new();

        public PropertyInfo Property { get; } = property;
        public string Name => Property.Name;
        public string BindingName => Property.Name;
        public Type MemberType => Property.PropertyType;
        public ITypeInfo MemberTypeInfo => typesInfo.FindTypeInfo(MemberType);
        public ITypeInfo Owner { get; } = owner;
        private DevExpress.Xpo.Metadata.XPMemberInfo Xp => typeof(IXPSimpleObject).IsAssignableFrom(Owner.Type) ? DevExpress.Xpo.Metadata.XPDictionary.Default.GetClassInfo(Owner.Type).FindMember(Name) : null;
        public bool IsPersistent => Xp?.IsPersistent ?? false;
        /// <summary>
        /// IsPublic is fixed at true here, unlike XAF, which reports the member's real visibility;
        /// this stub only collects public properties.
        /// </summary>
        public bool IsPublic => true;
        public bool IsVisible => FindAttribute<BrowsableAttribute>()?.Browsable ?? true;
        public bool IsReadOnly => !Property.CanWrite || Property.GetSetMethod() == null;
        public bool IsList => typeof(IList).IsAssignableFrom(MemberType) && MemberType != typeof(string) && MemberType != typeof(byte[]);
        public bool IsAssociation => Xp?.IsAssociation ?? false;
        public bool IsAggregated => Xp?.IsAggregated ?? false;
        public bool IsKey => Xp?.IsKey ?? FindAttribute<DevExpress.ExpressApp.Data.KeyAttribute>() != null;
        public Type ListElementType => IsList ? (MemberType.IsGenericType ? MemberType.GetGenericArguments()[0] : Xp?.CollectionElementType?.ClassType) : null;
        public ITypeInfo ListElementTypeInfo => typesInfo.FindTypeInfo(ListElementType);
        public IMemberInfo AssociatedMemberInfo
        {
            get
            {
                var outro = Xp?.GetAssociatedMember();
                return outro == null ? null : typesInfo.FindTypeInfo(outro.Owner.ClassType).FindMember(outro.Name);
            }
        }
        public string DisplayName => FindAttribute<XafDisplayNameAttribute>()?.DisplayName ?? FindAttribute<DisplayNameAttribute>()?.DisplayName ?? Name;
        public object GetValue(object obj) => obj == null ? null : Property.GetValue(obj, null);
        public void SetValue(object obj, object value) => Property.SetValue(obj, value, null);
        public T FindAttribute<T>() where T : Attribute => extras.OfType<T>().FirstOrDefault() ?? Property.GetCustomAttribute<T>(true);
        public IEnumerable<T> FindAttributes<T>() where T : Attribute => extras.OfType<T>().Concat(Property.GetCustomAttributes<T>(true));
        public void AddAttribute(Attribute attribute) => extras.Add(attribute);
        /// <summary>
        /// refreshMember is ignored in this stub, and the attribute is only stored as with the
        /// one-argument overload.
        /// </summary>
        public void AddAttribute(Attribute attribute, bool refreshMember) => extras.Add(attribute);
        /// <summary>
        /// GetPath always holds only this member, whereas in XAF a member reached through a dotted
        /// path lists each member along that path.
        /// </summary>
        public IList<IMemberInfo> GetPath() => new List<IMemberInfo> { this };
        public override string ToString() => Name;
    }
}
