// Stand-in for the XPO persistent base classes and XPWeakReference (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public abstract class PersistentBase : INotifyPropertyChanged
    {
        static readonly Random gcRandom = new Random();
        readonly Session session;
        int? gcRecord;
        Dictionary<string, object> values, delayed;
        Dictionary<string, XPBaseCollection> collections;
        Dictionary<string, List<object>> manyToMany;
        Dictionary<string, Ref[]> manyToManyStored;
        internal bool Loading, IsNew;
        internal long LoadedVersion;

        protected PersistentBase(Session session)
        {
            this.session = session;
            if (session.TakeLoadingFlag()) Loading = true;
            else
            {
                session.RegisterNew(this);
                AfterConstruction();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [Browsable(false)] public Session Session => session;
        [Browsable(false)] public XPClassInfo ClassInfo => XPClassInfo.Get(GetType());
        [Browsable(false)] public bool IsLoading => Loading;
        [Browsable(false)] public bool IsSaving => session.IsObjectsSaving;
        [Browsable(false)] public bool IsDeleted => gcRecord != null;

        [Browsable(false), Persistent]
        public int? GCRecord
        {
            get => gcRecord;
            set => SetPropertyValue(nameof(GCRecord), ref gcRecord, value);
        }

        public virtual void AfterConstruction() { }
        protected virtual void OnSaving() { }
        protected virtual void OnSaved() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (Loading) return;
            RaisePropertyChanged(propertyName);
            session.NotifyChanged(this, propertyName, oldValue, newValue);
        }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            var old = propertyValueHolder;
            propertyValueHolder = newValue;
            OnChanged(propertyName, old, newValue);
            return true;
        }

        protected bool SetPropertyValue<T>(ref T propertyValueHolder, T newValue, [CallerMemberName] string propertyName = null) =>
            SetPropertyValue(propertyName, ref propertyValueHolder, newValue);

        protected bool SetPropertyValue(string propertyName, object newValue) => SetIn(ref values, propertyName, newValue);
        protected object GetPropertyValue(string propertyName) => values != null && values.TryGetValue(propertyName, out var v) ? v : null;
        protected T GetPropertyValue<T>(string propertyName) => GetPropertyValue(propertyName) is T t ? t : default;

        protected T GetDelayedPropertyValue<T>(string propertyName) => delayed != null && delayed.TryGetValue(propertyName, out var v) && v is T t ? t : default;
        protected bool SetDelayedPropertyValue<T>(string propertyName, T value) => SetIn(ref delayed, propertyName, value);
        internal void SetDelayedRaw(string propertyName, object value) => (delayed ??= new Dictionary<string, object>())[propertyName] = value;

        bool SetIn(ref Dictionary<string, object> store, string name, object value)
        {
            store ??= new Dictionary<string, object>();
            store.TryGetValue(name, out var old);
            if (Equals(old, value)) return false;
            store[name] = value;
            OnChanged(name, old, value);
            return true;
        }

        public XPCollection<T> GetCollection<T>(string propertyName)
        {
            collections ??= new Dictionary<string, XPBaseCollection>();
            if (!collections.TryGetValue(propertyName, out var c))
            {
                var member = ClassInfo.FindMember(propertyName);
                if (member == null || !member.IsAssociationList) throw new InvalidOperationException($"{GetType().FullName}.{propertyName} is not an association collection.");
                collections[propertyName] = c = new XPCollection<T>(session, this, member);
            }
            return (XPCollection<T>)c;
        }

        public void Save() => session.Save(this);
        public void Delete() => session.Delete(this);

        public void SetMemberValue(string propertyName, object newValue) => (ClassInfo.FindMember(propertyName)?.Property ?? FindProperty(propertyName)).SetValue(this, newValue, null);
        System.Reflection.PropertyInfo FindProperty(string name) => GetType().GetProperties().First(p => p.Name == name);

        internal void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        internal void FireSaving() => OnSaving();
        internal void FireSaved() => OnSaved();
        internal void FireDeleting() => OnDeleting();
        internal void FireDeleted() => OnDeleted();
        internal void MarkDeleted() => gcRecord = gcRandom.Next(1, int.MaxValue);

        internal void ResetLoadedState()
        {
            delayed = null;
            manyToMany = null;
            manyToManyStored = null;
        }

        internal void SetStoredLinks(string member, Ref[] refs) => (manyToManyStored ??= new Dictionary<string, Ref[]>())[member] = refs;

        internal List<object> GetLinks(XPMemberInfo member)
        {
            manyToMany ??= new Dictionary<string, List<object>>();
            if (!manyToMany.TryGetValue(member.Name, out var list))
            {
                list = new List<object>();
                if (manyToManyStored != null && manyToManyStored.TryGetValue(member.Name, out var refs))
                    list.AddRange(refs.Select(session.ResolveRef).Where(o => o != null));
                manyToMany[member.Name] = list;
            }
            return list;
        }

        internal Ref[] GetStoredLinks(XPMemberInfo member)
        {
            if (manyToMany != null && manyToMany.TryGetValue(member.Name, out var list)) return list.Select(o => Session.RefOf(o)).ToArray();
            return manyToManyStored != null && manyToManyStored.TryGetValue(member.Name, out var refs) ? refs : new Ref[0];
        }

        internal void Link(XPMemberInfo member, PersistentBase other, bool add)
        {
            var back = member.GetAssociatedMember();
            var mine = GetLinks(member);
            var theirs = other.GetLinks(back);
            if (mine.Contains(other) == add) return;
            if (add) { mine.Add(other); if (!theirs.Contains(this)) theirs.Add(this); }
            else { mine.Remove(other); theirs.Remove(this); }
            session.MarkDirty(this);
            session.MarkDirty(other);
            session.RaiseCollectionChanged(this, member.Name, other, add);
            session.RaiseCollectionChanged(other, back.Name, this, add);
        }
    }

    public abstract class XPBaseObject : PersistentBase
    {
        protected XPBaseObject(Session session) : base(session) { }
    }

    /// <summary>
    /// This class adds nothing over XPBaseObject in this stub, and every persistent class carries
    /// the GCRecord deletion marker declared on PersistentBase, unlike XPO, where XPCustomObject is
    /// the base that brings deferred deletion and optimistic locking and XPBaseObject lacks them by
    /// default.
    /// </summary>
    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject(Session session) : base(session) { }
    }

    public abstract class XPObject : XPCustomObject
    {
        int oid;
        protected XPObject(Session session) : base(session) { }

        [Key(true)]
        public int Oid
        {
            get => oid;
            set => SetPropertyValue(nameof(Oid), ref oid, value);
        }
    }

    public class XPWeakReference : XPCustomObject
    {
        Guid oid;
        string targetType, targetKey;

        public XPWeakReference(Session session) : base(session) { }
        public XPWeakReference(Session session, object target) : base(session) { Target = target; }

        [Key(true)]
        public Guid Oid
        {
            get => oid;
            set => SetPropertyValue(nameof(Oid), ref oid, value);
        }

        /// <summary>
        /// TargetType holds the target's full type name as plain text, and the getter of Target
        /// resolves that name through TypeResolver, unlike XPO's XPWeakReference, whose TargetType
        /// is a reference to an XPObjectType record.
        /// </summary>
        [Persistent, Size(255)]
        public string TargetType
        {
            get => targetType;
            set => SetPropertyValue(nameof(TargetType), ref targetType, value);
        }

        [Persistent, Size(255)]
        public string TargetKey
        {
            get => targetKey;
            set => SetPropertyValue(nameof(TargetKey), ref targetKey, value);
        }

        public object Target
        {
            get => TypeResolver.Resolve(TargetType) is Type t && TargetKey != null ? Session.GetObjectByKey(t, TargetKey, true) : null;
            set
            {
                TargetType = value?.GetType().FullName;
                TargetKey = value == null ? null : KeyToString(Session.GetKeyValue(value));
            }
        }

        public static string KeyToString(object key) => key switch
        {
            null => null,
            Guid g => g.ToString(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => key.ToString()
        };
    }
}
