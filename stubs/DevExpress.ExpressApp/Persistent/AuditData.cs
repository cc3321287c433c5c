// Stand-in for the persistent audit trail rows AuditDataItemPersistent and AuditedObjectWeakReference (plain replacement, see README).
using System;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl
{
    [DefaultProperty(nameof(Description))]
    public class AuditDataItemPersistent : BaseObject
    {
        DateTime modifiedOn;
        string operationType, propertyName, oldValue, newValue, userName, userId, description;
        XPWeakReference oldObject, newObject;
        AuditedObjectWeakReference auditedObject;

        public AuditDataItemPersistent(Session session) : base(session) { }

        public DateTime ModifiedOn { get => modifiedOn; set => SetPropertyValue(nameof(ModifiedOn), ref modifiedOn, value); }
        [Size(100)]
        public string OperationType { get => operationType; set => SetPropertyValue(nameof(OperationType), ref operationType, value); }
        [Size(255)]
        public string PropertyName { get => propertyName; set => SetPropertyValue(nameof(PropertyName), ref propertyName, value); }
        [Size(SizeAttribute.Unlimited)]
        public string OldValue { get => oldValue; set => SetPropertyValue(nameof(OldValue), ref oldValue, value); }
        [Size(SizeAttribute.Unlimited)]
        public string NewValue { get => newValue; set => SetPropertyValue(nameof(NewValue), ref newValue, value); }
        public XPWeakReference OldObject { get => oldObject; set => SetPropertyValue(nameof(OldObject), ref oldObject, value); }
        public XPWeakReference NewObject { get => newObject; set => SetPropertyValue(nameof(NewObject), ref newObject, value); }
        [Association("AuditedObjectWeakReference-AuditDataItems")]
        public AuditedObjectWeakReference AuditedObject { get => auditedObject; set => SetPropertyValue(nameof(AuditedObject), ref auditedObject, value); }
        [Size(100)]
        public string UserName { get => userName; set => SetPropertyValue(nameof(UserName), ref userName, value); }
        [Size(100)]
        public string UserId { get => userId; set => SetPropertyValue(nameof(UserId), ref userId, value); }
        [Size(SizeAttribute.Unlimited)]
        public string Description { get => description; set => SetPropertyValue(nameof(Description), ref description, value); }
    }

    [DefaultProperty(nameof(DisplayName))]
    public class AuditedObjectWeakReference : XPWeakReference
    {
        string displayName;
        public AuditedObjectWeakReference(Session session) : base(session) { }
        public AuditedObjectWeakReference(Session session, object target) : base(session, target) { }

        [Size(SizeAttribute.Unlimited)]
        public string DisplayName { get => displayName; set => SetPropertyValue(nameof(DisplayName), ref displayName, value); }

        [Association("AuditedObjectWeakReference-AuditDataItems")]
        public XPCollection<AuditDataItemPersistent> AuditDataItems => GetCollection<AuditDataItemPersistent>(nameof(AuditDataItems));

        public static AuditedObjectWeakReference Find(Session session, object target)
        {
            string type = target.GetType().FullName, key = KeyToString(session.GetKeyValue(target));
            return session.FindObject<AuditedObjectWeakReference>(CriteriaOperator.Parse("TargetType = ? And TargetKey = ?", type, key));
        }

        public static XPCollection<AuditDataItemPersistent> GetAuditTrail(Session session, object target)
        {
            if (target == null || Find(session, target) == null) return null;
            return new XPCollection<AuditDataItemPersistent>(session,
                CriteriaOperator.Parse("AuditedObject.TargetType = ? And AuditedObject.TargetKey = ?", target.GetType().FullName, KeyToString(session.GetKeyValue(target))),
                new SortProperty(nameof(AuditDataItemPersistent.ModifiedOn), DevExpress.Xpo.DB.SortingDirection.Ascending));
        }
    }
}
