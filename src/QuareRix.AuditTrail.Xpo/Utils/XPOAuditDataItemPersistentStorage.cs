/*
 * Stores and queries XPO audit entries. Initialize binds an XPO object space and the audit
 * service, and every later query or write goes through that object space's session. Queries build
 * criteria, fetch AuditDataItemPersistent entries and map each one to an AuditDataRecord as the
 * result is enumerated. Dispose drops both references.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using QuareRix.AuditTrail.Extensions;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.NonPersistent;
using QuareRix.Module;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuareRix.AuditTrail.Utils
{
	public class XPOAuditDataItemPersistentStorage : IAuditTrailStorage, IDisposable
	{
		protected XPObjectSpace ObjectSpace;
		protected IAuditTrailService AuditTrailService;

		public virtual void Initialize(IObjectSpace objectspace)
		{
			// The cast throws if the object space for audit entries is not XPO-based, and
			// Initialize must run before any other member.
			ObjectSpace = (XPObjectSpace)objectspace.ForType<AuditDataItemPersistent>();
			AuditTrailService = DevExpress.Persistent.AuditTrail.AuditTrailService.GetService(ObjectSpace.ServiceProvider);
		}

		public virtual IEnumerable<AuditDataRecord> GetAuditTrail(object obj, params string[] operationtypes)
		{
			// Fetches the entries linked to obj through its audited-object reference; null means
			// none exist.
			IEnumerable<AuditDataItemPersistent> collection = AuditedObjectWeakReference.GetAuditTrail(ObjectSpace.Session, obj);
			if (collection == null)
			{
				return new List<AuditDataRecord>();
			}
			if (operationtypes.Length != 0)
			{
				collection = new XPCollection<AuditDataItemPersistent>(ObjectSpace.Session, collection, new InOperator("OperationType", operationtypes));
			}
			if(collection != null)
			{
				return collection.Select(x => x.CreateAuditDataRecord());
			}
			return new List<AuditDataRecord>();
		}

		public virtual IEnumerable<AuditDataRecord> GetAuditTrailByOldObject(object obj, params string[] operationtypes)
		{
			if (obj == null)
			{
				return new List<AuditDataRecord>();
			}
			var typeinfo = XafTypesInfo.Instance.FindTypeInfo(obj.GetType());
			if (typeinfo?.KeyMember == null)
			{
				return new List<AuditDataRecord>();
			}
			// Matches entries by the string form of obj's key together with its type's full name,
			// the pair a weak reference holds as TargetKey and TargetType.
			var key = XPWeakReference.KeyToString(typeinfo.KeyMember.GetValue(obj));
			var criterias = new List<CriteriaOperator>
			{
				new BinaryOperator("OldObject.TargetKey", key),
				new BinaryOperator("OldObject.TargetType", obj.GetType().FullName),
			};
			if (operationtypes.Length != 0)
			{
				criterias.Add(new InOperator("OperationType", operationtypes));
			}
			// Entries come oldest first, and records are created only as the caller enumerates.
			return ObjectSpace
				.CreateCollection(typeof(AuditDataItemPersistent), CriteriaOperator.And(criterias), new[] { new SortProperty("ModifiedOn", DevExpress.Xpo.DB.SortingDirection.Ascending) })
				.OfType<AuditDataItemPersistent>()
				.Select(x => x.CreateAuditDataRecord());
		}

		public virtual void MarkObjectsAsRestored(List<object> restoredobjects, string oldvalue, string newvalue)
		{
			foreach (var obj in restoredobjects)
			{
				// Each object gets its own ObjectRestored entry with no property name, added to
				// this storage's session.
				var auditDataItem = new AuditDataItem(obj, null, oldvalue, newvalue, AuditOperationType.ObjectRestored);
				AuditTrailService.AddCustomAuditData(ObjectSpace.Session, auditDataItem);
			}
		}

		public virtual void RemoveDeferredDeletionValue(object obj)
		{
			if (obj == null)
			{
				return;
			}
			var typeinfo = XafTypesInfo.Instance.FindTypeInfo(obj.GetType().FullName);
			if (typeinfo == null)
			{
				return;
			}
			// Domain components are updated through their SetMemberValue method, found by
			// reflection, rather than through type-info members.
			if (typeinfo.IsDomainComponent)
			{
				var method = obj.GetType().GetMethod("SetMemberValue");
				method?.Invoke(obj, new object[] { "GCRecord", null });
				return;
			}
			var member = typeinfo.FindMember("GCRecord");
			// Only a writable GCRecord that is currently non-null is cleared; a type without that
			// member is left untouched.
			if (member != null && !member.IsReadOnly && member.GetValue(obj) != null)
			{
				member.SetValue(obj, null);
			}
		}

		public virtual IEnumerable<AuditDataRecord> SearchAuditTrail(DateTime start, DateTime end, string query, params string[] operationtypes)
		{
			// These criteria are joined with AND, so every result is a deleted-object entry that
			// still has an audited object. Any operation-type list must include that type for an
			// entry to match.
			var criterias = new List<CriteriaOperator>
			{
				new BinaryOperator("OperationType", AuditTrailRestoreHelper.ObjectDeletedOperationTypeName),
				CriteriaOperator.Parse("NOT(ISNULL([AuditedObject]))")
			};
			if (!string.IsNullOrEmpty(query))
			{
				criterias.Add(CriteriaOperator.Parse("Contains([Description], ?)", query));
			}
			// Unless both bounds are given, no date filter applies. The extra day makes an end at
			// midnight cover that whole day, since Between includes its ends.
			if (start != DateTime.MinValue && end != DateTime.MinValue)
			{
				criterias.Add(new BetweenOperator("ModifiedOn", start, end.AddDays(1)));
			}
			if (operationtypes.Length != 0)
			{
				criterias.Add(new InOperator("OperationType", operationtypes));
			}
			// Entries come newest first.
			return ObjectSpace
				.CreateCollection(typeof(AuditDataItemPersistent), CriteriaOperator.And(criterias), new[] { new SortProperty("ModifiedOn", DevExpress.Xpo.DB.SortingDirection.Descending) })
				.OfType<AuditDataItemPersistent>()
				.Select(x => x.CreateAuditDataRecord());
		}

		public virtual void Dispose()
		{
			ObjectSpace = null;
			AuditTrailService = null;
		}
	}
}
