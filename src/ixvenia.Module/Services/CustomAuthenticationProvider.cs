/*
 * Identifies the application user from an already authenticated web principal by matching its
 * Azure object id claim against stored "AzureAd" login entries. A match yields a UserResult. A
 * principal with an oid but no linked user gets a three-language UserFriendlyException. A missing
 * or unauthenticated principal, or a missing oid claim, returns null.
 */
#nullable enable
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using ixvenia.Module.BusinessObjects;
using ixvenia.Module.BusinessObjects.CRM;
using System.Security.Claims;
namespace ixvenia.Module.Services
{
    public class CustomAuthenticationProvider : IAuthenticationProviderV2
    {
        private readonly UserManager userManager;
        private readonly IServiceProvider serviceProvider;

        public CustomAuthenticationProvider(UserManager userManager, IServiceProvider serviceProvider)
        {
            this.userManager = userManager;
            this.serviceProvider = serviceProvider;
        }

        public object Authenticate(IObjectSpace objectSpace)
        {
            try
            {
                // Provjera prijavljenog korisnika iz claimsa
                if (userManager.GetCurrentPrincipal() is ClaimsPrincipal webPrincipal)
                {
                    if (webPrincipal.Identity?.IsAuthenticated == true)
                    {
                        // The full claim type URI is tried first, and the short "oid" name only
                        // when it is absent.
                        string? azureOid = webPrincipal.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value
                                           ?? webPrincipal.FindFirst("oid")?.Value;

                        if (!String.IsNullOrEmpty(azureOid))
                        {
                            // The provider name is compared ignoring case and surrounding spaces,
                            // and the key is compared exactly. These are the values
                            // EmployeeSSOInitControllerBase writes when it links an account.
                            ApplicationUserLoginInfo? loginInfo = objectSpace.FirstOrDefault<ApplicationUserLoginInfo>(l =>
                                l.LoginProviderName.ToLower().Trim() == "AzureAd".ToLower().Trim() &&
                                l.ProviderUserKey == azureOid);

                            if (loginInfo?.User != null)
                            {
                                // The user is loaded again by Oid through the given objectSpace,
                                // so the returned object belongs to that space.
                                ApplicationUser? targetUser = objectSpace.GetObjectByKey<ApplicationUser>(loginInfo.User.Oid);
                                if (targetUser != null)
                                {
                                    return new UserResult<ApplicationUser>(targetUser);
                                }
                            }

                            // This is also reached when the login entry exists but its user cannot
                            // be loaded.
                            throw new UserFriendlyException("🇭🇷 Vaš profil nije povezan s Azure računom. Molimo prijavite se redovno (korisničko ime i lozinka), a zatim povežite račun u postavkama svog profila.\n\n🇬🇧 Your profile is not linked to an Azure account. Please log in normally (username and password) first, then link your account in your profile settings.\n\n🇩🇪 Ihr Profil ist nicht mit einem Azure-Konto verknüpft. Bitte melden Sie sich zunächst regulär (Benutzername und Passwort) an und verknüpfen Sie dann Ihr Konto in Ihren Profileinstellungen.");
                        }
                    }
                }

                return null;
            }
            catch (UserFriendlyException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
