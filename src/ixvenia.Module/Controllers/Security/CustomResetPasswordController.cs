/*
 * Lets an administrator reset another user's password under the password policy and tells the user
 * by queued e-mail. When the reset popup opens, its parameters are prefilled with a generated
 * password. When the reset runs, the entered password is validated, the Employee in the current
 * view is flagged to change it at next logon, an HTML message carrying the password is queued, and
 * all pending changes are committed together. Both event subscriptions made in OnActivated are
 * removed in OnDeactivated.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.Communication;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Security;
using Microsoft.Extensions.DependencyInjection;
using System.Net;

namespace ixvenia.Module.Controllers.Security;

public class CustomResetPasswordController : ResetPasswordController
{
    public CustomResetPasswordController() : base() { }
    protected override void OnActivated()
    {
        base.OnActivated();
        // Überschreibt den Standard-Execution-Handler
        CustomResetPassword += CustomResetPasswordController_CustomResetPassword;
        // Greift das Popup-Fenster beim Öffnen der Action ab
        if (ResetPasswordAction != null)
        {
            // Subscribed only when the base controller exposes the action; OnDeactivated uses the
            // same null check, so unsubscribing mirrors subscribing.
            ResetPasswordAction.CustomizePopupWindowParams += ResetPasswordAction_CustomizePopupWindowParams;
        }
    }
    /// <summary>
    /// Runs while the popup view is built, so the generated password already sits in the field and
    /// can still be overwritten before confirming; if the view's current object is not
    /// ResetPasswordParameters, nothing is prefilled.
    /// </summary>
    private void ResetPasswordAction_CustomizePopupWindowParams(object? sender, DevExpress.ExpressApp.Actions.CustomizePopupWindowParamsEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        // Direkter Zugriff auf das Parameterobjekt des generischen Popup-Fensters
        if (e.View?.CurrentObject is ResetPasswordParameters resetParams)
        {
            // Sicheres Passwort vorbelegen
            resetParams.Password = PasswordPolicyService.GenerateSecurePassword();
        }
    }
    /// <summary>
    /// Replaces the standard reset handler. The asynchronous policy check is awaited synchronously
    /// with GetAwaiter().GetResult(), which rethrows an exception from the task directly rather
    /// than wrapped in an AggregateException.
    /// </summary>
    private void CustomResetPasswordController_CustomResetPassword(object? sender, CustomResetPasswordEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        string newPassword = e.ResetPasswordParameters.Password;

        // Validierung des manuell eingegebenen Standard-Passworts durch die Policy
        (bool isValid, string errorMessage) = PasswordPolicyService.ValidatePasswordAsync(newPassword).GetAwaiter().GetResult();
        // A rejected password marks the event handled and then throws, so neither the user fields
        // nor the commit below run and the message reaches the user.
        if (!isValid)
        {
            e.Handled = true;
            throw new UserFriendlyException(errorMessage);
        }
        // Datenbank-Benutzerobjekt aus der View (ListView/DetailView) holen
        if (View.CurrentObject is Employee userToReset)
        {
            // 1. Passwort-Änderungsdatum auf den aktuellen Zeitpunkt setzen
            userToReset.LastPasswordChangeDate = DateTime.Now;
            // Forces the user to choose a permanent password at the next logon, which the closing
            // note of the e-mail announces.
            userToReset.ChangePasswordOnFirstLogon = true;
            // The queue item is only created in the object space here; it is saved by the
            // CommitChanges below, in the same commit as the user changes.
            SendPasswordResetEmail(userToReset, newPassword);
        }
        // Runs even when the current object is not an Employee; then no user field is set, no mail
        // is queued, and only whatever else is pending in ObjectSpace is saved.
        ObjectSpace.CommitChanges();
    }
    /// <summary>
    /// Builds the message but neither sends nor saves it: it creates an EmailQueueItem in the
    /// controller's ObjectSpace, fills recipient, subject and an inline-styled HTML body from the
    /// user and the settings singleton, and relies on the caller to commit.
    /// </summary>
    private void SendPasswordResetEmail(Employee user, string defaultPassword)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentNullException.ThrowIfNull(defaultPassword);
        // IXVENIA_Settings für URLs oder Systemnamen abrufen
        IXVENIA_Settings settings = IXVENIA_Settings.GetInstance(ObjectSpace);
        EmailQueueItem emailQueueItem = ObjectSpace.CreateObject<EmailQueueItem>();
        emailQueueItem.ToRecipients = user.Email;
        emailQueueItem.Subject = $"Passwort zurückgesetzt für die VALNONO cyledor Nachunternehmerdatenbank - {user.FullName}";
        emailQueueItem.IsHtml = true;

        // TrimEnd drops trailing slashes so exactly one slash joins the path, e.g. a ServerUri of
        // 'host/' and of 'host' both give 'host/images/logo_dark_104_36.png'.
        string logoUrl = settings.ServerUri.TrimEnd('/') + "/images/logo_dark_104_36.png";
        // Name, user name and password are HTML-encoded before insertion, so a name such as 'A &
        // B' shows as text instead of being read as markup.
        string fullNameHtml = WebUtility.HtmlEncode(user.FullName);
        string userNameHtml = WebUtility.HtmlEncode(user.UserName);
        string passwordHtml = WebUtility.HtmlEncode(defaultPassword);
        // Verbatim interpolated string: the doubled quotes produce literal quotes around the font
        // name, and every attribute uses single quotes, so the HTML needs no further escaping
        // inside the C# string.
        emailQueueItem.Body = $@"
            <div style='font-family: ""Segoe UI"", Arial, sans-serif; max-width: 650px; margin: 0 auto; border: 1px solid #e0e0e0; border-radius: 8px; overflow: hidden; background-color: #ffffff;'>
                
                <div style='padding: 25px 30px; text-align: left; border-bottom: 3px solid #d9232a;'>
                 <img src='{logoUrl}' alt='cyledor' width='104' height='36' style='width: 104px; height: 36px; display: block; border: 0;' />
                </div>

                <div style='padding: 30px; color: #2b2b2b; line-height: 1.6;'>
                    <h2 style='margin-top: 0; color: #2b2b2b; font-size: 22px;'>Passwort zurückgesetzt</h2>
                    <p style='font-size: 15px;'>Guten Tag <b>{fullNameHtml}</b>,</p>
                    
                    <p style='font-size: 15px;'>Ihr Passwort für den Zugriff auf die <b>VALNONO cyledor Nachunternehmerdatenbank</b> wurde erfolgreich von einem Administrator zurückgesetzt. Nachfolgend finden Sie Ihr neues, temporäres Passwort.</p>
                    
                    <div style='background-color: #f4f5f7; padding: 20px; border-left: 4px solid #d9232a; border-radius: 0 4px 4px 0; margin: 25px 0;'>
                        <table style='width: 100%; border-collapse: collapse;'>
                            <tr>
                                <td style='width: 150px; padding: 5px 0; color: #555;'><b>Benutzername:</b></td>
                                <td style='padding: 5px 0; font-weight: bold; color: #2b2b2b;'>{userNameHtml}</td>
                            </tr>
                            <tr>
                                <td style='padding: 5px 0; color: #555;'><b>Temporäres Passwort:</b></td>
                                <td style='padding: 5px 0;'><code style='background-color: #fff; padding: 3px 8px; border: 1px solid #ccc; border-radius: 4px; font-size: 14px; color: #d9232a;'>{passwordHtml}</code></td>
                            </tr>
                        </table>
                    </div>

                    <div style='text-align: center; margin: 30px 0 20px 0;'>
                        <a href='{settings.ServerUri}' 
                           style='background-color: #d9232a; color: #ffffff; padding: 14px 30px; text-decoration: none; border-radius: 4px; display: inline-block; font-weight: bold; font-size: 15px;'>
                            IM PORTAL ANMELDEN
                        </a>
                    </div>
                    
                    <p style='color: #888; font-size: 13px; text-align: center; margin: 0;'>
                        <i>Hinweis: Bei Ihrer nächsten Anmeldung werden Sie aus Sicherheitsgründen automatisch aufgefordert, ein neues, dauerhaftes Passwort festzulegen.</i>
                    </p>
                </div>

                <div style='background-color: #1a1a1a; padding: 25px 30px; border-top: 1px solid #333; font-size: 13px; color: #cccccc;'>
                    
                    <p style='margin: 0 0 12px 0; font-weight: bold; font-size: 14px; color: #ffffff;'>VALNONO cyledor Nachunternehmerdatenbank</p>
                    
                    <p style='margin: 0 0 15px 0; line-height: 1.6;'>
                        <b>VALNONO cyledor GmbH</b><br/>
                        Musterstraße 1, 12345 Musterstadt<br/>
                        <a href='https://www.contractor-portal.example' style='color: #d9232a; text-decoration: none;'>www.contractor-portal.example</a><br/>
                        Handelsregister: HRB 000000 | Registergericht: Amtsgericht Musterstadt
                    </p>
                    
                    <hr style='border: none; border-top: 1px solid #444; margin: 15px 0;' />
                    
                    <p style='font-size: 11px; color: #999; text-align: justify; margin: 0; line-height: 1.4;'>
                        Im Rahmen der gesetzlichen Informationspflichten möchten wir Sie transparent über den Umgang mit Ihren personenbezogenen Daten informieren. 
                        Unter dem folgenden Link <a href='https://www.contractor-portal.example/de/datenschutz/' style='color: #d9232a; text-decoration: underline;'>Datenschutzerklärung</a> 
                        finden Sie unsere aktuellen Informationen zu diesem Thema.
                    </p>
                </div>
            </div>";
    }
    protected override void OnDeactivated()
    {
        CustomResetPassword -= CustomResetPasswordController_CustomResetPassword;
        if (ResetPasswordAction != null)
        {
            ResetPasswordAction.CustomizePopupWindowParams -= ResetPasswordAction_CustomizePopupWindowParams;
        }
        base.OnDeactivated();
    }
}
