/*
 * Holds one external sign-in for an ApplicationUser, namely a provider name and the user's key at
 * that provider, stored in table Security_ApplicationUserLoginInfo.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace ixvenia.Module.BusinessObjects
{
    [Persistent("Security_ApplicationUserLoginInfo")]
    [XafDisplayName("Anmeldeinformation")]
    public class ApplicationUserLoginInfo : BaseObject
    {
        public ApplicationUserLoginInfo(Session session) : base(session) { }

        string _LoginProviderName;
        [XafDisplayName("Anmeldeanbieter")]
        public string LoginProviderName
        {
            get => _LoginProviderName;
            set => SetPropertyValue(nameof(LoginProviderName), ref _LoginProviderName, value);
        }

        string _ProviderUserKey;
        [XafDisplayName("Anbieter-Benutzerschlüssel")]
        public string ProviderUserKey
        {
            get => _ProviderUserKey;
            set => SetPropertyValue(nameof(ProviderUserKey), ref _ProviderUserKey, value);
        }

        ApplicationUser _User;
        /// <summary>
        /// This is the single-object side of "User-LoginInfo". Setting User adds this record to
        /// that user's LoginInfo collection, and clearing it removes the record. The association
        /// name must match the collection's exactly.
        /// </summary>
        [Association("User-LoginInfo")]
        [XafDisplayName("Benutzer")]
        public ApplicationUser User
        {
            get => _User;
            set => SetPropertyValue(nameof(User), ref _User, value);
        }
    }
}
