/*
 * Returns the display name, Azure id and optional photo from AzureADStandIn.GetAccount, wrapped in
 * an already completed task because that call is synchronous.
 */
using System.Threading.Tasks;
using DevExpress.ExpressApp.Security.ClientServer;
using ixvenia.Module.Controllers.CRM;

namespace ixvenia.Module.Win.Controllers.CRM;

public class WinEmployeeSSOInitController : EmployeeSSOInitControllerBase {
    protected override Task<(string DisplayName, string AzureId, byte[]? PhotoData)> AuthenticateWithAzureAsync() {
        return Task.FromResult<(string, string, byte[]?)>(AzureADStandIn.GetAccount());
    }
}
