/*
 * Declares no members, so it adds no model options.
 */
namespace QuareRix.Module.Interfaces.Model
{
    public interface IModelAuditTrailOptions
    {
    }
}
