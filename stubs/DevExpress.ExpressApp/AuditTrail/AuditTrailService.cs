// Stand-in for the XAF audit trail service: records object changes of XPO sessions as AuditDataItemPersistent rows (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DevExpress.Persistent.AuditTrail
{
    public enum AuditOperationType { ObjectCreated, ObjectChanged, ObjectDeleted, AddedToCollection, RemovedFromCollection, ObjectRestored, CustomData }

    public class AuditDataItem
    {
        public AuditDataItem(object auditedObject, IMemberInfo memberInfo, string oldValue, string newValue, AuditOperationType operationType)
        {
            AuditedObject = auditedObject;
            MemberInfo = memberInfo;
            OldValue = oldValue;
            NewValue = newValue;
            OperationType = operationType;
        }

        public object AuditedObject { get; }
        public IMemberInfo MemberInfo { get; }
        public string PropertyName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public object OldObject { get; set; }
        public object NewObject { get; set; }
        public AuditOperationType OperationType { get; }
    }

    public interface IAuditTrailService
    {
        void AddCustomAuditData(Session session, AuditDataItem item);
    }

    public class AuditTrailService : IAuditTrailService
    {
        readonly ConditionalWeakTable<Session, SessionLog> sessions = new ConditionalWeakTable<Session, SessionLog>();
        readonly ConditionalWeakTable<InMemoryDataStore, Dictionary<string, Guid>> references = new ConditionalWeakTable<InMemoryDataStore, Dictionary<string, Guid>>();

        public static AuditTrailService Instance { get; } = new AuditTrailService();

        public static IAuditTrailService GetService(IServiceProvider serviceProvider) =>
            serviceProvider?.GetService(typeof(IAuditTrailService)) as IAuditTrailService ?? Instance;

        public void Attach(Session session)
        {
            lock (sessions)
                if (!sessions.TryGetValue(session, out _)) sessions.Add(session, new SessionLog(this, session));
        }

        public void AddCustomAuditData(Session session, AuditDataItem item) => WriteRow(session, DateTime.Now, item);

        internal static bool IsAudited(object obj) => obj is PersistentBase
            && !(obj is AuditDataItemPersistent || obj is XPWeakReference || obj is ModelDifference || obj is ModelDifferenceAspect);

        internal void Write(Session source, IList<AuditDataItem> items)
        {
            var now = DateTime.Now;
            using (var uow = new UnitOfWork(source.DataStore))
            {
                foreach (var item in items) WriteRow(uow, now, item);
                uow.CommitChanges();
            }
        }

        void WriteRow(Session session, DateTime modifiedOn, AuditDataItem item)
        {
            var description = CaptionHelper.GetDisplayText(item.AuditedObject);
            var row = new AuditDataItemPersistent(session)
            {
                ModifiedOn = modifiedOn,
                OperationType = item.OperationType.ToString(),
                PropertyName = item.PropertyName ?? item.MemberInfo?.Name,
                OldValue = item.OldValue,
                NewValue = item.NewValue,
                UserName = SecuritySystem.CurrentUserName,
                UserId = SecuritySystem.CurrentUserId?.ToString(),
                Description = description,
            };
            if (item.OldObject is PersistentBase oldObject) row.OldObject = new XPWeakReference(session, oldObject);
            if (item.NewObject is PersistentBase newObject) row.NewObject = new XPWeakReference(session, newObject);
            var reference = FindReference(session, item.AuditedObject) ?? new AuditedObjectWeakReference(session, item.AuditedObject);
            reference.DisplayName = description;
            Remember(session.DataStore, reference);
            row.AuditedObject = reference;
        }

        AuditedObjectWeakReference FindReference(Session session, object target)
        {
            var key = target.GetType().FullName + "|" + XPWeakReference.KeyToString(session.GetKeyValue(target));
            lock (references)
            {
                if (!references.TryGetValue(session.DataStore, out var map))
                {
                    references.Add(session.DataStore, map = new Dictionary<string, Guid>());
                    foreach (var known in session.Query<AuditedObjectWeakReference>()) map[known.TargetType + "|" + known.TargetKey] = known.Oid;
                }
                return map.TryGetValue(key, out var oid) ? session.GetObjectByKey<AuditedObjectWeakReference>(oid) : null;
            }
        }

        void Remember(InMemoryDataStore store, AuditedObjectWeakReference reference)
        {
            lock (references) references.GetOrCreateValue(store)[reference.TargetType + "|" + reference.TargetKey] = reference.Oid;
        }

        internal static string ToText(object value) => value switch
        {
            null => null,
            PersistentBase obj => CaptionHelper.GetDisplayText(obj),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        sealed class SessionLog
        {
            readonly AuditTrailService service;
            readonly List<AuditDataItem> pending = new List<AuditDataItem>();
            readonly List<object> created = new List<object>();
            readonly HashSet<object> saved = new HashSet<object>();

            public SessionLog(AuditTrailService service, Session session)
            {
                this.service = service;
                session.ObjectChanged += OnObjectChanged;
                session.ObjectDeleted += (s, e) => Add(e.Object, null, null, null, AuditOperationType.ObjectDeleted);
                session.ObjectSaving += (s, e) =>
                {
                    saved.Add(e.Object);
                    if (session.IsNewObject(e.Object) && IsAudited(e.Object) && !((PersistentBase)e.Object).IsDeleted) created.Add(e.Object);
                };
                session.AfterCommitTransaction += (s, e) => Flush(session);
            }

            void OnObjectChanged(object sender, ObjectChangeEventArgs e)
            {
                var obj = (PersistentBase)e.Object;
                if (!IsAudited(obj) || obj.IsLoading) return;
                if (e.Reason == ObjectChangeReason.PropertyChanged)
                {
                    var member = obj.ClassInfo.FindMember(e.PropertyName);
                    if (member == null || member.IsKey || e.PropertyName == nameof(PersistentBase.GCRecord)) return;
                    var earlier = pending.FirstOrDefault(p => p.AuditedObject == obj && p.PropertyName == e.PropertyName && p.OperationType == AuditOperationType.ObjectChanged);
                    if (earlier != null)
                    {
                        earlier.NewObject = e.NewValue;
                        return;
                    }
                    Add(obj, e.PropertyName, e.OldValue, e.NewValue, AuditOperationType.ObjectChanged);
                }
                else if (e.Reason == ObjectChangeReason.CollectionElementAdded) Add(obj, e.PropertyName, null, e.NewValue, AuditOperationType.AddedToCollection);
                else Add(obj, e.PropertyName, e.OldValue, null, AuditOperationType.RemovedFromCollection);
            }

            void Add(object obj, string propertyName, object oldValue, object newValue, AuditOperationType operation)
            {
                if (IsAudited(obj)) pending.Add(new AuditDataItem(obj, null, null, null, operation) { PropertyName = propertyName, OldObject = oldValue, NewObject = newValue });
            }

            static bool IsCollectionChange(AuditDataItem item) =>
                item.OperationType == AuditOperationType.AddedToCollection || item.OperationType == AuditOperationType.RemovedFromCollection;

            void Flush(Session session)
            {
                var items = created.Select(o => new AuditDataItem(o, null, null, null, AuditOperationType.ObjectCreated))
                    .Concat(pending.Where(p => saved.Contains(p.AuditedObject) || IsCollectionChange(p) && saved.Contains(p.OldObject ?? p.NewObject)))
                    .Where(p => p.OperationType != AuditOperationType.ObjectChanged || !Equals(p.OldObject, p.NewObject))
                    .ToList();
                pending.Clear();
                created.Clear();
                saved.Clear();
                foreach (var item in items)
                {
                    item.OldValue = ToText(item.OldObject);
                    item.NewValue = ToText(item.NewObject);
                }
                if (items.Count > 0) service.Write(session, items);
            }
        }
    }
}

namespace DevExpress.ExpressApp.AuditTrail
{
    using DevExpress.Persistent.AuditTrail;

    public sealed class AuditTrailModule : ModuleBase
    {
        protected override IEnumerable<Type> GetDeclaredExportedTypes() => new[] { typeof(AuditDataItemPersistent), typeof(AuditedObjectWeakReference) };

        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            application.Services.TryAddSingleton<IAuditTrailService>(AuditTrailService.Instance);
            application.ObjectSpaceCreated += (s, e) =>
            {
                if (e.ObjectSpace is XPObjectSpace objectSpace) AuditTrailService.Instance.Attach(objectSpace.Session);
            };
        }
    }
}
