// Stand-in for DevExpress XAF (DevExpress.ExpressApp.DC and .Model): display and model attributes, types info, written from the project's callers.
using System.Reflection;

namespace DevExpress.ExpressApp.DC
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class XafDisplayNameAttribute(string displayName) : Attribute
    {
        public string DisplayName { get; } = displayName;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class DomainComponentAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class XafDefaultPropertyAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    public interface ITypeInfo
    {
        Type Type { get; }
        string Name { get; }
        string FullName { get; }
        bool IsPersistent { get; }
        bool IsDomainComponent { get; }
        bool IsAbstract { get; }
        ITypeInfo Base { get; }
        IMemberInfo KeyMember { get; }
        IMemberInfo DefaultMember { get; }
        IEnumerable<IMemberInfo> Members { get; }
        IEnumerable<IMemberInfo> OwnMembers { get; }
        IEnumerable<ITypeInfo> Descendants { get; }
        IMemberInfo FindMember(string name);
        T FindAttribute<T>() where T : Attribute;
        T FindAttribute<T>(bool recursive) where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        bool IsAssignableFrom(ITypeInfo typeInfo);
        bool Implements<T>();
        void AddAttribute(Attribute attribute);
    }

    public interface IMemberInfo
    {
        string Name { get; }
        string BindingName { get; }
        Type MemberType { get; }
        ITypeInfo MemberTypeInfo { get; }
        ITypeInfo Owner { get; }
        bool IsPersistent { get; }
        bool IsPublic { get; }
        bool IsVisible { get; }
        bool IsReadOnly { get; }
        bool IsList { get; }
        bool IsAssociation { get; }
        bool IsAggregated { get; }
        bool IsKey { get; }
        ITypeInfo ListElementTypeInfo { get; }
        Type ListElementType { get; }
        IMemberInfo AssociatedMemberInfo { get; }
        string DisplayName { get; }
        object GetValue(object obj);
        void SetValue(object obj, object value);
        T FindAttribute<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        void AddAttribute(Attribute attribute);
        void AddAttribute(Attribute attribute, bool refreshMember);
        IList<IMemberInfo> GetPath();
    }

    public interface ITypesInfo
    {
        IEnumerable<ITypeInfo> PersistentTypes { get; }
        ITypeInfo FindTypeInfo(Type type);
        ITypeInfo FindTypeInfo(string typeName);
        void RefreshInfo(Type type);
        void RefreshInfo(ITypeInfo info);
        IMemberInfo CreateMember(ITypeInfo owner, string name, Type memberType);
    }
}

namespace DevExpress.ExpressApp.Model
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class ModelDefaultAttribute(string propertyName, string propertyValue) : Attribute
    {
        public string PropertyName { get; } = propertyName;
        public string PropertyValue { get; } = propertyValue;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public sealed class RequiredAttribute : Attribute
    {
        public RequiredAttribute() { }
        public RequiredAttribute(Type requiredCalculatorType) { RequiredCalculatorType = requiredCalculatorType; }
        public Type RequiredCalculatorType { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface)]
    public sealed class ModelBrowsableAttribute(Type visibilityCalculatorType) : Attribute
    {
        public Type VisibilityCalculatorType { get; } = visibilityCalculatorType;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultValueFromAttribute(string propertyName) : Attribute
    {
        public string PropertyName { get; } = propertyName;
    }
}
