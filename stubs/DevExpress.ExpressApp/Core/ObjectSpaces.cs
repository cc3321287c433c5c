// Stand-in for DevExpress XAF object spaces: IObjectSpace, XPObjectSpace over an XPO UnitOfWork, NonPersistentObjectSpace/CompositeObjectSpace and their providers (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp
{
    public interface IObjectSpace : IDisposable
    {
        ITypesInfo TypesInfo { get; }
        IServiceProvider ServiceProvider { get; set; }
        bool IsConnected { get; }
        bool IsModified { get; }
        bool IsDisposed { get; }
        IList ModifiedObjects { get; }
        T CreateObject<T>();
        object CreateObject(Type type);
        IList<T> GetObjects<T>(CriteriaOperator criteria = null);
        IList GetObjects(Type type, CriteriaOperator criteria = null);
        IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false);
        T FirstOrDefault<T>(Expression<Func<T, bool>> criteria, bool inTransaction = false);
        T FindObject<T>(CriteriaOperator criteria);
        object FindObject(Type type, CriteriaOperator criteria);
        T GetObjectByKey<T>(object key);
        object GetObjectByKey(Type type, object key);
        T GetObject<T>(T obj);
        object GetKeyValue(object obj);
        void Delete(object obj);
        void CommitChanges();
        void Rollback();
        void Refresh();
        void SetModified(object obj);
        bool IsNewObject(object obj);
        bool IsDeletedObject(object obj);
        bool IsKnownType(Type type);
        bool CanInstantiate(Type type);
        Type GetObjectType(object obj);
        IList CreateCollection(Type objectType, CriteriaOperator criteria = null, IList<SortProperty> sorting = null);
        IList CreateDataView(Type objectType, IList<DataViewExpression> expressions, CriteriaOperator criteria, IList<SortProperty> sorting);
        IObjectSpace ForType(Type type);
        event EventHandler<CancelEventArgs> Committing;
        event EventHandler Committed;
        event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        event EventHandler<ObjectManipulatingEventArgs> ObjectSaved;
        event EventHandler<ObjectChangedEventArgs> ObjectChanged;
    }

    public static class ObjectSpaceExtensions
    {
        public static IObjectSpace ForType<T>(this IObjectSpace objectSpace) => objectSpace.ForType(typeof(T));
    }

    public class DataViewExpression
    {
        public DataViewExpression(string name, string expression) : this(name, CriteriaOperator.Parse(expression)) { }
        public DataViewExpression(string name, CriteriaOperator expression) { Name = name; Expression = expression; }
        public string Name { get; }
        public CriteriaOperator Expression { get; }
    }

    public class XafDataViewRecord
    {
        readonly XafDataView view;
        readonly object[] values;
        internal XafDataViewRecord(XafDataView view, object source)
        {
            this.view = view;
            values = view.Expressions.Select(e => new ExpressionEvaluator(e.Expression).Evaluate(source)).ToArray();
        }
        public object this[int index] => values[index];
        public object this[string name] => values[view.Expressions.FindIndex(e => e.Name == name)];
    }

    public class XafDataView : List<XafDataViewRecord>
    {
        public XafDataView(Type objectType, IEnumerable<DataViewExpression> expressions, IEnumerable source)
        {
            ObjectType = objectType;
            Expressions = expressions.ToList();
            foreach (var o in source) Add(new XafDataViewRecord(this, o));
        }
        public Type ObjectType { get; }
        public List<DataViewExpression> Expressions { get; }
    }

    public abstract class BaseObjectSpace : IObjectSpace
    {
        protected bool modified;
        protected BaseObjectSpace(ITypesInfo typesInfo) { TypesInfo = typesInfo ?? XafTypesInfo.Instance; }

        public ITypesInfo TypesInfo { get; }
        public IServiceProvider ServiceProvider { get; set; }
        public virtual bool IsConnected => true;
        public virtual bool IsModified => modified || ModifiedObjects.Count > 0;
        public bool IsDisposed { get; private set; }
        public abstract IList ModifiedObjects { get; }

        public event EventHandler<CancelEventArgs> Committing;
        public event EventHandler Committed;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaved;
        public event EventHandler<ObjectChangedEventArgs> ObjectChanged;

        public T CreateObject<T>() => (T)CreateObject(typeof(T));
        public abstract object CreateObject(Type type);
        public IList<T> GetObjects<T>(CriteriaOperator criteria = null) => GetObjects(typeof(T), criteria).Cast<T>().ToList();
        public abstract IList GetObjects(Type type, CriteriaOperator criteria = null);
        public abstract IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false);
        public T FirstOrDefault<T>(Expression<Func<T, bool>> criteria, bool inTransaction = false) => GetObjectsQuery<T>(inTransaction).FirstOrDefault(criteria);
        public T FindObject<T>(CriteriaOperator criteria) => (T)FindObject(typeof(T), criteria);
        public virtual object FindObject(Type type, CriteriaOperator criteria) => GetObjects(type, criteria).Cast<object>().FirstOrDefault();
        public T GetObjectByKey<T>(object key) => (T)GetObjectByKey(typeof(T), key);
        public abstract object GetObjectByKey(Type type, object key);
        public T GetObject<T>(T obj) => (T)GetObject((object)obj);
        public abstract object GetObject(object obj);
        public virtual object GetKeyValue(object obj) => obj == null ? null : TypesInfo.FindTypeInfo(obj.GetType()).KeyMember?.GetValue(obj);
        public abstract void Delete(object obj);
        public abstract void CommitChanges();
        public abstract void Rollback();
        public abstract void Refresh();
        public virtual void SetModified(object obj) => modified = true;
        public abstract bool IsNewObject(object obj);
        public abstract bool IsDeletedObject(object obj);
        public abstract bool IsKnownType(Type type);
        public virtual bool CanInstantiate(Type type) => type != null && !type.IsAbstract && !type.IsInterface && IsKnownType(type);
        public virtual Type GetObjectType(object obj) => obj?.GetType();
        public virtual IObjectSpace ForType(Type type) => this;

        public virtual IList CreateCollection(Type objectType, CriteriaOperator criteria = null, IList<SortProperty> sorting = null) =>
            Sort(GetObjects(objectType, criteria).Cast<object>(), sorting).ToList();

        public virtual IList CreateDataView(Type objectType, IList<DataViewExpression> expressions, CriteriaOperator criteria, IList<SortProperty> sorting) =>
            new XafDataView(objectType, expressions, CreateCollection(objectType, criteria, sorting));

        protected static IEnumerable<object> Sort(IEnumerable<object> items, IList<SortProperty> sorting)
        {
            if (sorting == null || sorting.Count == 0) return items;
            IOrderedEnumerable<object> ordered = null;
            foreach (var s in sorting)
            {
                var ev = new ExpressionEvaluator(s.Property);
                Func<object, object> key = o => ev.Evaluate(o);
                bool desc = s.Direction == SortingDirection.Descending;
                ordered = ordered == null ? (desc ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                    : (desc ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }
            return ordered;
        }

        protected bool OnCommitting()
        {
            var args = new CancelEventArgs();
            Committing?.Invoke(this, args);
            return !args.Cancel;
        }
        protected void OnCommitted() { modified = false; Committed?.Invoke(this, EventArgs.Empty); }
        protected void OnRolledBack() => modified = false;
        protected void OnObjectSaving(object obj) => ObjectSaving?.Invoke(this, new ObjectManipulatingEventArgs(obj));
        protected void OnObjectSaved(object obj) => ObjectSaved?.Invoke(this, new ObjectManipulatingEventArgs(obj));
        protected void OnObjectChanged(object obj, string name, object oldValue, object newValue)
        {
            modified = true;
            ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(obj, name, oldValue, newValue));
        }

        public virtual void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
        }
    }

    public class CompositeObjectSpace : BaseObjectSpace
    {
        readonly List<object> objects = new List<object>();
        readonly List<object> created = new List<object>();
        readonly List<object> deleted = new List<object>();
        readonly HashSet<object> changed = new HashSet<object>();

        public CompositeObjectSpace(ITypesInfo typesInfo) : base(typesInfo) { }

        public List<IObjectSpace> AdditionalObjectSpaces { get; } = new List<IObjectSpace>();
        public bool AutoCommitAdditionalObjectSpaces { get; set; } = true;
        public bool AutoDisposeAdditionalObjectSpaces { get; set; } = true;
        public override IList ModifiedObjects => changed.Concat(deleted).Distinct().ToList();

        public void PopulateAdditionalObjectSpaces(XafApplication application)
        {
            foreach (var provider in application.ObjectSpaceProviders.Where(p => !(p is NonPersistentObjectSpaceProvider)))
                AdditionalObjectSpaces.Add(application.CreateObjectSpace(provider));
        }

        protected virtual bool IsOwnType(Type type)
        {
            var ti = TypesInfo.FindTypeInfo(type);
            return ti != null && !ti.IsPersistent;
        }

        IObjectSpace Other(Type type) => AdditionalObjectSpaces.FirstOrDefault(o => o.IsKnownType(type));
        public override IObjectSpace ForType(Type type) => IsOwnType(type) ? this : Other(type) ?? this;
        public override bool IsKnownType(Type type) => (IsOwnType(type) && TypesInfo.FindTypeInfo(type).IsDomainComponent) || Other(type) != null;

        public override object CreateObject(Type type)
        {
            if (!IsOwnType(type) && Other(type) is IObjectSpace os) return os.CreateObject(type);
            var obj = Activator.CreateInstance(type);
            created.Add(obj);
            Attach(obj);
            changed.Add(obj);
            modified = true;
            return obj;
        }

        void Attach(object obj)
        {
            if (objects.Contains(obj)) return;
            objects.Add(obj);
            if (obj is IObjectSpaceLink link) link.ObjectSpace = this;
            if (obj is INotifyPropertyChanged npc)
                npc.PropertyChanged += (s, e) => { if (objects.Contains(s)) { changed.Add(s); OnObjectChanged(s, e.PropertyName, null, null); } };
        }

        IEnumerable<object> Own(Type type, CriteriaOperator criteria)
        {
            var ev = ReferenceEquals(criteria, null) ? null : new ExpressionEvaluator(criteria);
            return objects.Where(o => type.IsInstanceOfType(o) && !deleted.Contains(o) && (ev == null || ev.Fit(o)));
        }

        public override IList GetObjects(Type type, CriteriaOperator criteria = null) =>
            !IsOwnType(type) && Other(type) is IObjectSpace os ? os.GetObjects(type, criteria) : Own(type, criteria).ToList();

        public override IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false) =>
            !IsOwnType(typeof(T)) && Other(typeof(T)) is IObjectSpace os ? os.GetObjectsQuery<T>(inTransaction) : Own(typeof(T), null).Cast<T>().AsQueryable();

        public override IList CreateCollection(Type objectType, CriteriaOperator criteria = null, IList<SortProperty> sorting = null) =>
            !IsOwnType(objectType) && Other(objectType) is IObjectSpace os ? os.CreateCollection(objectType, criteria, sorting) : base.CreateCollection(objectType, criteria, sorting);

        public override object GetObjectByKey(Type type, object key)
        {
            if (!IsOwnType(type) && Other(type) is IObjectSpace os) return os.GetObjectByKey(type, key);
            return Own(type, null).FirstOrDefault(o => Equals(GetKeyValue(o), key));
        }

        public override object GetObject(object obj)
        {
            if (obj == null) return null;
            if (!IsOwnType(obj.GetType()) && Other(obj.GetType()) is IObjectSpace os) return os.GetObject(obj);
            Attach(obj);
            return obj;
        }

        public override object GetKeyValue(object obj) =>
            obj != null && !IsOwnType(obj.GetType()) && Other(obj.GetType()) is IObjectSpace os ? os.GetKeyValue(obj) : base.GetKeyValue(obj);

        public override void Delete(object obj)
        {
            if (obj is IEnumerable list && !(obj is string)) { foreach (var o in list.Cast<object>().ToList()) Delete(o); return; }
            if (obj == null) return;
            if (!IsOwnType(obj.GetType()) && Other(obj.GetType()) is IObjectSpace os) { os.Delete(obj); return; }
            deleted.Add(obj);
            modified = true;
        }

        public override bool IsNewObject(object obj) =>
            obj != null && (!IsOwnType(obj.GetType()) && Other(obj.GetType()) is IObjectSpace os ? os.IsNewObject(obj) : created.Contains(obj));

        public override bool IsDeletedObject(object obj) =>
            obj != null && (!IsOwnType(obj.GetType()) && Other(obj.GetType()) is IObjectSpace os ? os.IsDeletedObject(obj) : deleted.Contains(obj));

        public override bool IsModified => base.IsModified || AdditionalObjectSpaces.Any(o => o.IsModified);

        public override void CommitChanges()
        {
            if (!OnCommitting()) return;
            var toSave = changed.ToList();
            foreach (var o in toSave) OnObjectSaving(o);
            if (AutoCommitAdditionalObjectSpaces) foreach (var os in AdditionalObjectSpaces) os.CommitChanges();
            foreach (var o in deleted) objects.Remove(o);
            deleted.Clear();
            changed.Clear();
            created.Clear();
            foreach (var o in toSave) OnObjectSaved(o);
            OnCommitted();
        }

        public override void Rollback()
        {
            foreach (var os in AdditionalObjectSpaces) os.Rollback();
            foreach (var o in created) objects.Remove(o);
            created.Clear(); deleted.Clear(); changed.Clear();
            OnRolledBack();
        }

        public override void Refresh()
        {
            foreach (var os in AdditionalObjectSpaces) os.Refresh();
        }

        public override void Dispose()
        {
            if (AutoDisposeAdditionalObjectSpaces) foreach (var os in AdditionalObjectSpaces) os.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Unlike XAF's NonPersistentObjectSpace, this stub raises no ObjectsGetting or
    /// ObjectByKeyGetting events to supply objects. Its queries return only the objects that were
    /// created through it or passed to GetObject, held in the in-memory list it inherits.
    /// </summary>
    public class NonPersistentObjectSpace : CompositeObjectSpace
    {
        public NonPersistentObjectSpace(ITypesInfo typesInfo) : base(typesInfo) { }
    }

    public interface IObjectSpaceProvider
    {
        ITypesInfo TypesInfo { get; }
        IObjectSpace CreateObjectSpace();
        IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema);
    }

    public class NonPersistentObjectSpaceProvider : IObjectSpaceProvider
    {
        public NonPersistentObjectSpaceProvider(ITypesInfo typesInfo = null) { TypesInfo = typesInfo ?? XafTypesInfo.Instance; }
        public ITypesInfo TypesInfo { get; }
        public IObjectSpace CreateObjectSpace() => new NonPersistentObjectSpace(TypesInfo);
        /// <summary>
        /// The allowUpdateSchema argument is ignored here, and a plain object space is returned. In
        /// XAF the flag controls whether the updating object space may change the database schema.
        /// </summary>
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) => CreateObjectSpace();
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    public class XPObjectSpace : BaseObjectSpace
    {
        public XPObjectSpace(ITypesInfo typesInfo, InMemoryDataStore dataStore) : base(typesInfo)
        {
            DataStore = dataStore ?? InMemoryDataStore.Default;
            Session = new UnitOfWork(DataStore);
            Session.ObjectChanged += (s, e) => OnObjectChanged(e.Object, e.PropertyName, e.OldValue, e.NewValue);
        }

        public InMemoryDataStore DataStore { get; }
        public UnitOfWork Session { get; }
        public override IList ModifiedObjects => Session.GetObjectsToSave().Cast<object>().Concat(Session.GetObjectsToDelete().Cast<object>()).Distinct().ToList();
        public override bool IsModified => ModifiedObjects.Count > 0;
        public override bool IsKnownType(Type type) => type != null && TypesInfo.FindTypeInfo(type).IsPersistent;

        public override object CreateObject(Type type)
        {
            var obj = Activator.CreateInstance(type, Session);
            modified = true;
            return obj;
        }

        public override IList GetObjects(Type type, CriteriaOperator criteria = null) => Session.GetObjects(type, criteria);
        /// <summary>
        /// The inTransaction argument is ignored: the query always runs over
        /// Session.Query&lt;T&gt;(). In XAF the flag makes the query also take in uncommitted
        /// changes made in this object space.
        /// </summary>
        public override IQueryable<T> GetObjectsQuery<T>(bool inTransaction = false) => Session.Query<T>();
        public override object FindObject(Type type, CriteriaOperator criteria) => Session.FindObject(type, criteria);
        public override object GetObjectByKey(Type type, object key) => key == null ? null : Session.GetObjectByKey(type, key);
        public override object GetKeyValue(object obj) => obj is PersistentBase pb ? pb.Session.GetKeyValue(obj) : base.GetKeyValue(obj);
        public override IList CreateCollection(Type objectType, CriteriaOperator criteria = null, IList<SortProperty> sorting = null) =>
            new XPCollection(Session, objectType, criteria, sorting?.ToArray() ?? new SortProperty[0]);

        public override object GetObject(object obj)
        {
            if (!(obj is PersistentBase pb) || pb.Session == Session) return obj;
            if (pb.Session.IsNewObject(obj)) return null;
            return Session.GetObjectByKey(obj.GetType(), pb.Session.GetKeyValue(obj), true);
        }

        public override void Delete(object obj)
        {
            if (obj is IEnumerable list && !(obj is PersistentBase)) { foreach (var o in list.Cast<object>().ToList()) Delete(o); return; }
            if (obj == null) return;
            Session.Delete(obj);
            modified = true;
        }

        public override bool IsNewObject(object obj) => obj != null && Session.IsNewObject(obj);
        public override bool IsDeletedObject(object obj) => obj is PersistentBase pb && (pb.IsDeleted || Session.IsObjectToDelete(obj));

        public override void CommitChanges()
        {
            if (!OnCommitting()) return;
            var toSave = Session.GetObjectsToSave().Cast<object>().ToList();
            foreach (var o in toSave) OnObjectSaving(o);
            Session.CommitChanges();
            foreach (var o in toSave) OnObjectSaved(o);
            OnCommitted();
        }

        public override void Rollback()
        {
            Session.RollbackTransaction();
            OnRolledBack();
        }

        public override void Refresh()
        {
            Session.RollbackTransaction();
            Session.DropIdentityMap();
            modified = false;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            Session.Dispose();
            base.Dispose();
        }
    }

    public class XPObjectSpaceProvider : IObjectSpaceProvider
    {
        public XPObjectSpaceProvider(InMemoryDataStore dataStore = null, ITypesInfo typesInfo = null)
        {
            DataStore = dataStore ?? InMemoryDataStore.Default;
            TypesInfo = typesInfo ?? XafTypesInfo.Instance;
        }
        public InMemoryDataStore DataStore { get; }
        public ITypesInfo TypesInfo { get; }
        public IObjectSpace CreateObjectSpace() => new XPObjectSpace(TypesInfo, DataStore);
        /// <summary>
        /// allowUpdateSchema is ignored, as in the non-persistent provider, and an ordinary
        /// XPObjectSpace is created. In XAF the flag decides whether schema updates are allowed
        /// through that object space.
        /// </summary>
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema) => CreateObjectSpace();
    }

    public static class CalculatedPersistentAliasHelper
    {
        // Members computed from a [PersistentAlias] expression are not stored: mark them as non-persistent in the types info.
        public static void CustomizeTypesInfo(ITypesInfo typesInfo)
        {
            foreach (var type in typesInfo.PersistentTypes)
                foreach (var member in type.OwnMembers.Where(m => m.FindAttribute<PersistentAliasAttribute>() != null))
                    member.IsPersistent = false;
        }
    }
}
