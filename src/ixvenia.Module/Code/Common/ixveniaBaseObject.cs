using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace ixvenia.Module.Code.Common
{
    /// <summary>
    /// Common base for the module's persistent objects. It adds nothing yet, and XPO needs the
    /// Session constructor.
    /// </summary>
    public abstract class ixveniaBaseObject : BaseObject
    {
        protected ixveniaBaseObject(Session session) : base(session) { }
    }
}
