// Stand-in for the Middle Tier Application Server's web API over HttpListener: authentication, module list, user, data (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.ClientServer;
using ixvenia.Module.Services;
using Microsoft.Extensions.DependencyInjection;

namespace MiddleTierServer
{
    public sealed class ApiServer
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly XafApplication application;
        readonly DataFile data;
        readonly Dictionary<string, MiddleTierUserKey> tokens = new Dictionary<string, MiddleTierUserKey>();
        readonly HttpListener listener = new HttpListener();
        string basePath;

        public ApiServer(XafApplication application, DataFile data)
        {
            this.application = application;
            this.data = data;
        }

        // Requests are answered one after another on one background thread.
        public void Start(string prefix)
        {
            basePath = new Uri(prefix).AbsolutePath;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                    Handle(context);
                }
            }) { IsBackground = true, Name = "MiddleTierServer" }.Start();
        }

        public void Stop() => listener.Close();

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string route = request.Url.AbsolutePath.Substring(Math.Min(basePath.Length, request.Url.AbsolutePath.Length)).Trim('/');
            (int Status, string Body, string ContentType) answer;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                answer = Dispatch(request.HttpMethod, route, body, request.Headers["Authorization"]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                answer = Text(500, e.Message);
            }
            Console.WriteLine($"{request.HttpMethod} {route} -> {answer.Status}");
            var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
            var response = context.Response;
            response.StatusCode = answer.Status;
            response.ContentType = answer.ContentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        (int, string, string) Dispatch(string method, string route, string body, string authorization)
        {
            string call = method.ToUpperInvariant() + " " + route.ToLowerInvariant();
            if (call == "POST " + MiddleTierApi.Authenticate.ToLowerInvariant()) return Authenticate(body);
            if (call == "POST " + MiddleTierApi.AuthenticateAzure.ToLowerInvariant()) return AuthenticateAzure(body);
            string token = authorization?.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) == true ? authorization.Substring(7).Trim() : null;
            if (token == null || !tokens.TryGetValue(token, out var user)) return Text(401, "Nicht angemeldet: Bitte melden Sie sich erneut an.");
            if (call == "GET " + MiddleTierApi.Modules) return Ok(application.Modules.Select(m => m.Name).ToArray());
            if (call == "GET " + MiddleTierApi.User) return Ok(user);
            if (call == "GET " + MiddleTierApi.Data) return (200, data.Store.ToXml(), "application/xml; charset=utf-8");
            if (call == "POST " + MiddleTierApi.Data)
            {
                data.Apply(body);
                return (204, "", "text/plain");
            }
            return Text(404, "Unbekannte Adresse: " + route);
        }

        (int, string, string) Authenticate(string body)
        {
            var parameters = JsonSerializer.Deserialize<AuthenticationStandardLogonParameters>(body, Json);
            var authentication = ((SecurityStrategy)application.Security).Authentication;
            using (var os = application.CreateObjectSpace(application.Security.UserType))
            {
                try
                {
                    authentication.SetLogonParameters(parameters);
                    return IssueToken(os, authentication.Authenticate(os));
                }
                catch (AuthenticationException)
                {
                    return Text(401, "Anmeldung fehlgeschlagen. Bitte überprüfen Sie Benutzername und Passwort (oder das Benutzerkonto ist deaktiviert).");
                }
            }
        }

        // The Azure AD account becomes a principal with the `oid` claim; the project's provider maps it to a user.
        (int, string, string) AuthenticateAzure(string body)
        {
            var account = JsonSerializer.Deserialize<AzureADAccount>(body, Json);
            var userManager = application.ServiceProvider.GetRequiredService<UserManager>();
            var identity = new ClaimsIdentity(new[] { new Claim("oid", account.AzureId ?? ""), new Claim(ClaimTypes.Name, account.DisplayName ?? "") }, "AzureAd");
            userManager.SetCurrentPrincipal(new ClaimsPrincipal(identity));
            using (var os = application.CreateObjectSpace(application.Security.UserType))
            {
                try
                {
                    var user = AuthenticationBase.UnwrapUser(new CustomAuthenticationProvider(userManager, application.ServiceProvider).Authenticate(os));
                    return user == null ? Text(401, "Anmeldung mit Azure AD fehlgeschlagen: Es wurde kein Azure-Konto übermittelt.") : IssueToken(os, user);
                }
                catch (UserFriendlyException e)
                {
                    return Text(401, e.Message);
                }
                finally
                {
                    userManager.SetCurrentPrincipal(null);
                }
            }
        }

        (int, string, string) IssueToken(IObjectSpace os, object user)
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = new MiddleTierUserKey { Type = user.GetType().FullName, Key = Convert.ToString(os.GetKeyValue(user), CultureInfo.InvariantCulture) };
            return Ok(token);
        }

        static (int, string, string) Ok(object value) => (200, JsonSerializer.Serialize(value, Json), "application/json; charset=utf-8");
        static (int, string, string) Text(int status, string message) => (status, JsonSerializer.Serialize(message, Json), "application/json; charset=utf-8");
    }
}
