/*
 * Drives the password actions of the application headlessly: changing one's own password,
 * resetting a password with a prefilled proposal, and mailing access data. Each test creates an
 * employee with a known start password through NewEmployee and opens its detail view in a window
 * through Show. Popup then opens the action's dialog and takes the newest window recorded by the
 * headless strategy. A weak password makes the dialog's Accept throw UserFriendlyException. The
 * effects are read back with Load, which opens a fresh object space each time.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using ixvenia.Module.BusinessObjects.Communication;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Code.Security;
using ixvenia.Module.Code.ValueManagers;
using ixvenia.Module.Controllers.CRM;
using ixvenia.Module.Controllers.Security;
using Xunit;

namespace ixvenia.Tests;

public class PasswordTests
{
    /// <summary>
    /// Start is the login password given to every new test employee. The tests later check whether
    /// it still matches after a reset or after access data are sent.
    /// </summary>
    const string Mail = "erika.muster@test.example", Start = "Anfang#Passwort1";

    [Fact]
    public void ChangeOwnPasswordRefusesWeakAndRecordsTheChange()
    {
        // The test logs on, so the after-logon seed is marked done first; otherwise the logon
        // would run it.
        using var t = new TestApp().WithoutPostLoginSeed();
        Guid id = NewEmployee(t);
        t.LogOn(Mail, Start);
        var (parameters, dialog) = Popup<ChangePasswordParameters>(t, Show(t, id).GetController<CustomChangePasswordController>().ChangeMyPasswordAction);
        parameters.OldPassword = Start;
        // Seventeen lowercase letters are long enough but contain only one kind of character, so
        // the three-of-four rule rejects the password.
        parameters.NewPassword = parameters.ConfirmPassword = "schwachespasswort";
        Assert.Contains("3 der folgenden 4 Merkmale", Assert.Throws<UserFriendlyException>(() => dialog.Accept()).Message);
        // A refused Accept must leave the change date unset.
        Assert.Null(Load(t, id).LastPasswordChangeDate);
        parameters.NewPassword = parameters.ConfirmPassword = "Neues-Passwort-2026";
        Assert.True(dialog.Accept());
        // Only the accepted dialog sets the change date and stores the new password hash.
        Assert.True(Load(t, id).LastPasswordChangeDate != null && Load(t, id).ComparePassword("Neues-Passwort-2026"));
    }

    [Fact]
    public async Task ResetPasswordPrefillsRefusesWeakAndQueuesTheMail()
    {
        using var t = new TestApp();
        Guid id = NewEmployee(t);
        var (parameters, dialog) = Popup<ResetPasswordParameters>(t, Show(t, id).GetController<CustomResetPasswordController>().ResetPasswordAction);
        // The dialog opens with a proposed password that already passes the policy.
        Assert.True((await PasswordPolicyService.ValidatePasswordAsync(parameters.Password)).IsValid);
        parameters.Password = "kurz";
        Assert.Contains("mindestens 14 Zeichen", Assert.Throws<UserFriendlyException>(() => dialog.Accept()).Message);
        // The angle brackets and the ampersand test HTML encoding: the body must contain the
        // encoded form listed below.
        parameters.Password = "Neu<Passwort>&2026";
        Assert.True(dialog.Accept());
        var employee = Load(t, id);
        // A reset forces a password change at the next logon, and it records the change date.
        Assert.True(employee.ChangePasswordOnFirstLogon && employee.LastPasswordChangeDate != null && employee.ComparePassword("Neu<Passwort>&2026"));
        var mail = Assert.Single(t.Application.CreateObjectSpace(typeof(EmailQueueItem)).GetObjects<EmailQueueItem>());
        Assert.Equal(Mail, mail.ToRecipients);
        Assert.StartsWith("Passwort zurückgesetzt", mail.Subject);
        Assert.EndsWith("- Erika Muster", mail.Subject);
        // The logo and link are built from the ServerUri set in NewEmployee, so they show that the
        // mail takes its base URL from the settings.
        foreach (var part in new[] { Mail, "Neu&lt;Passwort&gt;&amp;2026", "https://portal.test.example/images/logo_dark_104_36.png", "href='https://portal.test.example/'" })
            Assert.Contains(part, mail.Body);
    }

    [Fact]
    public void SendAccessDataOnlyWithMailFunctionAndTheEmployeeCanLogOn()
    {
        using var t = new TestApp().WithoutPostLoginSeed();
        Guid id = NewEmployee(t);
        // The finally block clears the static mail flag, so later tests in the same process start
        // with mail off.
        try
        {
            var window = Show(t, id);
            // While the mail function is off, the action is inactive.
            Assert.False(window.GetController<EmployeeObjectDetailViewController>().SendAccessDataAction.Active);
            using (var os = t.Application.CreateObjectSpace(typeof(IXVENIA_Settings)))
            {
                IXVENIA_Settings.GetInstance(os).ActivateMailFunction = true;
                os.CommitChanges();
            }
            var employees = t.Application.CreateObjectSpace(typeof(Employee));
            window.SetView(t.Application.CreateDetailView(employees, employees.GetObjectByKey<Employee>(id))); // the same frame, activated again
            // DoExecute returns true only if the action is active, so this also checks that
            // activation was evaluated again after the setting changed.
            Assert.True(window.GetController<EmployeeObjectDetailViewController>().SendAccessDataAction.DoExecute());
            Assert.Contains("Die Zugangsdaten wurden erfolgreich in die Warteschlange gestellt.", t.Messages);
            var mail = Assert.Single(t.Application.CreateObjectSpace(typeof(EmailQueueItem)).GetObjects<EmailQueueItem>());
            Assert.Equal(Mail, mail.ToRecipients);
            Assert.EndsWith("- Erika Muster", mail.Subject);
            foreach (var part in new[] { "href='https://portal.test.example/'", ">http://mt.test.example:5080/</code>", Mail })
                Assert.Contains(part, mail.Body);
            // Reads the generated password from the table cell after the "Passwort:" label.
            // Logging on with it below proves the mail carries the password that was actually
            // stored.
            string password = Regex.Match(mail.Body, @"Passwort:</b></td>\s*<td[^>]*><code[^>]*>([^<]+)</code>").Groups[1].Value;
            // Sending access data replaces the start password and sets the flag that forces a
            // change at first logon.
            Assert.True(Load(t, id).ChangePasswordOnFirstLogon && !Load(t, id).ComparePassword(Start));
            t.LogOn(Mail, password);
            Assert.Equal(Mail, SecuritySystem.CurrentUserName);
        }
        finally { GlobalValues.ActivatedMailService = false; }
    }

    /// <summary>
    /// Writes the server and middle-tier URIs into the settings singleton, which the mail bodies
    /// use. It then creates an employee with a company, a name, the shared address and the start
    /// password, and commits everything in one step. It returns the employee's key.
    /// </summary>
    static Guid NewEmployee(TestApp t)
    {
        using var os = t.Application.CreateObjectSpace(typeof(Employee));
        var settings = IXVENIA_Settings.GetInstance(os);
        settings.ServerUri = "https://portal.test.example/";
        settings.MiddleTierUri = "http://mt.test.example:5080/";
        var e = os.CreateObject<Employee>();
        e.Company = os.CreateObject<Company>();
        e.Company.Name = "Testbau GmbH";
        (e.FirstName, e.LastName, e.Email) = ("Erika", "Muster", Mail);
        e.SetPassword(Start);
        os.CommitChanges();
        return e.Oid;
    }

    /// <summary>
    /// A new object space per call means the object is loaded from committed data, not from an
    /// object already held by a view.
    /// </summary>
    static Employee Load(TestApp t, Guid id) => t.Application.CreateObjectSpace(typeof(Employee)).GetObjectByKey<Employee>(id);

    static Window Show(TestApp t, Guid id)
    {
        var os = t.Application.CreateObjectSpace(typeof(Employee));
        var window = t.Application.CreateWindow(TemplateContext.View, null, true);
        window.SetView(t.Application.CreateDetailView(os, os.GetObjectByKey<Employee>(id)));
        return window;
    }

    /// <summary>
    /// Shows the action's popup, which the headless strategy appends to Windows, so the last entry
    /// is the popup just opened. It returns the popup's current object cast to T, together with the
    /// DialogController whose Accept applies the checks.
    /// </summary>
    static (T, DialogController) Popup<T>(TestApp t, PopupWindowShowAction action)
    {
        Assert.True(action.Active && action.ShowPopupWindow());
        var popup = t.Windows.Last();
        return ((T)popup.View.CurrentObject, popup.GetController<DialogController>());
    }
}
