// Stand-in for XPO collections (query, source-filtered and association collections) and SortProperty (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public class SortProperty
    {
        public SortProperty(string propertyName, SortingDirection direction) : this(new OperandProperty(propertyName), direction) { }
        public SortProperty(CriteriaOperator property, SortingDirection direction) { Property = property; Direction = direction; }
        public CriteriaOperator Property { get; set; }
        public string PropertyName => (Property as OperandProperty)?.PropertyName ?? Property?.ToString();
        public SortingDirection Direction { get; set; }

        internal static IEnumerable<object> Apply(IEnumerable<object> items, IEnumerable<SortProperty> sorting)
        {
            IOrderedEnumerable<object> ordered = null;
            foreach (var s in sorting ?? Enumerable.Empty<SortProperty>())
            {
                Func<object, object> key = new ExpressionEvaluator(s.Property).Evaluate;
                bool desc = s.Direction == SortingDirection.Descending;
                ordered = ordered == null
                    ? desc ? items.OrderByDescending(key, CriteriaValues.Comparer) : items.OrderBy(key, CriteriaValues.Comparer)
                    : desc ? ordered.ThenByDescending(key, CriteriaValues.Comparer) : ordered.ThenBy(key, CriteriaValues.Comparer);
            }
            return ordered ?? items;
        }
    }

    public abstract class XPBaseCollection : IList
    {
        readonly PersistentBase owner;
        readonly XPMemberInfo member;
        readonly IEnumerable source;
        List<object> items;
        CriteriaOperator criteria;
        SortProperty[] sorting;
        long seenStamp = -1, seenVersion = -1;

        protected XPBaseCollection(Session session, Type objectType, CriteriaOperator criteria, SortProperty[] sorting, IEnumerable source = null)
        {
            Session = session;
            ObjectType = objectType;
            this.criteria = criteria;
            this.sorting = sorting;
            this.source = source;
        }

        internal XPBaseCollection(Session session, Type objectType, PersistentBase owner, XPMemberInfo member) : this(session, objectType, (CriteriaOperator)null, null)
        {
            this.owner = owner;
            this.member = member;
        }

        public Session Session { get; }
        public Type ObjectType { get; }
        public CriteriaOperator Criteria { get => criteria; set { criteria = value; items = null; } }
        public SortProperty[] Sorting { get => sorting; set { sorting = value; items = null; } }

        List<object> Items
        {
            get
            {
                if (member == null) return items ??= Load();
                if (member.IsManyToMany) return owner.GetLinks(member);
                if (items == null || seenStamp != Session.Stamp || seenVersion != Session.DataStore.Version)
                {
                    items = Load();
                    seenStamp = Session.Stamp;
                    seenVersion = Session.DataStore.Version;
                }
                return items;
            }
        }

        List<object> Load(CriteriaOperator extra = null)
        {
            IEnumerable<object> seq;
            var criteria = CriteriaOperator.And(Criteria, extra);
            if (member != null)
            {
                var back = member.GetAssociatedMember();
                var ownerKey = XPWeakReference.KeyToString(Session.GetKeyValue(owner));
                seq = Session.View(ObjectType, false, new[] { (back.Name, new HashSet<string> { ownerKey }) })
                    .Where(o => ReferenceEquals(back.GetValue(o), owner));
            }
            else if (source is XPBaseCollection q && q.member == null && q.items == null && q.ObjectType == ObjectType && q.Session == Session)
                (seq, criteria) = (q.Load(criteria), null); // an unread collection narrowed further: read as one, same result
            else seq = source != null ? source.Cast<object>() : Session.View(ObjectType, false, Session.Conditions(ObjectType, criteria));
            if (!ReferenceEquals(criteria, null)) seq = seq.Where(new ExpressionEvaluator(criteria).Fit);
            return SortProperty.Apply(seq, Sorting).ToList();
        }

        public void Reload() => items = null;
        public int Count => Items.Count;
        public object this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public object SyncRoot => this;
        public bool IsSynchronized => false;

        public int Add(object value)
        {
            if (member == null) { if (!Items.Contains(value)) Items.Add(value); }
            else if (member.IsManyToMany) owner.Link(member, (PersistentBase)value, true);
            else member.GetAssociatedMember().SetValue(value, owner);
            return IndexOf(value);
        }

        public void Remove(object value)
        {
            if (member == null) Items.Remove(value);
            else if (member.IsManyToMany) owner.Link(member, (PersistentBase)value, false);
            else if (ReferenceEquals(member.GetAssociatedMember().GetValue(value), owner)) member.GetAssociatedMember().SetValue(value, null);
        }

        public bool Contains(object value) => Items.Contains(value);
        public int IndexOf(object value) => Items.IndexOf(value);
        public void Insert(int index, object value) => Add(value);
        public void RemoveAt(int index) => Remove(Items[index]);
        public void Clear() { foreach (var o in Items.ToList()) Remove(o); }
        public void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
        internal List<object> Snapshot() => Items.ToList();
    }

    public class XPCollection : XPBaseCollection
    {
        public XPCollection(Session session, Type objectType, CriteriaOperator criteria = null, params SortProperty[] sortProperties)
            : base(session, objectType, criteria, sortProperties) { }
    }

    public class XPCollection<T> : XPBaseCollection, IList<T>
    {
        public XPCollection(Session session) : base(session, typeof(T), (CriteriaOperator)null, null) { }
        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties) : base(session, typeof(T), criteria, sortProperties) { }
        public XPCollection(Session session, IEnumerable originalCollection, CriteriaOperator criteria) : base(session, typeof(T), criteria, null, originalCollection) { }
        internal XPCollection(Session session, PersistentBase owner, XPMemberInfo member) : base(session, typeof(T), owner, member) { }

        public new T this[int index] { get => (T)base[index]; set => throw new NotSupportedException(); }
        public void Add(T item) => base.Add(item);
        public bool Remove(T item)
        {
            bool had = Contains(item);
            base.Remove(item);
            return had;
        }
        public bool Contains(T item) => base.Contains(item);
        public int IndexOf(T item) => base.IndexOf(item);
        public void Insert(int index, T item) => base.Add(item);
        public void CopyTo(T[] array, int arrayIndex) => base.CopyTo(array, arrayIndex);
        public new IEnumerator<T> GetEnumerator() => Snapshot().Cast<T>().GetEnumerator();
    }
}
