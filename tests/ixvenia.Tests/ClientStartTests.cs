/*
 * Starts the Windows client application as the Win project builds it and points it at an
 * in-process Middle Tier server on a loopback port. The server URL is injected by swapping
 * ConfigurationManager's internal configuration system. Client creates the server-side user,
 * starts the API, installs the URL and builds the client, and its Dispose undoes these steps. The
 * tests cover URL validation during Setup, logon over HTTP, and the status-bar user item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Controls;
using DevExpress.XtraBars;
using ixvenia.Module.BusinessObjects.CRM;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ixvenia.Tests;

public class ClientStartTests
{
    // Program.cs reads MiddleTierServerUrl from ConfigurationManager.AppSettings. Mono's RefreshSection does nothing and its
    // Configuration.Save loses keys, so the process's configuration system (ConfigurationManager's private field) is put behind
    // one answering appSettings with the address set (null: missing) until Dispose. No file is written.
    sealed class ServerUrlSetting : IInternalConfigSystem, IDisposable
    {
        /// <summary>
        /// Tries the field name configSystem first and falls back to s_configSystem, so either name
        /// the runtime's ConfigurationManager declares will work.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
        static readonly FieldInfo Field = typeof(ConfigurationManager).GetField("configSystem", Private) ?? typeof(ConfigurationManager).GetField("s_configSystem", Private);
        /// <summary>
        /// The system in place at construction answers every other section, and Dispose puts it
        /// back. Nested instances must therefore be disposed in reverse order.
        /// </summary>
        readonly IInternalConfigSystem inner = (IInternalConfigSystem)Field.GetValue(null);
        /// <summary>
        /// A copy of the current appSettings, so every other key stays readable.
        /// </summary>
        readonly NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);

        public ServerUrlSetting(string url)
        {
            // Removing the key first means a null url leaves the key missing. The instance is
            // installed only after its settings are complete.
            settings.Remove("MiddleTierServerUrl");
            if (url != null) settings["MiddleTierServerUrl"] = url;
            Field.SetValue(null, this);
        }

        public object GetSection(string configKey) => configKey == "appSettings" ? settings : inner.GetSection(configKey);
        public void RefreshConfig(string sectionName) => inner.RefreshConfig(sectionName);
        public bool SupportsUserConfig => inner.SupportsUserConfig;
        public void Dispose() => Field.SetValue(null, inner);
    }

    // Program.cs's application without the splash form (no screen); Setup runs Program.cs's Middle Tier options.
    static WinApplication Build()
    {
        // The splash screen is cleared before Setup, which reads the server address and throws
        // when it is invalid.
        var app = ixvenia.Win.ApplicationBuilder.BuildApplication();
        app.SplashScreen = null;
        app.Setup();
        return app;
    }

    [Fact]
    public void ServerAddressMustBeAnHttpOrHttpsUrl()
    {
        // Three bad values: no key at all, a non-HTTP scheme, and a missing scheme. Each one fails
        // in Build, and a null value is shown as "(leer)" in the message.
        foreach (var url in new[] { null, "ftp://127.0.0.1/", "localhost:5080" })
            using (new ServerUrlSetting(url))
            {
                var e = Assert.Throws<UserFriendlyException>(() => Build());
                Assert.Equal(string.Join(Environment.NewLine, "Die Serveradresse ist nicht korrekt konfiguriert.", "Bitte überprüfen Sie die Konfigurationsdatei.",
                    $"Die Serveradresse fehlt oder ist ungültig: '{url ?? "(leer)"}'"), e.Message);
            }
        using (new ServerUrlSetting("https://server.example/"))
            Build().Dispose();
    }

    [Fact]
    public void LogonPostsToTheServerAndSignsInAsItsEmployee()
    {
        using var c = new Client();
        // A wrong password throws a UserFriendlyException and leaves the client logged off with no
        // current user.
        var e = Assert.Throws<UserFriendlyException>(() => c.App.Logon(new AuthenticationStandardLogonParameters(Client.UserName, "falsch")));
        Assert.StartsWith("Anmeldung fehlgeschlagen.", e.Message);
        Assert.False(c.App.IsLoggedOn);
        Assert.Null(SecuritySystem.CurrentUser);

        c.App.Logon(new AuthenticationStandardLogonParameters(Client.UserName, Client.Password));
        var user = Assert.IsType<Employee>(SecuritySystem.CurrentUser);
        Assert.Equal(c.UserOid, user.Oid);
        Assert.Equal("Anna Muster", user.FullName);
        // After logon the Middle Tier HttpClient sends a bearer authorization header and accepts
        // JSON.
        var http = ((MiddleTierClientSecurity)c.App.Security).HttpClient;
        Assert.Equal("bearer", http.DefaultRequestHeaders.Authorization.Scheme);
        Assert.Contains(http.DefaultRequestHeaders.Accept, h => h.MediaType == "application/json");
        Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name); // ixveniaModule on LoggedOn
    }

    [Fact]
    public void StatusBarShowsTheFullNameAndOpensTheEmployeeOnDoubleClick()
    {
        using var c = new Client();
        c.App.Logon(new AuthenticationStandardLogonParameters(Client.UserName, Client.Password));
        var shown = new List<View>();
        // Records shown views instead of opening windows, so the double-click result can be
        // inspected.
        c.App.ShowViewStrategy = new Strategy(c.App, shown);
        // Of the two items only the one captioned with the user name is rewritten, to the
        // employee's full name with a glyph. The other keeps its caption.
        var userItem = new BarItem { Caption = "User: " + SecuritySystem.CurrentUserName };
        var other = new BarItem { Caption = "Bereit" };
        var template = new Template();
        template.BarManager.Items.Add(other);
        template.BarManager.Items.Add(userItem);
        c.App.CreateMainWindow().SetTemplate(template);
        Assert.Equal("Benutzer: Anna Muster", userItem.Caption);
        Assert.Equal(BarItemPaintStyle.CaptionGlyph, userItem.PaintStyle);
        Assert.Equal("Bereit", other.Caption);

        typeof(BarItem).GetMethod("PerformDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(userItem, null); // the shell's double-click
        // The double-click opens exactly one DetailView, in edit mode, over the logged-on
        // employee.
        var view = Assert.IsType<DetailView>(Assert.Single(shown));
        Assert.Equal(ViewEditMode.Edit, view.ViewEditMode);
        Assert.Equal(c.UserOid, Assert.IsType<Employee>(view.CurrentObject).Oid);
    }

    // The server stand-in in this process on a free loopback port, with a user, and Program.cs's client pointed at it.
    sealed class Client : IDisposable
    {
        public const string UserName = "anna.muster@example.org", Password = "Sonnenblume#2026";
        readonly TestApp server = new TestApp().WithoutPostLoginSeed();
        readonly MiddleTierServer.ApiServer api;
        readonly string dataFile = Path.GetTempFileName();
        readonly ServerUrlSetting serverUrl;
        public readonly Guid UserOid;
        public readonly WinApplication App;

        public Client()
        {
            using (var os = server.Application.CreateObjectSpace(typeof(Employee)))
            {
                    // The user is created on the server as an Employee in the company held by the
                    // settings singleton, and its Oid is kept for the asserts.
                    UserOid = server.Application.ServiceProvider.GetRequiredService<UserManager>().CreateUser<Employee>(os, UserName, Password, u =>
                {
                    (u.FirstName, u.LastName, u.Email) = ("Anna", "Muster", UserName);
                    u.Company = ixvenia.Module.BusinessObjects.System.IXVENIA_Settings.GetInstance(os).Company;
                }).User.Oid;
                os.CommitChanges();
            }
            // Binding port 0 lets the OS pick a free port. The listener is stopped again so the
            // API server can take the port.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // The API serves the test app's store through a temporary data file. Dispose deletes
            // that file and its ".journal" file.
            api = new MiddleTierServer.ApiServer(server.Application, new MiddleTierServer.DataFile(server.Store, dataFile));
            api.Start(url);
            // The URL must be installed before Build, because Setup reads it.
            serverUrl = new ServerUrlSetting(url);
            App = Build();
        }

        public void Dispose()
        {
            // Shutdown order: log off and dispose the client, stop the API, dispose the server
            // app, restore the configuration, then delete the files.
            if (App.IsLoggedOn) App.Logoff();
            App.Dispose();
            api.Stop();
            server.Dispose();
            serverUrl.Dispose();
            File.Delete(dataFile);
            File.Delete(dataFile + ".journal");
        }
    }

    /// <summary>
    /// A minimal frame template that only exposes a BarManager for the status-bar code to find.
    /// SetView ignores views.
    /// </summary>
    sealed class Template : IFrameTemplate, IBarManagerHolder
    {
        public BarManager BarManager { get; } = new BarManager();
        public void SetView(View view) { }
    }

    /// <summary>
    /// Shows nothing: messages are dropped, and each window's view is added to the list.
    /// </summary>
    sealed class Strategy : ShowViewStrategyBase
    {
        readonly List<View> shown;
        public Strategy(XafApplication app, List<View> shown) : base(app) { this.shown = shown; }
        public override void ShowMessage(string message, InformationType type, int displayInterval, InformationPosition position) { }
        protected override void ShowWindow(Window window, ShowViewParameters parameters, ShowViewSource source) => shown.Add(window.View);
    }
}
