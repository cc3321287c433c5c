// Stand-in for DevExpress XAF types info (XafTypesInfo, ITypeInfo, IMemberInfo) read by reflection and XPO metadata (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp.DC
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class XafDisplayNameAttribute : Attribute
    {
        public XafDisplayNameAttribute(string displayName) { DisplayName = displayName; }
        public string DisplayName { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public class DomainComponentAttribute : Attribute { }

    public interface ITypesInfo
    {
        ITypeInfo FindTypeInfo(Type type);
        ITypeInfo FindTypeInfo(string typeName);
        ITypeInfo RegisterEntity(Type type);
        IEnumerable<ITypeInfo> PersistentTypes { get; }
        IEnumerable<ITypeInfo> RegisteredTypes { get; }
    }

    public interface ITypeInfo
    {
        Type Type { get; }
        string Name { get; }
        string FullName { get; }
        IEnumerable<IMemberInfo> Members { get; }
        IEnumerable<IMemberInfo> OwnMembers { get; }
        IMemberInfo KeyMember { get; }
        IMemberInfo DefaultMember { get; }
        IMemberInfo FindMember(string name);
        T FindAttribute<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        void AddAttribute(Attribute attribute);
        bool IsPersistent { get; }
        bool IsDomainComponent { get; }
        bool IsVisible { get; }
        bool IsAbstract { get; }
        bool IsInterface { get; }
        ITypeInfo Base { get; }
        IEnumerable<ITypeInfo> Descendants { get; }
        bool IsAssignableFrom(ITypeInfo other);
    }

    public interface IMemberInfo
    {
        string Name { get; }
        string DisplayName { get; }
        Type MemberType { get; }
        ITypeInfo MemberTypeInfo { get; }
        ITypeInfo Owner { get; }
        bool IsList { get; }
        Type ListElementType { get; }
        ITypeInfo ListElementTypeInfo { get; }
        bool IsAggregated { get; }
        bool IsReadOnly { get; }
        bool IsVisible { get; }
        bool IsPublic { get; }
        bool IsPersistent { get; set; }
        bool IsKey { get; }
        bool IsAssociation { get; }
        IMemberInfo AssociatedMemberInfo { get; }
        T FindAttribute<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        void AddAttribute(Attribute attribute);
        object GetValue(object obj);
        void SetValue(object obj, object value);
    }

    public class TypesInfo : ITypesInfo
    {
        readonly ConcurrentDictionary<Type, XafTypeInfo> infos = new ConcurrentDictionary<Type, XafTypeInfo>();
        readonly List<XafTypeInfo> registered = new List<XafTypeInfo>();

        public ITypeInfo FindTypeInfo(Type type) => type == null ? null : infos.GetOrAdd(type, t => new XafTypeInfo(this, t));

        public ITypeInfo FindTypeInfo(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            var known = infos.Values.FirstOrDefault(t => t.FullName == typeName) ?? infos.Values.FirstOrDefault(t => t.Name == typeName);
            if (known != null) return known;
            var type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            return FindTypeInfo(type);
        }

        public ITypeInfo RegisterEntity(Type type)
        {
            var info = (XafTypeInfo)FindTypeInfo(type);
            lock (registered)
            {
                if (registered.Contains(info)) return info;
                registered.Add(info);
            }
            info.IsRegistered = true;
            if (type.BaseType != null && (info.Base?.IsPersistent == true || info.Base?.FindAttribute<DomainComponentAttribute>() != null))
                RegisterEntity(type.BaseType);
            foreach (var m in info.Members)
            {
                var t = m.IsList ? m.ListElementType : m.MemberType;
                var ti = FindTypeInfo(t);
                if (ti != null && !t.IsGenericTypeDefinition && (ti.IsPersistent || ti.FindAttribute<DomainComponentAttribute>() != null))
                    RegisterEntity(t);
            }
            return info;
        }

        public IEnumerable<ITypeInfo> RegisteredTypes { get { lock (registered) return registered.ToList(); } }
        public IEnumerable<ITypeInfo> PersistentTypes => RegisteredTypes.Where(t => t.IsPersistent);
        internal IEnumerable<XafTypeInfo> KnownTypes => infos.Values;
    }

    public class XafTypeInfo : ITypeInfo
    {
        readonly TypesInfo owner;
        readonly List<Attribute> extraAttributes = new List<Attribute>();
        List<IMemberInfo> members;
        IMemberInfo keyMember;

        internal XafTypeInfo(TypesInfo owner, Type type)
        {
            this.owner = owner;
            Type = type;
            IsPersistent = typeof(PersistentBase).IsAssignableFrom(type) && XPClassInfo.Get(type).IsPersistent;
        }

        internal bool IsRegistered { get; set; }
        public Type Type { get; }
        public string Name => Type.Name;
        public string FullName => Type.FullName;
        public bool IsPersistent { get; }
        public bool IsDomainComponent => IsPersistent || IsRegistered || FindAttribute<DomainComponentAttribute>() != null;
        public bool IsVisible => FindAttribute<BrowsableAttribute>()?.Browsable != false;
        public bool IsAbstract => Type.IsAbstract;
        public bool IsInterface => Type.IsInterface;
        public ITypeInfo Base => Type.BaseType == null ? null : owner.FindTypeInfo(Type.BaseType);
        public IEnumerable<ITypeInfo> Descendants => owner.KnownTypes.Where(t => t.Type != Type && Type.IsAssignableFrom(t.Type)).ToList();
        public bool IsAssignableFrom(ITypeInfo other) => other != null && Type.IsAssignableFrom(other.Type);

        public IEnumerable<IMemberInfo> Members
        {
            get
            {
                if (members == null) lock (this) members ??= CreateMembers();
                return members;
            }
        }

        public IEnumerable<IMemberInfo> OwnMembers => Members.Where(m => ((XafMemberInfo)m).Property?.DeclaringType == Type);
        public IMemberInfo KeyMember => keyMember ??= Members.FirstOrDefault(m => m.IsKey);

        public IMemberInfo DefaultMember
        {
            get
            {
                string name = FindAttribute<DefaultPropertyAttribute>()?.Name ?? AttributeValues.Find(Type, "XafDefaultPropertyAttribute") as string;
                return (name != null ? FindMember(name) : null) ?? new[] { "Name", "Title", "Subject", "Caption" }.Select(FindMember).FirstOrDefault(m => m != null);
            }
        }

        List<IMemberInfo> CreateMembers()
        {
            var chain = new List<Type>();
            for (var t = Type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            var result = new List<IMemberInfo>();
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
                foreach (var p in t.GetProperties(flags).OrderBy(p => p.MetadataToken))
                {
                    if (p.GetIndexParameters().Length > 0) continue;
                    var getter = p.GetGetMethod(true);
                    if (getter == null || getter.IsStatic) continue;
                    bool isPublic = getter.IsPublic;
                    if (!isPublic && !p.IsDefined(typeof(PersistentAttribute), true)) continue;
                    int existing = result.FindIndex(m => m.Name == p.Name);
                    var info = new XafMemberInfo(owner, this, p, isPublic);
                    if (existing >= 0) result[existing] = info; else result.Add(info);
                }
            if (Type.IsInterface)
                foreach (var i in Type.GetInterfaces())
                    foreach (var p in i.GetProperties())
                        if (result.All(m => m.Name != p.Name)) result.Add(new XafMemberInfo(owner, this, p, true));
            return result;
        }

        public IMemberInfo FindMember(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Trim('[', ']');
            int dot = name.IndexOf('.');
            if (dot < 0) return Members.FirstOrDefault(m => m.Name == name);
            var first = FindMember(name.Substring(0, dot));
            var rest = first?.MemberTypeInfo.FindMember(name.Substring(dot + 1));
            return rest == null ? null : new PathMemberInfo(first, rest);
        }

        public T FindAttribute<T>() where T : Attribute => FindAttributes<T>().FirstOrDefault();
        public IEnumerable<T> FindAttributes<T>() where T : Attribute =>
            extraAttributes.OfType<T>().Concat(Type.GetCustomAttributes(typeof(T), true).Cast<T>());
        public void AddAttribute(Attribute attribute) => extraAttributes.Add(attribute);
        public override string ToString() => FullName;
    }

    public class XafMemberInfo : IMemberInfo
    {
        readonly TypesInfo typesInfo;
        readonly List<Attribute> extraAttributes = new List<Attribute>();
        bool? persistent;

        internal XafMemberInfo(TypesInfo typesInfo, ITypeInfo owner, PropertyInfo property, bool isPublic)
        {
            this.typesInfo = typesInfo;
            Owner = owner;
            Property = property;
            IsPublic = isPublic;
            var t = property.PropertyType;
            if (t != typeof(string) && t != typeof(byte[]))
            {
                var enumerable = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? t
                    : t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                ListElementType = enumerable?.GetGenericArguments()[0];
                IsList = ListElementType != null || typeof(IList).IsAssignableFrom(t);
            }
        }

        public PropertyInfo Property { get; }
        public string Name => Property.Name;
        public string DisplayName => FindAttribute<XafDisplayNameAttribute>()?.DisplayName ?? FindAttribute<DisplayNameAttribute>()?.DisplayName ?? CaptionHelper.ConvertCompoundName(Name);
        public Type MemberType => Property.PropertyType;
        public ITypeInfo MemberTypeInfo => typesInfo.FindTypeInfo(MemberType);
        public ITypeInfo Owner { get; }
        public bool IsList { get; }
        public Type ListElementType { get; }
        public ITypeInfo ListElementTypeInfo => typesInfo.FindTypeInfo(ListElementType);
        public bool IsAggregated => FindAttribute<AggregatedAttribute>() != null;
        public bool IsReadOnly => Property.GetSetMethod(!IsPublic) == null;
        public bool IsPublic { get; }
        public bool IsVisible => IsPublic && FindAttribute<BrowsableAttribute>()?.Browsable != false;
        public bool IsKey => XpoMember?.IsKey == true || FindAttribute<KeyAttribute>() != null;
        public bool IsAssociation => FindAttribute<AssociationAttribute>() != null;

        public bool IsPersistent
        {
            get => persistent ?? XpoMember != null;
            set => persistent = value;
        }

        XPMemberInfo XpoMember => Owner.IsPersistent ? XPClassInfo.Get(Owner.Type).FindMember(Name) : null;

        public IMemberInfo AssociatedMemberInfo
        {
            get
            {
                var other = XpoMember?.GetAssociatedMember();
                return other == null ? null : typesInfo.FindTypeInfo(other.Owner.ClassType).FindMember(other.Name);
            }
        }

        public T FindAttribute<T>() where T : Attribute => FindAttributes<T>().FirstOrDefault();
        public IEnumerable<T> FindAttributes<T>() where T : Attribute =>
            extraAttributes.OfType<T>().Concat(Attribute.GetCustomAttributes(Property, typeof(T), true).Cast<T>());
        public void AddAttribute(Attribute attribute) => extraAttributes.Add(attribute);

        public object GetValue(object obj) =>
            obj != null && Property.DeclaringType.IsInstanceOfType(obj) ? Property.GetValue(obj, null) : null;

        public void SetValue(object obj, object value)
        {
            if (obj == null || IsReadOnly || !Property.DeclaringType.IsInstanceOfType(obj)) return;
            Property.SetValue(obj, ConvertValue(value, MemberType), null);
        }

        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) return value is string s ? Enum.Parse(t, s) : Enum.ToObject(t, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        public override string ToString() => Owner.FullName + "." + Name;
    }

    class PathMemberInfo : IMemberInfo
    {
        readonly IMemberInfo first, rest;
        public PathMemberInfo(IMemberInfo first, IMemberInfo rest) { this.first = first; this.rest = rest; }
        public string Name => first.Name + "." + rest.Name;
        public string DisplayName => rest.DisplayName;
        public Type MemberType => rest.MemberType;
        public ITypeInfo MemberTypeInfo => rest.MemberTypeInfo;
        public ITypeInfo Owner => first.Owner;
        public bool IsList => rest.IsList;
        public Type ListElementType => rest.ListElementType;
        public ITypeInfo ListElementTypeInfo => rest.ListElementTypeInfo;
        public bool IsAggregated => rest.IsAggregated;
        public bool IsReadOnly => rest.IsReadOnly;
        public bool IsVisible => rest.IsVisible;
        public bool IsPublic => rest.IsPublic;
        public bool IsPersistent { get => false; set { } }
        public bool IsKey => false;
        public bool IsAssociation => false;
        public IMemberInfo AssociatedMemberInfo => null;
        public T FindAttribute<T>() where T : Attribute => rest.FindAttribute<T>();
        public IEnumerable<T> FindAttributes<T>() where T : Attribute => rest.FindAttributes<T>();
        public void AddAttribute(Attribute attribute) => rest.AddAttribute(attribute);
        public object GetValue(object obj) => rest.GetValue(first.GetValue(obj));
        public void SetValue(object obj, object value) => rest.SetValue(first.GetValue(obj), value);
    }

    static class AttributeValues
    {
        // Reads the first constructor argument (or a named argument) of an attribute found by its class name, so that
        // the engine does not depend on the exact shape of attributes written elsewhere.
        public static object Find(System.Reflection.MemberInfo member, string attributeName, string namedArgument = null, bool inherit = true)
        {
            for (var m = member; m != null; m = inherit ? (m as Type)?.BaseType : null)
            {
                var data = m.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType.Name == attributeName);
                if (data != null)
                {
                    if (namedArgument != null)
                        foreach (var n in data.NamedArguments)
                            if (n.MemberName == namedArgument) return n.TypedValue.Value;
                    return data.ConstructorArguments.Count > 0 ? data.ConstructorArguments[0].Value : true;
                }
                if (!(m is Type)) break;
            }
            return null;
        }
    }
}

namespace DevExpress.ExpressApp
{
    public static class XafTypesInfo
    {
        static ITypesInfo instance = new TypesInfo();
        public static ITypesInfo Instance => instance;
    }
}
