/*
 * Tests server startup and the update-script mechanism. The first test starts the host twice over
 * the same data file and compares printed snapshots, showing that a second update changes nothing.
 * The second test logs on to trigger the after-logon employee seed. The third builds a bare
 * application with the update-scripts module and ScriptModule. Their static Scripts list and Runs
 * log show which scripts run, in what order, and how a failure is recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo.DB;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.BusinessObjects.System;
using MiddleTierServer;
using QuareRix.UpdateScripts.Interfaces;
using QuareRix.UpdateScripts.Module.BusinessObjects;
using QuareRix.UpdateScripts.Xpo;
using Xunit;

namespace ixvenia.Tests;

public class ServerTests
{
    [Fact]
    public void StartUpdatesTheDataFileOnceThroughTheModulesUpdaters()
    {
        // Each run gets its own temporary directory, which the finally block deletes together with
        // the data file.
        string path = Path.Combine(Path.GetTempPath(), "ixvenia-" + Guid.NewGuid().ToString("N"), "data.xml");
        try
        {
            var data = new DataFile(new InMemoryDataStore(), path);
            var app = ServerHost.Start(data);
            using (var os = app.CreateObjectSpace(typeof(PermissionPolicyRole)))
            {
                var roles = os.GetObjects<PermissionPolicyRole>().OrderBy(r => r.Name).ToList();
                // Exactly two roles exist. Sorted by name, the first is administrative, and the
                // second carries type and navigation permissions.
                Assert.Equal(new[] { "Administrators", "Default" }, roles.Select(r => r.Name));
                Assert.True(roles[0].IsAdministrative);
                Assert.False(roles[1].IsAdministrative);
                Assert.NotEmpty(roles[1].TypePermissions);
                Assert.NotEmpty(roles[1].NavigationPermissions);
                Assert.Equal(new[] { "7f3c9a8e-4d62-4b1f-9e73-5a8c2d6f14b0", "a1b2c3d4-e5f6-47a8-b9c0-d1e2f3a4b5c8", "f2c3b4a5-d6e7-48b9-c0d1-e2f3a4b5c6d7", "f4b3d8c2-7a1b-4e6c-9d3f-5c8e2a1b9d9a" },
                    os.GetObjects<UpdateScriptResult>().Select(r => r.UpdateID).OrderBy(i => i)); // the after-logon seed waits for a logon
                // A script that succeeds stores its returned text, here "Success", as its result.
                Assert.Equal("Success", os.FindObject<UpdateScriptResult>(DevExpress.Data.Filtering.CriteriaOperator.Parse("UpdateID = 'f4b3d8c2-7a1b-4e6c-9d3f-5c8e2a1b9d9a'")).Result);
                var admins = os.GetObjects<Employee>().OrderBy(e => e.LastName).ToList();
                // Four employees are created, and each holds only the Administrators role.
                Assert.Equal(new[] { "Berger", "Brandt", "Lorenz", "Seidel" }, admins.Select(e => e.LastName));
                Assert.All(admins, e => Assert.Same(roles[0], Assert.Single(e.Roles))); // the one "Administrators" role
                Assert.Equal(8, os.GetObjects<TradeArea>().Count);
                Assert.Equal(4, os.GetObjects<SpecialQualification>().Count);
                Assert.Equal("Muster Netztechnik GmbH", IXVENIA_Settings.GetInstance(os).Company.Name);
            }
            // Printing the store to a string gives a snapshot that the restart's output is
            // compared against.
            var first = new StringWriter();
            ServerHost.Print(app, data.Store, first);
            app.Dispose();

            // A restart reads the file and updates again: nothing runs twice, nothing is added.
            var again = new DataFile(new InMemoryDataStore(), path);
            app = ServerHost.Start(again);
            var second = new StringWriter();
            ServerHost.Print(app, again.Store, second);
            app.Dispose();
            // Equal output shows that the restart neither re-ran scripts nor added rows.
            Assert.Equal(first.ToString(), second.ToString());
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }

    [Fact]
    public void FirstLogonSeedsTheEmployeesWithRolesAndNoPasswordFromTheSource()
    {
        using var t = new TestApp();
        // Logging on as a seeded user runs the after-logon script, which is then found by its ID.
        t.LogOn("jonas.brandt@partner-branch.example", "<DEFAULT_PASSWORD>");
        using var os = t.Application.CreateObjectSpace(typeof(Employee));
        Assert.Equal("Success", os.FindObject<UpdateScriptResult>(DevExpress.Data.Filtering.CriteriaOperator.Parse("UpdateID = '13fc358d-b667-4757-bfba-84b2e5e3301e'")).Result);
        var seeded = os.GetObjects<Employee>().Where(e => e.Company?.Name == "Fabrikam GmbH").OrderBy(e => e.UserName).ToList();
        // The seed creates 560 employees for one company, each with exactly the two roles named
        // here. Neither the first nor the last accepts the password used for the logon.
        Assert.Equal(560, seeded.Count);
        Assert.All(seeded, e => Assert.Equal(new[] { "Benutzer", "Default" }, e.Roles.Select(r => r.Name).OrderBy(n => n)));
        Assert.False(seeded[0].ComparePassword("<DEFAULT_PASSWORD>") || seeded[559].ComparePassword("<DEFAULT_PASSWORD>"));
    }

    [Fact]
    public void AFailingScriptIsRecordedWithItsExceptionAndNotRunAgain()
    {
        var store = new InMemoryDataStore();
        // Each call builds a fresh application over the same store, so results recorded in one
        // call are seen by the next.
        XafApplication Updated()
        {
            var app = new XafApplication();
            app.Modules.Add(new QuareRixUpdateScriptsModuleXpo());
            app.Modules.Add(new ScriptModule());
            app.ObjectSpaceProviders.Add(new XPObjectSpaceProvider(store, app.TypesInfo));
            app.Setup();
            app.UpdateDatabase();
            return app;
        }
        // Runs is static and is cleared for a clean log. Script "b" is listed first but has the
        // later date and throws.
        Script.Runs.Clear();
        Script.Scripts = new List<IUpdateScript> { new Script("b", new DateTime(2026, 2, 1), true), new Script("a", new DateTime(2026, 1, 1), false) };
        var app = Updated();
        // Run order follows CreatedDate, not list position.
        Assert.Equal(new[] { "a", "b" }, Script.Runs); // CreatedDate order
        using (var os = app.CreateObjectSpace(typeof(UpdateScriptResult)))
        {
            var failed = os.FindObject<UpdateScriptResult>(DevExpress.Data.Filtering.CriteriaOperator.Parse("UpdateID = 'b'"));
            Assert.Contains("Skript b fehlgeschlagen", failed.Result);
            Assert.Contains("\tDatei fehlt", failed.Result); // inner exception, indented
            Assert.Contains(nameof(Script.Run), failed.Result); // with the stack trace
            // A successful script stores its return value as the result.
            Assert.Equal("ok a", os.FindObject<UpdateScriptResult>(DevExpress.Data.Filtering.CriteriaOperator.Parse("UpdateID = 'a'")).Result);
        }
        app.Dispose();

        // Later updates: recorded scripts do not run again; new ones do, also when older than a recorded one.
        Script.Scripts.Add(new Script("older", new DateTime(2026, 1, 15), false));
        Script.Scripts.Add(new Script("c", new DateTime(2026, 3, 1), false));
        app = Updated();
        // Runs keeps growing across both applications: "a" and "b" come from the first update,
        // then "older" before "c" by date. Because "older" runs at all, selection goes by recorded
        // ID, not by date.
        Assert.Equal(new[] { "a", "b", "older", "c" }, Script.Runs);
        using (var os = app.CreateObjectSpace(typeof(UpdateScriptResult)))
            Assert.Equal(new[] { "a", "b", "c", "older" }, os.GetObjects<UpdateScriptResult>().Select(r => r.UpdateID).OrderBy(i => i));

        // A logon runs the login scripts of the provider's assembly, skipping its abstract script class and derived interface.
        app.LogonHandler = (application, parameters) => parameters;
        app.Logon("tester");
        // Only the "login" script is added, so the post-update scripts do not run again at logon.
        Assert.Equal(new[] { "a", "b", "older", "c", "login" }, Script.Runs);
        app.Logoff();
        app.Dispose();
    }

    /// <summary>
    /// Supplies no pre-update scripts and the shared static list as its post-update scripts.
    /// </summary>
    public sealed class ScriptModule : ModuleBase, IUpdateScriptProvider
    {
        public IList<IUpdateScript> GetPreUpdateScripts() => new List<IUpdateScript>();
        public IList<IUpdateScript> GetPostUpdateScripts() => Script.Scripts;
    }

    interface ITestScript : IUpdateScript { }

    abstract class ScriptBase : ITestScript
    {
        public abstract string UpdateID { get; }
        /// <summary>
        /// The description is built from UpdateID.
        /// </summary>
        public string Description => "Testskript " + UpdateID;
        public abstract DateTime CreatedDate { get; }
        public abstract IUpdateScriptType ScriptType { get; }
        public abstract string Run(IObjectSpace space, Version databaseVersion);
    }

    sealed class Script : ScriptBase
    {
        /// <summary>
        /// Scripts is static and shared by every application instance in the test. Runs logs script
        /// IDs in the order they ran.
        /// </summary>
        public static List<IUpdateScript> Scripts;
        public static readonly List<string> Runs = new List<string>();
        readonly bool fails;
        public Script(string id, DateTime created, bool fails) { UpdateID = id; CreatedDate = created; this.fails = fails; }
        public Script() : this("login", new DateTime(2026, 1, 10), false) { } // made by the logon's search of the assembly
        public override string UpdateID { get; }
        public override DateTime CreatedDate { get; }
        /// <summary>
        /// Only "login" reports PostLogin, so it runs at logon; scripts from the list are
        /// PostUpdate.
        /// </summary>
        public override IUpdateScriptType ScriptType => UpdateID == "login" ? IUpdateScriptType.PostLogin : IUpdateScriptType.PostUpdate;

        public override string Run(IObjectSpace space, Version databaseVersion)
        {
            Runs.Add(UpdateID);
            // The inner exception carries "Datei fehlt", which the test expects to find indented
            // in the stored result.
            if (fails) throw new InvalidOperationException($"Skript {UpdateID} fehlgeschlagen", new IOException("Datei fehlt"));
            return "ok " + UpdateID;
        }
    }
}
