/*
 * Adds a confirmed action to the Employee detail view that replaces the employee's password with a
 * generated temporary one, forces a change at the next logon, and queues an HTML email carrying
 * the user name, that password and the server addresses. The action is hidden through an Active
 * key whenever the global mail flag is off, and its handler is attached in OnActivated and
 * detached in OnDeactivated. The new password, the logon flag and the queued EmailQueueItem all
 * live in the view's ObjectSpace and are persisted by a single CommitChanges. The mail item is
 * therefore stored in the same commit as the password it reveals.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Security;
using ixvenia.Module.BusinessObjects.Communication;
using ixvenia.Module.Code.ValueManagers;
using System;

namespace ixvenia.Module.Controllers.CRM
{
    /// <summary>
    /// The generic arguments DetailView and Employee mean the controller only activates for detail
    /// views whose object type is Employee.
    /// </summary>
    public class EmployeeObjectDetailViewController : ObjectViewController<DetailView, Employee>
    {
        public SimpleAction SendAccessDataAction { get; }

        public EmployeeObjectDetailViewController()
        {
            // The framework shows ConfirmationMessage and raises Execute only after the user
            // agrees. TargetViewId narrows the action further to the view with id
            // "Employee_DetailView", so other Employee detail views do not show it.
            SendAccessDataAction = new SimpleAction(
                this,
                nameof(SendAccessDataAction),
                DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Zugangsdaten senden",
                ConfirmationMessage = "Dadurch wird das Passwort zurückgesetzt und eine E-Mail mit den Zugangsdaten an den Mitarbeiter gesendet. Fortfahren?",
                ImageName = "Actions_Send",
                ToolTip = "Sendet die initialen Zugangsdaten an den ausgewählten Mitarbeiter",
                TargetViewId = "Employee_DetailView"
            };
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            SendAccessDataAction.Execute += SendAccessDataAction_Execute;
            // Active is a keyed list of conditions, and the action shows only while every entry is
            // true, so a false mail flag hides it. The flag is read once here, so changing it
            // later affects only views activated afterwards.
            SendAccessDataAction.Active["MailServiceActive"] = GlobalValues.ActivatedMailService;
        }

        /// <summary>
        /// One generated string is both stored through SetPassword and embedded in the email body.
        /// Committing last persists both together.
        /// </summary>
        private void SendAccessDataAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            ArgumentNullException.ThrowIfNull(e);

            // Zugriff auf den aktuellen Mitarbeiter über View.CurrentObject
            if (View.CurrentObject is not Employee currentEmp)
            {
                // Without a current Employee the action does nothing and shows no message.
                return;
            }

            // GenerateSecurePassword appends distinct random words until it has at least 12
            // characters, then one special character and one digit. The temporary password is
            // therefore at least 14 characters long, the minimum ValidatePasswordAsync requires.
            // Any failure in this block, including the settings lookup or the commit, is turned
            // into a UserFriendlyException by the catch below.
            try
            {
                // 1. Komplexes Zufallspasswort über den bestehenden Service generieren
                string temporaryPassword = PasswordPolicyService.GenerateSecurePassword();
                // The settings supply ServerUri for the logo, the login link and the button, and
                // MiddleTierUri for the desktop client. They are fetched before the employee is
                // modified, so a failure here leaves the employee untouched.
                IXVENIA_Settings settings = IXVENIA_Settings.GetInstance(ObjectSpace);
                // 2. Passwort im Mitarbeiter-Datensatz setzen
                currentEmp.SetPassword(temporaryPassword);

                // Zwinge den Mitarbeiter zur Passwortänderung beim ersten Anmelden
                currentEmp.ChangePasswordOnFirstLogon = true;

                // 3. E-Mail-Queue-Item im HTML-Format erstellen
                EmailQueueItem email = ObjectSpace.CreateObject<EmailQueueItem>();
                // Only the To field is filled, and it uses the employee's Email value as stored.
                email.ToRecipients = currentEmp.Email;
                email.Subject = $"Zugangsdaten für die Nordwerk Nachunternehmerdatenbank - {currentEmp.FullName}";
                // IsHtml marks Body as markup, which the inline-styled layout assigned below
                // depends on.
                email.IsHtml = true;

                string logoUrl = settings.ServerUri.TrimEnd('/') + "/images/logo_dark_104_36.png";
                
                // HTML-Layout der Zugangsdaten-E-Mail
                email.Body = $@"
                <div style='font-family: ""Segoe UI"", Arial, sans-serif; max-width: 650px; margin: 0 auto; border: 1px solid #e0e0e0; border-radius: 8px; overflow: hidden; background-color: #ffffff;'>
                    
                    <div style='padding: 25px 30px; text-align: left; border-bottom: 3px solid #d9232a;'>
                     <img src='{logoUrl}' alt='Nordwerk' width='104' height='36' style='width: 104px; height: 36px; display: block; border: 0;' />
                    </div>

                    <div style='padding: 30px; color: #2b2b2b; line-height: 1.6;'>
                        <h2 style='margin-top: 0; color: #2b2b2b; font-size: 22px;'>Willkommen, {currentEmp.FullName}</h2>
                        <p style='font-size: 15px;'>Ihr Benutzerkonto für die <b>Nordwerk Nachunternehmerdatenbank</b> wurde erfolgreich erstellt. Nachfolgend finden Sie Ihre Zugangsdaten und Anmeldehinweise.</p>
                        
                        <div style='background-color: #f4f5f7; padding: 20px; border-left: 4px solid #d9232a; border-radius: 0 4px 4px 0; margin: 25px 0;'>
                            <h4 style='margin: 0 0 15px 0; font-size: 16px; color: #2b2b2b;'>Ihre Zugangsdaten:</h4>
                            <table style='width: 100%; border-collapse: collapse;'>
                                <tr>
                                    <td style='width: 140px; padding: 5px 0; color: #555;'><b>Benutzername:</b></td>
                                    <td style='padding: 5px 0; font-weight: bold; color: #2b2b2b;'>{currentEmp.UserName}</td>
                                </tr>
                                <tr>
                                    <td style='padding: 5px 0; color: #555;'><b>Temporäres Passwort:</b></td>
                                    <td style='padding: 5px 0;'><code style='background-color: #fff; padding: 3px 8px; border: 1px solid #ccc; border-radius: 4px; font-size: 14px; color: #d9232a;'>{temporaryPassword}</code></td>
                                </tr>
                            </table>
                        </div>

                        <h4 style='font-size: 16px; margin-bottom: 10px;'>Zugangsmöglichkeiten:</h4>
                        <ul style='margin-top: 0; padding-left: 20px; font-size: 15px;'>
                            <li style='margin-bottom: 15px;'>
                                <b>Web- und mobile Anwendung (Android/iOS):</b><br/>
                                Greifen Sie über Ihren Browser zu oder nutzen Sie diesen Link direkt in der App:<br/>
                                <a href='{settings.ServerUri}' style='color: #d9232a; text-decoration: none;'>{settings.ServerUri}</a>
                            </li>
                            <li>
                                <b>Desktop-Anwendung:</b><br/>
                                Verwenden Sie bei der Anmeldung über den Windows-Client die folgende Serveradresse:<br/>
                                <code style='color: #555; background-color: #f4f5f7; padding: 2px 6px; border-radius: 3px;'>{settings.MiddleTierUri}</code>
                            </li>
                        </ul>

                        <div style='text-align: center; margin: 30px 0 20px 0;'>
                            <a href='{settings.ServerUri}' 
                               style='background-color: #d9232a; color: #ffffff; padding: 14px 30px; text-decoration: none; border-radius: 4px; display: inline-block; font-weight: bold; font-size: 15px;'>
                                IM PORTAL ANMELDEN
                            </a>
                        </div>
                        <p style='color: #888; font-size: 13px; text-align: center; margin: 0;'>
                            <i>Hinweis: Nach der ersten Anmeldung ist eine Passwortänderung aus Sicherheitsgründen zwingend erforderlich.</i>
                        </p>
                    </div>

                    <div style='background-color: #1a1a1a; padding: 25px 30px; border-top: 1px solid #333; font-size: 13px; color: #cccccc;'>
                        <p style='margin: 0 0 12px 0; font-weight: bold; font-size: 14px; color: #ffffff;'>Nordwerk Nachunternehmerdatenbank</p>
                        
                        <p style='margin: 0 0 15px 0; line-height: 1.6;'>
                            <b>Nordwerk GmbH</b><br/>
                            Musterstraße 1, 12345 Musterstadt<br/>
                            <a href='https://www.nordwerk.example' style='color: #d9232a; text-decoration: none;'>www.nordwerk.example</a><br/>
                            Handelsregister: HRB 000000 | Registergericht: Amtsgericht Musterstadt
                        </p>
                        
                        <hr style='border: none; border-top: 1px solid #444; margin: 15px 0;' />
                        
                        <p style='font-size: 11px; color: #999; text-align: justify; margin: 0; line-height: 1.4;'>
                            Im Rahmen der gesetzlichen Informationspflichten möchten wir Sie transparent über den Umgang mit Ihren personenbezogenen Daten informieren. 
                            Unter dem folgenden Link <a href='https://www.nordwerk.example/de/datenschutz/' style='color: #d9232a; text-decoration: underline;'>Datenschutzerklärung</a> 
                            finden Sie unsere aktuellen Informationen zu diesem Thema.
                        </p>
                    </div>
                </div>";

                // 4. Änderungen committen
                ObjectSpace.CommitChanges();

                // The text says queued, not sent, because at this point only the EmailQueueItem
                // has been committed. The message disappears after 3000 ms.
                Application.ShowViewStrategy.ShowMessage(
                    "Die Zugangsdaten wurden erfolgreich in die Warteschlange gestellt.",
                    InformationType.Success,
                    3000
                );
            }
            catch (Exception ex)
            {
                // Only one level is unwrapped. When the exception has an inner exception, that
                // message is shown; otherwise the outer message is shown, and deeper causes are
                // not reached.
                string errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                // The UserFriendlyException is shown to the user as an error message, and the
                // original exception object is not attached to it.
                throw new UserFriendlyException("Fehler bei der Vorbereitung des E-Mail-Versands: " + errorMessage);
            }
        }

        protected override void OnDeactivated()
        {
            // Detaching mirrors OnActivated, so reactivating the controller does not attach the
            // handler twice and run it twice per click.
            SendAccessDataAction.Execute -= SendAccessDataAction_Execute;
            base.OnDeactivated();
        }
    }
}
