/*
 * Lifecycle states of a queued email; Pending, as value 0, is also the default. The members carry
 * no display attributes.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace ixvenia.Module.Code.Communication
{
    public enum EmailQueueStatus
    {
        Pending,
        Processing,
        Sent,
        Failed
    }
}
