/*
 * Contract for an audit trail store tied to an object space. It reads an object's records or those
 * of a former object, searches by time range and text, marks restored objects and clears deferred
 * deletion, and filters by optional operation type names.
 */
using DevExpress.ExpressApp;
using QuareRix.AuditTrail.NonPersistent;
using System;
using System.Collections.Generic;

namespace QuareRix.AuditTrail.Interfaces
{
    public interface IAuditTrailStorage : IDisposable
    {
        void Initialize(IObjectSpace objectspace);
        IEnumerable<AuditDataRecord> GetAuditTrail(object? obj, params string[] operationtypes);
        IEnumerable<AuditDataRecord> GetAuditTrailByOldObject(object? obj, params string[] operationtypes);
        IEnumerable<AuditDataRecord> SearchAuditTrail(DateTime start, DateTime end, string? query, params string[] operationtypes);
        void MarkObjectsAsRestored(List<object> restoredobjects, string oldvalue, string newvalue);
        void RemoveDeferredDeletionValue(object? obj);
    }
}
