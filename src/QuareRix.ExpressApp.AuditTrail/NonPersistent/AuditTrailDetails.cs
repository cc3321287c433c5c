/*
 * Holds a named list of audit record views for display; the name is hidden in detail views and the
 * list cannot be edited there.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using QuareRix.Module.NonPersistent;
using System.Collections.Generic;

namespace QuareRix.AuditTrail.NonPersistent
{
    [ImageName("Action_ViewAuditTrail")]
    [DomainComponent]
    public class AuditTrailDetails : NPOBase
    {
        private string? _Name;
        [VisibleInDetailView(false)]
        public string? Name
        {
            get { return _Name; }
            set { SetPropertyValue(nameof(Name), ref _Name, value); }
        }
        [ModelDefault("AllowEdit", "False")]
        public List<AuditDataRecordView> AuditTrail { get; set; } = default!;
    }
}
