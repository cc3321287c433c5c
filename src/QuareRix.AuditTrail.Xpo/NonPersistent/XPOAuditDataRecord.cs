/*
 * Resolves a record's stored audited, old and new object references back to live objects through
 * XPO weak references.
 */
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using QuareRix.AuditTrail.Extensions;

namespace QuareRix.AuditTrail.NonPersistent
{
	public class XPOAuditDataRecord : AuditDataRecord
	{
		public override object GetAuditedObject()
		{
			// Yields null when the field holds no reference of the expected type.
			return (AuditedObject as AuditedObjectWeakReference)?.Target;
		}

		public override object GetNewObject()
		{
			return (NewObject as XPWeakReference)?.Target;
		}

		public override object GetOldObject()
		{
			return (OldObject as XPWeakReference)?.Target;
		}
	}
}
