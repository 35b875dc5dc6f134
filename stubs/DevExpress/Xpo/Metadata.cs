// Stand-in for DevExpress XPO (DevExpress.Xpo.Metadata): class and member metadata read by reflection from the mapping attributes.
using System.Collections;
using System.Reflection;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo.Metadata
{
    public abstract class ValueConverter
    {
        public abstract Type StorageType { get; }
        public abstract object ConvertToStorageType(object value);
        public abstract object ConvertFromStorageType(object value);
    }

    /// <summary>
    /// Concrete and creatable here; in XPO, XPDictionary is abstract, and ReflectionDictionary is
    /// the concrete dictionary normally created.
    /// </summary>
    public class XPDictionary
    {
        public static readonly XPDictionary Default = new();
        private readonly Dictionary<Type, XPClassInfo> classes = new();

        public ICollection Classes
        {
            get
            {
                lock (classes)
                {
                    return classes.Values.ToList();
                }
            }
        }

        public XPClassInfo GetClassInfo(Type classType)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(classType, out XPClassInfo info))
                {
                    info = new ReflectionClassInfo(this, classType);
                    classes[classType] = info;
                }
                return info;
            }
        }

        public XPClassInfo GetClassInfo(object obj) => GetClassInfo(obj.GetType());
        public XPClassInfo QueryClassInfo(Type classType) => classType == null ? null : GetClassInfo(classType);

        public void CollectClassInfos(params Assembly[] assemblies)
        {
            foreach (Type tipo in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.ContainsGenericParameters && typeof(IXPSimpleObject).IsAssignableFrom(t)))
            {
                GetClassInfo(tipo);
            }
        }

        public void CollectClassInfos(params Type[] types)
        {
            foreach (Type tipo in types)
            {
                GetClassInfo(tipo);
            }
        }
    }

    public class ReflectionClassInfo : XPClassInfo
    {
        internal ReflectionClassInfo(XPDictionary dictionary, Type classType) : base(dictionary, classType) { }
    }

    public class XPClassInfo
    {
        private List<XPMemberInfo> membros;

        internal XPClassInfo(XPDictionary dictionary, Type classType)
        {
            Dictionary = dictionary;
            ClassType = classType;
        }

        public XPDictionary Dictionary { get; }
        public Type ClassType { get; }
        public string FullName => ClassType.FullName;
        public string AssemblyName => ClassType.Assembly.GetName().Name;
        public string TableName => ClassType.GetCustomAttribute<PersistentAttribute>(false)?.MapTo ?? ClassType.Name;
        public bool IsPersistent => ClassType.GetCustomAttribute<NonPersistentAttribute>(false) == null && typeof(IXPSimpleObject).IsAssignableFrom(ClassType);

        /// <summary>The topmost persistent class of this class's hierarchy (the one whose table holds the lock, deletion and type columns).</summary>
        public XPClassInfo RootClass => BaseClass?.RootClass ?? (IsPersistent ? this : null);
        public bool IsRoot => IsPersistent && RootClass == this;
        public bool HasOptimisticLock => typeof(XPCustomObject).IsAssignableFrom(ClassType) && (ClassType.GetCustomAttribute<OptimisticLockingAttribute>(true)?.Enabled ?? true);
        public bool HasDeferredDeletion => typeof(XPCustomObject).IsAssignableFrom(ClassType) && (ClassType.GetCustomAttribute<DeferredDeletionAttribute>(true)?.Enabled ?? true);
        public XPClassInfo BaseClass => ClassType.BaseType != null && typeof(IXPSimpleObject).IsAssignableFrom(ClassType.BaseType) ? Dictionary.GetClassInfo(ClassType.BaseType) : null;

        public bool MapsToParent => ClassType.GetCustomAttribute<MapInheritanceAttribute>(false)?.MapType == MapInheritanceType.ParentTable && BaseClass?.IsPersistent == true;

        /// <summary>The class whose table holds this class's own rows (its own, or its parent's when mapped to the parent table).</summary>
        public XPClassInfo TableMapType => MapsToParent ? BaseClass.TableMapType : this;

        public DBTable Table => IsPersistent ? new DBTable(TableMapType.TableName) : null;

        public IList<XPMemberInfo> Members
        {
            get
            {
                if (membros == null)
                {
                    var lista = new List<XPMemberInfo>();
                    const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                    foreach (PropertyInfo p in ClassType.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0))
                    {
                        if (p.GetGetMethod(true)?.IsPublic == true || p.GetCustomAttribute<PersistentAttribute>() != null)
                        {
                            lista.Add(new XPMemberInfo(this, p));
                        }
                    }
                    foreach (FieldInfo f in ClassType.GetFields(flags).Where(f => f.GetCustomAttribute<PersistentAttribute>() != null))
                    {
                        lista.Add(new XPMemberInfo(this, f));
                    }
                    if (BaseClass != null)
                    {
                        lista.AddRange(BaseClass.Members.Where(b => lista.All(m => m.Name != b.Name)));
                    }
                    membros = lista;
                }
                return membros;
            }
        }

        public IEnumerable<XPMemberInfo> OwnMembers => Members.Where(m => m.Owner == this);
        public ICollection PersistentProperties => Members.Where(m => m.IsPersistent).ToList();
        public ICollection CollectionProperties => Members.Where(m => m.IsCollection || m.IsAssociationList).ToList();
        public ICollection AssociationListProperties => Members.Where(m => m.IsAssociationList).ToList();
        public XPMemberInfo KeyProperty => Members.FirstOrDefault(m => m.IsKey);
        public XPMemberInfo OptimisticLockField => Members.FirstOrDefault(m => m.Name == "OptimisticLockField");
        public XPMemberInfo GetMember(string memberName) => FindMember(memberName) ?? throw new PropertyMissingException(FullName, memberName);
        public XPMemberInfo FindMember(string memberName) => Members.FirstOrDefault(m => m.Name == memberName);
        public XPMemberInfo GetPersistentMember(string memberName) => FindMember(memberName);
        public bool IsAssignableTo(XPClassInfo other) => other != null && other.ClassType.IsAssignableFrom(ClassType);
        public bool HasAttribute(Type attributeType) => ClassType.IsDefined(attributeType, true);
        public Attribute FindAttributeInfo(Type attributeType) => ClassType.GetCustomAttributes(attributeType, true).Cast<Attribute>().FirstOrDefault();
        public T FindAttributeInfo<T>() where T : Attribute => ClassType.GetCustomAttribute<T>(true);
        public object CreateNewObject(Session session) => Activator.CreateInstance(ClassType, session);
        public object GetId(object obj) => KeyProperty.GetValue(obj);
        public override string ToString() => FullName;
    }

    public class XPMemberInfo
    {
        private readonly PropertyInfo propriedade;
        private readonly FieldInfo campo;

        internal XPMemberInfo(XPClassInfo owner, PropertyInfo property)
        {
            Owner = owner;
            propriedade = property;
        }

        internal XPMemberInfo(XPClassInfo owner, FieldInfo field)
        {
            Owner = owner;
            campo = field;
        }

        public XPClassInfo Owner { get; }
        public string Name => propriedade?.Name ?? campo.Name;
        public Type MemberType => propriedade?.PropertyType ?? campo.FieldType;
        public MemberInfo MemberInfo => (MemberInfo)propriedade ?? campo;

        public T GetAttributeInfo<T>() where T : Attribute => MemberInfo.GetCustomAttribute<T>(true);
        public IEnumerable<T> GetAttributeInfos<T>() where T : Attribute => MemberInfo.GetCustomAttributes<T>(true);
        public bool HasAttribute(Type attributeType) => MemberInfo.IsDefined(attributeType, true);
        public bool HasAttribute(string attributeTypeName) => GetAttributeInfo(attributeTypeName) != null;
        public Attribute GetAttributeInfo(string attributeTypeName) => MemberInfo.GetCustomAttributes(true).Cast<Attribute>().FirstOrDefault(a => a.GetType().Name == attributeTypeName || a.GetType().FullName == attributeTypeName);
        public Attribute FindAttributeInfo(Type attributeType) => MemberInfo.GetCustomAttributes(attributeType, true).Cast<Attribute>().FirstOrDefault();

        public bool IsKey => HasAttribute(typeof(KeyAttribute)) || (Name == "Oid" && Owner.ClassType.GetProperties().Where(p => p.Name == "Oid").Count() == 1 && !Owner.Members.Any(m => m != this && m.HasAttribute(typeof(KeyAttribute))));
        public bool IsAutoGenerate => GetAttributeInfo<KeyAttribute>()?.AutoGenerate ?? false;
        public bool IsAliased => HasAttribute(typeof(PersistentAliasAttribute));
        public bool IsCollection => typeof(XPCollection).IsAssignableFrom(MemberType) || (MemberType.IsGenericType && typeof(IList).IsAssignableFrom(MemberType) && HasAttribute(typeof(AssociationAttribute)));
        public bool IsAssociation => HasAttribute(typeof(AssociationAttribute));
        public bool IsAssociationList => IsCollection && IsAssociation;
        public bool IsAggregated => HasAttribute(typeof(AggregatedAttribute));
        public bool IsDelayed => HasAttribute(typeof(DelayedAttribute));
        public bool IsReadOnly => propriedade != null && !propriedade.CanWrite;
        public bool IsPublic => propriedade?.GetGetMethod()?.IsPublic ?? campo.IsPublic;
        public bool IsVisibleInDesignTime => GetAttributeInfo<MemberDesignTimeVisibilityAttribute>()?.IsVisible ?? IsPublic;

        public bool IsPersistent
        {
            get
            {
                if (HasAttribute(typeof(NonPersistentAttribute)) || IsAliased || IsCollection)
                {
                    return false;
                }
                if (HasAttribute(typeof(PersistentAttribute)))
                {
                    return true;
                }
                if (propriedade == null || !propriedade.CanWrite || propriedade.GetSetMethod(true) == null)
                {
                    return false;
                }
                if (propriedade.DeclaringType.GetCustomAttribute<NonPersistentAttribute>(false) != null && propriedade.DeclaringType != Owner.ClassType)
                {
                    return true;
                }
                return EhTipoSimples(MemberType) || ReferenceType != null || HasAttribute(typeof(ValueConverterAttribute));
            }
        }

        private static bool EhTipoSimples(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return tipo.IsPrimitive || tipo.IsEnum || tipo == typeof(string) || tipo == typeof(decimal) || tipo == typeof(DateTime) || tipo == typeof(Guid)
                || tipo == typeof(TimeSpan) || tipo == typeof(byte[]) || tipo == typeof(DateTimeOffset) || tipo.Name == "TimeOnly";
        }

        public XPClassInfo ReferenceType => typeof(IXPSimpleObject).IsAssignableFrom(MemberType) && !IsCollection ? Owner.Dictionary.GetClassInfo(MemberType) : null;

        public XPClassInfo CollectionElementType
        {
            get
            {
                Type tipo = MemberType;
                while (tipo != null && !(tipo.IsGenericType && tipo.GetGenericArguments().Length == 1))
                {
                    tipo = tipo.BaseType;
                }
                Type elemento = tipo?.GetGenericArguments()[0] ?? GetAttributeInfo<AssociationAttribute>()?.ElementType;
                return elemento == null ? null : Owner.Dictionary.GetClassInfo(elemento);
            }
        }

        public string AssociationName => GetAttributeInfo<AssociationAttribute>()?.Name;

        /// <summary>The member on the other side of the association (the reference for a one-to-many list, the other list for a many-to-many).</summary>
        public XPMemberInfo GetAssociatedMember()
        {
            string nome = AssociationName;
            if (nome == null)
            {
                return null;
            }
            XPClassInfo outro = IsCollection ? CollectionElementType : ReferenceType;
            return outro?.Members.FirstOrDefault(m => m != this && m.AssociationName == nome);
        }

        public bool IsManyToMany => IsCollection && GetAssociatedMember()?.IsCollection == true;

        public ValueConverter Converter => GetAttributeInfo<ValueConverterAttribute>()?.Converter;

        public string MappingField
        {
            get
            {
                if (!IsPersistent)
                {
                    return null;
                }
                return GetAttributeInfo<PersistentAttribute>()?.MapTo ?? Name;
            }
        }

        public int MappingFieldSize => GetAttributeInfo<SizeAttribute>()?.Size ?? SizeAttribute.DefaultStringMappingFieldSize;

        /// <summary>The class whose table holds this member's column for an object of the given class.</summary>
        public XPClassInfo GetMappingClass(XPClassInfo branch) => Owner.IsPersistent ? Owner.TableMapType : branch.RootClass?.TableMapType;

        public object GetValue(object theObject) => propriedade != null ? propriedade.GetValue(theObject, null) : campo.GetValue(theObject);

        public void SetValue(object theObject, object theValue)
        {
            if (propriedade != null)
            {
                MethodInfo set = propriedade.GetSetMethod(true);
                if (set != null)
                {
                    set.Invoke(theObject, [theValue]);
                    return;
                }
                FieldInfo apoio = Owner.ClassType.GetField(char.ToLowerInvariant(Name[0]) + Name.Substring(1), BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? throw new InvalidOperationException($"{Owner.FullName}.{Name} is read-only");
                apoio.SetValue(theObject, theValue);
            }
            else
            {
                campo.SetValue(theObject, theValue);
            }
        }

        internal IEnumerable CarregarColecao(Session session, object dono) => session == null ? Array.Empty<object>() : session.ListaDe(this, dono);

        /// <summary>Keeps the other side of an association in step when an object is added to this list.</summary>
        internal void AoAdicionar(object dono, object item)
        {
            XPMemberInfo outro = GetAssociatedMember();
            if (outro == null)
            {
                return;
            }
            if (outro.IsCollection)
            {
                ((XPBaseObject)item).ColecaoSeCarregada(outro.Name)?.Sincronizar(dono, true);
                ((XPBaseObject)item).Session?.MarcarAlterado(item);
                ((XPBaseObject)dono).Session?.MarcarAlterado(dono);
            }
            else if (!ReferenceEquals(outro.GetValue(item), dono))
            {
                outro.SetValue(item, dono);
            }
        }

        internal void AoRemover(object dono, object item)
        {
            XPMemberInfo outro = GetAssociatedMember();
            if (outro == null)
            {
                return;
            }
            if (outro.IsCollection)
            {
                ((XPBaseObject)item).ColecaoSeCarregada(outro.Name)?.Sincronizar(dono, false);
                ((XPBaseObject)item).Session?.MarcarAlterado(item);
                ((XPBaseObject)dono).Session?.MarcarAlterado(dono);
            }
            else if (ReferenceEquals(outro.GetValue(item), dono))
            {
                outro.SetValue(item, null);
            }
        }

        public override string ToString() => Name;
    }

    public class PropertyMissingException(string objectType, string propertyName) : Exception($"Property '{propertyName}' does not exist in '{objectType}'.")
    {
    }
}

