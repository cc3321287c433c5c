/*
 * Checks the security controllers against a TestApp. It covers name protection for built-in roles,
 * the logon alarm shown to administrators for unresolved system alerts, navigation to the error
 * log and alert lists, and the Windows M365 authorize action that opens a browser. Show builds a
 * role detail view inside its own window. NameEditor returns the Name property editor, whose
 * AllowEdit shows whether the name is protected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.System;
using ixvenia.Module.Win.Controllers.Security;
using Xunit;

namespace ixvenia.Tests;

public class SecurityControllerTests
{
    [Fact]
    public void ProtectedRolesKeepTheirNameOtherAndNewRolesRenameFreely()
    {
        using var t = new TestApp();
        // Commits a new role under the given name in its own object space and returns its key.
        Guid Role(string name)
        {
            using var os = t.Application.CreateObjectSpace(typeof(PermissionPolicyRole));
            var role = os.CreateObject<PermissionPolicyRole>();
            role.Name = name;
            os.CommitChanges();
            return role.Oid;
        }
        Guid benutzer = Role("Benutzer"), own = Role("Eigene Rolle");
        string NameOf(Guid id) => t.Application.CreateObjectSpace(typeof(PermissionPolicyRole)).GetObjectByKey<PermissionPolicyRole>(id).Name;

        var view = Show(t, benutzer);
        // "Benutzer" is a protected name, so its editor is read-only.
        Assert.False(NameEditor(view).AllowEdit);
        ((PermissionPolicyRole)view.CurrentObject).Name = "Kunden"; // changed elsewhere than in the editor
        // Changing the property directly is refused at commit, with a message naming the stored
        // name, and the database keeps that name.
        Assert.Contains("'Benutzer'", Assert.Throws<UserFriendlyException>(() => view.ObjectSpace.CommitChanges()).Message);
        Assert.Equal("Benutzer", NameOf(benutzer));
        // The Administrators role created by the database update is read-only as well.
        Assert.False(NameEditor(Show(t, t.Application.CreateObjectSpace(typeof(PermissionPolicyRole)).FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Administrators").Oid)).AllowEdit);

        view = Show(t, own);
        // A role whose name is not protected can be renamed through the editor, and the commit
        // keeps the new name.
        Assert.True(NameEditor(view).AllowEdit);
        NameEditor(view).PropertyValue = "Umbenannte Rolle";
        view.ObjectSpace.CommitChanges();
        Assert.Equal("Umbenannte Rolle", NameOf(own));

        // A new, unsaved role is editable. Once it is saved as "Mitarbeiter", reopening it gives a
        // read-only editor, so protection follows the saved name.
        view = Show(t, null);
        Assert.True(NameEditor(view).AllowEdit);
        NameEditor(view).PropertyValue = "Mitarbeiter";
        view.ObjectSpace.CommitChanges();
        Assert.False(NameEditor(Show(t, ((PermissionPolicyRole)view.CurrentObject).Oid)).AllowEdit);
    }

    [Fact]
    public void AdministratorIsWarnedOfUnresolvedAlertsOthersAreNot()
    {
        using var t = new TestApp().WithoutPostLoginSeed();
        using (var os = t.Application.CreateObjectSpace(typeof(ApplicationUser)))
        {
            foreach (var name in new[] { "admin", "user" })
            {
                var user = os.CreateObject<ApplicationUser>();
                user.UserName = name;
                user.SetPassword("Geheim-Passwort-1");
                // Only "admin" gets the Administrators role. Two alerts are created below, and
                // only the unresolved one should be counted.
                if (name == "admin") user.Roles.Add(os.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Administrators"));
            }
            foreach (var resolved in new[] { false, true })
            {
                var alert = os.CreateObject<SystemAlert>();
                alert.Title = "Mailversand gestört";
                alert.IsResolved = resolved;
            }
            os.CommitChanges();
        }
        // Logs on and opens and closes the main window so that its controllers run. It then logs
        // off and returns only the messages that start with ALARM, after clearing earlier ones.
        string[] Warnings(string user)
        {
            t.Messages.Clear();
            t.LogOn(user, "Geheim-Passwort-1");
            t.Application.CreateMainWindow().Close();
            t.Application.Logoff();
            return t.Messages.Where(m => m.StartsWith("ALARM")).ToArray();
        }
        // The count is 1 because the resolved alert is left out.
        Assert.Equal(new[] { "ALARM: Es wurden 1 Systemfehler erkannt, die Aufmerksamkeit erfordern!" }, Warnings("admin"));
        Assert.Empty(Warnings("user"));
    }

    [Fact]
    public void SystemNavigationOpensErrorLogAndAlertLists()
    {
        using var t = new TestApp();
        var window = t.Application.CreateMainWindow();
        var items = t.Application.Model.NavigationItems.Items["System"].Items;
        foreach (var type in new[] { typeof(SystemErrorLog), typeof(SystemAlert) })
        {
            // Navigation item IDs follow the pattern type name plus "_ListView", and each item
            // must open a list view of that type.
            window.GetController<ShowNavigationItemController>().ShowNavigationItem(items.Single(i => i.Id == type.Name + "_ListView"));
            Assert.Equal(type, Assert.IsType<ListView>(window.View).ObjectTypeInfo.Type);
        }
    }

    [Fact]
    public void M365AuthorizeOpensTheBuiltUrlInTheSystemBrowser()
    {
        using var t = new TestApp();
        var os = t.Application.CreateObjectSpace(typeof(IXVENIA_Settings));
        var settings = IXVENIA_Settings.GetInstance(os);
        settings.DelegatedTenantId = "contoso-tenant";
        settings.DelegatedClientId = "client-123";
        settings.GraphRedirectUri = "https://localhost:44300/api/m365auth/callback";
        settings.DelegatedScopes = "offline_access Mail.Send";
        os.CommitChanges();
        // The temporary directory holds a shell script named xdg-open that writes its first
        // argument to the log file. It writes to a .part file and then moves it into place, so the
        // polling below never reads half a URL.
        string dir = Path.Combine(Path.GetTempPath(), "ixvenia-browser-" + Guid.NewGuid().ToString("N")), log = Path.Combine(dir, "url");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "xdg-open"), $"#!/bin/sh\nprintf '%s' \"$1\" > {log}.part && mv {log}.part {log}\n");
        Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the directory first in PATH makes the browser launch find this script before any
        // system command.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        // Under the test host, Mono's System.Web (HttpUtility in the controller) installs its own configuration system; restored below.
        var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        object appConfig = configSystem.GetValue(null);
        try
        {
            // The window holds only the controller under test and is not a main window.
            var window = t.Application.CreateWindow(TemplateContext.View, new Controller[] { new WinM365SettingsController() }, false);
            window.SetView(t.Application.CreateDetailView(os, settings));
            Assert.True(window.Actions.OfType<SimpleAction>().Single(a => a.Caption == "M365 autorisieren").DoExecute());
            // The launch runs asynchronously, so the test polls up to 100 times at 100 ms, which
            // is at most about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
            // The expected URL has the tenant in the path and the redirect URI percent-encoded
            // with lowercase hex. The spaces in the scope become '+'.
            Assert.Equal("https://login.microsoftonline.com/contoso-tenant/oauth2/v2.0/authorize?client_id=client-123&response_type=code"
                + "&redirect_uri=https%3a%2f%2flocalhost%3a44300%2fapi%2fm365auth%2fcallback&response_mode=query&scope=offline_access+Mail.Send", File.ReadAllText(log));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            // Putting back the saved configuration system undoes the change made while the
            // controller ran, even if an assertion failed.
            configSystem.SetValue(null, appConfig);
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// With a null id, a new role is created in the view's object space. The window is created only
    /// to host the view and is not returned.
    /// </summary>
    static DetailView Show(TestApp t, Guid? id)
    {
        var os = t.Application.CreateObjectSpace(typeof(PermissionPolicyRole));
        var view = t.Application.CreateDetailView(os, id == null ? os.CreateObject<PermissionPolicyRole>() : os.GetObjectByKey<PermissionPolicyRole>(id.Value));
        t.Application.CreateWindow(TemplateContext.View, null, true).SetView(view);
        return view;
    }

    /// <summary>
    /// FindItem returns a general view item; the cast assumes Name is displayed by a property
    /// editor.
    /// </summary>
    static PropertyEditor NameEditor(DetailView view) => (PropertyEditor)view.FindItem("Name");
}
