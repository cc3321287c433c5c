/*
 * A display row naming one object that a restore would bring back, with its type caption.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using QuareRix.Module.NonPersistent;
using System;

namespace QuareRix.AuditTrail.NonPersistent
{
    [DomainComponent]
    public class RestoredObjectDetails : NPOBase
    {
        private string? _Name;
        public string? Name
        {
            get { return _Name; }
            set { SetPropertyValue(nameof(Name), ref _Name, value); }
        }
        private string? _Type;
        public string? Type
        {
            get { return _Type; }
            set { SetPropertyValue(nameof(Type), ref _Type, value); }
        }
    }
}
