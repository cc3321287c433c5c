// Stand-in for the XPO Session and UnitOfWork: identity map, change tracking and commits over InMemoryDataStore (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Keeps the persistent objects of one session over an InMemoryDataStore. Stored records become
    /// objects through Materialize and Fill and are cached in an identity map keyed by root type
    /// name and key text, while new objects wait in their own list until their first commit. Edits,
    /// saves and deletes put objects on a dirty list, which CommitChanges turns into records,
    /// writes as one store commit and stamps with the returned version. Queries read a store
    /// snapshot, refresh cached objects whose stored version is newer unless they have pending
    /// changes, and add uncommitted new objects. A UnitOfWork holds changes until CommitChanges,
    /// while a plain Session commits on each Save and Delete.
    /// </summary>
    public enum ObjectChangeReason { PropertyChanged, CollectionElementAdded, CollectionElementRemoved }

    public class SessionManipulationEventArgs : EventArgs
    {
        public SessionManipulationEventArgs(Session session) { Session = session; }
        public Session Session { get; }
    }

    public class ObjectManipulationEventArgs : SessionManipulationEventArgs
    {
        public ObjectManipulationEventArgs(Session session, object theObject) : base(session) { Object = theObject; }
        public object Object { get; }
    }

    public class ObjectChangeEventArgs : ObjectManipulationEventArgs
    {
        public ObjectChangeEventArgs(Session session, object theObject, string propertyName, object oldValue, object newValue, ObjectChangeReason reason)
            : base(session, theObject)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
            Reason = reason;
        }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
        public ObjectChangeReason Reason { get; }
    }

    public class Session : IDisposable
    {
        readonly Dictionary<string, PersistentBase> identityMap = new Dictionary<string, PersistentBase>();
        readonly List<PersistentBase> newObjects = new List<PersistentBase>();
        readonly List<PersistentBase> dirty = new List<PersistentBase>();
        readonly HashSet<object> dirtySet = new HashSet<object>(ReferenceComparer.Instance);
        int loadingDepth, savingDepth;
        bool loadFlag;
        internal long Stamp;

        /// <summary>
        /// XPO's parameterless Session connects through XpoDefault.DataLayer; this stub binds to
        /// InMemoryDataStore.Default instead.
        /// </summary>
        public Session() : this(InMemoryDataStore.Default) { }
        public Session(InMemoryDataStore store) { DataStore = store; }

        public InMemoryDataStore DataStore { get; }
        public bool IsObjectsLoading => loadingDepth > 0;
        public bool IsObjectsSaving => savingDepth > 0;

        public event EventHandler<ObjectChangeEventArgs> ObjectChanged;
        public event EventHandler<ObjectManipulationEventArgs> ObjectSaving, ObjectSaved, ObjectDeleting, ObjectDeleted;
        public event EventHandler<SessionManipulationEventArgs> BeforeCommitTransaction, AfterCommitTransaction;

        public XPClassInfo GetClassInfo(Type type) => XPClassInfo.Get(type);
        public XPClassInfo GetClassInfo(object obj) => XPClassInfo.Get(obj.GetType());
        public object GetKeyValue(object obj) => XPClassInfo.Get(obj.GetType()).KeyProperty?.GetValue(obj);

        public T GetObjectByKey<T>(object key) => (T)GetObjectByKey(typeof(T), key, false);
        public object GetObjectByKey(Type type, object key) => GetObjectByKey(type, key, false);

        public object GetObjectByKey(Type type, object key, bool includeDeleted)
        {
            var keyMember = XPClassInfo.Get(type).KeyProperty;
            if (keyMember == null || key == null) return null;
            string keyText;
            try { keyText = XPWeakReference.KeyToString(StorageValues.To(key, keyMember.MemberType)); }
            catch (FormatException) { return null; }
            var found = newObjects.FirstOrDefault(o => type.IsInstanceOfType(o) && XPWeakReference.KeyToString(GetKeyValue(o)) == keyText);
            if (found == null)
            {
                var record = DataStore.Find(type, keyText);
                if (record != null) found = Materialize(record);
                else identityMap.TryGetValue(MapKey(type, keyText), out found);
            }
            return found == null || !type.IsInstanceOfType(found) || found.IsDeleted && !includeDeleted ? null : found;
        }

        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);
        public object FindObject(Type type, CriteriaOperator criteria) => GetObjects(type, criteria).FirstOrDefault();

        public List<object> GetObjects(Type type, CriteriaOperator criteria = null, IEnumerable<SortProperty> sorting = null, bool selectDeleted = false)
        {
            IEnumerable<object> items = View(type, selectDeleted, Conditions(type, criteria));
            if (!ReferenceEquals(criteria, null)) items = items.Where(new ExpressionEvaluator(criteria).Fit);
            return SortProperty.Apply(items, sorting).ToList();
        }

        /// <summary>
        /// In XPO, Query&lt;T&gt; returns an XPQuery&lt;T&gt; that translates the LINQ expression
        /// into a store query. This stub runs LINQ to objects over the non-deleted objects that
        /// View builds from the store snapshot plus the uncommitted new ones.
        /// </summary>
        public IQueryable<T> Query<T>() => Iterate<T>().AsQueryable();
        IEnumerable<T> Iterate<T>() { foreach (var o in View(typeof(T), false)) yield return (T)(object)o; }

        public void Save(object obj)
        {
            MarkDirty((PersistentBase)obj);
            if (!(this is UnitOfWork)) CommitChanges();
        }

        public void Delete(object obj)
        {
            DeleteCore((PersistentBase)obj);
            if (!(this is UnitOfWork)) CommitChanges();
        }

        public bool IsNewObject(object obj) => obj is PersistentBase p && p.IsNew;
        public bool IsObjectToDelete(object obj) => dirtySet.Contains(obj) && ((PersistentBase)obj).IsDeleted;
        public ICollection GetObjectsToSave() => dirty.ToList();
        public ICollection GetObjectsToDelete() => dirty.Where(o => o.IsDeleted).ToList();


        public void CommitChanges()
        {
            BeforeCommitTransaction?.Invoke(this, new SessionManipulationEventArgs(this));
            savingDepth++;
            try
            {
                var processed = new HashSet<object>(ReferenceComparer.Instance);
                for (var pending = dirty.ToList(); pending.Count > 0; pending = dirty.Where(o => !processed.Contains(o)).ToList())
                    foreach (var o in pending)
                    {
                        processed.Add(o);
                        ObjectSaving?.Invoke(this, new ObjectManipulationEventArgs(this, o));
                        o.FireSaving();
                    }
                var batch = dirty.ToList();
                var records = batch.Select(ToRecord).ToList();
                if (batch.Count > 0)
                {
                    var version = DataStore.Commit(records);
                    dirty.Clear();
                    dirtySet.Clear();
                    foreach (var o in batch)
                    {
                        o.LoadedVersion = version;
                        if (!o.IsNew) continue;
                        o.IsNew = false;
                        newObjects.Remove(o);
                        identityMap[MapKey(o.GetType(), XPWeakReference.KeyToString(GetKeyValue(o)))] = o;
                    }
                }
                Stamp++;
                foreach (var o in batch)
                {
                    o.FireSaved();
                    ObjectSaved?.Invoke(this, new ObjectManipulationEventArgs(this, o));
                }
            }
            finally { savingDepth--; }
            AfterCommitTransaction?.Invoke(this, new SessionManipulationEventArgs(this));
        }

        public void RollbackTransaction()
        {
            foreach (var o in dirty.ToList())
                if (o.IsNew) newObjects.Remove(o);
                else Reload(o);
            dirty.Clear();
            dirtySet.Clear();
            Stamp++;
        }

        public void Reload(object obj)
        {
            var o = (PersistentBase)obj;
            var record = DataStore.Find(o.GetType(), XPWeakReference.KeyToString(GetKeyValue(o)));
            if (record != null) Fill(o, record);
            o.RaisePropertyChanged(string.Empty);
            dirty.Remove(o);
            dirtySet.Remove(o);
            Stamp++;
        }

        public void DropIdentityMap()
        {
            identityMap.Clear();
            Stamp++;
        }

        public virtual void Dispose()
        {
            identityMap.Clear();
            newObjects.Clear();
            dirty.Clear();
            dirtySet.Clear();
        }

        internal bool TakeLoadingFlag()
        {
            var result = loadFlag;
            loadFlag = false;
            return result;
        }

        internal void RegisterNew(PersistentBase o)
        {
            o.IsNew = true;
            newObjects.Add(o);
            MarkDirty(o);
            Stamp++;
            var key = o.ClassInfo.KeyProperty;
            if (key == null || !key.IsAutoGenerate) return;
            object value = key.MemberType == typeof(Guid) ? Guid.NewGuid() : StorageValues.To(DataStore.NextId(), key.MemberType);
            if (!Equals(key.GetValue(o), Activator.CreateInstance(key.MemberType))) return;
            o.Loading = true;
            try { key.SetValue(o, value); } finally { o.Loading = false; }
        }

        internal void MarkDirty(PersistentBase o)
        {
            if (!(o.IsDeleted && o.IsNew) && dirtySet.Add(o)) dirty.Add(o);
        }

        internal void NotifyChanged(PersistentBase o, string propertyName, object oldValue, object newValue)
        {
            MarkDirty(o);
            Stamp++;
            ObjectChanged?.Invoke(this, new ObjectChangeEventArgs(this, o, propertyName, oldValue, newValue, ObjectChangeReason.PropertyChanged));
            var member = o.ClassInfo.FindMember(propertyName);
            if (member == null || !member.IsReference || member.GetAssociatedMember() is not XPMemberInfo list || !list.IsAssociationList) return;
            if (oldValue is PersistentBase oldOwner) RaiseCollectionChanged(oldOwner, list.Name, o, false);
            if (newValue is PersistentBase newOwner) RaiseCollectionChanged(newOwner, list.Name, o, true);
        }

        internal void RaiseCollectionChanged(PersistentBase owner, string member, object element, bool added)
        {
            Stamp++;
            ObjectChanged?.Invoke(this, new ObjectChangeEventArgs(this, owner, member, added ? null : element, added ? element : null,
                added ? ObjectChangeReason.CollectionElementAdded : ObjectChangeReason.CollectionElementRemoved));
            owner.RaisePropertyChanged(member);
        }

        void DeleteCore(PersistentBase o)
        {
            if (o.IsDeleted) return;
            ObjectDeleting?.Invoke(this, new ObjectManipulationEventArgs(this, o));
            o.FireDeleting();
            o.MarkDeleted();
            Stamp++;
            if (o.IsNew)
            {
                newObjects.Remove(o);
                dirty.Remove(o);
                dirtySet.Remove(o);
            }
            else MarkDirty(o);
            var members = o.ClassInfo.Members;
            foreach (var m in members.Where(m => m.IsAggregated))
                if (m.IsAssociationList) foreach (var child in ((IEnumerable)m.GetValue(o)).Cast<PersistentBase>().ToList()) DeleteCore(child);
                else if (m.IsReference && m.GetValue(o) is PersistentBase target) DeleteCore(target);
            foreach (var m in members.Where(m => m.AssociationName != null))
                if (m.IsReference) { if (m.GetValue(o) != null) m.SetValue(o, null); }
                else if (m.IsAssociationList) ((XPBaseCollection)m.GetValue(o)).Clear();
            o.FireDeleted();
            ObjectDeleted?.Invoke(this, new ObjectManipulationEventArgs(this, o));
        }

        // Only stored records meeting all conditions (a member holds one of the keys) are read, found through the narrowest one –
        // unless objects of the type changed in this session, as they count with their current values.
        internal List<PersistentBase> View(Type type, bool selectDeleted, IEnumerable<(string Member, HashSet<string> Keys)> conditions = null)
        {
            var result = new List<PersistentBase>();
            var records = DataStore.Snapshot(type);
            var all = dirty.Any(o => !o.IsNew && type.IsInstanceOfType(o)) ? null : conditions?.ToList();
            var picked = all?.Count > 0 ? all.Select(c => records.Find(c.Member, c.Keys)).OrderBy(f => f.Sum(g => g.Count())).First().SelectMany(g => g)
                .Distinct().Where(n => all.All(c => records.Passes(n, c.Member, c.Keys))).OrderBy(n => n).Select(n => records[n]) : null;
            foreach (var record in picked ?? records)
            {
                if (identityMap.TryGetValue(MapKey(TypeResolver.Resolve(record.TypeName), record.Key), out var o)) RefreshIfStale(o, record);
                else if (selectDeleted || !record.IsDeleted) o = Materialize(record);
                if (o != null && (selectDeleted || !o.IsDeleted)) result.Add(o);
            }
            result.AddRange(newObjects.Where(o => type.IsInstanceOfType(o) && !o.IsDeleted));
            return result;
        }

        // Conditions that the stored records of all objects fitting the criteria meet: from And, Equal and In of strings.
        internal IEnumerable<(string, HashSet<string>)> Conditions(Type type, CriteriaOperator criteria)
        {
            if (criteria is GroupOperator g && g.OperatorType == GroupOperatorType.And) return g.Operands.SelectMany(o => Conditions(type, o));
            var (property, values) = criteria is InOperator i ? (i.LeftOperand, i.Operands)
                : criteria is BinaryOperator b && b.OperatorType == BinaryOperatorType.Equal ? (b.LeftOperand, new List<CriteriaOperator> { b.RightOperand }) : default;
            var condition = property is OperandProperty p && values.All(v => v is OperandValue { Value: string })
                ? Condition(type, p.PropertyName, new HashSet<string>(values.Select(v => (string)((OperandValue)v).Value))) : null;
            return condition == null ? Enumerable.Empty<(string, HashSet<string>)>() : new[] { condition.Value };
        }

        // A persistent string member, or a reference followed through the store unless this session changed objects of its type.
        (string, HashSet<string>)? Condition(Type type, string path, HashSet<string> values)
        {
            var dot = path.IndexOf('.');
            var m = XPClassInfo.Get(type).FindMember(dot < 0 ? path : path.Substring(0, dot));
            if (m?.Property.GetMethod?.IsPublic != true || m.Converter != null) return null;
            if (dot < 0) return m.MemberType == typeof(string) ? (m.Name, values) : null;
            if (!m.IsReference || newObjects.Concat(dirty).Any(m.MemberType.IsInstanceOfType) || !(Condition(m.MemberType, path.Substring(dot + 1), values) is var (member, keys))) return null;
            var linked = DataStore.Snapshot(m.MemberType);
            return (m.Name, new HashSet<string>(linked.Find(member, keys).SelectMany(g => g).Select(n => linked[n].Key)));
        }

        internal object ResolveRef(Ref r) => TypeResolver.Resolve(r.TypeName) is Type t ? GetObjectByKey(t, r.Key, true) : null;

        internal static Ref RefOf(object o) => new Ref(o.GetType().FullName, XPWeakReference.KeyToString(XPClassInfo.Get(o.GetType()).KeyProperty.GetValue(o)));

        static string MapKey(Type type, string key) => XPClassInfo.Get(type).KeyRoot.FullName + "|" + key;

        PersistentBase Materialize(Record record)
        {
            var type = TypeResolver.Resolve(record.TypeName);
            if (type == null) return null;
            var mapKey = MapKey(type, record.Key);
            if (identityMap.TryGetValue(mapKey, out var existing))
            {
                RefreshIfStale(existing, record);
                return existing;
            }
            loadFlag = true;
            PersistentBase o;
            try { o = (PersistentBase)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { this }, null); }
            finally { loadFlag = false; }
            identityMap[mapKey] = o;
            Fill(o, record);
            return o;
        }

        void RefreshIfStale(PersistentBase o, Record record)
        {
            if (record.Version <= o.LoadedVersion || dirtySet.Contains(o)) return;
            Fill(o, record);
            o.RaisePropertyChanged(string.Empty);
        }

        void Fill(PersistentBase o, Record record)
        {
            o.LoadedVersion = record.Version;
            loadingDepth++;
            o.Loading = true;
            try
            {
                o.ResetLoadedState();
                foreach (var m in o.ClassInfo.Members)
                {
                    if (!record.Values.TryGetValue(m.Name, out var raw)) continue;
                    if (m.IsAssociationList)
                    {
                        if (raw is Ref[] refs) o.SetStoredLinks(m.Name, refs);
                        continue;
                    }
                    var value = m.IsReference ? raw is Ref r ? ResolveRef(r) : null : StorageValues.FromStorage(raw, m);
                    if (m.IsDelayed) o.SetDelayedRaw(m.Name, value);
                    else m.SetValue(o, value);
                }
            }
            finally
            {
                o.Loading = false;
                loadingDepth--;
            }
        }

        Record ToRecord(PersistentBase o)
        {
            var values = new Dictionary<string, object>();
            foreach (var m in o.ClassInfo.Members)
                if (m.IsAssociationList) { if (m.IsManyToMany) values[m.Name] = o.GetStoredLinks(m); }
                else if (m.IsReference) values[m.Name] = m.GetValue(o) is object target ? RefOf(target) : null;
                else values[m.Name] = StorageValues.ToStorage(m.GetValue(o), m);
            return new Record(o.GetType().FullName, XPWeakReference.KeyToString(GetKeyValue(o)), values);
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork() { }
        public UnitOfWork(InMemoryDataStore store) : base(store) { }
    }
}
