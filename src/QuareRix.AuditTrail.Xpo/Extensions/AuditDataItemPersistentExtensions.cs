/*
 * Copies a stored XPO audit entry's fields into a new XPOAuditDataRecord.
 */
using DevExpress.Persistent.BaseImpl;
using QuareRix.AuditTrail.NonPersistent;

namespace QuareRix.AuditTrail.Extensions
{
	public static class AuditDataItemPersistentExtensions
	{
		public static AuditDataRecord CreateAuditDataRecord(this AuditDataItemPersistent record)
		{
			// The XPO subclass is used so that the copied weak references can later be resolved to
			// live objects.
			return new XPOAuditDataRecord
			{
				ModifiedOn = record.ModifiedOn,
				OperationType = record.OperationType,
				PropertyName = record.PropertyName,
				OldValue = record.OldValue,
				NewValue = record.NewValue,
				OldObject = record.OldObject,
				NewObject = record.NewObject,
				AuditedObject = record.AuditedObject,
				UserName = record.UserName,
			};
		}
	}
}
