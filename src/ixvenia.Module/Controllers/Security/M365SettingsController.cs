/*
 * Adds an authorize action to detail views of IXVENIA_Settings that starts the OAuth2
 * authorization-code flow for a delegated account. On execute, the current settings object is
 * turned into a Microsoft identity platform authorize URL, which is handed to PerformRedirect.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using ixvenia.Module.BusinessObjects.System;
using System;
using System.Web;

namespace ixvenia.Module.Controllers.Security;

public class M365SettingsController : ObjectViewController<DevExpress.ExpressApp.DetailView, IXVENIA_Settings>
{
    private readonly SimpleAction authorizeAction;
    public M365SettingsController()
    {
        authorizeAction = new SimpleAction(this, "AuthorizeM365", PredefinedCategory.Edit)
        {
            Caption = "M365 autorisieren",
            ToolTip = "Startet den OAuth2 - Prozess zur Autorisierung eines delegierten Dienstkontos.",
            ImageName = "Action_Logon"
        };
        authorizeAction.Execute += AuthorizeAction_Execute;
    }
    private void AuthorizeAction_Execute(object? sender, SimpleActionExecuteEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e, "e");
        if (e.CurrentObject is not IXVENIA_Settings settings) { return; }
        // 1. Autorisierungs-URL zusammenbauen
        string authUrl = BuildAuthUrl(settings);
        // 2. Benutzer per Redirect zu Microsoft weiterleiten
        PerformRedirect(authUrl);
    }
    /// <summary>
    /// Scopes fall back to a built-in list when DelegatedScopes is null and are URL-encoded with
    /// spaces as '+', e.g. 'offline_access Mail.Send' becomes 'offline_access+Mail.Send'; the
    /// redirect URI is encoded too, while tenant and client IDs are inserted as stored.
    /// </summary>
    private static string BuildAuthUrl(IXVENIA_Settings settings)
    {
        // Benötigte Scopes (Berechtigungen für den Shared Mailbox (MailAccount) Betrieb delegiert)
        string scopes = HttpUtility.UrlEncode(settings.DelegatedScopes ?? "offline_access Mail.ReadWrite Mail.Send User.Read");
        string redirectUri = HttpUtility.UrlEncode(settings.GraphRedirectUri);
        return $"https://login.microsoftonline.com/{settings.DelegatedTenantId}/oauth2/v2.0/authorize?" +
               $"client_id={settings.DelegatedClientId}&" +
               $"response_type=code&" +
               $"redirect_uri={redirectUri}&" +
               $"response_mode=query&" +
               $"scope={scopes}";
    }
    /// <summary>
    /// Empty here, so what the action finally does depends on an override in a derived class.
    /// </summary>
    protected virtual void PerformRedirect(string url) { }
}
