using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace ixvenia.Module.Code.Communication
{
    public enum Enums
    {
        Pending,
        Processing,
        Sent,
        Failed
    }
}
