/*
 * Text keys for the old and new values of undeleted entries.
 */
namespace QuareRix.AuditTrail
{
    public enum Texts
    {
        AuditTrailUndeletedOldValue,
        AuditTrailUndeletedNewValue
    }
}
