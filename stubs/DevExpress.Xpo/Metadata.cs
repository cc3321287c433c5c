// Stand-in for DevExpress.Xpo.Metadata: class/member metadata read by reflection and value converters (plain replacement, see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata
{
    public abstract class ValueConverter
    {
        public abstract Type StorageType { get; }
        public abstract object ConvertToStorageType(object value);
        public abstract object ConvertFromStorageType(object value);
    }

    public sealed class XPClassInfo
    {
        static readonly ConcurrentDictionary<Type, XPClassInfo> cache = new ConcurrentDictionary<Type, XPClassInfo>();
        /// <summary>
        /// Class infos here come from one process-wide cache keyed by type and are built straight
        /// from reflection, unlike XPO, where XPClassInfo is abstract and is obtained from an
        /// XPDictionary, for example through Session.GetClassInfo.
        /// </summary>
        public static XPClassInfo Get(Type type) => cache.GetOrAdd(type, t => new XPClassInfo(t));

        XPClassInfo(Type type)
        {
            ClassType = type;
            IsPersistent = typeof(PersistentBase).IsAssignableFrom(type) && !type.IsDefined(typeof(NonPersistentAttribute), false);
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).ToList();
            for (var t = type; t != null; t = t.BaseType)
                props.AddRange(t.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(p => p.IsDefined(typeof(PersistentAttribute), true)));
            var members = new List<XPMemberInfo>();
            if (IsPersistent)
                foreach (var p in props)
                    if (members.All(m => m.Name != p.Name) && XPMemberInfo.TryCreate(this, p) is XPMemberInfo m) members.Add(m);
            Members = members;
            KeyProperty = members.FirstOrDefault(m => m.IsKey) ?? members.FirstOrDefault(m => m.Name == "Oid");
            if (KeyProperty != null) KeyProperty.IsKey = true;
        }

        public Type ClassType { get; }
        public string FullName => ClassType.FullName;
        public bool IsPersistent { get; }
        public IReadOnlyList<XPMemberInfo> Members { get; }
        public XPMemberInfo KeyProperty { get; }
        internal Type KeyRoot => KeyProperty?.Property.DeclaringType ?? ClassType;
        public XPMemberInfo FindMember(string name) => Members.FirstOrDefault(m => m.Name == name);
        public override string ToString() => FullName;
    }

    public sealed class XPMemberInfo
    {
        XPMemberInfo associated;

        internal static XPMemberInfo TryCreate(XPClassInfo owner, PropertyInfo p)
        {
            if (p.GetIndexParameters().Length > 0) return null;
            bool marked = Attribute.IsDefined(p, typeof(PersistentAttribute), true) || Attribute.IsDefined(p, typeof(KeyAttribute), true);
            if (p.DeclaringType.Assembly == typeof(XPMemberInfo).Assembly && !marked) return null;
            if (Attribute.IsDefined(p, typeof(NonPersistentAttribute), true) || Attribute.IsDefined(p, typeof(PersistentAliasAttribute), true)) return null;
            var m = new XPMemberInfo(owner, p);
            if (typeof(XPBaseCollection).IsAssignableFrom(p.PropertyType))
                return m.AssociationName != null && m.CollectionElementType != null ? m : null;
            if (!p.CanRead || !p.CanWrite) return null;
            return m.Converter != null || m.IsReference || IsSimple(p.PropertyType) ? m : null;
        }

        static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]);
        }

        XPMemberInfo(XPClassInfo owner, PropertyInfo p)
        {
            Owner = owner;
            Property = p;
            var key = (KeyAttribute)Attribute.GetCustomAttribute(p, typeof(KeyAttribute), true);
            IsKey = key != null;
            IsAutoGenerate = key?.AutoGenerate == true;
            IsDelayed = Attribute.IsDefined(p, typeof(DelayedAttribute), true);
            IsAggregated = Attribute.IsDefined(p, typeof(AggregatedAttribute), true);
            AssociationName = ((AssociationAttribute)Attribute.GetCustomAttribute(p, typeof(AssociationAttribute), true))?.Name;
            Converter = ((ValueConverterAttribute)Attribute.GetCustomAttribute(p, typeof(ValueConverterAttribute), true))?.Converter;
            IsReference = typeof(PersistentBase).IsAssignableFrom(p.PropertyType);
            IsAssociationList = typeof(XPBaseCollection).IsAssignableFrom(p.PropertyType);
            if (IsAssociationList && p.PropertyType.IsGenericType) CollectionElementType = p.PropertyType.GetGenericArguments()[0];
        }

        public XPClassInfo Owner { get; }
        public PropertyInfo Property { get; }
        public string Name => Property.Name;
        public Type MemberType => Property.PropertyType;
        public bool IsKey { get; internal set; }
        public bool IsAutoGenerate { get; }
        public bool IsDelayed { get; }
        public bool IsAggregated { get; }
        public bool IsReference { get; }
        public bool IsAssociationList { get; }
        public string AssociationName { get; }
        public Type CollectionElementType { get; }
        public ValueConverter Converter { get; }
        public bool IsManyToMany => IsAssociationList && GetAssociatedMember()?.IsAssociationList == true;

        public XPMemberInfo GetAssociatedMember()
        {
            if (associated == null && AssociationName != null)
                associated = XPClassInfo.Get(IsAssociationList ? CollectionElementType : MemberType).Members
                    .FirstOrDefault(m => m.AssociationName == AssociationName && m != this);
            return associated;
        }

        public object GetValue(object obj) => Property.GetValue(obj, null);
        public void SetValue(object obj, object value) => Property.SetValue(obj, value, null);
        public override string ToString() => Owner.FullName + "." + Name;
    }
}
