/*
 * Tests run one at a time because they share static state such as the security system's current
 * user. Messages and Windows collect what the application would otherwise display, and Store keeps
 * each instance's data apart.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.Xpo.DB;
using QuareRix.UpdateScripts.Module.BusinessObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ixvenia.Tests;

// A headless application with the server's module set over a fresh in-memory store, updated like the server does.
public sealed class TestApp : IDisposable
{
    /// <summary>
    /// Each TestApp has its own store, so one test never sees another test's data.
    /// </summary>
    public InMemoryDataStore Store { get; } = new InMemoryDataStore();
    public XafApplication Application { get; }
    public List<string> Messages { get; } = new List<string>();
    public List<Window> Windows { get; } = new List<Window>();

    /// <summary>
    /// Passing false skips the database update and leaves the store empty.
    /// </summary>
    public TestApp(bool update = true)
    {
        Application = MiddleTierServer.ServerHost.CreateApplication(Store);
        // The headless strategy must be set before any view is shown; otherwise messages and
        // windows are not recorded.
        Application.ShowViewStrategy = new HeadlessStrategy(this);
        if (update) Application.UpdateDatabase();
    }

    // Records the 560-user after-logon seed as done, so that a test's logon does not run it.
    public TestApp WithoutPostLoginSeed()
    {
        using var os = Application.CreateObjectSpace(typeof(UpdateScriptResult));
        var result = os.CreateObject<UpdateScriptResult>();
        result.UpdateID = "13fc358d-b667-4757-bfba-84b2e5e3301e";
        result.CreatedDate = new DateTime(2026, 9, 24);
        os.CommitChanges();
        // Returns the same instance, so the call can be chained onto the constructor.
        return this;
    }

    public void LogOn(string userName, string password) =>
        Application.Logon(new DevExpress.ExpressApp.Security.AuthenticationStandardLogonParameters(userName, password));

    /// <summary>
    /// Logs off only when logged on, then clears the static current user so that the next test
    /// starts without one.
    /// </summary>
    public void Dispose()
    {
        if (Application.IsLoggedOn) Application.Logoff();
        SecuritySystem.SetCurrentUser(null);
        Application.Dispose();
    }

    sealed class HeadlessStrategy : ShowViewStrategyBase
    {
        readonly TestApp owner;
        public HeadlessStrategy(TestApp owner) : base(owner.Application) { this.owner = owner; }
        public override void ShowMessage(string message, InformationType type, int displayInterval, InformationPosition position) => owner.Messages.Add(message);
        protected override void ShowWindow(Window window, ShowViewParameters parameters, ShowViewSource source) => owner.Windows.Add(window);
    }
}
