using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.NonPersistent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuareRix.AuditTrail.Utils
{
    /// <summary>
    /// Restores deleted objects from audit records and cascades to related objects. RestoreObject
    /// undeletes an object by replaying its ObjectDeleted and RemovedFromCollection records from
    /// the given time on. It re-adds removed items to their owners' collections and undeletes
    /// aggregated single references. Recursion through UndeleteObject is bounded by RestoredObjects
    /// and aggregateChecked. MarkAsRestored writes audit entries for everything collected, and
    /// Dispose ends the helper and disposes its storage.
    /// </summary>
    public class AuditTrailRestoreHelper : IDisposable
    {
        /// <summary>
        /// Settable statics shared by the search in RestoreDataParameters and by the restore logic
        /// here; changing one changes both.
        /// </summary>
        public static string ObjectDeletedOperationTypeName { get; set; } = "ObjectDeleted";
        public static string RemovedFromCollectionOperationTypeName { get; set; } = "RemovedFromCollection";
        public List<object> RestoredObjects { get; } = new ();
        /// <summary>
        /// Objects whose aggregated references were already visited, so cycles stop.
        /// </summary>
        List<object> aggregateChecked = new ();
        private IAuditTrailStorage? auditTrailStorage;

        public AuditTrailRestoreHelper(IAuditTrailStorage? storage)
        {
            auditTrailStorage = storage;
        }

        public void RestoreObject(AuditDataRecord audit)
        {
            object? auditedObject = audit.GetAuditedObject();

            // Uses key comparison, so two instances of one persisted object count as one; this
            // check also ends the recursion through UndeleteObject.
            if (!RestoredObjects.Contains(auditedObject, new ObjectKeyComparer()))
            {
                RestoredObjects.Add(auditedObject!);
            }
            else
            {
                return;
            }

            IEnumerable<AuditDataRecord> removeDeletedOperationsAudits = auditTrailStorage!.GetAuditTrail(auditedObject, ObjectDeletedOperationTypeName, RemovedFromCollectionOperationTypeName);
            // Also collects removals where this object was the item taken out of a collection.
            IEnumerable<AuditDataRecord> removedFromCollectionOperations = auditTrailStorage.GetAuditTrailByOldObject(auditedObject, RemovedFromCollectionOperationTypeName);

            // Only operations at or after the chosen record's time are replayed, oldest first. For
            // example, with audits at 10:00 and 12:00 and a chosen record at 11:00, only the 12:00
            // one applies.
            foreach (var auditItem in removeDeletedOperationsAudits.Concat(removedFromCollectionOperations).Where(x => x.ModifiedOn >= audit.ModifiedOn).OrderBy(x => x.ModifiedOn))
            {
                if (auditItem.OperationType == ObjectDeletedOperationTypeName)
                {
                    auditTrailStorage.RemoveDeferredDeletionValue(auditedObject);
                }
                else if (auditItem.OperationType == RemovedFromCollectionOperationTypeName)
                {
                    // Both the removed item and its owner are undeleted first, so the item can be
                    // put back into the owner's collection.
                    object? oldObject = auditItem.GetOldObject();
                    UndeleteObject(oldObject);
                    object? newObject = auditItem.GetAuditedObject();
                    UndeleteObject(newObject);

                    ITypeInfo ownerType = XafTypesInfo.Instance.FindTypeInfo(newObject!.GetType());
                    // PropertyName names the owner's collection member from which the item was
                    // removed.
                    IMemberInfo memberInfo = ownerType.FindMember(auditItem.PropertyName!);

                    IList? collection =  memberInfo.GetValue(newObject) as IList;
                    if (oldObject != null)
                    {
                        collection!.Add(oldObject);
                    }

                    RestoreAggregateObjects(oldObject);
                    RestoreAggregateObjects(newObject);
                }
            }

            // Runs last so aggregated references of the object itself are undeleted even when no
            // later operations exist.
            RestoreAggregateObjects(auditedObject);
        }

        private void UndeleteObject(object? obj)
        {
            // This check compares by reference, while RestoreObject compares by key.
            if (obj == null || RestoredObjects.Contains(obj))
            {
                return;
            }

            auditTrailStorage!.RemoveDeferredDeletionValue(obj);

            // Replaying each deletion record through RestoreObject registers the object and
            // applies its collection cascade in time order.
            IEnumerable<AuditDataRecord> removeDeletedOperationsAudits = auditTrailStorage!.GetAuditTrail(obj, ObjectDeletedOperationTypeName).OrderBy(x => x.ModifiedOn);
            foreach (var auditItem in removeDeletedOperationsAudits)
            {
                RestoreObject(auditItem);
            }
        }

        private void RestoreAggregateObjects(object? obj)
        {
            if (obj == null || aggregateChecked.Contains(obj))
            {
                return;
            }
            aggregateChecked.Add(obj);

            ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(obj.GetType());
            // Only single aggregated references are followed; aggregated collections are left as
            // they are.
            var aggregatedProperties = typeInfo.Members.Where(x => x.IsAggregated && !x.IsList);
            foreach (var property in aggregatedProperties)
            {
                object? aggregatedObject = property.GetValue(obj);
                UndeleteObject(aggregatedObject);
            }
        }

        public void MarkAsRestored()
        {
            // Falls back to fixed texts when no localization is found.
            string oldValue = CaptionHelper.GetLocalizedText(nameof(Texts), nameof(Texts.AuditTrailUndeletedOldValue)) ?? "Deleted";
            string newValue = CaptionHelper.GetLocalizedText(nameof(Texts), nameof(Texts.AuditTrailUndeletedNewValue)) ?? "Restored";

            auditTrailStorage!.MarkObjectsAsRestored(RestoredObjects, oldValue, newValue);
        }

        /// <summary>
        /// Also disposes the storage, so the helper cannot restore after this.
        /// </summary>
        public void Dispose()
        {
            aggregateChecked.Clear();
            RestoredObjects.Clear();

            auditTrailStorage?.Dispose();
            auditTrailStorage = null;
        }

        /// <summary>
        /// Compares objects by the string form of their key member value. For example, two
        /// instances with key 42 are equal because both keys become "42".
        /// </summary>
        internal class ObjectKeyComparer : IEqualityComparer<object>
        {
            public bool Equals(object? x, object? y)
            {
                if (x == y)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                return GetKey(x).Equals(GetKey(y));
            }

            private object GetKey(object obj)
            {
                ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(obj.GetType());
                if (typeInfo?.KeyMember == null)
                {
                    // Types without a key member fall back to the object's own hash code, which is
                    // boxed and compared by value.
                    return GetHashCode(obj);
                }

                return typeInfo.KeyMember.GetValue(obj)!.ToString()!;
            }

            public int GetHashCode([DisallowNull] object obj)
            {
                if (obj == null)
                {
                    return 0;
                }

                return obj.GetHashCode();
            }
        }
    }
}
