/*
 * Carries the list of objects a restore would bring back, shown in the preview popup.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using QuareRix.Module.NonPersistent;
using System.Collections.Generic;

namespace QuareRix.AuditTrail.NonPersistent
{
    [ImageName("Action_RestoreDataFromAuditTrail")]
    [XafDisplayName("Restored Data Preview")]
    [DomainComponent]
    public class RestoredObjectsParameters : NPOBase
    {
        public List<RestoredObjectDetails> ObjectsToRestore { get; } = new ();
    }
}
