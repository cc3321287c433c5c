/*
 * Adds a password-policy check and an audit timestamp to the standard password change. OnActivated
 * subscribes the handler to the base controller's CustomChangePassword event and OnDeactivated
 * removes it, so the handler runs only while the controller is active. A rejected password aborts
 * with a user-facing message; an accepted one only records when the change happened, and the
 * handler does not set e.Handled.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.Code.Security;

namespace ixvenia.Module.Controllers.Security;

public class CustomChangePasswordController : ChangePasswordController
{
    public CustomChangePasswordController() : base()
    {
    }
    protected override void OnActivated()
    {
        base.OnActivated();
        CustomChangePassword += CustomChangePasswordController_CustomChangePassword;
    }
    private void CustomChangePasswordController_CustomChangePassword(object? sender, CustomChangePasswordEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // 1. Passwort am globalen Policy Service validieren
        (bool isValid, string errorMessage) = PasswordPolicyService.ValidatePasswordAsync(e.ChangePasswordParameters.NewPassword).GetAwaiter().GetResult();
        // WICHTIG: Standard-Prozess sofort unterbinden, falls die Policy fehlschlägt!
        if (!isValid)
        {
            e.Handled = true;
            throw new UserFriendlyException(errorMessage);
        }
        // 2. Letztes Passwort-Änderungsdatum für den Audit-Schutz aktualisieren
        if (SecuritySystem.CurrentUser is Employee currentUser && ObjectSpace.GetObject(currentUser).ComparePassword(e.ChangePasswordParameters.OldPassword)
            && e.ChangePasswordParameters.NewPassword == e.ChangePasswordParameters.ConfirmPassword)
        {
            // Reached only when the old password matches and both new entries agree, so a mistyped
            // confirmation leaves the date unchanged; GetObject brings the current user into this
            // controller's object space before it is written.
            ObjectSpace.GetObject(currentUser).LastPasswordChangeDate = DateTime.Now;
            ObjectSpace.CommitChanges();
        }
    }
    protected override void OnDeactivated()
    {
        CustomChangePassword -= CustomChangePasswordController_CustomChangePassword;
        base.OnDeactivated();
    }
}
