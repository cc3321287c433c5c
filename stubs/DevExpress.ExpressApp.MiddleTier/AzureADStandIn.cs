// Stand-in for the Azure AD sign-in service: the account comes from the client's appSettings, no network (plain replacement, see README).
using System;
using System.Configuration;
using System.IO;

namespace DevExpress.ExpressApp.Security.ClientServer
{
    public static class AzureADStandIn
    {
        // appSettings: azureAD_StandIn_DisplayName, azureAD_StandIn_ObjectId, optional azureAD_StandIn_PhotoFile (relative to the program folder).
        public static (string DisplayName, string AzureId, byte[] PhotoData) GetAccount()
        {
            var settings = ConfigurationManager.AppSettings;
            string photo = settings["azureAD_StandIn_PhotoFile"];
            return (settings["azureAD_StandIn_DisplayName"] ?? "", settings["azureAD_StandIn_ObjectId"] ?? "",
                string.IsNullOrWhiteSpace(photo) ? null : File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, photo)));
        }
    }
}
