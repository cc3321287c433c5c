// Stand-in for the DevExpress.Persistent.BaseImpl persistent classes (BaseObject, files, model differences, scheduler/report/state machine data) (plain replacement, see README).
using System;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace DevExpress.Persistent.BaseImpl
{
    public class BaseObject : XPCustomObject
    {
        Guid oid;
        public BaseObject(Session session) : base(session) { }

        [Key(true), Browsable(false)]
        public Guid Oid
        {
            get => oid;
            set => SetPropertyValue(nameof(Oid), ref oid, value);
        }
    }

    [DefaultProperty(nameof(FileName))]
    public class FileData : BaseObject
    {
        string fileName;
        int size;
        public FileData(Session session) : base(session) { }

        [Size(260)]
        public string FileName { get => fileName; set => SetPropertyValue(nameof(FileName), ref fileName, value); }
        public int Size { get => size; set => SetPropertyValue(nameof(Size), ref size, value); }

        [Delayed(true), Browsable(false)]
        public byte[] Content
        {
            get => GetDelayedPropertyValue<byte[]>(nameof(Content));
            set { if (SetDelayedPropertyValue(nameof(Content), value)) Size = value?.Length ?? 0; }
        }
    }

    public abstract class FileAttachmentBase : BaseObject
    {
        FileData file;
        protected FileAttachmentBase(Session session) : base(session) { }

        [Aggregated, ExpandObjectMembers(ExpandObjectMembers.Never)]
        public FileData File { get => file; set => SetPropertyValue(nameof(File), ref file, value); }
    }

    /// <summary>
    /// Only subject, description and start and end times exist here. XAF's Event also implements
    /// the scheduler's event interface, with all-day, location, recurrence and resource members.
    /// </summary>
    [DefaultProperty(nameof(Subject))]
    public class Event : BaseObject
    {
        string subject, description;
        DateTime startOn, endOn;
        public Event(Session session) : base(session) { }

        [Size(250)]
        public string Subject { get => subject; set => SetPropertyValue(nameof(Subject), ref subject, value); }
        [Size(SizeAttribute.Unlimited)]
        public string Description { get => description; set => SetPropertyValue(nameof(Description), ref description, value); }
        public DateTime StartOn { get => startOn; set => SetPropertyValue(nameof(StartOn), ref startOn, value); }
        public DateTime EndOn { get => endOn; set => SetPropertyValue(nameof(EndOn), ref endOn, value); }
    }

    [DefaultProperty(nameof(Caption))]
    public class Resource : BaseObject
    {
        string caption;
        public Resource(Session session) : base(session) { }
        public string Caption { get => caption; set => SetPropertyValue(nameof(Caption), ref caption, value); }
    }

    /// <summary>
    /// XAF's HCategory implements ITreeNode for tree list editors, and this stub does not.
    /// </summary>
    [DefaultProperty(nameof(Name))]
    public class HCategory : BaseObject
    {
        string name;
        HCategory parent;
        public HCategory(Session session) : base(session) { }

        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        [Association("HCategoryParent-HCategoryChild")]
        public HCategory Parent { get => parent; set => SetPropertyValue(nameof(Parent), ref parent, value); }
        [Association("HCategoryParent-HCategoryChild"), Aggregated]
        public XPCollection<HCategory> Children => GetCollection<HCategory>(nameof(Children));
    }

    /// <summary>
    /// XAF's ReportDataV2 also keeps the data type name, predefined report type and in-place flag,
    /// which this stub lacks.
    /// </summary>
    [DefaultProperty(nameof(DisplayName))]
    public class ReportDataV2 : BaseObject
    {
        string displayName;
        public ReportDataV2(Session session) : base(session) { }

        public string DisplayName { get => displayName; set => SetPropertyValue(nameof(DisplayName), ref displayName, value); }
        [Delayed(true), Browsable(false)]
        public byte[] Content { get => GetDelayedPropertyValue<byte[]>(nameof(Content)); set => SetDelayedPropertyValue(nameof(Content), value); }
    }

    public class ModelDifference : BaseObject
    {
        string userId, contextId;
        int version;
        public ModelDifference(Session session) : base(session) { }

        [Size(100)]
        public string UserId { get => userId; set => SetPropertyValue(nameof(UserId), ref userId, value); }
        [Size(100)]
        public string ContextId { get => contextId; set => SetPropertyValue(nameof(ContextId), ref contextId, value); }
        public int Version { get => version; set => SetPropertyValue(nameof(Version), ref version, value); }
        [Association("ModelDifference-Aspects"), Aggregated]
        public XPCollection<ModelDifferenceAspect> Aspects => GetCollection<ModelDifferenceAspect>(nameof(Aspects));
    }

    public class ModelDifferenceAspect : BaseObject
    {
        string name, xml;
        ModelDifference owner;
        public ModelDifferenceAspect(Session session) : base(session) { }

        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        [Size(SizeAttribute.Unlimited)]
        public string Xml { get => xml; set => SetPropertyValue(nameof(Xml), ref xml, value); }
        [Association("ModelDifference-Aspects")]
        public ModelDifference Owner { get => owner; set => SetPropertyValue(nameof(Owner), ref owner, value); }
    }
}

namespace DevExpress.ExpressApp.StateMachine.Xpo
{
    [DefaultProperty(nameof(Name))]
    public class XpoStateMachine : DevExpress.Persistent.BaseImpl.BaseObject
    {
        string name;
        bool active;
        public XpoStateMachine(Session session) : base(session) { }

        public string Name { get => name; set => SetPropertyValue(nameof(Name), ref name, value); }
        public bool Active { get => active; set => SetPropertyValue(nameof(Active), ref active, value); }
    }
}
