// Stand-in for the Middle Tier Application Server's web API contract, shared by the client and the server stand-in (plain replacement, see README).
namespace DevExpress.ExpressApp.Security.ClientServer
{
    public static class MiddleTierApi
    {
        public const string Authenticate = "api/Authentication/Authenticate";
        public const string AuthenticateAzure = "api/Authentication/AuthenticateAzure";
        public const string Modules = "api/modules";
        public const string User = "api/user";
        public const string Data = "api/data";
    }

    public class AzureADAccount
    {
        public string DisplayName { get; set; }
        public string AzureId { get; set; }
    }

    public class MiddleTierUserKey
    {
        public string Type { get; set; }
        public string Key { get; set; }
    }
}
