/*
 * Selects which external mail integration a configuration uses and how Microsoft 365
 * authenticates. None, value 0, is the default meaning no provider chosen.
 */
using DevExpress.ExpressApp.DC;

namespace ixvenia.Module.Code.System
{
    public enum IntegrationProvider
    {
        [XafDisplayName("Nicht ausgewählt")]
        None,
        [XafDisplayName("Microsoft 365")]
        Microsoft365,
        [XafDisplayName("Google Workspace")]
        Google,
        [XafDisplayName("SMTP / POP3 / IMAP")]
        CustomSmtpPop
    }

    /// <summary>
    /// Numbers are explicit from 0 to 3, so stored settings keep their meaning even if the members
    /// are reordered.
    /// </summary>
    public enum M365AuthenticationMode
    {
        AppOnly = 0,
        Delegated = 1,
        DelegatedWithAppOnlyFallback = 2,
        AppOnlyWithDelegatedFallback = 3,
    }
}
