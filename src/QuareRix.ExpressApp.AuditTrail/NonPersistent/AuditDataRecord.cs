/*
 * Defines the audit record shape that the search, restore and display code share. Concrete
 * subclasses supply the audited, old and new objects through the abstract getters, while the
 * properties hold plain values for display. AuditDataRecordView wraps another record: setting its
 * Implementation copies the wrapped record's writable member values onto the wrapper, and the
 * getters forward to the wrapped record. This lets a list show uniform rows over differing record
 * types.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using QuareRix.Module.NonPersistent;
using System;
using System.ComponentModel;
using System.Linq;

namespace QuareRix.AuditTrail.NonPersistent
{
    /// <summary>
    /// Property setters route through SetPropertyValue so change notifications reach bound editors.
    /// </summary>
    [DomainComponent]
    public abstract class AuditDataRecord : NPOBase
    {
        /// <summary>
        /// The getters resolve live objects; the restore helper uses these, not the stored property
        /// values.
        /// </summary>
        public abstract object? GetAuditedObject();
        public abstract object? GetOldObject();
        public abstract object? GetNewObject();

        private DateTime _ModifiedOn;
        public DateTime ModifiedOn
        {
            get { return _ModifiedOn; }
            set { SetPropertyValue(nameof(ModifiedOn), ref _ModifiedOn, value); }
        }
        private string? _OperationType;
        public string? OperationType
        {
            get { return _OperationType; }
            set { SetPropertyValue(nameof(OperationType), ref _OperationType, value); }
        }
        private string? _PropertyName;
        public string? PropertyName
        {
            get { return _PropertyName; }
            set { SetPropertyValue(nameof(PropertyName), ref _PropertyName, value); }
        }
        private object? _AuditedObject;
        /// <summary>
        /// Object-valued members are hidden from list views; only their string forms OldValue and
        /// NewValue appear as columns.
        /// </summary>
        [VisibleInListView(false)]
        public object? AuditedObject
        {
            get { return _AuditedObject; }
            set { SetPropertyValue(nameof(AuditedObject), ref _AuditedObject, value); }
        }

        private string? _OldValue;
        public string? OldValue
        {
            get { return _OldValue; }
            set { SetPropertyValue(nameof(OldValue), ref _OldValue, value); }
        }
        private string? _NewValue;
        public string? NewValue
        {
            get { return _NewValue; }
            set { SetPropertyValue(nameof(NewValue), ref _NewValue, value); }
        }
        private object? _OldObject;
        [VisibleInListView(false)]
        public object? OldObject
        {
            get { return _OldObject; }
            set { SetPropertyValue(nameof(OldObject), ref _OldObject, value); }
        }
        private object? _NewObject;
        [VisibleInListView(false)]
        public object? NewObject
        {
            get { return _NewObject; }
            set { SetPropertyValue(nameof(NewObject), ref _NewObject, value); }
        }
        private string? _UserName;
        public string? UserName
        {
            get { return _UserName; }
            set { SetPropertyValue(nameof(UserName), ref _UserName, value); }
        }
    }

    /// <summary>
    /// A display wrapper whose values are copied from another record.
    /// </summary>
    [DomainComponent]
    public class AuditDataRecordView : AuditDataRecord
    {
        private AuditDataRecord? _Implementation;
        [Browsable(false)]
        public AuditDataRecord? Implementation
        {
            get { return _Implementation; }
            set 
            {
                // The assignment is stored first, so the getters below already forward to the new
                // record while its values are copied.
                SetPropertyValue(nameof(Implementation), ref _Implementation, value);
                if (value != null)
                {
                    // Read-only members are skipped because they cannot be assigned; assigning
                    // null keeps the values copied earlier.
                    foreach (var prop in GetTypeInfo().Members.Where(x => !x.IsReadOnly))
                    {
                        prop.SetValue(this, prop.GetValue(value));
                    }
                }
            }
        }

        /// <summary>
        /// With no Implementation set, each getter returns null.
        /// </summary>
        public override object? GetAuditedObject() => Implementation?.GetAuditedObject();
        public override object? GetNewObject() => Implementation?.GetNewObject();
        public override object? GetOldObject() => Implementation?.GetOldObject();
    }
}
