// Stand-in for the XAF Middle Tier client options and security builder extensions (UseMiddleTierMode, AddPasswordAuthentication, AddAzureAD) (plain replacement, see README).
using System;
using System.Net.Http;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Xpo;

namespace DevExpress.ExpressApp.Security
{
    public class MiddleTierClientOptions
    {
        public Uri BaseAddress { get; set; }
        public MiddleTierClientEvents Events { get; } = new MiddleTierClientEvents();
    }

    public class MiddleTierClientEvents
    {
        public Action<HttpClient> OnHttpClientCreated { get; set; }
        public Action<object, MiddleTierClientSecurity, MiddleTierCustomAuthenticateEventArgs> OnCustomAuthenticate { get; set; }
    }

    public class MiddleTierCustomAuthenticateEventArgs : EventArgs
    {
        public MiddleTierCustomAuthenticateEventArgs(HttpClient httpClient, object logonParameters)
        {
            HttpClient = httpClient;
            LogonParameters = logonParameters;
        }

        public bool Handled { get; set; }
        public HttpClient HttpClient { get; }
        public object LogonParameters { get; }
    }

    public class AzureADOptions
    {
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        public string Instance { get; set; }
        public string[] Scopes { get; set; }
        public string SchemeName { get; set; }
    }

    // What the logon dialog's Azure AD button passes to XafApplication.Logon.
    public class AzureADLogonParameters { }

    public class MiddleTierSecurityBuilder
    {
        internal bool PasswordAuthentication;
        internal AzureADOptions AzureAD;

        public MiddleTierSecurityBuilder AddPasswordAuthentication()
        {
            PasswordAuthentication = true;
            return this;
        }

        public MiddleTierSecurityBuilder AddAzureAD(Action<AzureADOptions> configure)
        {
            AzureAD = new AzureADOptions();
            configure(AzureAD);
            return this;
        }
    }

    public static class MiddleTierSecurityBuilderExtensions
    {
        // The options delegate runs during XafApplication.Setup (so a bad server address reaches HandleException).
        public static MiddleTierSecurityBuilder UseMiddleTierMode<TBuilder>(this ISecurityBuilder<TBuilder> security, Action<MiddleTierClientOptions> configure)
            where TBuilder : IApplicationBuilder<TBuilder>
        {
            var builder = new MiddleTierSecurityBuilder();
            security.Configurators.Add(app =>
            {
                var client = new MiddleTierClientSecurity(configure)
                {
                    PasswordAuthenticationEnabled = builder.PasswordAuthentication,
                    AzureAD = builder.AzureAD
                };
                app.Security = client;
                app.DatabaseUpdateMode = DatabaseUpdateMode.Never;
                // Object spaces read only this in-memory copy, so queries never reach the server;
                // only commits travel, through the store's Committed event.
                app.ObjectSpaceProviders.Insert(0, new XPObjectSpaceProvider(client.Store, app.TypesInfo));
                app.LogonHandler = client.Logon;
                app.SetupComplete += (s, e) => client.Configure();
            });
            return builder;
        }
    }
}