namespace DevExpress.Xpo.DB
{
    /// <summary>
    /// Holds only a table name in this stub, while XPO's DBTable also carries the table's columns,
    /// primary key, indexes and foreign keys.
    /// </summary>
    public class DBTable(string name)
    {
        public string Name { get; } = name;
    }

    public enum SortingDirection { Ascending, Descending }

    /// <summary>
    /// Declares no members in this stub, unlike XPO's IDataLayer, which declares members such as
    /// Dictionary, SelectData and ModifyData; here the dictionary and store are reached through
    /// SimpleDataLayer instead.
    /// </summary>
    public interface IDataLayer : IDisposable
    {
    }

    public class SelectStatementResultRow(object[] values)
    {
        public object[] Values { get; } = values;
    }

    public class SelectStatementResult(params SelectStatementResultRow[] rows)
    {
        public SelectStatementResultRow[] Rows { get; } = rows;
    }

    public class SelectedData(params SelectStatementResult[] resultSet)
    {
        public SelectStatementResult[] ResultSet { get; } = resultSet;
    }

    public class QueryParameterCollection : List<DevExpress.Data.Filtering.OperandValue>
    {
        public QueryParameterCollection() { }
        public QueryParameterCollection(params DevExpress.Data.Filtering.OperandValue[] parameters) : base(parameters) { }
    }

    public static class DataStoreLongrunnersWatch { }
}

namespace DevExpress.Xpo.DB.Helpers { internal static class NamespaceMarker { } }

namespace DevExpress.Xpo.Metadata.Helpers
{
    /// <summary>The members XPO adds for its own bookkeeping (OptimisticLockField, GCRecord, ObjectType); none is a property of a class here.</summary>
    public abstract class ServiceField : XPMemberInfo
    {
        /// <summary>
        /// The only constructor is private and no nested subclass exists, so no ServiceField can
        /// ever be created here and any type test against it is false; XPO's class metadata does
        /// hold such members for its service columns.
        /// </summary>
        private ServiceField() : base(null, (System.Reflection.PropertyInfo)null) { }
    }

    /// <summary>The class of a many-to-many link table.</summary>
    public abstract class IntermediateClassInfo : XPClassInfo
    {
        /// <summary>
        /// As with ServiceField, the private constructor means no instance can exist, so a
        /// many-to-many link table has no class info of its own in this stub, whereas XPO builds
        /// one for each link table.
        /// </summary>
        private IntermediateClassInfo() : base(null, null) { }
    }
}
namespace DevExpress.Xpo.DB.Exceptions
{
    public class LockingException : Exception { }
}
