/*
 * Tests Azure AD single sign-on from two sides: the employee detail view's init-SSO action, which
 * links the logged-on employee to an Azure login and photo, and the custom authentication
 * provider, which maps an Azure principal to its linked user. The helpers first commit employees
 * under one new company, all with the same password. They then put the SSO controller alone into a
 * window over one employee's detail view, so the test can execute its action directly and read the
 * results from t.Messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Claims;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.Services;
using ixvenia.Module.Win.Controllers.CRM;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ixvenia.Tests;

// The stand-in Azure account comes from this project's App.config (Anna Azure, 0f3c-azure-anna, azure-photo.bin).
public class AzureTests
{
    /// <summary>
    /// Every employee made by CreateEmployees gets this password, so LogOn can sign in as any of
    /// them.
    /// </summary>
    const string Password = "Sehr-Geheim-2026!x";

    /// <summary>
    /// Creates all employees in one object space and commits once, so either all are saved or none.
    /// The first name is the part of the e-mail before '@'. The Oids come back in input order, so
    /// ids[0] belongs to the first address.
    /// </summary>
    static Guid[] CreateEmployees(TestApp t, params string[] emails)
    {
        using var os = t.Application.CreateObjectSpace(typeof(Employee));
        var company = os.CreateObject<Company>();
        company.Name = "VALNONO";
        var employees = emails.Select(mail =>
        {
            var e = os.CreateObject<Employee>();
            e.FirstName = mail.Split('@')[0];
            e.LastName = "Test";
            e.Email = mail;
            e.Company = company;
            e.SetPassword(Password);
            return e;
        }).ToList();
        os.CommitChanges();
        return employees.Select(e => e.Oid).ToArray();
    }

    static SimpleAction SsoActionOn(TestApp t, IObjectSpace os, Guid employee)
    {
        // The SSO controller is the only controller handed to the window. Single below throws
        // unless exactly one action carries the id InitSSOAction.
        var window = t.Application.CreateWindow(TemplateContext.View, new Controller[] { t.Application.CreateController<WinEmployeeSSOInitController>() }, false);
        // The view shows the employee as loaded in the caller's object space. An edit made in that
        // space, such as clearing LastName further down, is therefore what the action later
        // commits.
        window.SetView(t.Application.CreateDetailView(os, os.GetObjectByKey<Employee>(employee)));
        return (SimpleAction)window.Actions.Single(a => a.Id == "InitSSOAction");
    }

    [Fact]
    public void SsoActionLinksTheOwnEmployeeOnceKeepsAnExistingPhotoAndIsNotOfferedOnOthers()
    {
        // The photo file is written before the application is built. Its three bytes are compared
        // with Employee.Photo further down.
        File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "azure-photo.bin"), new byte[] { 1, 2, 3 });
        using var t = new TestApp().WithoutPostLoginSeed();
        var ids = CreateEmployees(t, "anna@valnono.de", "bernd@valnono.de");
        t.LogOn("anna@valnono.de", Password);

        var os = t.Application.CreateObjectSpace(typeof(Employee));
        var own = SsoActionOn(t, os, ids[0]);
        // Both runs return true. The first run links the account and sets the photo; the second
        // only updates the account, which is why the two messages differ.
        Assert.True(own.DoExecute());
        Assert.True(own.DoExecute());
        Assert.Equal(new[] { "SSO-Konto und Profilbild erfolgreich aktualisiert!\n(Azure: Anna Azure)", "SSO-Konto erfolgreich aktualisiert!\n(Azure: Anna Azure)" }, t.Messages);

        using var check = t.Application.CreateObjectSpace(typeof(Employee));
        var anna = check.GetObjectByKey<Employee>(ids[0]);
        // Single proves that two runs created just one AzureAd login row, keyed by the account's
        // object id.
        Assert.Equal("0f3c-azure-anna", Assert.Single(check.GetObjects<ApplicationUserLoginInfo>(), l => l.User == anna && l.LoginProviderName == "AzureAd").ProviderUserKey);
        Assert.Equal(new byte[] { 1, 2, 3 }, anna.Photo);

        // Same object space, but the colleague's record: the action is disabled there, DoExecute
        // returns false and no login row is written.
        var other = SsoActionOn(t, os, ids[1]);
        Assert.False(other.Enabled);
        Assert.False(other.DoExecute());
        Assert.DoesNotContain(check.GetObjects<ApplicationUserLoginInfo>(), l => l.User.Oid == ids[1]);

        os.GetObjectByKey<Employee>(ids[0]).LastName = null; // the commit fails: its message is shown, not thrown from the handler
        // DoExecute still returns true, and the validation text for the empty last name appears
        // inside the Azure error message.
        Assert.True(own.DoExecute());
        Assert.Equal("Fehler beim Verbinden mit Azure AD: \"Nachname\" muss ausgefüllt sein.", t.Messages.Last());
    }

    [Fact]
    public void ProviderLogsOnLinkedAccountsRefusesUnlinkedOnesAndIgnoresUnauthenticatedPrincipals()
    {
        using var t = new TestApp();
        var id = CreateEmployees(t, "carla@valnono.de")[0];
        using var os = t.Application.CreateObjectSpace(typeof(ApplicationUser));
        // Links the employee to the Azure object id by a login row. The employee is loaded as
        // ApplicationUser under the same Oid and comes back as an Employee further down.
        var login = os.CreateObject<ApplicationUserLoginInfo>();
        login.LoginProviderName = "AzureAd";
        login.ProviderUserKey = "carla-oid";
        login.User = os.GetObjectByKey<ApplicationUser>(id);
        os.CommitChanges();

        var userManager = t.Application.ServiceProvider.GetRequiredService<UserManager>();
        // Sets a principal carrying only an "oid" claim, then asks the provider for the user. A
        // null authenticationType makes ClaimsIdentity.IsAuthenticated false, which is the case
        // where the result is null.
        object Authenticate(string oid, string authenticationType)
        {
            userManager.SetCurrentPrincipal(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("oid", oid) }, authenticationType)));
            return AuthenticationBase.UnwrapUser(new CustomAuthenticationProvider(userManager, t.Application.ServiceProvider).Authenticate(os));
        }
        Assert.Equal(id, ((Employee)Authenticate("carla-oid", "AzureAd")).Oid);
        var refused = Assert.Throws<UserFriendlyException>(() => Authenticate("someone-else", "AzureAd"));
        Assert.Contains("Ihr Profil ist nicht mit einem Azure-Konto verknüpft", refused.Message);
        Assert.Contains("Your profile is not linked to an Azure account", refused.Message);
        Assert.Null(Authenticate("carla-oid", null));
        // Clears the principal so that later tests on this UserManager don't see it.
        userManager.SetCurrentPrincipal(null);
    }
}
