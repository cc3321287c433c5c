// Stand-in for the XAF Middle Tier client security: logon at the server, the data store kept in step with the server, module-set check (plain replacement, see README).
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp.Security.ClientServer
{
    public abstract class MiddleTierClientSecurityBase
    {
        public static Type DesignModeUserType { get; set; }
        public static Type DesignModeRoleType { get; set; }
    }

    public class MiddleTierClientSecurity : MiddleTierClientSecurityBase, ISecurityStrategyBase
    {
        readonly Action<MiddleTierClientOptions> configure;
        MiddleTierClientOptions options;

        public MiddleTierClientSecurity(Action<MiddleTierClientOptions> configure)
        {
            this.configure = configure;
            Store.Committed += (s, e) => PostChanges(e.ChangesXml);
        }

        /// <summary>
        /// Holds a full copy of the server's data: it is loaded as XML at logon, replaced after a
        /// refused commit, and each commit is posted to the server; the XAF Middle Tier client
        /// instead sends its queries to the server's Web API as it needs data.
        /// </summary>
        public InMemoryDataStore Store { get; } = new InMemoryDataStore();
        public HttpClient HttpClient { get; private set; }
        public bool PasswordAuthenticationEnabled { get; set; }
        public AzureADOptions AzureAD { get; set; }
        public Type UserType { get; private set; } = DesignModeUserType;
        public object User => SecuritySystem.CurrentUser;
        public string UserName => SecuritySystem.CurrentUserName;
        public object UserId => SecuritySystem.CurrentUserId;

        public void Configure()
        {
            if (options != null) return;
            var o = new MiddleTierClientOptions();
            configure(o);
            options = o;
        }

        // XafApplication.LogonHandler: authenticate at the server, check the module set, load the data, return the user object.
        public object Logon(XafApplication application, object logonParameters)
        {
            Configure();
            Logoff();
            var client = new HttpClient { BaseAddress = options.BaseAddress };
            options.Events.OnHttpClientCreated?.Invoke(client);
            if (logonParameters is AzureADLogonParameters)
            {
                var (displayName, azureId, _) = AzureADStandIn.GetAccount();
                SetToken(client, Run(() => client.PostAsJsonAsync(MiddleTierApi.AuthenticateAzure, new AzureADAccount { DisplayName = displayName, AzureId = azureId })));
            }
            else
            {
                if (!PasswordAuthenticationEnabled) throw new UserFriendlyException("Die Anmeldung mit Benutzername und Passwort ist nicht eingerichtet.");
                var args = new MiddleTierCustomAuthenticateEventArgs(client, logonParameters);
                options.Events.OnCustomAuthenticate?.Invoke(application, this, args);
                if (!args.Handled) SetToken(client, Run(() => client.PostAsJsonAsync(MiddleTierApi.Authenticate, logonParameters)));
            }
            var serverModules = Read<string[]>(client, MiddleTierApi.Modules);
            // UI modules of the Windows client ([ToolboxItemFilter("Xaf.Platform.Win")]) are the client's own.
            application.DatabaseModuleNamesProvider = app => serverModules.Concat(app.Modules
                .Where(m => m.GetType().GetCustomAttributes(typeof(ToolboxItemFilterAttribute), true).Cast<ToolboxItemFilterAttribute>().Any(a => a.FilterString == "Xaf.Platform.Win"))
                .Select(m => m.Name)).ToList();
            var userKey = Read<MiddleTierUserKey>(client, MiddleTierApi.User);
            Store.LoadXml(Read<string>(client, MiddleTierApi.Data, false));
            HttpClient = client;
            UserType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(userKey.Type)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown user type from the server: " + userKey.Type);
            var user = application.CreateObjectSpace(UserType).GetObjectByKey(UserType, userKey.Key);
            SecuritySystem.SetInstance(this);
            return user;
        }

        public void Logoff()
        {
            HttpClient?.Dispose();
            HttpClient = null;
        }

        static void SetToken(HttpClient client, HttpResponseMessage response)
        {
            string text = Run(() => response.Content.ReadFromJsonAsync<string>());
            if (response.StatusCode == HttpStatusCode.Unauthorized) XafExceptions.Authentication.ThrowAuthenticationFailedFromResponse(text);
            response.EnsureSuccessStatusCode();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", text);
        }

        static T Read<T>(HttpClient client, string path, bool json = true)
        {
            var response = Check(Run(() => client.GetAsync(path)));
            return json ? Run(() => response.Content.ReadFromJsonAsync<T>()) : (T)(object)Run(() => response.Content.ReadAsStringAsync());
        }

        // Each commit of the client's store goes to the server at once; when the server refuses it, the client takes the server's data again.
        void PostChanges(string changesXml)
        {
            var client = HttpClient;
            if (client == null) return;
            var response = Run(() => client.PostAsync(MiddleTierApi.Data, new StringContent(changesXml, Encoding.UTF8, "application/xml")));
            if (response.IsSuccessStatusCode) return;
            try { Store.LoadXml(Read<string>(client, MiddleTierApi.Data, false)); }
            finally { Check(response); }
        }

        static HttpResponseMessage Check(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode) return response;
            string message = Run(() => response.Content.ReadAsStringAsync());
            try { message = System.Text.Json.JsonSerializer.Deserialize<string>(message); } catch (System.Text.Json.JsonException) { }
            throw new UserFriendlyException($"Der Server hat die Anfrage abgelehnt ({(int)response.StatusCode}): {message}");
        }

        // Runs the HTTP call off the UI thread's synchronization context and waits for it.
        static T Run<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
    }
}
