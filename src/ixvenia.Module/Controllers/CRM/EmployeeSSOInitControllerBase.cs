/*
 * This base controller provides an Employee detail-view action that links the signed-in employee
 * to an Azure AD account. Subclasses supply AuthenticateWithAzureAsync, which returns a display
 * name, an object id and an optional photo. The handler replaces every existing "AzureAd" login
 * entry with one holding the returned id and copies the photo only if the employee has none. It
 * then commits, refreshes the view and reports the result as a message.
 */
#nullable enable
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.CRM;

namespace ixvenia.Module.Controllers.CRM
{
    public abstract class EmployeeSSOInitControllerBase : ObjectViewController<DetailView, Employee>
    {
        protected readonly SimpleAction InitSSOAction;

        // Abstrakte Methode, die von den Kindklassen bereitgestellt wird.
        // Sie muss asynchron die Response zurückgeben.
        protected abstract Task<(string DisplayName, string AzureId, byte[]? PhotoData)> AuthenticateWithAzureAsync();

        protected EmployeeSSOInitControllerBase()
        {
            // The criteria enable the action only when the displayed employee's Oid equals the
            // current user's id, so people can link only their own record.
            InitSSOAction = new SimpleAction(this, nameof(InitSSOAction), "Edit")
            {
                Caption = "SSO aktivieren / aktualisieren",
                ImageName = "Security_Key",
                ToolTip = "Konto verbinden oder Daten aus Azure AD aktualisieren.",
                TargetObjectsCriteria = "Oid = CurrentUserId()"
            };
            // The handler is subscribed in the constructor rather than in OnActivated, so it stays
            // attached for the controller's whole lifetime.
            InitSSOAction.Execute += InitSSOAction_Execute;
        }

        /// <summary>
        /// As an async void method it is not awaited by the framework, so exceptions cannot reach
        /// the caller. The try/catch below turns every failure after the null check into an error
        /// message.
        /// </summary>
        protected async void InitSSOAction_Execute(Object sender, SimpleActionExecuteEventArgs e)
        {
            // Dohvat trenutnog zaposlenika
            Employee? currentEmp = View.CurrentObject as Employee;

            if (currentEmp == null)
            {
                return;
            }

            try
            {
                // Poziv apstraktne metode i dekonstrukcija rezultata
                var (displayName, azureId, photoData) = await AuthenticateWithAzureAsync();

                // Prekid ako prijava nije vratila potrebne podatke
                if (String.IsNullOrEmpty(displayName) || String.IsNullOrEmpty(azureId))
                {
                    // A missing name or id ends the action before any login entry is deleted or
                    // created.
                    return;
                }

                // Čišćenje staroga SSO spoja
                foreach (ApplicationUserLoginInfo oldLogin in currentEmp.LoginInfo.Where(l => l.LoginProviderName.ToLower().Trim() == "AzureAd".ToLower().Trim()).ToList())
                {
                    // ToList copies the matches before deletion starts, so deleting does not
                    // modify the collection being enumerated. The provider name match ignores case
                    // and surrounding spaces.
                    ObjectSpace.Delete(oldLogin);
                }

                // Kreiranje novoga i upis u kolekciju
                ApplicationUserLoginInfo newLogin = ObjectSpace.CreateObject<ApplicationUserLoginInfo>();
                // CustomAuthenticationProvider finds users by this provider name and by a
                // ProviderUserKey equal to the principal's oid claim, so both values must keep
                // this form.
                newLogin.LoginProviderName = "AzureAd";
                newLogin.ProviderUserKey = azureId;
                newLogin.User = currentEmp;

                // Ako stigne slika, a zaposlenik je još nema, sprema se na zaposlenika
                bool photoWasWritten = false;
                if (photoData != null && photoData.Length > 0)
                {
                    // An existing photo is never replaced; the Azure photo is stored only when the
                    // employee's photo is null or empty.
                    if (currentEmp.Photo == null || currentEmp.Photo.Length == 0)
                    {
                        currentEmp.Photo = photoData;
                        photoWasWritten = true;
                    }
                }

                ObjectSpace.CommitChanges();
                View.Refresh(true);

                // Poruka potvrde
                string successMessage = photoWasWritten
                    ? $"SSO-Konto und Profilbild erfolgreich aktualisiert!\n(Azure: {displayName})"
                    : $"SSO-Konto erfolgreich aktualisiert!\n(Azure: {displayName})";

                Application.ShowViewStrategy.ShowMessage(successMessage, InformationType.Success, 3000);
            }
            catch (Exception ex)
            {
                // Errors, including those raised by the subclass's authentication, are shown for
                // 5000 ms instead of being thrown.
                Application.ShowViewStrategy.ShowMessage("Fehler beim Verbinden mit Azure AD: " + ex.Message, InformationType.Error, 5000);
            }
        }
    }
}
